/*
 * Holds one laser scan cross-section as a two-column matrix of planar coordinates with per-point
 * intensity, and derives views and measurements from it. ZipCoord2D thins the points by even index
 * stepping, and GetCoord cuts out an index range that may wrap through the unscanned sector, using
 * the virtual index bounds. The two half-width methods search height bands on each side of the
 * track centre. ApplyCoordTransform passes every point through an initial transform and then a
 * pose transform into CoordXYZ. ApplyTargetCoordTransform does the same for one point, using a
 * pose interpolated at GPSTime plus a control-point correction; GPSTime is not set by the
 * constructor, so callers assign it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;

namespace Talrodex.Core
{
    /// <summary>
    ///	 每一行数据对应一个垂直于轨道方向的激光雷达扫描截面。每次扫描1*N个数据，每行数据开始结束时间内轨道前进的距离定义为mileage 
    /// </summary>
    public class Slice
    {
        #region 属性

        /// <summary>
        /// 切片扫描所在的GPS时间
        /// </summary>
        public DateTime GPSTime { get; set; }

        /// <summary>
        /// 切片点云值
        /// </summary>
        public byte[] Intensity { get; private set; }

        /// <summary>
        /// 切片点云分类值
        /// </summary>
        public byte[] Classification { get; private set; }

        /// <summary>
        /// 该切片点云的伪彩色
        /// </summary>
        public Vector<double> PseudoColor { get; set; }

        /// <summary>
        /// 扫描视野角度范围
        /// </summary>
        public double ScanAngle { get; }

        /// <summary>
        /// 扫描起始角度
        /// </summary>
        public double StartAngle => -0.5 * ScanAngle;

        /// <summary>
        /// 扫描结束角度
        /// </summary>
        public double EndAngle => 0.5 * ScanAngle;

        /// <summary>
        /// 单次扫描点的个数
        /// </summary>
        public int ScanPointNumber { get; private set; }

        /// <summary>
        /// 扫描点角度间隔
        /// </summary>
        public double ScanInterval => this.Coord2D == null ? 0 : ScanAngle / ScanPointNumber;

        /// <summary>
        /// 实际扫描点个数
        /// </summary>
        public int SrcScanPointNumber => this.Coord2D == null ? 0 : this.Coord2D.RowCount;

        /// <summary>
        /// 压缩后的扫描点个数
        /// </summary>
        public int ZipPointNumber { get; set; }

        /// <summary>
        /// 切片截面在列车坐标系中的位置 
        /// </summary>
        public int LineIndex { get; } = 0;

        /// <summary>
        /// 从轨道起点计算的里程数
        /// </summary>
        public double Mileage { get; set; } = 0;

        /// <summary>
        /// 截面所有点在水平面(二维平面)上的x、y坐标数据(从右到左排序)
        /// </summary>
        public Matrix<double> Coord2D { get; private set; } = null;
        #endregion

        #region 计算属性
        /// <summary>
        /// 扫描线右侧虚拟扫描点的起始索引（包括无效索引）
        /// </summary>
        public int RightVirtualScanRowStartIndex
        {
            get
            {
                // The unscanned sector is 360 minus ScanAngle; half of it lies on each side,
                // converted to a point count at the nominal spacing. With the defaults (300°, 8534
                // points) the spacing is about 0.03515°, so 30° gives (int)853.4 + 1 = 854 and the
                // result is -854.
                var firstPartAngle = (360 - this.ScanAngle) * 0.5;
                var firstPartPointNum = (int)(firstPartAngle / ScanInterval) + 1;  //右侧虚拟扫描点个数
                return -1 * firstPartPointNum;
            }
        }

        /// <summary>
        /// 扫描线左侧虚拟扫描点的截止索引(不包括无效索引)
        /// </summary>
        public int LeftVirtualScanRowEndIndex
        {
            get
            {
                // Same count as the right side, added after the last nominal point: with the
                // defaults this gives 8534 + 854 = 9388. GetCoord uses it as the upper bound when
                // a range wraps past the end of the scan.
                var firstPartAngle = (360 - this.ScanAngle) * 0.5;
                var firstPartPointNum = (int)(firstPartAngle / ScanInterval) + 1;
                return (ScanPointNumber + firstPartPointNum);
            }
        }

        /// <summary>
        /// 该截面x方向平面坐标
        /// </summary>
        public Vector<double> CoordX => this.Coord2D?.Column(0);

        /// <summary>
        /// 该截面y方向平面坐标
        /// </summary>
        public Vector<double> CoordY => this.Coord2D?.Column(1);

        /// <summary>
        ///  该截面在坐标系下的3D坐标
        /// </summary>
        public Matrix<double> CoordXYZ { get; private set; }
         
        /// <summary>
        /// 点云数据采样（压缩），剔除密集点
        /// </summary>
        public Matrix<double> ZipCoord2D
        {
            get
            {
                Matrix<double> returnValue;
                Matrix<double> points = Coord2D;
                var center = new Point2D(0, 0);
                List<Point2D> allpoints = new List<Point2D>();
                //距离原点小于10厘米的点也剔除
                int outputNum = Math.Min(points.RowCount, ZipPointNumber);
                // Because outputNum is at most RowCount, the step is RowCount / outputNum and at
                // least 1. For example, with 8534 rows and ZipPointNumber 300 the step is about
                // 28.45, so rows 0, 28, 56, 85 … 8505 are sampled.
                var step = points.RowCount < outputNum ? 1.0 : points.RowCount * 1.0 / outputNum;
                for (int i = 0; i < outputNum; i++)
                {
                    // Truncating the fractional step keeps the index below RowCount. Rounding to 4
                    // decimals happens before the distance test, so the test sees the rounded
                    // values.
                    var idx = (int)(i * step);
                    var x = Math.Round(points[idx, 0], 4);
                    var y = Math.Round(points[idx, 1], 4);
                    var currentPoint = new Point2D(x, y);

                    // A sampled point that fails this test is dropped, not replaced, so the result
                    // can have fewer than outputNum rows.
                    if (currentPoint.DistanceTo(center) >= 0.1)
                    {
                        allpoints.Add(currentPoint);
                    }                    
                }

                // If every sampled point lies within 0.1 of the origin, the property returns null
                // rather than an empty matrix.
                if (allpoints.Count > 0)
                {
                    returnValue = Matrix<double>.Build.Dense(allpoints.Count, 2);
                    returnValue.SetColumn(0, allpoints.Select(point => point.X).ToArray());
                    returnValue.SetColumn(1, allpoints.Select(point => point.Y).ToArray());
                }
                else
                {
                    returnValue = null;
                }

                return returnValue;
            }
        }
        #endregion

        /// <summary>
        /// 构造函数，传入点云数据
        /// </summary>
        /// <param name="lineIndex"></param>
        /// <param name="mileage"></param>
        /// <param name="xy"></param>
        /// <param name="intensity"></param>
        /// <param name="scanAngle"></param>
        /// <param name="scanPointNumber"></param>
        /// <param name="classification"></param>
        public Slice(int lineIndex, double mileage, Matrix<double> xy, byte[] intensity, double scanAngle = 300, int scanPointNumber = 8534, byte[] classification = null)
        {
            LineIndex = lineIndex;  //标识截面所在的扫描线  
            Mileage = mileage;
            Coord2D = xy;
            Intensity = intensity;
            ScanAngle = scanAngle; // 截面的扫描角度
            ScanPointNumber = scanPointNumber; // 截面的扫格点数
            // The sample count for ZipCoord2D defaults to the integer scan angle, for example 300
            // for a 300° scan. Callers can override it through the public setter.
            ZipPointNumber = (int)scanAngle;
            Classification = classification;
        }

        /// <summary>
        /// 截面数据复制
        /// </summary>
        /// <returns></returns>
        public Slice Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same Coord2D matrix, Intensity and
            // Classification arrays and PseudoColor vector. Assigning a new CoordXYZ on one copy
            // does not affect the other, but editing a shared matrix or array in place does.
            return this.MemberwiseClone() as Slice;
        }

        /// <summary>
        ///  坐标转换 —— 转换截面的坐标数据
        /// </summary> 
        public void ApplyCoordTransform(CoordTransform initialTransform, CoordTransform posTransform, MileageOrder mileageOrder, bool leftHandSystem)
        {
            // If either transform is missing, the method returns early and CoordXYZ keeps its
            // previous value, which is null on a fresh slice.
            if (initialTransform == null || posTransform == null) return;

            Vector<double> point = Vector<double>.Build.Dense(3, 0);  
            // Each point becomes the vector (-y, x, 0); x is negated first for descending mileage.
            // The third component stays 0 for every point because the loop writes only the first
            // two entries of the reused vector.
            Vector<double> yy = this.CoordY * -1; //x=y(扫描仪)   
            Vector<double> xx = mileageOrder == MileageOrder.Desc ? this.CoordX * -1 : this.CoordX; // 根据里程方向
            Vector<double> n = Vector<double>.Build.Dense(this.SrcScanPointNumber, 0);
            Vector<double> e = Vector<double>.Build.Dense(this.SrcScanPointNumber, 0);
            Vector<double> h = Vector<double>.Build.Dense(this.SrcScanPointNumber, 0);

            for (int i = 0; i < this.SrcScanPointNumber; i++)
            {
                point[0] = yy[i];
                point[1] = xx[i];
                // The order of steps matters: the point first goes through the fixed initial
                // transform, and the pose transform then acts on that result. The output rows keep
                // the order of Coord2D rows.
                var pos1 = initialTransform.RotateMatrix * point + initialTransform.Offset;
                var pos2 = posTransform.RotateMatrix * pos1 + posTransform.Offset;
                n[i] = pos2[0];
                e[i] = pos2[1];
                h[i] = pos2[2];
            }

            // Only the column order changes: left-handed output puts the second component first,
            // so the columns are (e, n, h) instead of (n, e, h).
            if (leftHandSystem)
            {
                this.CoordXYZ = Matrix<double>.Build.DenseOfColumnVectors(new[] { e, n, h });
            }
            else
            {
                this.CoordXYZ = Matrix<double>.Build.DenseOfColumnVectors(new[] { n, e, h });
            }
        }

        //目标位置获取
        /// <summary>
        /// 获取任意指定地点坐标
        /// </summary>
        /// <param name="initialTransform">投影准换矩阵</param>
        /// <param name="pos">单个点对应的坐标转换矩阵</param>
        /// <param name="targetPoint2D">需要转换的坐标</param>
        /// <param name="controlPoints">GPS控制点集合</param>
        /// <returns></returns>
        public Point3D ApplyTargetCoordTransform(CoordTransform initialTransform, Pos pos, Point2D targetPoint2D, List<ControlPoint> controlPoints,
            out double headAngle, out double hengAngle, out double zongAngle)
        {
            // 转点云坐标
            Vector<double> point = Vector<double>.Build.Dense(3, 0);
            // The same (-y, x, 0) mapping as ApplyCoordTransform. Here x is used as given, with no
            // mileage-direction sign.
            point[0] = targetPoint2D.Y * -1;
            point[1] = targetPoint2D.X;
            // The three angle outputs come straight from the pose interpolation at this slice's
            // GPSTime. The control-point correction below does not change them.
            var posTransform = pos.InterpolateAtUtcTime(this.GPSTime,out headAngle, out hengAngle, out zongAngle, out _, out _); //线性插值获取此时刻坐标转换矩阵
            var pos1 = initialTransform.RotateMatrix * point + initialTransform.Offset;
            var pos2 = posTransform.RotateMatrix * pos1 + posTransform.Offset;

            // 如果存在GPS控制点，进行内插纠正
            var adjustN = 0.0;
            var adjustE = 0.0;
            var adjustH = 0.0;
            ControlPoint startPoint = null;
            ControlPoint endPoint = null;
            // With no control point at or before, or at or after, GPSTime, no correction is made.
            // The list must be sorted by GpsDateTime.
            if (controlPoints?.Count >= 2)
            {
                // 时刻以前最近的控制点
                startPoint = controlPoints?.LastOrDefault(point4Check => point4Check.GpsDateTime <= this.GPSTime); //当前扫描时间大于控制点的扫描时间
                // 时刻以后最近的控制点
                endPoint = controlPoints?.FirstOrDefault(point4Check => point4Check.GpsDateTime >= this.GPSTime);  //当前扫描时间小于控制点的扫描时间
            }
            if (startPoint != null && endPoint != null)
            {
                var e1 = new Point3D(startPoint.Coord3DN, startPoint.Coord3DE, startPoint.Coord3DH);
                var e2 = new Point3D(endPoint.Coord3DN, endPoint.Coord3DE, endPoint.Coord3DH);
                var s1 = new Point3D(startPoint.Coord3DX, startPoint.Coord3DY, startPoint.Coord3DZ);
                var s2 = new Point3D(endPoint.Coord3DX, endPoint.Coord3DY, endPoint.Coord3DZ); // 单个测量点

                // GPS控制点残差
                var offsetGPS = s1 - e1;
                // offsetGPS is the measured-minus-computed residual at the start point. This
                // difference equals the end residual minus the start residual, so the correction
                // moves linearly from one residual to the other.
                var offsetGNSS = (s2 - s1) - (e2 - e1);
                var deltaX = offsetGNSS.X;
                var deltaY = offsetGNSS.Y;
                var deltaZ = offsetGNSS.Z;
                // 根据控制点的纠正插值
                var dur1 = this.GPSTime - startPoint.GpsDateTime; // 扫描时刻与控制点时刻的差值
                var dur2 = endPoint.GpsDateTime - startPoint.GpsDateTime; // 控制点总的时间跨度
                // 0 at the start point and 1 at the end point. If both points share the same time,
                // GPSTime is that time too and the factor is 0. Example: 2 s into a 10 s span
                // gives 0.2 of the residual change.
                var interpolate = dur2.Ticks == 0 ? 0 : dur1.TotalSeconds / dur2.TotalSeconds;  // 插值系数 = 偏差/真值

                // For example, a start residual of 0.02 on the first axis and an end residual of
                // 0.05, at factor 0.2, give 0.02 + 0.03 × 0.2 = 0.026. The adjustments stay 0 when
                // no bracketing pair was found.
                adjustN = offsetGPS.X + (deltaX * interpolate);
                adjustE = offsetGPS.Y + (deltaY * interpolate);
                adjustH = offsetGPS.Z + (deltaZ * interpolate);
            }

            var n = pos2[0] + adjustN;
            var e = pos2[1] + adjustE;
            var h = pos2[2] + adjustH;
            // The correction is added to the pose-transformed point, and each coordinate is then
            // rounded to 4 decimals.
            return new Point3D(Math.Round(n, 4), Math.Round(e, 4), Math.Round(h, 4)); // 点坐标
        }

        /// <summary>
        /// 返回指定范围涵盖的各坐标点
        /// </summary>
        /// <param name="idxStart">指定范围起始点</param>
        /// <param name="idxEnd">指定范围结束点</param>
        /// <returns></returns>
        public Matrix<double> GetCoord(int idxStart, int idxEnd)
        {
            Matrix<double> retValue = null;
            var rows = new List<Vector<double>>();
            // A forward range keeps rows idxStart up to idxEnd - 1, clipped to the real rows 0 to
            // SrcScanPointNumber - 1. Indices outside that span are skipped silently, so virtual
            // indices contribute nothing.
            if (idxStart < idxEnd)
            {
                for (int x = idxStart; x < idxEnd; x++)
                {
                    if (x >= 0 && x < SrcScanPointNumber)
                    {
                        rows.Add(Coord2D.Row(x));
                    }
                }
            }

            // A reversed range wraps through the unscanned sector: first rows from idxStart to the
            // end, then from the start up to idxEnd. For example, 8000 → 500 on 8534 rows yields
            // rows 8000–8533 followed by 0–499, 1034 rows in all, in that order.
            if (idxStart > idxEnd)
            {
                for (int x = idxStart; x < LeftVirtualScanRowEndIndex; x++)
                {
                    if (x >= 0 && x < SrcScanPointNumber)
                    {
                        rows.Add(Coord2D.Row(x));
                    }
                }

                for (int x = RightVirtualScanRowStartIndex; x < idxEnd; x++)
                {
                    if (x >= 0 && x < SrcScanPointNumber)
                    {
                        rows.Add(Coord2D.Row(x));
                    }
                }
            }


            int rowNum = rows.Count;
            int columnNum = Coord2D.ColumnCount;
            // Equal indices, or a range that touches no real row, give null rather than an empty
            // matrix.
            if (rowNum > 0)
            {
                retValue = Matrix<double>.Build.Dense(rowNum, columnNum);

                for (int i = 0; i < rowNum; i++)
                {
                    retValue.SetRow(i, rows[i]);
                }
            }
            return retValue;
        }

        /// <summary>
        ///  点云图伪彩类型
        /// </summary>
        /// <param name="leftTrackPoint">定义轨道的左轨中心点</param>
        /// <param name="rightTrackPoint">定义轨道的右轨中心点</param>
        /// <param name="defCircle">路由原点强度圆环</param>
        public void ApplyPseduoColor(Vector<double> defCircle,Point2D leftTrackPoint, Point2D rightTrackPoint)
        {
            // 生成初始点云数据
            byte[] buffer = new byte[4];
            buffer[0] = 254;   // 蓝
            buffer[1] = 254;  // 绿
            buffer[2] = 254;  // 红
            buffer[3] = 255;  // 最高位，不透明
            // BitConverter is little-endian on these platforms, so buffer[0] is the lowest byte
            // (blue) and buffer[3] the highest (alpha). The base value is opaque, with R, G and B
            // all set to 254.
            var baseColor = BitConverter.ToInt32(buffer, 0);
            // One colour per scanned row, which may be fewer than the nominal ScanPointNumber.
            this.PseudoColor = Vector<double>.Build.Dense(this.SrcScanPointNumber, baseColor);

            // Intensity must have at least SrcScanPointNumber entries. Each colour is a packed
            // ARGB int held as a double in the vector.
            for (int i = 0; i < this.SrcScanPointNumber; i++)
            {
                var point = new Point2D(Coord2D[i, 0], Coord2D[i, 1]);
                // Grey level: the intensity byte is written into blue, green and red.
                buffer[0] = Intensity[i];
                buffer[1] = Intensity[i];
                buffer[2] = Intensity[i];
                PseudoColor[i] = BitConverter.ToInt32(buffer, 0);
                // Points 0.1 or more above the higher of the two rail points keep their grey
                // value. Only points below that line are tested against the rail markers.
                if (point.Y >= Math.Max(leftTrackPoint.Y, rightTrackPoint.Y) + 0.1)
                {
                    continue;
                }
                // A point within 0.05 of a rail point is marked. The right-rail test runs second,
                // so a point near both rails ends up green.
                if (point.DistanceTo(leftTrackPoint) <= 0.05)
                {
                    PseudoColor[i] = System.Drawing.Color.Red.ToArgb();
                }
                if (point.DistanceTo(rightTrackPoint) <= 0.05)
                {
                    PseudoColor[i] = System.Drawing.Color.Green.ToArgb();
                }
            }
        }

        /// <summary>
        /// 计算截面上隧道底部路面的半宽
        /// </summary>
        /// <param name="height">单个路面平台的高度</param>
        /// <param name="halfWidth"></param>
        /// <param name="realHeight"></param>
        /// <param name="trackCenterX"></param>
        /// <param name="trackCenterY"></param>
        /// <param name="minOffset"></param>
        public void CalculateRailwayPlatformHalfWidth(double height, out double halfWidth, out double realHeight, double trackCenterX = 0, double trackCenterY = 0, double minOffset = 0.1)
        {
            realHeight = halfWidth = double.NaN;
            // The list is pre-sized and filled by index so that the points keep the row order of
            // Coord2D.
            var points = Enumerable.Repeat(default(Point2D), SrcScanPointNumber).ToList();
            var xArray = this.CoordX;
            var yArray = this.CoordY;
            for (int i = 0; i < SrcScanPointNumber; i++)
            {
                points[i] = new Point2D(xArray[i], yArray[i]);
            }

            double leftHalfWidth = double.NaN, leftHeight = double.NaN;
            // Left-side candidates lie more than 0.8 left of the track centre, with Y within
            // minOffset of trackCenterY + height. For example, height 0.5, centre Y 0 and
            // minOffset 0.1 keep Y between 0.4 and 0.6.
            var leftHalfAreaHighestPoints =
                points.Where(pt => pt.X < trackCenterX - 0.8 && Math.Abs(pt.Y - height - trackCenterY) < minOffset)?.ToList();
            // At least three points in the band are needed. The highest of them sets the
            // half-width as its horizontal distance from the centre, and the height relative to
            // the centre.
            if (leftHalfAreaHighestPoints?.Count >= 3)
            {
                var p = leftHalfAreaHighestPoints.OrderByDescending(pt => pt.Y).FirstOrDefault();
                leftHalfWidth = Math.Abs(p.X - trackCenterX);
                leftHeight = p.Y - trackCenterY;
            }

            double rightHalfWidth = double.NaN, rightHeight = double.NaN;
            var rightHalfAreaHighestPoints =
                points.Where(pt => pt.X > trackCenterX + 0.8 && Math.Abs(pt.Y - height - trackCenterY) < minOffset)?.ToList();
            if (rightHalfAreaHighestPoints?.Count >= 3)
            {
                var p = rightHalfAreaHighestPoints.OrderByDescending(pt => pt.Y).FirstOrDefault();
                rightHalfWidth = Math.Abs(p.X - trackCenterX);
                rightHeight = p.Y - trackCenterY;
            }

            // The narrower side wins, and a missing right side falls back to the left. Comparisons
            // with NaN are false, so a missing left side with a valid right side takes the else
            // branch. For example, left 1.9 and right 2.1 report 1.9 with the left height.
            if (leftHalfWidth < rightHalfWidth || double.IsNaN(rightHalfWidth))
            {
                halfWidth = Math.Round(leftHalfWidth, 3);
                realHeight = Math.Round(leftHeight, 3);
            }
            else
            {
                halfWidth = Math.Round(rightHalfWidth, 3);
                realHeight = Math.Round(rightHeight, 3);
            }

            // When neither side found three points, both outputs end as NaN.
            if (double.IsNaN(leftHalfWidth) && double.IsNaN(rightHalfWidth))
            {
                realHeight = halfWidth = double.NaN;
            }
        }


        /// <summary>
        /// 计算此截面的左右限界半宽
        /// </summary>
        /// <param name="heightList">计算限界的高度列表</param>
        /// <param name="leftRadius">左线半径</param>
        /// <param name="rightRadius">右线半径</param>
        /// <param name="leftLineRealSizeAndCtrlLocation">左侧限界点坐标</param>
        /// <param name="rightLineRealSizeAndCtrlLocation">右侧限界点坐标</param>
        /// <param name="trackCenterX">轨道中心线x坐标</param>
        /// <param name="trackCenterY">轨道中心线y坐标</param>
        /// <param name="minOffset">最小偏差量</param>
        public void CalculateHalfWidth(List<double> heightList, double leftRadius, double rightRadius,
            ref List<Point2D> leftLineRealSizeAndCtrlLocation, ref List<Point2D> rightLineRealSizeAndCtrlLocation,
            double trackCenterX = 0, double trackCenterY = 0, double minOffset = 0.025)
        {
            var mileage = Mileage;
            var points = Enumerable.Repeat(default(Point2D), SrcScanPointNumber).ToList();
            var xArray = this.CoordX;
            var yArray = this.CoordY;
            for (int p = 0; p < SrcScanPointNumber; p++)
            {
                points[p] = new Point2D(xArray[p], yArray[p]);
            }
            for (int i = 0; i < heightList.Count; i++)
            {
                // Each band is centred on the listed height offset from the track centre. The
                // half-band is minOffset, 0.025 by default, so a height of 4.0 keeps Y strictly
                // between 3.975 and 4.025.
                var height = heightList[i] + trackCenterY;
                Point2D pointLeft = default(Point2D), pointRight = default(Point2D);
                var minLeftX = double.NaN;
                var minRightX = double.NaN;
                // Candidates must lie more than 1.4 from the centre on each side. The medians of X
                // and Y over at least three points give one representative wall point per side.
                var leftHalfAreaHighestPoints = points.Where(pt => pt.X < trackCenterX - 1.4 && Math.Abs(pt.Y - height) < minOffset)?.ToList();
                if (leftHalfAreaHighestPoints?.Count >= 3)
                {
                    var medianX_left = MathNet.Numerics.Statistics.Statistics.Median(leftHalfAreaHighestPoints.ConvertAll(pt => pt.X));
                    var medianY_left = MathNet.Numerics.Statistics.Statistics.Median(leftHalfAreaHighestPoints.ConvertAll(pt => pt.Y));
                    pointLeft = new Point2D(medianX_left, medianY_left);
                }

                var rightHalfAreaHighestPoints = points.Where(pt => pt.X > trackCenterX + 1.4 && Math.Abs(pt.Y - height) < minOffset)?.ToList();
                if (rightHalfAreaHighestPoints?.Count >= 3)
                {
                    var medianX_right = MathNet.Numerics.Statistics.Statistics.Median(rightHalfAreaHighestPoints.ConvertAll(pt => pt.X));
                    var medianY_right = MathNet.Numerics.Statistics.Statistics.Median(rightHalfAreaHighestPoints.ConvertAll(pt => pt.Y));
                    pointRight = new Point2D(medianX_right, medianY_right);
                }

                // The default (0, 0) point marks a side with too few points, compared within a
                // tolerance of 0.1. Both sides must be found; otherwise both widths stay NaN and,
                // since NaN < x is false, neither list entry changes.
                if (!pointLeft.Equals(default(Point2D), 0.1) && !pointRight.Equals(default(Point2D), 0.1))
                {
                    // Each width is the horizontal distance from the centre minus a constant
                    // divided by that side's radius. For example, a left point at -2.5 with centre
                    // 0 and leftRadius 300 gives 2.5 - 40.5 / 300 = 2.365.
                    minLeftX = (trackCenterX - pointLeft.X - 40.5 / leftRadius);
                    minRightX = (pointRight.X - trackCenterX - 44.0 / rightRadius);
                }

                // Both lists must already hold at least heightList.Count entries, seeded by the
                // caller. An entry is replaced only by a smaller width, so calls across many
                // slices keep the minimum per height.
                var oldLeftLocation = leftLineRealSizeAndCtrlLocation[i].X;
                if (minLeftX < oldLeftLocation)
                {
                    // The stored point holds the width in X and this slice's mileage in Y,
                    // recording where the minimum occurred.
                    leftLineRealSizeAndCtrlLocation[i] = new Point2D(minLeftX, mileage);
                }
                var oldRightLocation = rightLineRealSizeAndCtrlLocation[i].X;
                if (minRightX < oldRightLocation)
                {
                    rightLineRealSizeAndCtrlLocation[i] = new Point2D(minRightX, mileage);
                }
            }
        }
    }
}
