/*
 * Point clouds are held as MathNet matrices with one point per row, XYZ first and intensity or
 * other columns after. Accord KD-trees answer the nearest-point, k-nearest, radius and
 * farthest-point queries. Local PCA over each point's neighbours yields normals, which can also
 * drop points whose neighbourhood has no dominant direction. The 2D and 3D ICP loops match every
 * source row to its nearest target row, keep a subset chosen around the 80th-percentile distance,
 * solve a rigid R and t by SVD, move the source and compose a homogeneous matrix. Clip, Denoising
 * and DownSampleRandom shrink clouds, the Transformation helpers apply R and t while carrying
 * extra columns along, and the CSV writers export rows.
 */
using Accord.Collections;
using Accord.Math;
using Accord.Math.Decompositions;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Matrix = MathNet.Numerics.LinearAlgebra.Double.Matrix;

namespace Talrodex.Core
{
    /// <summary>
    /// 点云处理类，输入类型为Matrix<double>的XYZI信息（带剩余信息）
    /// </summary>
    public static class PointCloudProcess
    {
        /// <summary>
        /// 对点云坐标进行裁剪
        /// </summary>
        /// <param name="points">三元数据</param>
        /// <param name="x0">x坐标下限</param>
        /// <param name="x1">x坐标上限</param>
        /// <param name="y0">y坐标下限</param>
        /// <param name="y1">y坐标上限</param>
        /// <param name="z0">z坐标下限</param>
        /// <param name="z1">z坐标上限</param>
        /// <returns>剪裁后的数据，没有点时返回null</returns>
        public static Matrix Clip(Matrix points, double x0 = -6, double x1 = 6, double y0 = -2, double y1 = 6, double z0 = double.MinValue, double z1 = double.MaxValue)
        {
            // A row is kept only when x, y and z each lie strictly inside their open interval, so
            // a point on a bound is dropped. With the defaults, (6, 0, 0) fails x < 6, while (5.9,
            // -1.9, 100) passes because the z bounds are the extreme doubles. Every column of a
            // kept row is copied, so intensity or other trailing columns survive.
            List<double[]> pointsTemp = new List<double[]>();
            for (int i = 0; i < points.RowCount; i++)
            {
                if (points[i, 0] > x0 && points[i, 0] < x1 && points[i, 1] > y0 && points[i, 1] < y1 && points[i, 2] > z0 && points[i, 2] < z1)
                {
                    pointsTemp.Add(points.Row(i).ToArray());
                }
            }
            // An empty result comes back as null rather than an empty matrix, so callers such as
            // ObjectDetection must test for null.
            return pointsTemp.Count == 0 ? null : DenseMatrix.OfRows(pointsTemp);
        }

        /// <summary>
        /// 计算点云的法向量，只保留最大最小特征值比值大于eigenValuesTimes的点，删除离散点
        /// </summary>
        /// <param name="points">二维或三维坐标</param>
        /// <param name="neighbor">指定的邻居点个数</param>
        /// <param name="eigenValuesTimes">最大最小特征值比值，比如5</param>
        /// <param name="keptRows">given a list, it receives the index of each row that is kept</param>
        /// <returns>每一行为xy坐标和xy方向法向量</returns>
        public static Matrix ComputeNormalVectorAndDeleteScatteredPoint(Matrix points, int neighbor = 500,double eigenValuesTimes = 5, List<int> keptRows = null)
        {
            // The tree is built over every column of points, so neighbour distances use all the
            // columns the caller passes. The ICP methods pass only x and y.
            List<double[]> res = new List<double[]>();
            KDTree<double> tree = KDTree.FromData<double>(points.ToRowArrays());
            for (int i = 0; i < points.RowCount; i++)
            {
                double[] searchPoint = points.Row(i).ToArray();
                // The query point is itself in the tree, so it is returned among its own
                // neighbours at distance zero.
                var nearest = tree.Nearest(searchPoint, neighbor);

                List<double[]> neighborPoints = new List<double[]>();
                for (int j = 0; j < nearest.Count; j++)
                {
                    neighborPoints.Add(nearest[j].Node.Position);
                }

                // Centring the neighbours makes S = XᵀX their scatter matrix, the covariance
                // scaled by the neighbour count, whose eigenvectors are the principal spread
                // directions.
                Matrix X = DenseMatrix.OfRowArrays(neighborPoints);
                X = SubtractCenter(X, out Matrix center);

                Matrix<double> S = X.Transpose() * X;

                EigenvalueDecomposition eig = new EigenvalueDecomposition(S.ToArray());
                // Column 0 is used as the direction of least spread. For a neighbourhood lying
                // along a line in 2D, that direction is the normal.
                double[] minEigenVector = eig.Eigenvectors.GetColumn(0);
                double[] eigenValues = eig.RealEigenvalues;

                // A large ratio means the neighbourhood is elongated. With eigenvalues 10 and 1
                // the ratio is 10 > 5 and the point is kept; with 4 and 1 it is 4 and the point is
                // dropped as scattered. If the smallest eigenvalue is 0 and the largest is
                // positive, the ratio is infinity and the point is kept; if both are 0 it is NaN,
                // the comparison is false and the point is dropped.
                if (eigenValues.Max() / eigenValues.Min() > eigenValuesTimes)
                {
                    //确定法向量的方向，这里投影内积为负时，法向量需要取反
                    double innerProduct = 0;
                    // Only x and y enter the inner product, so the normal is turned to point away
                    // from the origin in the xy plane. For the point (2, 0), the normal (-1, 0)
                    // gives -2 and is flipped to (1, 0).
                    for (int j = 0; j < 2; j++)
                    {
                        innerProduct += minEigenVector[j] * searchPoint[j];
                    }
                    if (innerProduct < 0)
                    {
                        // The loop runs over the point's length, which equals the eigenvector's
                        // length, so every component is negated together.
                        for (int j = 0; j < searchPoint.Length; j++)
                        {
                            minEigenVector[j] = -minEigenVector[j];
                        }
                    }
                    // An output row is always four wide, x, y, nx, ny, whatever the input width.
                    // Any further columns of the input are not carried over.
                    res.Add(new double[] { searchPoint[0], searchPoint[1], minEigenVector[0], minEigenVector[1] });
                    // Indices are added in ascending input order, one per output row, so row k of
                    // the result belongs to input row keptRows[k]. AppendNormals relies on this
                    // pairing.
                    keptRows?.Add(i);
                }
            }
            return DenseMatrix.OfRowArrays(res);
        }

        /// <summary>
        /// 计算点云的法向量
        /// </summary>
        /// <param name="points">带XYZ三维</param>
        /// <param name="neighbor">指定的邻居点个数</param>
        /// <returns>每一行为XYZ法向量</returns>
        public static Matrix ComputeNormalVector(Matrix points,int neighbor = 500)
        {
            // The steps match ComputeNormalVectorAndDeleteScatteredPoint, but nothing is filtered
            // and only the normal is returned.
            List<double[]> res = new List<double[]>();
            KDTree<double> tree = KDTree.FromData<double>(points.ToRowArrays());
            for (int i = 0; i < points.RowCount; i++)
            {
                double[] searchPoint = points.Row(i).ToArray();
                var nearest = tree.Nearest(searchPoint, neighbor);

                List<double[]> neighborPoints = new List<double[]>();
                for (int j = 0; j < nearest.Count; j++)
                {
                    neighborPoints.Add(nearest[j].Node.Position);
                }

                Matrix X = DenseMatrix.OfRowArrays(neighborPoints);
                X = SubtractCenter(X, out Matrix center);

                Matrix<double> S = X.Transpose() * X;

                EigenvalueDecomposition eig = new EigenvalueDecomposition(S.ToArray());
                double[] minEigenVector = eig.Eigenvectors.GetColumn(0);
                
                //确定法向量的方向，这里投影内积为负时，法向量需要取反
                double innerProduct = 0;
                // Orientation again looks only at x and y. The z component is simply flipped along
                // with the others.
                for (int j = 0; j < 2; j++)
                {
                    innerProduct += minEigenVector[j] * searchPoint[j];
                }
                if (innerProduct < 0)
                {
                    for (int j = 0; j < searchPoint.Length; j++)
                    {
                        minEigenVector[j] = -minEigenVector[j];
                    }
                }
                // One row is added per input row, in input order, and it is the full eigenvector
                // (three values for XYZ input). ObjectDetection relies on this to append the
                // normals beside the points column-wise.
                res.Add(minEigenVector);
            }
            return DenseMatrix.OfRowArrays(res);
        }

        /// <summary>
        /// 估计最优刚性变换矩阵，使用svd方法
        /// 估计source到target的变换矩阵。
        /// R为旋转矩阵，t为平移列向量.
        /// </summary>
        /// <param name="source">基准点云</param>
        /// <param name="target">目标点云</param>
        /// <param name="R">source到target的旋转矩阵</param>
        /// <param name="t">source到target的平移向量</param>
        public static void ComputeTransfomationBySvd(Matrix source, Matrix target, out Matrix R, out Matrix t)
        {
            //计算两个点集的重心坐标重心坐标
            source = SubtractCenter(source, out Matrix sourceCenter);
            // Rows must correspond one-to-one: row i of source is paired with row i of target, and
            // both need the same column count d. After centring, H = sourceᵀ·target is the d×d
            // cross-covariance of the pairs.
            target = SubtractCenter(target, out Matrix targetCenter);
            Matrix<double> H = source.Transpose().Multiply(target);
            //对H奇异值分解
            var svd = H.Svd();
            //计算旋转矩阵
            // A reflection (determinant -1) is turned into the nearest rotation by flipping the
            // singular vector of the smallest singular value.
            var V = svd.VT.Transpose();
            // V·Uᵀ is the candidate rotation. A negative determinant means it contains a
            // reflection, which the column flip below removes.
            if (V.Multiply(svd.U.Transpose()).Determinant() < 0)
                V.SetColumn(V.ColumnCount - 1, -V.Column(V.ColumnCount - 1));
            // R maps centred source points written as column vectors onto target ones, R·s ≈ t.
            // The centres are d×1 columns, so t = targetCenter − R·sourceCenter is d×1. If target
            // equals source shifted by (1, 2, 3), H is symmetric, R comes out as the identity and
            // t as (1, 2, 3).
            R = (DenseMatrix)V.Multiply(svd.U.Transpose());
            //计算平移分量
            t = (DenseMatrix)(targetCenter - R.Multiply(sourceCenter));
        }

        /// <summary>
        /// 目标物提取与识别，辅助识别功能
        /// </summary>
        /// <param name="points">三维坐标</param>
        /// <param name="x0"></param>
        /// <param name="x1"></param>
        /// <param name="y0"></param>
        /// <param name="y1"></param>
        /// <param name="normalX0">法向量xy方向绝对值最小值（去除过滤绝对值）</param>
        /// <param name="normalX1">法向量xy方向绝对值最大值（去除过滤绝对值）</param>
        /// <returns></returns>
        public static Matrix ObjectDetection(Matrix points,double x0,double x1,double y0,double y1,double normalX0,double normalX1,bool normalXAbs = true)
        {
            // Only the x and y bounds are passed, so z is left unbounded.
            var clipped = Clip(points, x0, x1, y0, y1);
            if (clipped == null)
                return null;
            //为了方便索引，将法向量也加入points
            clipped = clipped.Append(ComputeNormalVector((Matrix)clipped.SubMatrix(0, clipped.RowCount, 0, 3), 500)) as DenseMatrix;
            List<double[]> list = new List<double[]>();
            for (int i = 0; i < clipped.RowCount; i++)
            {
                // ColumnCount − 3 is the normal's x component. With normalXAbs set, a value of
                // −0.95 becomes 0.95 and passes bounds of 0.9 and 1.0. Both bounds are strict.
                double normalXY = clipped[i, clipped.ColumnCount - 3];
                normalXY = normalXAbs ? Math.Abs(normalXY) : normalXY;
                if (normalXY < normalX1 && normalXY > normalX0)
                {
                    list.Add(clipped.Row(i).ToArray());
                }
            }
            if (list.Count == 0)
                return null;
            else
                return MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfRowArrays(list);
        }

        /// <summary>
        /// 传入三维或者二维，从而确定降噪方式
        /// </summary>
        /// <param name="points"></param>
        /// <param name="radius"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public static Matrix Denoising(Matrix points, double radius, int threshold,int dimension = 3)
        {
            // Only the first dimension columns take part in the radius search, so dimension = 2
            // ignores z.
            var points2 = points.SubMatrix(0, points.RowCount, 0, dimension).ToRowArrays();
            // Each point is counted against the same cloud, so every count includes the point
            // itself.
            var numbers = FindNeighborNumInRadius(points2, points2, radius);
            //筛选1：获取numbers备用的index
            var indexes = (from p in numbers.Select((n, i) => new { Item = n, Index = i }).Where(p => p.Item > threshold)
                           select p.Index).ToArray();
            if (indexes.Length == 0)
                return null;
            //筛选2：从原始点中获取对应的行
            points2 = points.ToRowArrays().GetRows(indexes);
            //筛选3：返回原始的点
            return MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfRows(points2.Rows(), points2.Columns(), points2);
        }

        /// <summary>
        /// 随机采样，暂时没测试
        /// </summary>
        /// <param name="points"></param>
        /// <param name="desiredNum"></param>
        /// <returns></returns>
        public static Matrix DownSampleRandom(Matrix points, int desiredNum)
        {
            // Indices are distinct and lie in 0 … RowCount − 1. desiredNum must not exceed
            // RowCount, or the copy inside GetRandomUnrepeatArray throws. The selected rows come
            // out in shuffled order.
            var indexes = GetRandomUnrepeatArray(0, points.RowCount - 1, desiredNum);
            //先全部转换为行数组，再构建矩阵
            var rows = points.ToRowArrays();
            var selectedRows = rows.GetRows(indexes);
            return MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfRows(selectedRows);
        }


        /// <summary>
        /// kdtree搜索最近点，这个暂时也没测试
        /// </summary>
        /// <param name="sourcePoints"></param>
        /// <param name="targetPoints"></param>
        /// <returns></returns>
        public static double[] FindNearestNeighborDistance(double[][] sourcePoints, double[][] targetPoints)
        {
            // Each source point gets the distance to its single nearest target point. The result
            // has one entry per source row.
            KDTree<double> tree = KDTree.FromData(targetPoints);
            double[] distanceResult = new double[Accord.Math.Matrix.Rows(sourcePoints)];
            for (int i = 0; i < Accord.Math.Matrix.Rows(sourcePoints); i++)
            {
                var nns = tree.Nearest(sourcePoints[i], 1);
                //nns还有许多属性，可以根据属性做筛选
                distanceResult[i] = nns[0].Distance;
            }
            return distanceResult;
        }

        /// <summary>
        /// 最近的某个邻居点，三维或者二维
        /// </summary>
        /// <param name="sourcePoints"></param>
        /// <param name="targetPoints"></param>
        /// <param name="neighborNum"></param>
        /// <returns></returns>
        public static double[,] FindNeighborDistance(double[][] sourcePoints, double[][] targetPoints, int neighborNum)
        {
            KDTree<double> tree = KDTree.FromData(targetPoints);
            // Row i holds the distances from source point i to its neighborNum nearest target
            // points. The target cloud must contain at least neighborNum points, because every
            // index j up to neighborNum is read.
            double[,] distanceResult = new double[Accord.Math.Matrix.Rows(sourcePoints), neighborNum];
            for (int i = 0; i < Accord.Math.Matrix.Rows(sourcePoints); i++)
            {
                var nns = tree.Nearest(sourcePoints[i], neighborNum);
                //nns还有许多属性，可以根据属性做筛选
                for (int j = 0; j < neighborNum; j++)
                    distanceResult[i, j] = nns[j].Distance;
            }
            return distanceResult;
        }

        /// <summary>
        /// 这个用的机会较少，返回的是所有点中最远点对的距离值
        /// </summary>
        /// <param name="points">xy值</param>
        /// <param name="farthestPoint">最远点的xy和起始点的xy</param>
        /// <returns></returns>
        public static double FindFarthestPoint(double[][] points, out double[] farthestPoint)
        {
            double max = double.MinValue;
            // The output array is laid out as the farthest point's x and y, then the x and y of
            // the point it was measured from. Only the first two coordinates are stored, even for
            // 3D input.
            farthestPoint = new double[4];//最远点的x,y,起始点的x,y
            KDTree<double> tree = KDTree.FromData(points);
            for (int j = 0; j < Accord.Math.Matrix.Rows(points); j++)
            {
                // Asking for as many neighbours as there are points returns the whole cloud for
                // every query. Maximum and Farthest are therefore the true farthest point, and the
                // outer loop finds the largest pairwise distance. Because this is n full searches,
                // the cost grows with the square of the point count.
                var nns = tree.Nearest(points[j], points.Length);//全搜索
                // max starts at double.MinValue, so the first point always sets it. An empty input
                // returns double.MinValue with an all-zero output array.
                if (nns.Maximum > max)
                {
                    max = nns.Maximum;
                    farthestPoint[0] = nns.Farthest.Position[0];
                    farthestPoint[1] = nns.Farthest.Position[1];
                    farthestPoint[2] = points.GetRow(j)[0];
                    farthestPoint[3] = points.GetRow(j)[1];
                }
            }
            return max;
        }

        /// <summary>
        /// 这个用的就比较多了，返回所有点的最远点距离
        /// </summary>
        /// <param name="points"></param>
        /// <param name="farthestPoint"></param>
        /// <returns></returns>
        public static double[] FindFarthestPoint(double[][] points, out double[,] farthestPoint)
        {
            // Unlike the overload above, the farthest distance is kept for every point. Row i of
            // farthestPoint follows the same four-value layout, with its last two values being
            // point i's own x and y.
            double[] maxArray = new double[points.Length];
            farthestPoint = new double[points.Length, 4];//最远点的x,y,起始点的x,y
            KDTree<double> tree = KDTree.FromData(points);
            for (int i = 0; i < Accord.Math.Matrix.Rows(points); i++)
            {
                // A full search per point costs as much as in the overload above.
                var nns = tree.Nearest(points[i], points.Length);//全搜索
                maxArray[i] = nns.Maximum;
                farthestPoint[i, 0] = nns.Farthest.Position[0];
                farthestPoint[i, 1] = nns.Farthest.Position[1];
                farthestPoint[i, 2] = points.GetRow(i)[0];
                farthestPoint[i, 3] = points.GetRow(i)[1];
            }
            return maxArray;
        }

        /// <summary>
        /// icp中kdtree搜索最近点，然后计算两个cloud的距离，保存为距离均值
        /// </summary>
        /// <param name="sourcePoints"></param>
        /// <param name="targetPoints"></param>
        /// <returns>返回距离数组</returns>
        public static double[] FindNearestNeighborDistanceParallel(Matrix sourcePoints, Matrix targetPoints,out double[] intensityDistance)
        {
            // XYZ is scaled by 10000 and rounded, so coordinates become whole numbers of 1/10000
            // of the input unit; 1.23456 becomes 12345.6 and then 12346. Intensity, in column 3,
            // is divided by 1000, so in the tree distance a difference of 100 intensity units adds
            // only 0.1, the same as 0.00001 of input XYZ.
            var sourceXYZ = sourcePoints.SubMatrix(0, sourcePoints.RowCount, 0, 3);
            //乘以10000并取整，为了方便搜索
            sourceXYZ = sourceXYZ * 10000;
            sourceXYZ = sourceXYZ.PointwiseRound() as DenseMatrix;
            var sourceIntensity = sourcePoints.SubMatrix(0, sourcePoints.RowCount, 3, 1);
            //除以1000
            sourceIntensity = (sourceIntensity / 1000) as DenseMatrix;
            // The matrix keeps the input's column count. Only columns 0 to 3 are filled, so at
            // least four columns are needed and any columns after the fourth stay zero.
            DenseMatrix sourceXYZI = DenseMatrix.Create(sourcePoints.RowCount, sourcePoints.ColumnCount, 0);
            sourceXYZI.SetSubMatrix(0, 0, sourceXYZ);
            sourceXYZI.SetSubMatrix(0, 3, sourceIntensity);
            var targetXYZ = targetPoints.SubMatrix(0, targetPoints.RowCount, 0, 3);
            targetXYZ = targetXYZ * 10000;
            targetXYZ = targetXYZ.PointwiseRound() as DenseMatrix;
            var targetIntensity = targetPoints.SubMatrix(0, targetPoints.RowCount, 3, 1);
            targetIntensity = (targetIntensity / 1000) as DenseMatrix;
            DenseMatrix targetXYZI = DenseMatrix.Create(targetPoints.RowCount, targetPoints.ColumnCount, 0);
            targetXYZI.SetSubMatrix(0, 0, targetXYZ);
            targetXYZI.SetSubMatrix(0, 3, targetIntensity);

            //将matrix数组转为双精度数组
            var sourceXYZIArray = sourceXYZI.ToRowArrays();
            // The tree holds the scaled XYZ and intensity together, so the nearest neighbour is
            // chosen by a combined distance that is dominated by position.
            var tree = KDTree.FromData<double>(targetXYZI.ToRowArrays());
            // Each entry becomes the floor of the scaled distance divided by 10000, which is the
            // input-unit distance truncated to steps of 0.0001. A scaled distance of 153.7 gives
            // 0.0153. Intensity also contributes to this distance.
            double[] distanceResult = new double[sourcePoints.RowCount];
            // Each parallel iteration writes only its own index i, and the tree and source arrays
            // are only read, so the shared arrays need no lock.
            double[] intensityDistanceTmp = new double[sourcePoints.RowCount];

            //多线程并行
            Parallel.For(0, sourcePoints.RowCount,
                i =>
                {
                    //经过包装的点，带距离
                    var nn = tree.Nearest(sourceXYZIArray[i], 1)[0];
                    //这个floor(Distance)可以，因为间隔比较大
                    distanceResult[i] = Math.Floor(nn.Distance) / 10000;
                    // Scaling by 1000 undoes the earlier division, giving the intensity gap in
                    // input units. Stored values of 0.05 and 0.02 give 30.
                    intensityDistanceTmp[i] = Math.Abs(sourceXYZIArray[i][3] - nn.Node.Position[3])*1000;
                }
            );
            // An out parameter cannot be used inside a lambda, so the values are gathered in a
            // local array and assigned here.
            intensityDistance = intensityDistanceTmp;
            return distanceResult;
        }

        /// <summary>
        /// icp中kdtree搜索最近点，然后计算两个cloud的距离，保存为距离均值
        /// </summary>
        /// <param name="sourcePoints"></param>
        /// <param name="targetPoints"></param>
        /// <returns>返回距离数组</returns>
        public static double[] FindNearestNeighborDistance(Matrix sourcePoints, Matrix targetPoints, out double[] intensityDistance)
        {
            // The scaling and tree are the same as in FindNearestNeighborDistanceParallel, with a
            // plain loop instead, so both return the same values.
            var sourceXYZ = sourcePoints.SubMatrix(0, sourcePoints.RowCount, 0, 3);
            //乘以10000并取整，为了方便搜索
            sourceXYZ = sourceXYZ * 10000;
            sourceXYZ = sourceXYZ.PointwiseRound() as DenseMatrix;
            var sourceIntensity = sourcePoints.SubMatrix(0, sourcePoints.RowCount, 3, 1);
            //除以1000
            sourceIntensity = (sourceIntensity / 1000) as DenseMatrix;
            DenseMatrix sourceXYZI = DenseMatrix.Create(sourcePoints.RowCount, sourcePoints.ColumnCount, 0);
            sourceXYZI.SetSubMatrix(0, 0, sourceXYZ);
            sourceXYZI.SetSubMatrix(0, 3, sourceIntensity);
            var targetXYZ = targetPoints.SubMatrix(0, targetPoints.RowCount, 0, 3);
            targetXYZ = targetXYZ * 10000;
            targetXYZ = targetXYZ.PointwiseRound() as DenseMatrix;
            var targetIntensity = targetPoints.SubMatrix(0, targetPoints.RowCount, 3, 1);
            targetIntensity = (targetIntensity / 1000) as DenseMatrix;
            DenseMatrix targetXYZI = DenseMatrix.Create(targetPoints.RowCount, targetPoints.ColumnCount, 0);
            targetXYZI.SetSubMatrix(0, 0, targetXYZ);
            targetXYZI.SetSubMatrix(0, 3, targetIntensity);

            //将matrix数组转为双精度数组
            var sourceXYZIArray = sourceXYZI.ToRowArrays();
            // A plain loop may write the out parameter directly, so no temporary array is needed
            // here.
            intensityDistance = new double[sourcePoints.RowCount];
            var tree = KDTree.FromData<double>(targetXYZI.ToRowArrays());
            double[] distanceResult = new double[sourcePoints.RowCount];
            for (int i = 0; i < sourcePoints.RowCount; i++)
            {
                var nn = tree.Nearest(sourceXYZIArray[i], 1)[0];
                //这个floor(Distance)可以，因为间隔比较大
                distanceResult[i] = Math.Floor(nn.Distance)/ 10000;
                // This is the intensity gap in input units, as in the parallel version.
                intensityDistance[i] = Math.Abs(sourceXYZIArray[i][3] - nn.Node.Position[3]) * 1000;
            }
            return distanceResult;
        }

        /// <summary>
        /// kdtree搜索最近点，半径内的点个数，这个方法比较重要
        /// </summary>
        /// <param name="sourcePoints">xy或xyz</param>
        /// <param name="targetPoints">xy或xyz</param>
        /// <returns>都是大于1的值，因为1为自身</returns>
        public static int[] FindNeighborNumInRadius(double[][] sourcePoints, double[][] targetPoints, double radius)
        {
            // The radius argument is a double, so Nearest returns every target point within that
            // distance rather than a fixed count. Each source row gets its own count against the
            // target cloud.
            KDTree<double> tree = KDTree.FromData(targetPoints);
            int[] numResult = new int[Accord.Math.Matrix.Rows(sourcePoints)];

            for (int i = 0; i < Accord.Math.Matrix.Rows(sourcePoints); i++)
            {
                var nns = tree.Nearest(sourcePoints[i], radius);

                numResult[i] = (nns.Count);
            }
            return numResult;
        }

        /// <summary>
        /// 生成一串不重复的int数组，用随机字节对所有值排序打乱，然后从中取出count个不重复的值
        /// </summary>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <param name="count">需要的数量</param>
        /// <returns></returns>
        public static int[] GetRandomUnrepeatArray(int minValue, int maxValue, int count)
        {
            // A new Random is created on every call.
            System.Random rd = new System.Random();
            // range covers both ends. With minValue 0 and maxValue 4, range is 5 and the
            // candidates are 0 … 4.
            int range = maxValue - minValue + 1;

            // Each candidate value receives one random byte as a sort key.
            byte[] byteKeys = new byte[range];
            int[] keys = new int[range];//key数组键
            rd.NextBytes(byteKeys);//生成一个不确定的byte数组

            //更新key数组
            for (int i = 0; i < range; i++)
                keys[i] = i + minValue;

            //对byte数组和key数组进行排序操作
            System.Array.Sort(byteKeys, keys);
            //获取前面count个排序后的key值
            int[] result = new int[count];
            // After sorting by the random bytes, the candidates are in shuffled order and the
            // first count are returned, so the results are distinct. count greater than range
            // makes this copy throw.
            System.Array.Copy(keys, result, count);
            return result;
        }

        /// <summary>
        /// 3D旋转矩阵生成齐次矩阵
        /// </summary>
        /// <param name="R"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Matrix GetTransformationFrom3DRt(Matrix R, Matrix t)
        {
            // The new matrix starts as all zeros. After the writes below it is [R t; 0 0 0 1],
            // with t copied as a 3×1 column.
            DenseMatrix T = new DenseMatrix(4, 4);
            T.SetSubMatrix(0, 0, R);
            T.SetSubMatrix(0, 3, 3, 1, t);
            T[3, 3] = 1;
            return T;
        }

        /// <summary>
        /// 2D旋转矩阵生成齐次矩阵
        /// </summary>
        /// <param name="R"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Matrix GetTransformationFrom2DRt(Matrix R, Matrix t)
        {
            // This is the 2D counterpart of the method above, [R t; 0 0 1] with t as a 2×1 column.
            DenseMatrix T = new DenseMatrix(3, 3);
            T.SetSubMatrix(0, 0, R);
            T.SetSubMatrix(0, 2, 2, 1, t);
            T[2, 2] = 1;
            return T;
        }

        /// <summary>
        /// 整个icp用于配准点云的方法，对点云进行刚性变换，返回累计的齐次变换矩阵
        /// </summary>
        /// <param name="sourcePoints"></param>
        /// <param name="targetPoints"></param>
        /// <param name="maxIterations">最大迭代次数，一般10次以上</param>
        /// <param name="errorThreshold">误差阈值</param>
        /// <param name="errorDescendThreshold">相邻两次误差差值阈值，收敛过慢</param>
        /// <param name="matchPercent">匹配率</param>
        /// <param name="downSampleNum">降采样的点数量</param>
        /// <param name="denoiseRadius">降噪的搜索半径</param>
        /// <param name="denoiseThreshold">降噪最少有多少邻居点</param>
        /// <returns></returns>
        public static Matrix IcpRegistration3D(Matrix sourcePoints, Matrix targetPoints, int maxIterations = 30, double errorThreshold = 0.001, double errorDescendThreshold = 0.00001, double matchPercent = 0.9, int downSampleNum = 300000, double denoiseRadius = 0.1, int denoiseThreshold = 800)
        {
            //避免修改原始值
            Matrix source = (Matrix)sourcePoints.Clone();
            // Cloning keeps the caller's matrices untouched, since source is replaced on every
            // pass.
            Matrix target = (Matrix)targetPoints.Clone();

            //法向量作为两个点矩阵的后缀
            // Only the XYZ of the rows whose normals pass the eigenvalue test are kept, so every
            // row of source and target is XYZ and x, y, nx, ny, 7 wide.
            Matrix AppendNormals(Matrix points)
            {
                // keptRows receives the input indices of the points that survive the eigenvalue
                // test, so each kept XYZ can be paired with its normal row.
                List<int> keptRows = new List<int>();
                Matrix normals = ComputeNormalVectorAndDeleteScatteredPoint((Matrix)points.SubMatrix(0, points.RowCount, 0, 2)
                    , 500, eigenValuesTimes: 5, keptRows: keptRows);
                // Only the first three columns of each kept input row are taken. When source is
                // already seven wide, its old x, y, nx, ny are therefore dropped before new ones
                // are appended.
                return DenseMatrix.OfRowVectors(keptRows.Select(row => points.Row(row, 0, 3))).Append(normals) as DenseMatrix;
            }
            // Both clouds lose their scattered points here. The target is processed once; the
            // source is processed again each pass because its positions change.
            source = AppendNormals(source);
            target = AppendNormals(target);

            Console.WriteLine(source.RowCount);
            Console.WriteLine(target.RowCount);

            // The tree holds all seven target columns, and query rows have the same layout.
            // Matching distance therefore mixes position, with x and y counted twice, and the
            // difference between normals.
            var tree = KDTree.FromData<double>(target.ToRowArrays());

            // Starting at MaxValue makes the first pass's change-in-error test pass.
            double preError = double.MaxValue;
            int iteration = 0;

            //初始化是对角换换矩阵
            Matrix Tall = new DiagonalMatrix(4, 4, 1);//创建对角阵

            // Each pass refreshes the source normals, matches rows, selects pairs, solves R and t,
            // composes them into Tall and moves the source. The loop goes on while iteration ≤
            // maxIterations, the subset error stays at or above errorThreshold and the error still
            // changes by at least errorDescendThreshold. The count is checked after the move, so
            // with maxIterations = 30 the 31st pass is the first that must stop.
            while (true)
            {
                iteration++;

                if (iteration != 1)
                {
                    // Transformation3D moves only the first three columns, so the appended normals
                    // are stale after a pass. Recomputing them from the moved XYZ keeps the
                    // normals in step with the points.
                    source = AppendNormals(source);
                }
                double[] distance = new double[source.RowCount];
                double[][] nearTargetPoint = new double[source.RowCount][];
                for (int i = 0; i < source.RowCount; i++)
                {
                    // The query uses the whole seven-wide source row, matching the layout of the
                    // tree.
                    var nn = tree.Nearest(source.Row(i).ToArray(), 1)[0];
                    nearTargetPoint[i] = nn.Node.Position;
                    distance[i] = nn.Distance;//源点与目标点云的最近距离
                }
                // This is the RMS distance over all matches. Distances 0.03 and 0.04 give
                // √((0.0009 + 0.0016) / 2) ≈ 0.0354.
                var curError = Math.Sqrt(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(distance, 2)) / source.RowCount);
                Console.WriteLine($"all matches error:{curError}");

                List<double> inputDistance = new List<double>();
                List<double[]> inputSourcePoint = new List<double[]>();
                List<double[]> inputTargetPoint = new List<double[]>();
                // The RMS value picks the pair selection. Below 0.05, only matches above the
                // 80th-percentile distance but under 0.2 are used. Otherwise, only matches below
                // the 80th percentile are used.
                if(curError < 0.05)//如果误差较小，则只对其误差较大的值进行转换，小的就不转换了（可能会比较乱）
                {
                    Console.WriteLine("说明已经匹配的较好，且没有人，这时只对差异大的匹配，因为差异小的表现不出差异了");
                    //这种情况比较严格，不超过0.2就没事了
                    var percentileNum = Percentile(distance, 0.8);
                    for (int i = 0; i < distance.Length; i++)
                    {
                        if (distance[i] > percentileNum && distance[i] < 0.2)
                        {
                            inputDistance.Add(distance[i]);
                            inputSourcePoint.Add(source.Row(i).ToArray());
                            inputTargetPoint.Add(nearTargetPoint[i]);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("说明整体偏差较大，可能是两次不在同一轨道，所以还是对所有点匹配");
                    //这种情况不严格，对最近些的80%的点匹配，来分析整体配准误差，因为后续还是要迭代的
                    var percentileNum = Percentile(distance, 0.8);
                    for (int i = 0; i < distance.Length; i++)
                    {
                        if (distance[i] < percentileNum)
                        {
                            inputDistance.Add(distance[i]);
                            inputSourcePoint.Add(source.Row(i).ToArray());
                            inputTargetPoint.Add(nearTargetPoint[i]);
                        }
                    }
                }

                // Row i of subSource and row i of subTarget form a matched pair, which the SVD
                // solve requires.
                DenseMatrix subSource = DenseMatrix.OfRows(inputSourcePoint);
                DenseMatrix subTarget = DenseMatrix.OfRows(inputTargetPoint);

                // innerError is the RMS over the selected pairs only. The stop test uses it, not
                // curError.
                var innerError = Math.Sqrt(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(inputDistance.ToArray(), 2)) / subTarget.RowCount);
                Console.WriteLine($"iteration:{iteration},error:{innerError}");
                //求取该次迭代的R，T矩阵
                ComputeTransfomationBySvd((Matrix)subSource.SubMatrix(0, subSource.RowCount, 0, 3), (Matrix)subTarget.SubMatrix(0, subTarget.RowCount, 0, 3),
                    out Matrix R, out Matrix t);
                //计算转换后的R，T
                Matrix TT = GetTransformationFrom3DRt(R, t);
                // Left-multiplying applies the new step after all earlier ones, so Tall maps the
                // original source to its current position. A shift by (1, 0, 0) followed by one by
                // (0, 2, 0) gives a translation of (1, 2, 0).
                Tall = TT.Multiply(Tall) as Matrix;
                //使用该次迭代的R，T更新原始数据
                source = Transformation3D(source, TT);
                //超过最大迭代次数、误差小于阈值或者相邻两次误差之差小于阈值时停止迭代
                if (iteration <= maxIterations && innerError >= errorThreshold && Math.Abs(preError - innerError) >= errorDescendThreshold)
                    preError = innerError;
                else
                    break;
            }
            // The result is a 4×4 homogeneous matrix. Transformation3D(points, Tall) applies it to
            // the original cloud.
            return Tall;
        }

        /// <summary>
        /// The target tree is built and a nearest search is run for each source row, while
        /// wall-clock time is timed from before the tree build. The method returns false once more
        /// than secondMax seconds have passed, and true when every row finishes.
        /// </summary>
        public static bool IsComputable(Matrix sourcePoints, Matrix targetPoints,  double secondMax = 20)
        {
            //无法计算的情况，第一个缺乏同类物体xy，第二个kdtree计算速度太慢（两种情况，均不合法当前迭代）
            var d1 = DateTime.Now;
            var d2 = DateTime.Now;
            var tree = KDTree.FromData<double>(targetPoints.ToRowArrays());
            double[] distance = new double[sourcePoints.RowCount];
            for (int i = 0; i < sourcePoints.RowCount; i++)
            {
                var nn = tree.Nearest(sourcePoints.Row(i).ToArray(), 1)[0];
                distance[i] = nn.Distance;
                // Time is checked only at rows 0, 1000, 2000 and so on. Rows after the last check
                // can push the total past secondMax while the method still returns true.
                if(i%1000 == 0)
                {
                    d2 = DateTime.Now;
                    //这个时间可以反映一个参考时间，如果超过secondMax秒还没算完，那么方法不合法
                    if ((d2-d1).TotalSeconds > secondMax)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 整个icp用于配准二维点云的方法，对点云进行刚性变换，返回累计的齐次变换矩阵
        /// </summary>
        /// <param name="sourcePoints"></param>
        /// <param name="targetPoints"></param>
        /// <param name="maxIterations">最大迭代次数，一般10次以上</param>
        /// <param name="errorThreshold">误差阈值</param>
        /// <param name="errorDescendThreshold">相邻两次误差差值阈值，收敛过慢</param>
        /// <param name="matchPercent">匹配率</param>
        /// <param name="downSampleNum">降采样的点数量</param>
        /// <param name="denoiseRadius">降噪的搜索半径</param>
        /// <param name="denoiseThreshold">降噪最少有多少邻居点</param>
        /// <param name="usingNormal">是否使用法向量</param>
        /// <returns></returns>
        public static Matrix IcpRegistration2D(Matrix sourcePoints, Matrix targetPoints, bool usingNormal = true, int maxIterations = 20,
            double errorThreshold = 0.001, double errorDescendThreshold = 0.00001, double matchPercent = 0.9,
            int downSampleNum = 300000, double denoiseRadius = 0.1, int denoiseThreshold = 800)
        {
            //避免修改原始值
            Matrix source = (Matrix)sourcePoints.Clone();
            // Cloning keeps the caller's matrices untouched.
            Matrix target = (Matrix)targetPoints.Clone();

            // With usingNormal, both clouds become four-wide x, y, nx, ny rows, scattered points
            // are removed and any other columns are lost. Without it, every input column takes
            // part in the tree distance.
            if (usingNormal)
            {
                source = ComputeNormalVectorAndDeleteScatteredPoint((Matrix)source.SubMatrix(0, source.RowCount, 0, 2)
                    , 500, eigenValuesTimes: 5);
                target = ComputeNormalVectorAndDeleteScatteredPoint((Matrix)target.SubMatrix(0, target.RowCount, 0, 2)
                    , 500, eigenValuesTimes: 5);
            }

            // Matching distance uses all target columns, including the normals when they are
            // present.
            var tree = KDTree.FromData<double>(target.ToRowArrays());

            double preError = double.MaxValue;
            int iteration = 0;

            //初始化是对角换换矩阵
            Matrix Tall = new DiagonalMatrix(3, 3, 1);//创建对角阵

            while (true)
            {
                iteration++;

                // Transformation2D moves only x and y, so the normals are recomputed from the
                // moved positions on every pass after the first.
                if (usingNormal && iteration != 1)
                {
                    source = ComputeNormalVectorAndDeleteScatteredPoint((Matrix)source.SubMatrix(0, source.RowCount, 0, 2)
                        , 500, eigenValuesTimes: 5);
                }
                double[] distance = new double[source.RowCount];
                double[][] nearTargetPoint = new double[source.RowCount][];
                for (int i = 0; i < source.RowCount; i++)
                {
                    var nn = tree.Nearest(source.Row(i).ToArray(), 1)[0];
                    nearTargetPoint[i] = nn.Node.Position;
                    distance[i] = nn.Distance;//源点与目标点云的最近距离
                }
                var curError = Math.Sqrt(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(distance, 2)) / source.RowCount);
                Console.WriteLine($"迭代次数：{iteration}/{maxIterations}，误差：{curError}");

                List<double> inputDistance = new List<double>();
                List<double[]> inputSourcePoint = new List<double[]>();
                List<double[]> inputTargetPoint = new List<double[]>();
                // The pair selection is the same as in IcpRegistration3D: above the 80th
                // percentile and under 0.2 when the RMS is below 0.05, otherwise below the 80th
                // percentile.
                if (curError < 0.05)//如果误差较小，则只对其误差较大的值进行转换，小的就不转换了（可能会比较乱）
                {
                    //这种情况比较严格，不超过0.2就没事了
                    var percentileNum = Percentile(distance, 0.8);
                    for (int i = 0; i < distance.Length; i++)
                    {
                        if (distance[i] > percentileNum && distance[i] < 0.2)
                        {
                            inputDistance.Add(distance[i]);
                            inputSourcePoint.Add(source.Row(i).ToArray());
                            inputTargetPoint.Add(nearTargetPoint[i]);
                        }
                    }
                }
                else
                {
                    //这种情况不严格，对最近些的80%的点匹配，来分析整体配准误差，因为后续还是要迭代的
                    var percentileNum = Percentile(distance, 0.8);
                    for (int i = 0; i < distance.Length; i++)
                    {
                        if (distance[i] < percentileNum)
                        {
                            inputDistance.Add(distance[i]);
                            inputSourcePoint.Add(source.Row(i).ToArray());
                            inputTargetPoint.Add(nearTargetPoint[i]);
                        }
                    }
                }

                // Paired rows share an index, and only their first two columns reach the SVD
                // solve.
                DenseMatrix subSource = DenseMatrix.OfRows(inputSourcePoint);
                DenseMatrix subTarget = DenseMatrix.OfRows(inputTargetPoint);

                var innerError = Math.Sqrt(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(inputDistance.ToArray(), 2)) / subTarget.RowCount);

                //求取该次迭代的R，T矩阵
                ComputeTransfomationBySvd((Matrix)subSource.SubMatrix(0, subSource.RowCount, 0, 2), (Matrix)subTarget.SubMatrix(0, subTarget.RowCount, 0, 2),
                    out Matrix R, out Matrix t);
                //计算转换后的R，T
                Matrix TT = GetTransformationFrom2DRt(R, t);
                // Composition order matches the 3D loop, using 3×3 homogeneous matrices.
                Tall = TT.Multiply(Tall) as Matrix;
                //使用该次迭代的R，T更新原始数据
                source = Transformation2D(source, TT);
                //超过最大迭代次数、误差小于阈值或者相邻两次误差之差小于阈值时停止迭代
                if (iteration <= maxIterations && innerError >= errorThreshold && Math.Abs(preError - innerError) >= errorDescendThreshold)
                    preError = innerError;
                else
                    break;
            }
            // Transformation2D(points, Tall) applies the result to the original cloud.
            return Tall;
        }

        /// <summary>
        /// 对R,t组成的齐次变换矩阵求逆，结果写回R和t
        /// </summary>
        /// <param name="R">3D旋转矩阵</param>
        /// <param name="t"></param>
        public static void Inverse(ref Matrix R,ref Matrix t)
        {
            // The method works only for 3D, since it builds the 4×4 [R t; 0 0 0 1] and inverts it
            // in general form.
            DenseMatrix T = new DenseMatrix(4, 4);
            T.SetSubMatrix(0, 0, R);
            T.SetSubMatrix(0, 3, 3, 1, t);
            T[3, 3] = 1;
            T = T.Inverse() as DenseMatrix;
            R = T.SubMatrix(0, 3, 0, 3) as DenseMatrix;
            t = T.SubMatrix(0, 3, 3, 1) as DenseMatrix;
        }

        /// <summary>
        /// 获取Percentile返回值
        /// </summary>
        /// <param name="vector">距离数组</param>
        /// <param name="percent">百分位</param>
        /// <returns></returns>
        public static double Percentile(double[] vector, double percent)
        {
            // Sorting a clone leaves the caller's distance array in its original order.
            double[] sorted = (double[])vector.Clone();
            sorted.Sort();
            // The index is Length × percent rounded by Convert.ToInt32, which rounds halves to
            // even. Ten values at 0.8 give index 8. The rounded index must stay below Length; at
            // 0.8 this holds for three or more values.
            return sorted[Convert.ToInt32(sorted.Length * percent)];//正序排列后取vector.Length*percent处的值
        }

        /// <summary>
        /// 对矩阵每一列减去该列的均值，返回矩阵和均值向量
        /// </summary>
        /// <param name="points">原始矩阵</param>
        /// <param name="center">输出均值向量</param>
        /// <returns></returns>
        public static Matrix SubtractCenter(Matrix points, out Matrix center)
        {
            // Column sums divided by the row count give the column means. center is returned as a
            // d×1 column so ComputeTransfomationBySvd can multiply it by R. Rows (0, 0) and (2, 4)
            // give a mean of (1, 2) and centred rows (−1, −2) and (1, 2).
            var mean = points.ColumnSums();
            mean /= points.RowCount;
            center = (Matrix)mean.ToColumnMatrix();
            DenseMatrix subtract = new DenseMatrix(points.RowCount, points.ColumnCount);
            for (int i = 0; i < points.ColumnCount; i++)
            {
                subtract.SetColumn(i, points.Column(i) - mean[i]);
            }
            return subtract;
        }

        /// <summary>
        /// 矩阵刚性变换,T3维，points->(x,y,z)的多行矩阵
        /// </summary>
        /// <param name="points"></param>
        /// <param name="R"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Matrix Transformation3D(Matrix points, Matrix R, Matrix t)
        {
            // With points as rows, p·Rᵀ + tᵀ equals R·p + t for column vectors, the convention
            // ComputeTransfomationBySvd produces. t is read as t[i, 0], so it must be a 3×1
            // column.
            Matrix newPoints = (Matrix)points.SubMatrix(0, points.RowCount, 0, 3).Multiply(R.Transpose());
            for (int i = 0; i < 3; i++)
                newPoints.SetColumn(i, newPoints.Column(i).Add(t[i, 0]));
            // Columns after XYZ, such as normals or intensity, are appended unchanged and are not
            // rotated.
            if (points.ColumnCount > 3)
            {
                newPoints = newPoints.Append(points.SubMatrix(0, points.RowCount, 3, points.ColumnCount - 3)) as DenseMatrix;
            }
            return newPoints;
        }

        /// <summary>
        /// 矩阵刚性变换,T2维，points->(x,y)的多行矩阵
        /// </summary>
        /// <param name="points"></param>
        /// <param name="R"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Matrix Transformation2D(Matrix points, Matrix R, Matrix t)
        {
            // This follows the same row convention as Transformation3D, using x and y only and a
            // 2×1 t.
            Matrix newPoints = (Matrix)points.SubMatrix(0, points.RowCount, 0, 2).Multiply(R.Transpose());
            for (int i = 0; i < 2; i++)
                newPoints.SetColumn(i, newPoints.Column(i).Add(t[i, 0]));
            // Columns after x and y are appended unchanged, so stored normals are not rotated.
            if (points.ColumnCount > 2)
            {
                newPoints = newPoints.Append(points.SubMatrix(0, points.RowCount, 2, points.ColumnCount - 2)) as DenseMatrix;
            }
            return newPoints;
        }

        /// <summary>
        /// 矩阵刚性变换,T3维，points->(x,y,z)的多行矩阵
        /// </summary>
        /// <param name="points"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public static Matrix Transformation3D(Matrix points, Matrix T)
        {
            // The top-left 3×3 block is read as the rotation and the top-right column as the
            // translation. The bottom row is ignored, so this fits matrices from
            // GetTransformationFrom3DRt or the ICP result.
            Matrix R = (Matrix)T.SubMatrix(0, 3, 0, 3);
            Matrix t = (Matrix)T.SubMatrix(0, 3, 3, 1);
            return Transformation3D(points, R, t);
        }

        /// <summary>
        /// 矩阵刚性变换,T2维，points->(x,y)的多行矩阵
        /// </summary>
        /// <param name="points"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        public static Matrix Transformation2D(Matrix points, Matrix T)
        {
            // The 2D split mirrors the 3D one: the top-left 2×2 block and the third column's first
            // two entries.
            Matrix R = (Matrix)T.SubMatrix(0, 2, 0, 2);
            Matrix t = (Matrix)T.SubMatrix(0, 2, 2, 1);
            return Transformation2D(points, R, t);
        }

        /// <summary>
        /// csv文件写诺写入
        /// </summary>
        /// <param name="matrix">多行矩阵，每行都是特征</param>
        /// <param name="outputPath">输出的csv路径</param>
        /// <returns></returns>
        public static void WritePointsAsCsv(Matrix matrix, string outputPath)
        {
            using FileStream fs = new FileStream(outputPath, FileMode.Create);
            using StreamWriter str = new StreamWriter(fs);

            // Each matrix row becomes one comma-separated line holding every column.
            // FileMode.Create replaces an existing file.
            for (int j = 0; j < matrix.RowCount; j++)
            {
                // Values are written in the invariant number format, so a decimal comma never
                // clashes with the separator.
                str.WriteLine(string.Join(",", matrix.Row(j).Select(value => value.ToString(CultureInfo.InvariantCulture))));
            }
            str.Flush();
            str.Close();
            fs.Close();
        }

        /// <summary>
        /// csv文件写诺写入，每行为xyz坐标和rgb颜色
        /// </summary>
        /// <param name="matrix">多行矩阵，每行都是特征</param>
        /// <param name="outputPath">输出的csv路径</param>
        /// <returns></returns>
        public static void WritePointsAsCsv(Matrix matrix, string outputPath, int r, int g, int b)
        {
            using FileStream fs = new FileStream(outputPath, FileMode.Create);
            using StreamWriter str = new StreamWriter(fs);
            for (int j = 0; j < matrix.RowCount; j++)
            {
                // Only the first three columns are written, followed by the same r, g and b on
                // every line. The matrix needs at least three columns, and
                // FormattableString.Invariant keeps the decimal point culture-independent.
                str.WriteLine(FormattableString.Invariant($"{matrix[j,0]},{matrix[j,1]},{matrix[j,2]},{r},{g},{b}"));
            }
            str.Flush();
            str.Close();
            fs.Close();
        }
    }
}
