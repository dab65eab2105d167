/*
 * Static least-squares and geometric helpers for 2D point sets held as MathNet matrices: column 0
 * is x, column 1 is y, and an optional column 2 is a per-point weight. CircleFit is the central
 * routine. It runs a reweighted Gauss-Newton circle fit and returns the sampled points with their
 * final weights in its out matrix. CalculateSegmentDislocation, GetCoord,
 * IntersectHorizontalArcLength and CircleFilter read that weight column to decide which points
 * count. CalculateDiameter measures a horizontal width in two ways: FitHorizontalArcLength calls
 * GetCoord and then CircleFit on each side, and IntersectHorizontalArcLength takes medians. It
 * then picks or blends the two results and attaches a reliability score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using MIConvexHull;
using MathNet.Numerics;
using YUI.WPF.YControls;
using MathNet.Numerics.LinearAlgebra.Double;
namespace Talrodex.Core
{
    /// <summary>
    /// Circle vectors passed in and returned follow the layout [centre x, centre y, diameter, …],
    /// so every method halves element 2 to get a radius. All methods are static and keep no state
    /// between calls.
    /// </summary>
    public class LeastSquareFit
    {
        //xy[:,0]==x, xy[:,1]==y
        public static void LineFit(Matrix<double> xy, ref double a, ref double b)
        {
            // A null matrix, or one without both an x and a y column, yields NaN for both
            // coefficients instead of throwing.
            if (xy == null)
            { a = double.NaN; b = double.NaN; }
            //判断查找的横列面是否小于2列（1维）
            else if ((xy.ColumnCount < 2))
            { a = double.NaN; b = double.NaN; }
            else
            {
                var x = xy.Column(0).ToArray();
                var y = xy.Column(1).ToArray();
                // MathNet's Fit.Line returns the intercept first and the slope second, so a is the
                // intercept and b is the slope of y = a + b·x.
                var result = MathNet.Numerics.Fit.Line(x, y);
                a = result.Item1;
                b = result.Item2;
            }
        }

        /// <summary>
        /// 椭圆拟合
        /// </summary>
        /// <param name="xyp"></param>   2维或者3维点集
        /// <param name="circle"></param> 拟合的大概圆的信息
        /// <param name="sampleRatio"></param> 采样比率
        /// <param name="nLoopSteps"></param> 迭代次数
        /// <param name="ignoreMinScale"></param> 忽略较小的点比率
        /// <param name="ignoreMaxScale"></param> 忽略较大的点比率
        /// <returns></returns>拟合的结果
        public static MathNet.Numerics.LinearAlgebra.Vector<double> EllipseFit(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp, MathNet.Numerics.LinearAlgebra.Vector<double> circle, int sampleRatio = 16, int nLoopSteps = 8, double ignoreMinScale = 0.1, double ignoreMaxScale = 3)
        {
            // On null input, the caller gets this five-element zero vector and not null.
            var defRetVector = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(5);
            if (xyp == null || circle == null)
                return defRetVector;
            // The starting guess is a circle, with both semi-axes set to half the given diameter,
            // so the iteration starts from an ellipse with equal axes.
            var defVector = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(4);
            defVector[0] = circle[0];
            defVector[1] = circle[1];
            defVector[2] = circle[2] / 2;
            defVector[3] = circle[2] / 2;

            // The bounds are compared with |x| and |y| measured from the origin, not from the
            // circle centre. For a diameter of 5 with the defaults, a point is kept when one
            // coordinate exceeds 0.5 in magnitude and both stay under 15.
            double minValue = circle[2] * ignoreMinScale;
            double maxValue = circle[2] * ignoreMaxScale;
            // Integer division: 100 rows with sampleRatio 16 give 6 samples, taken at rows 0, 16,
            // 32, 48, 64 and 80, so trailing rows are never sampled.
            var sampleLength = xyp.RowCount / sampleRatio;
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            for (int i = 0; i < sampleLength; i++)
            {
                int index = i * sampleRatio;
                var x = xyp[index, 0];
                var y = xyp[index, 1];
                // Without a third column, every sample is treated as fully weighted. With one,
                // samples weighted under 0.05 are dropped.
                var p = xyp.ColumnCount >= 3 ? xyp[index, 2] : 1;
                if (p < 0.05)
                    continue;
                //利用采样的数据
                if (Math.Abs(x) > minValue || Math.Abs(y) > minValue)
                    if (Math.Abs(x) < maxValue && Math.Abs(y) < maxValue)
                    {
                        xList.Add(x);
                        yList.Add(y);
                    }
            }
            // If the filters reject every sample, the fit falls back to all rows, unfiltered and
            // unsampled.
            if (xList.Count == 0)
            {
                xList = xyp.Column(0).ToList();
                yList = xyp.Column(1).ToList();
            }
            double[] xArray = xList.ToArray();
            double[] yArray = yList.ToArray();
            var numPoints = xArray.Count<double>();

            // The diagonal weights start at 1, so the first Gauss-Newton step is an ordinary
            // unweighted least-squares step.
            var weightMatrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.SparseDiagonal(numPoints, 1); ;
            for (int i = 0; i < nLoopSteps; i++)
            {
                // get the Jacobian and z matrices
                var J = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(numPoints, 4);
                var z = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(numPoints);
                var v = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(numPoints);
                // extract the components
                var cx = defVector[0];
                var cy = defVector[1];
                var a = defVector[2];
                var b = defVector[3];
                for (int p = 0; p < numPoints; p++)
                {
                    // The Jacobian columns are the partial derivatives of ((x−cx)/a)² +
                    // ((y−cy)/b)² with respect to cx, cy, a and b, evaluated at the current
                    // estimate.
                    J[p, 0] = 2 * (cx - xArray[p]) / Math.Pow(a, 2);
                    J[p, 1] = 2 * (cy - yArray[p]) / Math.Pow(b, 2);
                    J[p, 2] = (-2 * Math.Pow(cx - xArray[p], 2) / Math.Pow(a, 3));
                    J[p, 3] = (-2 * Math.Pow(cy - yArray[p], 2) / Math.Pow(b, 3));
                    // The residual is 1 minus the ellipse equation. It is 0 for a point on the
                    // ellipse and positive inside it.
                    z[p] = 1 - Math.Pow((cx - xArray[p]) / a, 2) - Math.Pow((cy - yArray[p]) / b, 2);
                }
                var Jt = J.TransposeThisAndMultiply(weightMatrix * J);
                var Jtz = J.TransposeThisAndMultiply(weightMatrix * z);
                // Solving the weighted normal equations (JᵀWJ)·δ = JᵀWz with Cholesky requires
                // JᵀWJ to be symmetric positive definite, so enough points must keep a non-zero
                // weight.
                var delta = Jt.Cholesky().Solve(Jtz);
                defVector += delta;
                var vv1 = 0.0;
                var vv2 = 0.0;
                for (int p = 0; p < numPoints; p++)
                {
                    // These residuals use cx, cy, a and b as read at the top of this iteration,
                    // before delta was added.
                    v[p] = Math.Abs(Math.Pow((cx - xArray[p]) / a, 2) + Math.Pow((cy - yArray[p]) / b, 2) - 1);
                    vv1 += Math.Pow(v[p], 2) * weightMatrix[p, p];
                    vv2 += weightMatrix[p, p];
                }
                // SDW is the weighted RMS of the residuals. Points with zero weight add nothing to
                // either sum.
                var SDW = Math.Sqrt(vv1 / vv2);
                // The first pass keeps every weight at 1. From the second pass onward, points
                // whose residual exceeds three times SDW get weight 0 for the next step, and
                // points within that limit are restored to 1.
                if (i == 0)
                {
                    for (int p = 0; p < numPoints; p++)
                        weightMatrix[p, p] = 1;
                }
                else
                {
                    for (int p = 0; p < numPoints; p++)
                    {
                        if (v[p] <= 3 * SDW)
                        {
                            weightMatrix[p, p] = 1;
                        }
                        else
                        {
                            weightMatrix[p, p] = 0;
                        }
                    }
                }
            }
            defRetVector[0] = defVector[0];
            defRetVector[1] = defVector[1];
            // The result always lists the larger full axis before the smaller one, whichever of a
            // or b it came from. Element 4 is fixed at 0.
            defRetVector[2] = defVector[2] > defVector[3] ? defVector[2] * 2 : defVector[3] * 2;
            defRetVector[3] = defVector[2] < defVector[3] ? defVector[2] * 2 : defVector[3] * 2;
            defRetVector[4] = 0;
            return defRetVector;
        }

        public static Point2D[] CalculateMetroMaxMinChord(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp, MathNet.Numerics.LinearAlgebra.Vector<double> circle)
        {
            // Slots 0 and 1 hold the ends of the longest chord found, and slots 2 and 3 the ends
            // of the shortest. Slots stay at their default Point2D value when no direction yields
            // a chord.
            var retChordArray = new Point2D[4];
            if (circle == null)
                return retChordArray;
            var circleX = circle[0];
            var circleY = circle[1];
            var diameter = circle[2];
            var minLength = double.MaxValue;
            var maxLength = double.MinValue;
            List<Point2D> pointList = new List<Point2D>();

            for (int i = 0; i < xyp.RowCount; i++)
            {
                var x = xyp[i, 0];
                var y = xyp[i, 1];
                pointList.Add(new Point2D(x, y));
            }
            Point2D centerPoint = new Point2D(circleX, circleY);

            // The loop sweeps 360 whole-degree directions from −90° to 269°. Each diameter is seen
            // twice, once from each end, with the two endpoints swapped.
            for (int i = -90; i < 270; i += 1)
            {
                double radian = (double)i / 180 * Math.PI;
                // A and B are opposite points on the nominal circle, using diameter/2 as the
                // radius, along this direction and the reverse one.
                Point2D definePointA = new Point2D(circleX + diameter * 0.5 * Math.Cos(radian), circleY + diameter * 0.5 * Math.Sin(radian));
                Point2D definePointB = new Point2D(circleX + diameter * 0.5 * Math.Cos(radian + Math.PI), circleY + diameter * 0.5 * Math.Sin(radian + Math.PI));
                try
                {
                    // Only measured points within 0.1 of each nominal point are candidates.
                    // Sorting by falling distance from the centre makes First() the outermost
                    // candidate.
                    var firstPointArray = pointList.Where(point => point.DistanceTo(definePointA) < 0.1).OrderByDescending(point => point.DistanceTo(centerPoint)).ToList();
                    var secondPointArray = pointList.Where(point => point.DistanceTo(definePointB) < 0.1).OrderByDescending(point => point.DistanceTo(centerPoint)).ToList();
                    // When one side has no candidates but every candidate on the other side lies
                    // above the centre's Y, the nominal point stands in for the missing side.
                    // Otherwise the direction is skipped.
                    if (firstPointArray != null && firstPointArray.Count() <= 0)
                    {
                        if (secondPointArray != null && secondPointArray.Count() > 0)
                            if (secondPointArray.Min(pt => pt.Y) > circleY)
                            {
                                firstPointArray = new List<Point2D>(1) { definePointA };
                            }
                    }
                    if (secondPointArray != null && secondPointArray.Count() <= 0)
                    {
                        if (firstPointArray != null && firstPointArray.Count() > 0)
                            if (firstPointArray.Min(pt => pt.Y) > circleY)
                            {
                                secondPointArray = new List<Point2D>(1) { definePointB };
                            }
                    }
                    if (firstPointArray == null || firstPointArray.Count() <= 0) continue;
                    if (secondPointArray == null || secondPointArray.Count() <= 0) continue;
                    var firstPoint = firstPointArray.First();
                    var secondPoint = secondPointArray.First();
                    double length = firstPoint.DistanceTo(secondPoint);
                    // Both checks run on every chord, so the first valid chord sets both the
                    // maximum and the minimum. Endpoints are stored rounded to 4 decimals.
                    if (length > maxLength)
                    {
                        retChordArray[0] = new Point2D(Math.Round(firstPoint.X, 4), Math.Round(firstPoint.Y, 4));
                        retChordArray[1] = new Point2D(Math.Round(secondPoint.X, 4), Math.Round(secondPoint.Y, 4));
                        maxLength = length;
                    }

                    if (length < minLength)
                    {
                        retChordArray[2] = new Point2D(Math.Round(firstPoint.X, 4), Math.Round(firstPoint.Y, 4));
                        retChordArray[3] = new Point2D(Math.Round(secondPoint.X, 4), Math.Round(secondPoint.Y, 4));
                        minLength = length;
                    }
                }
                catch (Exception ex)
                {
                    // An exception in one direction is shown to the user, and the sweep then goes
                    // on to the next degree.
                    YMessageBox.ShowWindow(ex.Message, true);
                }

            }
            return retChordArray;
        }


        /// <param name="xyp"></param>
        /// <param name="circle"></param>
        /// <param name="uniformDistribute"></param>
        /// <param name="sampleRatio"></param> //采样比。 1/sampleRatio代表采样数据
        /// <param name="nLoopSteps"></param>  //迭代上限次数
        /// <param name="nMaxMeanSquareError"></param> //最大的均方误差
        /// <returns></returns>
        public static MathNet.Numerics.LinearAlgebra.Vector<double> CircleFit(MathNet.Numerics.LinearAlgebra.Matrix<double> coordXY,
            MathNet.Numerics.LinearAlgebra.Vector<double> circle, out MathNet.Numerics.LinearAlgebra.Matrix<double> xyp,
            bool uniformDistribute = true,
            int sampleRatio = 8,
            int nLoopSteps = 5,
            int nMaxMeanSquareError = 5,
            double minDistance = 1.5)
        {
            // A null coordXY returns null with xyp left null. A null circle does not fail, because
            // a default nominal vector with diameter 5.5 replaces it.
            MathNet.Numerics.LinearAlgebra.Vector<double> retVector = null;
            xyp = null;

            if (circle == null)
            {
                circle = MathNet.Numerics.LinearAlgebra.Vector<double>.
                    Build.Dense(new double[] { 0, 0, 5.5, 0, 0.5 });
            }
            if (coordXY == null)
                return retVector;


            //得出点集集合
            List<Point2D> pointList = new List<Point2D>();
            Point2D centerPointDef = new Point2D(0, 0);
            for (int i = 0; i < coordXY.RowCount; i++)
            {
                Point2D pt = new Point2D(coordXY[i, 0],
                coordXY[i, 1]);
                var distance = pt.DistanceTo(centerPointDef);
                // Points closer than minDistance to the origin are discarded before sampling. The
                // origin is used here, not the nominal centre.
                if (distance >= minDistance)
                    pointList.Add(pt);
            }
            // At least three sampled points are needed for three unknowns. For example, 20 kept
            // points with sampleRatio 8 give 2 samples and a null return.
            var sampleLength = pointList.Count / sampleRatio;
            if (sampleLength < 3)
                return null;
            //生成一个x[n]*1的矩阵
            var xArray = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(sampleLength);
            var yArray = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(sampleLength);
            var weightVector = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(sampleLength, 1); ;

            // W is a dense diagonal matrix. It starts as the identity, and RobustPowFunction
            // rewrites its diagonal in place each iteration.
            var weightMatrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfDiagonalVector(weightVector);
            for (int i = 0; i < sampleLength; i++)
            {
                Point2D point = pointList[i * sampleRatio];

                xArray[i] = point.X;
                yArray[i] = point.Y;
            }
            //构建点称为矩阵
            xyp = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfColumnVectors(xArray, yArray, weightVector);
            //构建坐标移动矩阵
            var para = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(3);

            // The start centre is the centroid of the samples and the start radius is half the
            // nominal diameter. Element 2 of para is a radius, not a diameter.
            para[0] = xArray.Average();
            para[1] = yArray.Average();
            para[2] = circle[2] / 2;

            //  两个全局变量，均方差和合格的点数
            //第一次拟合的标准差
            double meanSquare = 0.0;
            //均方差
            int nValidPoints = 0;
            //有效的点数
            for (int i = 0; i < nLoopSteps; ++i)
            {
                // The count is reset on every pass, so the value reported belongs to the last
                // iteration only.
                nValidPoints = 0;
                // 计算jacobian矩阵和拟合结果V[3 * n]
                var jacobianMatrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(sampleLength, 3);
                var fitVector = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(sampleLength);
                for (var p = 0; p < sampleLength; p++)
                {
                    var cx = para[0];
                    var cy = para[1];
                    var cr = para[2];
                    var x = xyp[p, 0];
                    var y = xyp[p, 1];
                    var hOffset = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                    // A sample lying almost on the current centre has no defined radial direction,
                    // so it adds nothing to the centre gradient and avoids a divide by zero.
                    if (hOffset < 0.001)
                    {
                        jacobianMatrix[p, 0] = 0;
                        jacobianMatrix[p, 1] = 0;
                    }
                    else
                    {
                        jacobianMatrix[p, 0] = (cx - x) / hOffset;   //x方向上的梯度下降
                        jacobianMatrix[p, 1] = (cy - y) / hOffset;   //y方向上的梯度下降
                    }
                    jacobianMatrix[p, 2] = -1;
                    // The residual is radius minus distance, so it is positive for points inside
                    // the current circle.
                    fitVector[p] = cr - hOffset;
                    //一轮的残值
                }
                // The step is the weighted least-squares solution δ = (JᵀWJ)⁻¹·JᵀW·r, computed
                // with an explicit inverse of the 3×3 normal matrix.
                var deltaVector = (jacobianMatrix.Transpose() * weightMatrix * jacobianMatrix).Inverse() * (jacobianMatrix.Transpose() * weightMatrix * fitVector);
                para += deltaVector;
                //二轮以及后面的残值,进行删除离奇点
                var vv = jacobianMatrix * deltaVector - fitVector;
                //去除杂点,得到合格的点集。
                RobustPowFunction(vv, ref weightMatrix, ref meanSquare, ref nValidPoints, nMaxMeanSquareError);

                // In non-uniform mode, density weights are added on top of the robust weights, so
                // every point keeps a weight above 1 in this pass. The density is measured around
                // the centre of the nominal circle passed in, not the current fit.
                if (!uniformDistribute)
                {
                    var vector = UniformDistributeCircleFitPowerFunction(circle, xyp);
                    //保证权值不为0，加入齐次项保证非奇异
                    weightMatrix = weightMatrix + MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfDiagonalVector(vector);
                }
            }
            // Callers read column 2 of xyp as per-point quality. Zero marks an outlier, 1 marks a
            // point within one RMS, and values in between fall in the Gaussian band.
            xyp.SetColumn(2, weightMatrix.Diagonal());
            var fittedDiameter = para[2] * 2;
            var expectedDiameter = circle[2];
            // The fit is accepted only within 25% of the nominal diameter. For a nominal 5.5 the
            // tolerance is 1.375, so fitted diameters from 4.125 to 6.875 pass and any other gives
            // null.
            if (Math.Abs(fittedDiameter - expectedDiameter) <= expectedDiameter * 0.25)
            {
                retVector = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(5, 0);
                retVector[0] = para[0];
                retVector[1] = para[1];
                retVector[2] = para[2] * 2;
                // Element 3 is the share of samples with non-zero weight in the last pass, and
                // element 4 is the weighted RMS residual of that pass.
                retVector[3] = nValidPoints * 1.0 / sampleLength;
                retVector[4] = meanSquare;
            }
            return retVector;
        }


        /// <summary>
        /// The method sets the diagonal weights from the residuals V using a three-band robust
        /// rule, and reports the weighted RMS. nValidPoints is only incremented here, so the caller
        /// must reset it.
        /// </summary>
        private static void RobustPowFunction(MathNet.Numerics.LinearAlgebra.Vector<double> V, ref MathNet.Numerics.LinearAlgebra.Matrix<double> P, ref double meanSquare, ref int nValidPoints,
            int nMaxMeanSquareError)
        {
            // A length mismatch leaves the weights, the RMS and the count unchanged.
            if (V.Count != P.RowCount)
                return;
            var n = V.Count();
            var vv = 0.0;
            var pp = 0.0;
            for (int i = 0; i < n; i++)
            {
                vv += V[i] * V[i] * P[i, i];
                pp += P[i, i];
            }
            // meanSquare is the weighted RMS sqrt(Σv²p / Σp), and it is computed with the previous
            // weights.
            meanSquare = Math.Sqrt(vv / pp);
            //设置权重
            for (int i = 0; i < n; i++)
            {
                var offset = Math.Abs(V[i]);
                // Residuals within one RMS get full weight. Beyond that and up to
                // nMaxMeanSquareError times the RMS, the weight is exp(−v²/2σ²). For example, σ =
                // 0.01 and v = 0.02 give exp(−2) ≈ 0.135. Anything further out gets 0 and is not
                // counted as valid.
                if (offset <= meanSquare)
                {
                    P[i, i] = 1;
                    nValidPoints++;
                }
                if (offset > meanSquare && offset <= nMaxMeanSquareError * meanSquare)
                {
                    P[i, i] = Math.Exp(-0.5 * (Math.Pow(V[i], 2) / Math.Pow(meanSquare, 2)));
                    nValidPoints++;
                }
                if (offset > nMaxMeanSquareError * meanSquare)
                {
                    P[i, i] = 0;
                }
            }
        }
        /// <summary>
        /// The method builds a weight for each point that favours points in sparsely populated
        /// directions around the centre in para[0], para[1]. Each one-degree sector is scanned
        /// against all points twice, so the cost grows with roughly 360 times the point count.
        /// </summary>
        private static MathNet.Numerics.LinearAlgebra.Vector<double> UniformDistributeCircleFitPowerFunction(MathNet.Numerics.LinearAlgebra.Vector<double> para, MathNet.Numerics.LinearAlgebra.Matrix<double> xyp)
        {

            var vector = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(xyp.RowCount);

            // Sectors are half-open, [start, start + 1°), and they step from −π towards π over the
            // range of Atan2.
            var deltMin = Math.PI / 180;
            var cx = para[0];
            var cy = para[1];
            // 1/180 * PI 一个一行走
            for (var i = -Math.PI; i < Math.PI; i += deltMin)
            {
                //统计每一行的点的数目
                var start = i;
                var end = i + deltMin;
                var count = 0;
                for (var j = 0; j < xyp.RowCount; j++)
                {
                    var x = xyp[j, 0];
                    var y = xyp[j, 1];
                    var value = Math.Atan2(y - cy, x - cx);
                    if (value >= start && value < end)
                    {
                        count++;
                    }
                }
                // Each point in a sector gets exp(0.5 / count). A lone point gets e^0.5 ≈ 1.65,
                // and one of ten gets e^0.05 ≈ 1.05. Points not placed in any sector keep 0.
                for (var j = 0; j < xyp.RowCount; j++)
                {
                    var x = xyp[j, 0];
                    var y = xyp[j, 1];
                    var value = Math.Atan2(y - cy, x - cx);
                    if (value >= start && value < end)
                    {
                        //为一行只分配条数
                        vector[j] = Math.Exp((1.0 / 2) / count);
                    }
                }
            }
            return vector;
        }


        /// <summary>
        /// 计算错边
        /// </summary>
        /// <param name="xyp"></param>
        /// <param name="fitCircle"></param>
        /// <param name="angle"></param>
        /// <param name="pointNumber"></param>
        /// <param name="acceptPower"></param>
        /// <returns></returns>
        public static double CalculateSegmentDislocation(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp, MathNet.Numerics.LinearAlgebra.Vector<double> fitCircle, double angle, int ignorePointNumber = 2, double validPointNumber = 6, double acceptPower = 0.002)
        {
            // A null input returns 0, while a failed search further down returns NaN.
            if (xyp == null || fitCircle == null)
                return 0;
            double dislocation = double.NaN;
            double fittingRadius = fitCircle[2] / 2;
            //取出列坐标
            var rowCount = xyp.RowCount;
            Point2D centerPoint = new Point2D(fitCircle[0], fitCircle[1]);
            Point2D surfacePoint = new Point2D();
            // Only weighted points whose polar angle about the fitted centre lies within 3° of the
            // requested angle qualify. The closest one becomes the surface point.
            double minValue = 3;
            int indexValue = -1;

            //得到点集中角度符合要求的点
            for (int i = 0; i < xyp.RowCount; i++)
            {
                var x = xyp[i, 0];
                var y = xyp[i, 1];
                var p = xyp[i, 2];
                if (p > acceptPower)
                {
                    var offsety = y - fitCircle[1];
                    var offsetx = x - fitCircle[0];
                    //所求的角度
                    var tempAngle = Math.Atan2(offsety, offsetx) / Math.PI * 180;
                    // The angle is brought into [0, 360). The difference from the requested angle
                    // is taken directly without wrapping, so the requested angle must use the same
                    // range.
                    if (tempAngle < 0)
                        tempAngle += 360;
                    if (Math.Abs(tempAngle - angle) < minValue)
                    {
                        surfacePoint = new Point2D(x, y);
                        indexValue = i;
                        minValue = Math.Abs(tempAngle - angle);
                    }
                }
            }
            if (indexValue == -1)
                return dislocation;
            Line2D centerLine = new Line2D(centerPoint, surfacePoint);
            var surfaceDistance = centerPoint.DistanceTo(surfacePoint);
            // A surface point lying inside 90% of the fitted radius is treated as not on the
            // contour, and NaN is returned.
            if (surfaceDistance <= fittingRadius * 0.9)
                return dislocation;

            // Neighbours are taken by row index, ignorePointNumber to validPointNumber−1 rows on
            // either side. The defaults give offsets 2 to 5, so rows must be ordered along the
            // contour for this to pick geometric neighbours.
            for (int i = ignorePointNumber; i < validPointNumber; i++)
            {
                int tempLeftIndex = indexValue - i;
                int tempRightIndex = indexValue + i;

                if (tempLeftIndex < 0 || tempLeftIndex >= rowCount)
                    continue;
                if (tempRightIndex < 0 || tempRightIndex >= rowCount)
                    continue;

                double powerLeftValue = xyp[tempLeftIndex, 2];
                double powerRightValue = xyp[tempRightIndex, 2];
                if (powerLeftValue < acceptPower)
                    continue;
                if (powerRightValue < acceptPower)
                    continue;
                Point2D leftPoint = new Point2D(xyp[tempLeftIndex, 0], xyp[tempLeftIndex, 1]);
                Point2D rightPoint = new Point2D(xyp[tempRightIndex, 0], xyp[tempRightIndex, 1]);
                double leftLength = leftPoint.DistanceTo(surfacePoint);
                double rightLength = rightPoint.DistanceTo(surfacePoint);
                // Only a pair at nearly equal distance from the surface point is used, within
                // 0.05, so the two neighbours straddle it symmetrically.
                if (Math.Abs(leftLength - rightLength) >= 0.050)
                    continue;
                // Both neighbours are projected onto the infinite line through the centre and the
                // surface point. The step between the projections along that radial line is the
                // dislocation.
                var leftPoint1 = centerLine.ClosestPointTo(leftPoint, false);
                var rightPoint1 = centerLine.ClosestPointTo(rightPoint, false);
                var leftPointDistance = leftPoint1.DistanceTo(centerPoint);
                var rightPointDistance = rightPoint1.DistanceTo(centerPoint);
                // The sign is negative when the left neighbour projects nearer the centre and
                // positive otherwise.
                if (leftPointDistance < rightPointDistance)
                    dislocation = -1 * leftPoint1.DistanceTo(rightPoint1);
                else
                    dislocation = 1 * leftPoint1.DistanceTo(rightPoint1);
                // The first pair with a step of at most 0.020 ends the search, rounded to 4
                // decimals. Larger steps are discarded as NaN and the next offset is tried.
                if (Math.Abs(dislocation) <= 0.020)
                {
                    dislocation = Math.Round(dislocation, 4);
                    break;
                }
                else
                    dislocation = double.NaN;
            }

            return dislocation;
        }


        /// <summary>
        /// 计算一周的错边数据
        /// </summary>
        /// <param name="dislocationVector"></param>
        /// <param name="minIndex"></param>
        /// <param name="maxIndex"></param>
        /// <param name="interval"></param>
        /// <param name="minValue"></param>
        /// <returns></returns>
        public static double[] CalulateMaxDislocationVector(MathNet.Numerics.LinearAlgebra.Vector<double> dislocationVector, int minIndex, int maxIndex, double interval, double arcLengthInterval,
            double minDislocationValue = 0.010, int TOLERANCE = 4)
        {
            //beginning , end , length , avg
            double[] retArray = new double[4];
            // The method scans the indices minIndex..maxIndex−1, wrapped into 0..359, looking for
            // runs where the dislocation stays at or above minDislocationValue. Gaps of up to
            // TOLERANCE consecutive low values are bridged. The result holds the start angle, end
            // angle, arc length and mean value.
            bool validFlg = false;
            double beginningAngle = 0;
            double endAngle = 0;
            int indexValue = 0;
            double sumLength = 0;
            double sumDislocation = 0;
            int maxInvalidValue = 0;
            for (int i = minIndex; i < maxIndex; i++)
            {
                //表面些暗，导致弧长错位
                int tempIndex = (i + 360) % 360;
                // (i + 360) % 360 wraps indices into 0..359, provided minIndex is not below −360.
                // For example, minIndex −10 starts reading at index 350.
                var value = dislocationVector[tempIndex];
                // The comparison is signed, so negative dislocations count as low values.
                if (value >= minDislocationValue)
                {
                    maxInvalidValue = 0;
                }
                else
                {
                    maxInvalidValue++;
                }
                // Low values still inside the tolerance gap are added to the run. They shift its
                // end angle and lower its mean. A run can also begin with up to TOLERANCE low
                // values.
                if (maxInvalidValue <= TOLERANCE)
                {
                    if (validFlg == false)
                    {
                        beginningAngle = tempIndex * interval;
                        validFlg = true;
                    }
                    endAngle = tempIndex * interval;
                    sumDislocation += dislocationVector[tempIndex];
                    sumLength += arcLengthInterval;
                    indexValue++;
                }
                else
                {
                    validFlg = false;
                    // A run is recorded only if its arc length exceeds 0.5, and a later qualifying
                    // run overwrites an earlier one. For example, with TOLERANCE 4 and low values
                    // from index 21, the run closes at index 25 with its end at index 24.
                    if (sumLength > 0.5)
                    {
                        retArray[0] = beginningAngle;
                        retArray[1] = endAngle;
                        retArray[2] = sumLength;
                        retArray[3] = sumDislocation / indexValue;
                    }
                    sumLength = 0;
                    sumDislocation = 0;
                    indexValue = 0;
                }
            }
            // A run still open when the loop ends is not written. All zeros means no run was
            // recorded.
            return retArray;
        }

        /// <summary>
        /// 获取某一个高度的垂直交界处的坐标点集
        /// </summary>
        /// <param name="xyp"></param>
        /// <param name="height"></param>
        /// <param name="side"></param>
        /// <param name="offset"></param>
        /// <param name="acceptPower"></param>
        /// <returns></returns>
        public static MathNet.Numerics.LinearAlgebra.Matrix<double> GetCoord(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp, double height, bool side,
            double offset, double acceptPower, double ignoreDistanceSquare = 0.09)
        {
            MathNet.Numerics.LinearAlgebra.Matrix<double> retMatrix = null;
            if (xyp == null)
                return retMatrix;
            //左侧边界的点，或者右侧边界的点
            List<double> coordXList = new List<double>();
            List<double> coordYList = new List<double>();

            // The left/right split uses the mean x of all rows, including points of zero weight.
            double centerX = xyp.Column(0).Average();

            for (int i = 0; i < xyp.RowCount; i++)
            {

                var x = xyp[i, 0];
                var y = xyp[i, 1];
                var p = xyp[i, 2];
                var offsetHeight = Math.Abs(y - height);
                var zeroOffset = x * x + y * y;
                // A point qualifies if it lies within offset of the height line and its weight is
                // above acceptPower. Its squared distance from the origin must also lie between
                // ignoreDistanceSquare and 64, that is, a distance from 0.3 to 8 with the default.
                if (offsetHeight < offset && p > acceptPower && zeroOffset > ignoreDistanceSquare && zeroOffset < 8 * 8)
                {
                    // side true selects points left of the mean x, and false selects points at or
                    // right of it.
                    bool leftFlg = x < centerX;
                    if (side == leftFlg)
                    {
                        coordXList.Add(x);
                        coordYList.Add(y);
                    }
                }
            }
            var length = coordXList.Count;
            // The method returns an n×2 matrix of x and y, or null when no point qualifies.
            if (length > 0)
            {
                retMatrix = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense(length, 2);
                retMatrix.SetColumn(0, coordXList.ToArray());
                retMatrix.SetColumn(1, coordYList.ToArray());
            }
            return retMatrix;
        }


        /// <summary>
        /// 计算水平方向的弧长
        /// </summary>
        /// <param name="xyp"></param>
        /// <param name="fitCircle"></param>
        /// <param name="height"></param>
        /// <param name="offset"></param>
        /// <param name="leftPoint"></param>
        /// <param name="rightPoint"></param>
        /// <param name="acceptPower"></param>
        /// <returns></returns>
        public static double IntersectHorizontalArcLength(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp,
            MathNet.Numerics.LinearAlgebra.Vector<double> fitCircle, double height, double offset,
            out Point2D leftPoint, out Point2D rightPoint, double minPower = 0.0001)
        {

            // NaN is the result whenever neither strategy produces a width, including when an
            // exception is swallowed below.
            double intersectHeightArcLength = double.NaN;
            leftPoint = new Point2D();
            rightPoint = new Point2D();

            if (xyp == null)
                return intersectHeightArcLength;
            try
            {
                #region 基于弧增长度求
                // The first strategy uses only points weighted at least minPower and a band of 3 ×
                // offset.
                if (fitCircle != null)
                {
                    List<Point2D> testPoint = new List<Point2D>();
                    for (int i = 0; i < xyp.RowCount; i++)
                    {
                        var x = xyp[i, 0];
                        var y = xyp[i, 1];
                        var power = xyp[i, 2];
                        if (power >= minPower)
                            testPoint.Add(new Point2D(x, y));
                    }
                    // Each edge position is the median x of the weighted points inside a band of 3
                    // × offset around the height, left of x = −0.7175 and right of x = 0.7175.
                    double? coordXLeft = testPoint.Where(pt => pt.X < -0.7175 &&
                    Math.Abs(pt.Y - height) <= offset * 3).Select(pt => pt.X).Median();
                    double? coordXRight = testPoint.Where(pt => pt.X > 0.7175 &&
                    Math.Abs(pt.Y - height) <= offset * 3).Select(pt => pt.X).Median();

                    // The width is rounded to 3 decimals here, and again to 4 at the end. A NaN
                    // median on either side leaves the result NaN and hands over to the second
                    // strategy.
                    intersectHeightArcLength = Math.Abs(Math.Round((double)(coordXRight - coordXLeft), 3));
                    leftPoint = new Point2D((double)coordXLeft, height);
                    rightPoint = new Point2D((double)coordXRight, height);
                }
                #endregion
                #region 利用界面求交错处弧长
                // The fallback ignores weights, widens the band to 5 × offset, and needs at least
                // two points on each side.
                if (fitCircle == null || double.IsNaN(intersectHeightArcLength))
                {
                    List<Point2D> leftSide = new List<Point2D>();
                    List<Point2D> rightSide = new List<Point2D>();
                    for (int i = 0; i < xyp.RowCount; i++)
                    {
                        var x = xyp[i, 0];
                        var y = xyp[i, 1];
                        if (x < -0.7175 && Math.Abs(y - height) <= offset * 5)
                        {
                            leftSide.Add(new Point2D(x, y));
                        }

                        if (x > 0.7175 && Math.Abs(y - height) <= offset * 5)
                        {
                            rightSide.Add(new Point2D(x, y));
                        }
                    }
                    if (leftSide.Count >= 2 && rightSide.Count >= 2)
                    {
                        var leftAverageArcLength = leftSide.Select(pt => pt.X).Median();
                        var rightAverageArcLength = rightSide.Select(pt => pt.X).Median();
                        intersectHeightArcLength = Math.Abs(rightAverageArcLength - leftAverageArcLength);
                        leftPoint = new Point2D(leftAverageArcLength, height);
                        rightPoint = new Point2D(rightAverageArcLength, height);
                    }
                }
                #endregion
            }
            catch (Exception)
            {

            }
            // Rounding leaves NaN unchanged, so a failure still returns NaN.
            intersectHeightArcLength = Math.Round(intersectHeightArcLength, 4);
            return intersectHeightArcLength;
        }


        /// <param name="xyp"></param>
        /// <param name="leftPoint"></param>
        /// <param name="rightPoint"></param>
        /// <param name="height"></param>
        /// <param name="offset"></param>
        /// <param name="acceptPower"></param>
        /// <returns></returns>
        public static double FitHorizontalArcLength(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp,
            MathNet.Numerics.LinearAlgebra.Vector<double> fitCircle, double height, double offset,
             out Point2D leftPoint, out Point2D rightPoint, double minPower = 0.01)
        {
            // The method fits a circle separately to the left and right boundary points near the
            // height, then intersects each circle with the horizontal line to find the two edge x
            // values.
            double fitHeightArcLength = double.NaN;

            leftPoint = new Point2D();
            rightPoint = new Point2D();

            if (xyp == null || fitCircle == null)
                return fitHeightArcLength;
            try
            {
                // The left side is fitted with maxOffset-wide bands from GetCoord. sampleRatio 1
                // uses every point, and fitCircle acts as the nominal circle, so each side's fit
                // must come within 25% of its diameter.
                var leftPart = GetCoord(xyp, height, true, offset, minPower);
                MathNet.Numerics.LinearAlgebra.Matrix<double> xx;
                var leftFit = CircleFit(leftPart, fitCircle, out xx, true, 1);
                var rightPart = GetCoord(xyp, height, false, offset, minPower);
                var rightFit = CircleFit(rightPart, fitCircle, out xx, true, 1);
                // A failed side fit, including an empty side from GetCoord, ends with NaN.
                if (leftFit == null || rightFit == null)
                    return fitHeightArcLength;
                double leftPointArcValue;
                double rightPointArcValue;
                // If either fitted diameter reaches 30, the arcs are treated as unusable. The x of
                // the middle row of a narrow 0.030 band is used instead, and an acceptPower of
                // −0.01 admits zero-weight points.
                if (leftFit[2] >= 30 ||
                    rightFit[2] >= 30)
                {
                    var leftPart1 = GetCoord(xyp, height, true, 0.030, -0.01);
                    var rightPart1 = GetCoord(xyp, height, false, 0.030, -0.01);
                    //以拟合弧长的一半做为坐标
                    int leftIndex = leftPart1.RowCount / 2;
                    int rightIndex = rightPart1.RowCount / 2;
                    leftPointArcValue = leftPart1[leftIndex, 0];
                    rightPointArcValue = rightPart1[rightIndex, 0];
                }
                else
                {
                    //左半边部分拟合出的圆
                    var leftX = leftFit[0];
                    var leftY = leftFit[1];
                    var leftR = leftFit[2] / 2;
                    //右半边拟合出的圆心
                    var rightX = rightFit[0];
                    var rightY = rightFit[1];
                    var rightR = rightFit[2] / 2;
                    //拟合的弧长值
                    leftPointArcValue = -1 * Math.Sqrt(leftR * leftR - (height - leftY) * (height - leftY)) + leftX;
                    // The left edge takes the negative root and the right edge the positive root
                    // of x = cx ± √(r² − (height − cy)²). A height outside either circle makes the
                    // root NaN.
                    rightPointArcValue = 1 * Math.Sqrt(rightR * rightR - (height - rightY) * (height - rightY)) + rightX;
                }
                // The points are assigned only after the width is computed, so an exception leaves
                // them at their default.
                fitHeightArcLength = Math.Round(rightPointArcValue - leftPointArcValue, 4);
                leftPoint = new Point2D(leftPointArcValue, height);
                rightPoint = new Point2D(rightPointArcValue, height);

            }
            catch (Exception)
            {

            }
            return fitHeightArcLength;
        }


        /// <summary>
        /// 计算沉孔的宽度
        /// </summary>
        /// <param name="xyp"></param>
        /// <param name="fitCircle"></param>
        /// <param name="height"></param>
        /// <param name="maxOffset"></param>
        /// <param name="minOffset"></param>
        /// <param name="leftPoint"></param>
        /// <param name="rightPoint"></param>
        /// <returns></returns>
        public static double CalculateDiameter(MathNet.Numerics.LinearAlgebra.Matrix<double> xyp,
            MathNet.Numerics.LinearAlgebra.Vector<double> fitCircle, double height, double maxOffset, double minOffset,
           out double reliability,
            out Point2D leftPoint, out Point2D rightPoint)
        {
            // Reliability is 1 for agreement, 0.99, 0.95 or 0.9 for single or preferred methods,
            // and 0 when no trusted value exists.
            double retValue = double.NaN;
            leftPoint = new Point2D();
            rightPoint = new Point2D();
            reliability = 0.0;
            if (xyp == null || fitCircle == null)
                return retValue;
            // A NaN height means measuring through the fitted centre.
            if (double.IsNaN(height))
                height = fitCircle[1];
            var r = fitCircle != null ? fitCircle[2] : double.NaN;
            double fittingHArcLength;
            Point2D fittingLeftPoint, fittingRightPoint;
            // The fitted width uses the wider maxOffset band, and the intersection width uses the
            // narrower minOffset band.
            fittingHArcLength = LeastSquareFit.FitHorizontalArcLength(xyp, fitCircle, height, maxOffset, out fittingLeftPoint, out fittingRightPoint);
            double intersectHArcLength;
            Point2D intersectLeftPoint, intersectRightPoint;
            intersectHArcLength = LeastSquareFit.IntersectHorizontalArcLength(xyp, fitCircle, height, minOffset, out intersectLeftPoint, out intersectRightPoint);

            //如果都可以求出来直径
            if (!double.IsNaN(fittingHArcLength) && !double.IsNaN(intersectHArcLength))
            {
                //两个直径值小于5um
                if (Math.Abs(fittingHArcLength - intersectHArcLength) <= 0.005)
                {
                    // When both widths agree within 0.005, they are averaged. For example, 5.502
                    // and 5.499 give 5.5005 with reliability 1. At exactly 0.005 the next check
                    // also fires and overrides this.
                    retValue = (intersectHArcLength + fittingHArcLength) / 2;
                    leftPoint = intersectLeftPoint;
                    rightPoint = intersectRightPoint;
                    reliability = 1;
                }
                //利用相交弧长比拟合的直径小时
                if (intersectHArcLength - fittingHArcLength >= 0.005)
                {
                    // If the intersection width is the larger one, the fitted value is returned
                    // but paired with the intersection edge points.
                    retValue = fittingHArcLength;
                    leftPoint = intersectLeftPoint;
                    rightPoint = intersectRightPoint;
                    reliability = 0.9;
                }
                if (fittingHArcLength - intersectHArcLength >= 0.005)
                {
                    retValue = fittingHArcLength;
                    leftPoint = fittingLeftPoint;
                    rightPoint = fittingRightPoint;
                    reliability = 0.99;
                }
            }
            // With only the fitted width available, it is returned with reliability 0.95.
            if (!double.IsNaN(fittingHArcLength) && double.IsNaN(intersectHArcLength))
            {
                retValue = fittingHArcLength;
                leftPoint = fittingLeftPoint;
                rightPoint = fittingRightPoint;
                reliability = 0.95;
            }
            // r is element 2 of fitCircle, the diameter. Without a fitted width, an intersection
            // width within 0.15 of it is accepted with reliability 0.9.
            if (double.IsNaN(fittingHArcLength) && Math.Abs(intersectHArcLength - r) <= 0.15)
            {
                retValue = intersectHArcLength;
                leftPoint = intersectLeftPoint;
                rightPoint = intersectRightPoint;
                reliability = 0.9;
            }
            // Otherwise the intersection value, possibly NaN, is returned with reliability 0. A
            // NaN intersection fails the 0.15 test and lands here.
            if (double.IsNaN(fittingHArcLength) && (double.IsNaN(intersectHArcLength) || Math.Abs(intersectHArcLength - r) >= 0.150))
            {
                retValue = intersectHArcLength;
                leftPoint = intersectLeftPoint;
                rightPoint = intersectRightPoint;
                reliability = 0;
            }
            return retValue;
        }


        /// <summary>
        /// 基于圆拟合与法向量的点集过滤
        /// </summary>
        public static MathNet.Numerics.LinearAlgebra.Double.Matrix CircleFilter(MathNet.Numerics.LinearAlgebra.Matrix<double> xy,
            MathNet.Numerics.LinearAlgebra.Vector<double> defCircle, int sampleRatio = 4, int neighbor = 5)
        {
            // Null is returned if the circle fit fails or too few weighted points remain.
            MathNet.Numerics.LinearAlgebra.Double.Matrix retMatrix = null;
            MathNet.Numerics.LinearAlgebra.Matrix<double> xyp;
            // The robust circle fit uses uniform mode. Only its weighted sample matrix and centre
            // are used afterwards.
            var fitCircle = CircleFit(xy, defCircle, out xyp, true, sampleRatio);
            if (fitCircle == null)
                return retMatrix;
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            for (int i = 0; i < xyp.RowCount; i++)
            {
                var x = xyp[i, 0];
                var y = xyp[i, 1];
                var p = xyp[i, 2];
                // Points weighted below 0.03 are outliers from the fit and are dropped.
                if (p >= 0.03)
                {
                    xList.Add(x);
                    yList.Add(y);
                }
            }
            double[] xArray = xList.ToArray();
            double[] yArray = yList.ToArray();
            // There must be more than neighbor points before normals are estimated from
            // neighbourhoods of that size.
            if (xList.Count <= neighbor)
                return retMatrix;
            retMatrix = new DenseMatrix(xList.Count, 2);
            retMatrix.SetColumn(0, xArray);
            retMatrix.SetColumn(1, yArray);
            // Each row of normalMatrix is read as the normal of the point in the same row of
            // retMatrix.
            var normalMatrix = PointCloudProcess.ComputeNormalVector(retMatrix, neighbor);
            var cx = fitCircle[0];
            var cy = fitCircle[1];
            List<double[]> validRows = new List<double[]>();
            for (int i = 0; i < retMatrix.RowCount; i++)
            {
                Vector2D radialVector = new Vector2D(retMatrix[i, 0] - cx, retMatrix[i, 1] - cy);
                Vector2D normalVector = new Vector2D(normalMatrix[i, 0], normalMatrix[i, 1]);
                // A point is kept if its normal lies within 10° of the radial direction, facing
                // outward or inward. This favours points on a roughly circular contour.
                double angle = radialVector.AngleTo(normalVector).Degrees;
                //法向量与径向方向接近的点
                if (Math.Abs(angle) < 10 || Math.Abs(angle - 180) < 10)
                {
                    validRows.Add(new double[] { retMatrix[i, 0], retMatrix[i, 1] });
                }
            }
            // If fewer than neighbor points pass the normal test, the weight-filtered points are
            // returned unchanged.
            if (validRows.Count >= neighbor)
                retMatrix = DenseMatrix.OfRows(validRows);
            return retMatrix;
        }


        /// <summary>
        /// 凸包过滤
        /// </summary>
        public static MathNet.Numerics.LinearAlgebra.Double.Matrix ConvexHullFilter(MathNet.Numerics.LinearAlgebra.Matrix<double> xy)
        {
            double[] distanceArray = new double[xy.RowCount];
            for (int i = 0; i < xy.RowCount; i++)
            {
                distanceArray[i] = Math.Sqrt(Math.Pow(xy[i, 0], 2) + Math.Pow(xy[i, 1], 2));
            }
            // The outer limit is the 99th percentile of distances from the origin plus 0.2.
            // Together with the inner limit of 1.3, this trims points near the origin and the
            // sparse outermost points before the hull is built.
            double maxDistance = distanceArray.Percentile(99) + 0.2;
            List<double[]> pointList = new List<double[]>();
            for (int i = 0; i < xy.RowCount; i++)
            {
                if (distanceArray[i] > 1.3 && distanceArray[i] < maxDistance)
                {
                    pointList.Add(xy.Row(i).ToArray());
                }
            }
            // MIConvexHull builds the 2D hull with a 1e-10 tolerance. Only hull vertices come
            // back, so interior points are removed.
            var hullResult = ConvexHull.Create2D((IList<double[]>)pointList, 1e-10);
            var hullPoints = hullResult.Result;
            // The output has one row of x and y per hull vertex.
            var retMatrix = new DenseMatrix(hullPoints.Count, 2);
            for (int i = 0; i < hullPoints.Count; i++)
            {
                retMatrix.SetRow(i, new double[] { hullPoints[i].X, hullPoints[i].Y });
            }
            return retMatrix;
        }


        /// <summary>
        /// 基于RANSAC多项式拟合的过滤
        /// </summary>
        public static MathNet.Numerics.LinearAlgebra.Double.Matrix RansacSplineFilter(MathNet.Numerics.LinearAlgebra.Matrix<double> xy, int polynomialDegree = 7, double errorThreshold = 0.05)
        {
            var xVector = xy.Column(0);
            var yVector = xy.Column(1);
            List<double> radiusList = new List<double>();
            List<double> angleList = new List<double>();
            for (int i = 0; i < xVector.Count; i++)
            {
                var radius = Math.Sqrt(Math.Pow(xVector[i], 2) + Math.Pow(yVector[i], 2));
                // Points are converted to polar form about the origin, keeping radii between 1.5
                // and 10.
                if (radius > 1.5 && radius < 10)
                {
                    radiusList.Add(radius);
                    var angle = Math.Atan2(yVector[i], xVector[i]);
                    // Third-quadrant angles are moved up by 2π, so angles run from about −π/2 to
                    // 3π/2. The radius profile then stays continuous across the negative x axis.
                    if (yVector[i] < 0 && xVector[i] < 0)
                        angle += 2 * Math.PI;
                    angleList.Add(angle);
                }
            }
            // A polynomial of degree n needs n + 1 samples, so this is the minimum RANSAC sample
            // size.
            int minSampleCount = polynomialDegree + 1;
            double[] fitRadiusArray;
            double[] modelArray;
            double fitScore = AutoDetectBolt.RansacPolynomialFit(angleList.ToArray(), radiusList.ToArray(), out fitRadiusArray, out modelArray, polynomialDegree, minSampleCount, errorThreshold, 100000, 0.99);
            // While the fit score stays under 0.5, the fit is retried up to three more times. The
            // last attempt's results are kept even if its score is still low.
            for (int i = 0; i < 3; i++)
            {
                if (fitScore < 0.5)
                    fitScore = AutoDetectBolt.RansacPolynomialFit(angleList.ToArray(), radiusList.ToArray(), out fitRadiusArray, out modelArray, polynomialDegree, minSampleCount, errorThreshold, 100000, 0.99);
            }
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();
            for (int i = 0; i < angleList.Count; i++)
            {
                // fitRadiusArray is indexed in step with angleList. Fitted radii of 10 or more are
                // dropped, and the rest are turned back into x and y at their original angles.
                if (fitRadiusArray[i] < 10)
                {
                    xList.Add(fitRadiusArray[i] * Math.Cos(angleList[i]));
                    yList.Add(fitRadiusArray[i] * Math.Sin(angleList[i]));
                }
            }
            var retMatrix = new DenseMatrix(xList.Count, 2);
            retMatrix.SetColumn(0, xList.ToArray());
            retMatrix.SetColumn(1, yList.ToArray());
            return retMatrix;
        }



    }
}
