/*
 * Loads a vehicle track from a file and answers position and attitude queries by Akima spline
 * interpolation. The constructor picks a reader by extension: a .txt file of per-epoch records is
 * parsed line by line, its plane coordinates rotated, scaled and offset, and its splines keyed by
 * GPS seconds. A .trk file of track center points is sorted by mileage, any heading, roll or pitch
 * it lacks is derived from neighbouring points, and its splines are keyed by mileage. So
 * InterpolateAtUtcTime matches .txt data and InterpolateAtMileage matches .trk data. Both readers
 * fill the same vector and spline properties, which the query methods then read.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Talrodex.Core
{
    /// <summary>
    /// 根据传入的值 生成POS对象
    /// </summary>
    /// <param name="posFilePathName">POS文件路径名</param>
    /// <param name="offsetN">X轴偏移量</param>
    /// <param name="offsetE">Y轴偏移量</param>
    /// <param name="offsetH">Z轴偏移量</param>
    /// <param name="rotateAngle">旋转量</param>
    /// <param name="scale">缩放量</param>
    public class Pos
    {

        /// <summary>
        /// Set only by the .txt reader, from its next-to-last line; stays at DateTime.MaxValue
        /// after a .trk read.
        /// </summary>
        public DateTime EndDateTime { get; private set; } = DateTime.MaxValue;

        /// <summary>
        /// Set only by the .txt reader, from its first line; stays at DateTime.MinValue otherwise.
        /// </summary>
        public DateTime StartDateTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Set only by the .trk reader. The default MinValue, with EndMileage's MaxValue, lets the
        /// range check in InterpolateAtMileage accept any mileage when no .trk file was read.
        /// </summary>
        public double StartMileage { get; private set; } = double.MinValue;

        /// <summary>
        /// Largest mileage among the .trk points, which after sorting is the last one.
        /// </summary>
        public double EndMileage { get; private set; } = double.MaxValue;

        /// <summary>
        /// Nothing is read when the file does not exist, which leaves every vector and spline null.
        /// The extension match is case-sensitive, so ".TXT" reaches the default branch. Any
        /// exception from either reader is shown in a message box and not rethrown, so the object
        /// can come back partly filled. The offsets, rotation and scale reach only the .txt reader
        /// and the three import flags only the .trk reader.
        /// </summary>
        public Pos(string posFilePathName, double offsetN = 0, double offsetE = 0, double offsetH = 0, double rotateAngle = 0, double scale = 1, bool importHeadAngle = true, bool importRollAngle = true, bool importPitchAngle = true)
        {
            //导入文件
            if (!File.Exists(posFilePathName))
                return;
            string ext = Path.GetExtension(posFilePathName);
            try
            {
                switch (ext)
                {
                    case ".txt":
                        PosFromIESoftware(posFilePathName, offsetN, offsetE, offsetH, rotateAngle, scale);
                        break;
                    case ".trk":
                        PeseduoPosFromTrackCenter(posFilePathName, importHeadAngle, importRollAngle, importPitchAngle);
                        break;
                    default:
                        YUI.WPF.YControls.YMessageBox.ShowWindow("未知POS数据格式！", true);
                        break;
                }
            }
            catch (Exception e)
            {
                YUI.WPF.YControls.YMessageBox.ShowWindow("读取POS数据错误！\n" + e.Message, true);
            }
        }

        /// <summary>
        /// 航向角
        /// </summary>
        Vector<double> HeadAngle { get; set; }

        /// <summary>
        /// Each spline here is keyed by mileage after a .trk read or by GPS seconds after a .txt
        /// read, and is built from the vector of the same name.
        /// </summary>
        MathNet.Numerics.Interpolation.CubicSpline HeadAngleSpline { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        Vector<double> Latitude { get; set; }

        /// <summary>
        /// Latitude, longitude and their splines are filled only by the .txt reader.
        /// </summary>
        MathNet.Numerics.Interpolation.CubicSpline LatitudeSpline { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        Vector<double> Longtitude { get; set; }

        MathNet.Numerics.Interpolation.CubicSpline LongtitudeSpline { get; set; }

        /// <summary>
        /// 里程
        /// </summary>
        Vector<double> MileageData { get; set; }

        /// <summary>
        /// 纵倾角
        /// </summary>
        Vector<double> PitchAngle { get; set; }
        MathNet.Numerics.Interpolation.CubicSpline PitchAngleSpline { get; set; }

        /// <summary>
        /// 横滚角
        /// </summary>
        Vector<double> RollAngle { get; set; }
        MathNet.Numerics.Interpolation.CubicSpline RollAngleSpline { get; set; }

        /// <summary>
        /// UTC时间
        /// </summary>
        Vector<double> TimeData { get; set; }

        /// <summary>
        /// X坐标
        /// </summary>
        public Vector<double> X { get; private set; }
        MathNet.Numerics.Interpolation.CubicSpline XSpline { get; set; }

        /// <summary>
        /// Y坐标
        /// </summary>
        public Vector<double> Y { get; private set; }
        MathNet.Numerics.Interpolation.CubicSpline YSpline { get; set; }

        /// <summary>
        /// Z高程
        /// </summary>
        public Vector<double> Z { get; private set; }
        MathNet.Numerics.Interpolation.CubicSpline ZSpline { get; set; }

        /// <summary>
        /// 几何轴线
        /// </summary>
        public MathNet.Spatial.Euclidean.PolyLine2D RoutePolyline2D { get; private set; }

        /// <summary>
        /// Takes every j-th sample as a (longitude, latitude) point. With fewer samples than num, j
        /// is 0, the loop does not run and the list is empty.
        /// </summary>
        public List<System.Windows.Point> GetDownSampledPoints(int num = 100)
        {
            List<System.Windows.Point> pts = new List<System.Windows.Point>();
            // Example: 1050 samples and num = 100 give j = 10, so indices 0 to 990 are taken, 100
            // points, and the last 59 samples are dropped.
            int j = X.Count / num;
            for (int i = 0; i < j * num; i += j)
            {
                // Values are narrowed to float before becoming the point's X and Y; these two
                // vectors are filled only by the .txt reader.
                pts.Add(new System.Windows.Point(Convert.ToSingle(Longtitude[i]), Convert.ToSingle(Latitude[i])));
            }
            return pts;
        }

        /// <summary>
        /// 重采样，每隔一定距离取一点，生成折线
        /// </summary>
        /// <param name="interval">米</param>
        /// <returns></returns>
        PolyLine2D ResampleRoutePolyline2D(double interval = 1)
        {
            // Walks the samples in order and keeps one once it lies at least interval metres, in
            // plan, from the last kept point; returns null when fewer than two are kept, as a
            // polyline needs two vertices.
            MathNet.Spatial.Euclidean.PolyLine2D pl = null;

            int n = X.Count;
            var xs = X;
            var ys = Y;
            List<Point2D> vertex = new List<MathNet.Spatial.Euclidean.Point2D>();
            // Points are built as (easting, northing), so the polyline's X axis is east. The first
            // sample only seeds the distance check and is not itself added as a vertex.
            MathNet.Spatial.Euclidean.Point2D pt0 = new MathNet.Spatial.Euclidean.Point2D(ys[0], xs[0]);
            for (int i = 0; i < n; i++)
            {
                var pt = new MathNet.Spatial.Euclidean.Point2D(ys[i], xs[i]);
                if (pt.DistanceTo(pt0) >= interval)
                {
                    pt0 = pt;
                    vertex.Add(pt);
                }
            }
            if (vertex.Count >= 2)
                pl = new MathNet.Spatial.Euclidean.PolyLine2D(vertex);
            return pl;
        }

        /// <summary>
        /// 线性插值
        /// </summary>
        /// <param name="mileage"></param>
        /// <returns></returns>
        public CoordTransform InterpolateAtMileage(double mileage)
        {
            //检查里程是否在范围内
            if (mileage < StartMileage || mileage > EndMileage)
                return null;
            // The splines are evaluated at a mileage, which matches their keys after a .trk read.
            double n = XSpline.Interpolate(mileage);
            double e = YSpline.Interpolate(mileage);
            double h = ZSpline.Interpolate(mileage);
            double rollAngle = RollAngleSpline.Interpolate(mileage);
            double pitchAngle = PitchAngleSpline.Interpolate(mileage);
            // Heading is returned as 360 minus the spline value, so 30 becomes 330; roll and pitch
            // pass through unchanged.
            double headAngle = 360 - HeadAngleSpline.Interpolate(mileage);
            return new CoordTransform(n, e, h, rollAngle, pitchAngle, headAngle);
        }

        /// <summary>
        /// 通过POS插值
        /// </summary>
        /// <param name="utcDateTime"></param>
        /// <returns></returns>
        public CoordTransform InterpolateAtUtcTime(DateTime utcDateTime, out double headAngle, out double rollAngle, out double pitchAngle, out double longtitude, out double latitude)
        {
            // Every out value starts at zero so each is assigned even when a later step throws.
            pitchAngle = headAngle = rollAngle = latitude = longtitude = 0;
            CoordTransform ct = null;
            try
            {
                //转换UTC时间为GPS周和GPS秒
                int year = utcDateTime.Year;
                int month = utcDateTime.Month;
                int day = utcDateTime.Day;
                int h = utcDateTime.Hour;
                int m = utcDateTime.Minute;
                double s = utcDateTime.Second + utcDateTime.Millisecond / 1000.0;
                int weekNo;
                double secondOfWeek;
                // The result is on the same scale as TimeData from ParseIeRecord, week times
                // 604800 plus second of week, so it indexes the .txt splines directly.
                double gpsSecond = UTC2GPS(year, month, day, h, m, s, out weekNo, out secondOfWeek);

                //线性插值计算坐标等
                var n = XSpline.Interpolate(gpsSecond);
                var e = YSpline.Interpolate(gpsSecond);
                var height = ZSpline.Interpolate(gpsSecond);
                rollAngle = RollAngleSpline.Interpolate(gpsSecond);
                pitchAngle = PitchAngleSpline.Interpolate(gpsSecond);
                // Heading is taken from the nearest sample rather than from its spline. The index
                // assumes evenly spaced samples: gpsSecond's fraction of the span times the
                // Count - 1 intervals. Example: 1001 samples over 100 s with a query 50 s in gives
                // index 500. ElementAtOrDefault yields 0 past either end, which makes the heading 360.
                int secondIndex = (int)((gpsSecond - TimeData.First()) / (TimeData.Last() - TimeData.First()) * (TimeData.Count() - 1));
                headAngle = 360 - HeadAngle.ElementAtOrDefault(secondIndex);
                // Longitude and latitude come from their own splines, unlike heading.
                longtitude = LongtitudeSpline.Interpolate(gpsSecond);
                latitude = LatitudeSpline.Interpolate(gpsSecond);
                ct = new CoordTransform(n, e, height, rollAngle, pitchAngle, headAngle);
            }
            catch (Exception e)
            {
                // On any failure the message is shown and null is returned; out values set before
                // the failure keep what they got.
                YUI.WPF.YControls.YMessageBox.ShowWindow("UTC时间插值错误！" + e.Message, true);
            }
            return ct;
        }

        /// <summary>
        /// Used by the .trk reader to derive heading from consecutive points, treating a point's X
        /// as north and Y as east.
        /// </summary>
        double CalculateHeadAngle(Point3D fromPoint, Point3D toPoint)
        {
            // The reference vector is north, with (east, north) as the axes. The result comes back
            // clockwise in degrees in the range [0, 360).
            Vector2D v0 = new Vector2D(0, 1);
            Point2D fromPoint2D = new Point2D(fromPoint.Y, fromPoint.X);
            Point2D toPoint2D = new Point2D(toPoint.Y, toPoint.X);
            Vector2D v = fromPoint2D.VectorTo(toPoint2D);
            // Example: a step due east gives 90 and a step due west gives 270.
            double headAngle = v0.SignedAngleTo(v, true, false).Degrees;
            return headAngle;
        }
        /// <summary>
        /// Returns 90 minus acos of height drop over distance, which equals asin of that ratio, in
        /// degrees. DistanceTo is the 3D distance, so the ratio stays within [-1, 1]. Example:
        /// points 100 m apart with the start 1 m higher give about 0.57; a climb gives a negative
        /// angle.
        /// </summary>
        double CalculatePitchAngle(Point3D fromPoint, Point3D toPoint)
        {
            double planDis = fromPoint.DistanceTo(toPoint);
            double dH = fromPoint.Z - toPoint.Z;
            double value = dH / planDis;
            double pitchAngle = 90 - Math.Acos(value) / Math.PI * 180;
            return pitchAngle;
        }

        /// <summary>
        /// Fits a circle through three consecutive points in plan and turns its radius into a cant
        /// angle. A radius of 3000 or more counts as straight track with roll 0, and any exception
        /// during the fit also leaves 0. Every caller here uses the default gauge, speed and scale.
        /// </summary>
        double CalculateRollAngle(Point3D fromPoint, Point3D middlePoint, Point3D endPoint, double standardGuage = 1.435, double maxVelocity = 80, double scale = 11.8)
        {
            double rollAngle = 0;
            // Plan points here are (X, Y) where the heading uses (Y, X); the circle's radius does
            // not depend on that order.
            Point2D pt0 = new Point2D(fromPoint.X, fromPoint.Y);
            Point2D pt1 = new Point2D(middlePoint.X, middlePoint.Y);
            Point2D pt2 = new Point2D(endPoint.X, endPoint.Y);
            try
            {
                Circle2D circle = Circle2D.FromPoints(pt0, pt1, pt2);
                var R = circle.Radius;
                if (R >= 3000)
                {
                    rollAngle = 0;
                }
                else
                {
                    // Example with the defaults: at R = 500 this gives 11.8*80*80/500/1000 ≈
                    // 0.151. The sign is set by whether the heading grows along the curve, the
                    // turn taken as the heading difference within ±180 so it holds across north.
                    double value = scale * maxVelocity * maxVelocity / R / 1000;
                    double a1 = CalculateHeadAngle(fromPoint, middlePoint);
                    double a2 = CalculateHeadAngle(middlePoint, endPoint);
                    if (Math.IEEERemainder(a2 - a1, 360) > 0)
                        value = -1 * Math.Abs(value);
                    else
                        value = Math.Abs(value);
                    // Half the value over the gauge goes through asin, since 90 minus acos is
                    // asin; continuing the example, 0.151 gives about 3.0 degrees, negative when
                    // the heading grows.
                    rollAngle = 90 - Math.Acos(0.5 * value / standardGuage) / Math.PI * 180;
                }
            }
            catch (Exception)
            {

            }
            return rollAngle;
        }

        /// <summary>
        /// 解析一行IE轨迹记录
        /// </summary>
        /// <param name="gpsData"></param>
        /// <param name="time"></param>
        /// <param name="latitude"></param>
        /// <param name="longtitude"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="headAngle"></param>
        /// <param name="rollAngle"></param>
        /// <param name="pitchAngle"></param>
        /// <returns></returns>
        bool ParseIeRecord(string gpsData, out DateTime dateTime, out double gpsWeekSecond, out double latitude, out double longtitude, out double x, out double y, out double z, out double headAngle, out double rollAngle, out double pitchAngle)
        {
            // Outputs start as NaN and the time as the current clock so each is assigned; any not
            // reached before a failure keeps that value, and false is returned.
            bool parsed = false;
            dateTime = DateTime.Now;
            pitchAngle = headAngle = rollAngle = z = y = x = longtitude = latitude = gpsWeekSecond = double.NaN;
            try
            {
                //按照多空格分割
                string text = Regex.Replace(gpsData, @"\s+", ",");
                // Sixteen fields are read in order: year, month, day, hour, minute, second, GPS
                // week, GPS second, latitude, longitude, height, northing, easting, heading, roll,
                // pitch. A missing field or one that does not convert throws and yields false;
                // leading whitespace gives an empty first field and fails the same way.
                string[] temp = text.Split(',');
                int year = Convert.ToInt32(temp[0]);
                int month = Convert.ToInt32(temp[1]);
                int day = Convert.ToInt32(temp[2]);
                int h = Convert.ToInt32(temp[3]);
                int m = Convert.ToInt32(temp[4]);
                double ss = Convert.ToDouble(temp[5]);
                int gpsWeek = Convert.ToInt32(temp[6]);
                double gpsSecond = Convert.ToDouble(temp[7]);
                latitude = Convert.ToDouble(temp[8]);
                longtitude = Convert.ToDouble(temp[9]);
                double height = Convert.ToDouble(temp[10]);
                double northing = Convert.ToDouble(temp[11]);
                double easting = Convert.ToDouble(temp[12]);
                // Seconds are truncated to whole seconds for the DateTime; the fraction survives
                // only in the GPS time.
                dateTime = new DateTime(year, month, day, h, m, (int)ss);
                // Example: week 2000 and second 100.5 give 2000 * 604800 + 100.5 = 1209600100.5.
                gpsWeekSecond = gpsWeek * 7 * 24 * 60 * 60 + gpsSecond;
                x = northing;
                y = easting;
                z = height;

                headAngle = Convert.ToDouble(temp[13]);
                rollAngle = Convert.ToDouble(temp[14]);
                pitchAngle = Convert.ToDouble(temp[15]);
                parsed = true;
            }
            catch (Exception)
            {
                // Failures go to the console, unlike the other errors in this class, which open a
                // message box.
                Console.WriteLine("解析IE轨迹成果文件出错！\n" + gpsData);
            }
            return parsed;
        }

        /// <summary>
        /// Reads a whitespace-separated track file whose first line is skipped. The field count of
        /// the first data line fixes the layout for the whole file: 4, 5 or 7 columns are handled,
        /// and any other count leaves the attitude lists unfilled. Reading stops at the first empty
        /// line or at end of file.
        /// </summary>
        void PeseduoPosFromTrackCenter(string spaceRouteFilePathName, bool importHeadAngle, bool importRollAngle, bool importPitchAngle, double offsetMileage = 0, double standardGauge = 1.435)
        {
            StreamReader reader = File.OpenText(spaceRouteFilePathName);
            List<TrackCenterPoint> pts = new List<TrackCenterPoint>();
            try
            {
                //第一行，跳过
                reader.ReadLine();
                // This line is also the first record handled by the loop below.
                string firstRecord = reader.ReadLine();
                if (string.IsNullOrEmpty(firstRecord))
                {
                    YUI.WPF.YControls.YMessageBox.ShowWindow("trk文件内容为空！", true);
                    reader.Close();
                    return;
                }

                //用多个空格分割，trk中文件包括：索引，X，Y，Z，（航向角，或超高量），或（航向角，横滚角，纵倾角）
                string text0 = Regex.Replace(firstRecord, @"\s+", ",");
                string[] temp0 = text0.Split(',');

                //如果只有4个数据，则计算航向角，横滚角一般为0，纵倾角为0
                int columns = temp0.Length;

                string curRecord = firstRecord;
                while (!string.IsNullOrEmpty(curRecord))
                {
                    //按照多个空格分割
                    string text = Regex.Replace(curRecord, @"\s+", ",");
                    string[] temp = text.Split(',');
                    bool isNumber = true;
                    // Lines with fewer than four fields or any non-numeric field, such as headers,
                    // are skipped without ending the loop.
                    if (temp.Length < 4)
                        isNumber = false;
                    else
                    {
                        for (int i = 0; i < temp.Length; i++)
                        {
                            if (!double.TryParse(temp[i], out double val))
                            {
                                isNumber = false;
                                break;
                            }
                        }
                    }
                    if (!isNumber)
                    {
                        curRecord = reader.ReadLine();
                        continue;
                    }

                    // The first field is the mileage, shifted by offsetMileage.
                    double mileage = Convert.ToDouble(temp[0]) + offsetMileage;
                    double x = Convert.ToDouble(temp[1]);
                    double y = Convert.ToDouble(temp[2]);
                    double z = Convert.ToDouble(temp[3]);

                    Point3D pt = new Point3D(x, y, z);
                    // Attitude packs heading, roll and pitch into X, Y and Z, with NaN for any
                    // value the layout lacks.
                    Vector3D d = Vector3D.NaN;
                    if (columns == 5)
                    {
                        //航向角，或超高量
                        double superelevation = Convert.ToDouble(temp[4]);
                        // The roll is the superelevation's angle over the gauge, in degrees.
                        double rollAngle = Math.Atan(superelevation / standardGauge) / Math.PI * 180;
                        // Example: 0.1 m of superelevation on the 1.435 m gauge gives
                        // atan(0.0697), about 3.99 degrees.
                        d = new Vector3D(double.NaN, rollAngle, double.NaN);
                    }
                    if (columns == 7)
                    {
                        double headAngle = Convert.ToDouble(temp[4]);
                        double rollAngle = Convert.ToDouble(temp[5]);
                        double pitchAngle = Convert.ToDouble(temp[6]);
                        d = new Vector3D(headAngle, rollAngle, pitchAngle);
                    }

                    pts.Add(new TrackCenterPoint { Mileage = mileage, Point = pt, Attitude = d });
                    //读取下一行
                    curRecord = reader.ReadLine();
                }
                // Sorting by mileage gives the ascending keys the splines need; every list built
                // below follows this order.
                pts = pts.OrderBy(point => point.Mileage).ToList();

                int n = pts.Count;
                // At least four points are required; with three or fewer the throw is caught below
                // and shown.
                if (n <= 3)
                {
                    throw new Exception("点数少于3个，无法完成插值!");
                }
                var mileageList = pts.Select(track => track.Mileage).ToList();
                var xs = pts.Select(track => track.Point.X).ToList();
                var ys = pts.Select(track => track.Point.Y).ToList();
                var zs = pts.Select(track => track.Point.Z).ToList();
                MileageData = Vector<double>.Build.DenseOfEnumerable(mileageList);
                StartMileage = mileageList.Min();
                EndMileage = mileageList.Max();
                X = Vector<double>.Build.DenseOfEnumerable(xs);
                Y = Vector<double>.Build.DenseOfEnumerable(ys);
                Z = Vector<double>.Build.DenseOfEnumerable(zs);

                //航向角，横滚角，纵倾角
                var headAngleList = new List<double>();
                var pitchAngleList = new List<double>();
                var rollAngleList = new List<double>();

                // A five-column file holds superelevation and no heading or pitch, so both are
                // derived from the track whatever the import flags say.
                if (columns == 4 || columns == 5)
                {
                    //航向角
                    try
                    {
                        // The loop adds n-2 headings from consecutive pairs, the last pair adds
                        // one more and the final value is repeated, so the list has n entries, one
                        // per point. Example: n = 5 gives 3 + 1 + 1.
                        for (int i = 0; i <= n - 3; i++)
                        {
                            var pt0 = pts[i].Point;
                            var pt1 = pts[i + 1].Point;
                            double a = CalculateHeadAngle(pt0, pt1);
                            headAngleList.Add(a);
                        }
                        var pt_1 = pts[n - 2].Point;
                        var pt_2 = pts.Last().Point;
                        headAngleList.Add(CalculateHeadAngle(pt_1, pt_2));
                        headAngleList.Add(headAngleList.Last());

                    }
                    catch (Exception e)
                    {
                        YUI.WPF.YControls.YMessageBox.ShowWindow("计算航向角错误！\n" + e.Message, true);
                    }
                }
                // Roll is derived when there is no attitude data at all, or when a five-column
                // file's superelevation is not imported.
                if (columns == 4 || (columns == 5 && !importRollAngle))
                {
                    //横滚角
                    try
                    {
                        // Each window of three points gives a roll for its first point, n-2 values
                        // in all, and the last one is repeated twice to reach n.
                        for (int i = 0; i <= n - 3; i++)
                        {
                            var pt0 = pts[i].Point;
                            var pt1 = pts[i + 1].Point;
                            var pt2 = pts[i + 2].Point;
                            double a = CalculateRollAngle(pt0, pt1, pt2);
                            rollAngleList.Add(a);
                        }
                        rollAngleList.Add(rollAngleList.Last());
                        rollAngleList.Add(rollAngleList.Last());
                    }
                    catch (Exception e)
                    {
                        YUI.WPF.YControls.YMessageBox.ShowWindow("计算横滚角错误！\n" + e.Message, true);
                    }
                }
                if (columns == 4 || columns == 5)
                {
                    //纵倾角
                    try
                    {
                        // Built the same way as the heading list, ending with n entries.
                        for (int i = 0; i <= n - 3; i++)
                        {
                            var pt0 = pts[i].Point;
                            var pt1 = pts[i + 1].Point;
                            double a = CalculatePitchAngle(pt0, pt1);
                            pitchAngleList.Add(a);
                        }
                        var pt_1 = pts[n - 2].Point;
                        var pt_2 = pts.Last().Point;
                        pitchAngleList.Add(CalculatePitchAngle(pt_1, pt_2));
                        pitchAngleList.Add(pitchAngleList.Last());
                    }
                    catch (Exception e)
                    {
                        YUI.WPF.YControls.YMessageBox.ShowWindow("计算纵倾角错误！\n" + e.Message, true);
                    }
                }
                // In the five-column layout, import uses the value derived from superelevation.
                if (columns == 5 && importRollAngle)
                {
                    try
                    {
                        // Attitude.Y holds the roll already computed from superelevation while
                        // reading.
                        rollAngleList = pts.Select(track => track.Attitude.Y).ToList();
                    }
                    catch (Exception e)
                    {
                        YUI.WPF.YControls.YMessageBox.ShowWindow("导入超高量错误！\n" + e.Message, true);
                    }
                }
                // In the seven-column layout the file's heading, roll and pitch are taken when
                // their flags are set.
                if (columns == 7 && importHeadAngle)
                {
                    headAngleList = pts.Select(track => track.Attitude.X).ToList();
                }
                if (columns == 7 && importRollAngle)
                {
                    rollAngleList = pts.Select(track => track.Attitude.Y).ToList();
                }
                if (columns == 7 && importPitchAngle)
                {
                    pitchAngleList = pts.Select(track => track.Attitude.Z).ToList();
                }

                // Headings wrap at north, so each is unwrapped to within 180 of the one before it
                // and the spline turns the short way.
                for (int i = 1; i < headAngleList.Count; i++)
                    headAngleList[i] -= 360 * Math.Round((headAngleList[i] - headAngleList[i - 1]) / 360);

                HeadAngle = Vector<double>.Build.DenseOfEnumerable(headAngleList);
                RollAngle = Vector<double>.Build.DenseOfEnumerable(rollAngleList);
                PitchAngle = Vector<double>.Build.DenseOfEnumerable(pitchAngleList);

                // InterpolateAkimaInplace may reorder the arrays it receives, so each call gets
                // fresh copies from ToArray and the vectors keep their order.
                XSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaInplace(MileageData.ToArray(), X.ToArray());
                YSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaInplace(MileageData.ToArray(), Y.ToArray());
                ZSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaInplace(MileageData.ToArray(), Z.ToArray());
                HeadAngleSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaInplace(MileageData.ToArray(), HeadAngle.ToArray());
                RollAngleSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaInplace(MileageData.ToArray(), RollAngle.ToArray());
                PitchAngleSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaInplace(MileageData.ToArray(), PitchAngle.ToArray());
            }
            catch (Exception e)
            {
                // Any failure in reading, derivation or spline building lands here; finally closes
                // the reader either way.
                YUI.WPF.YControls.YMessageBox.ShowWindow("计算伪POS姿态发生错误！" + e.Message, true);
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// 从IE软件返回的POS解析POS数据
        /// </summary>
        /// <param name="posFilePathName"></param>
        /// <param name="offsetN"></param>
        /// <param name="offsetE"></param>
        /// <param name="offsetH"></param>
        /// <param name="rotateAngle"></param>
        /// <param name="scale"></param>
        void PosFromIESoftware(string posFilePathName, double offsetN, double offsetE, double offsetH, double rotateAngle, double scale)
        {
            //读取POS文件
            string[] lines = File.ReadAllLines(posFilePathName);
            int rowSize = lines.Length;
            // The rotation is converted to radians for the coordinate rotation below. The heading,
            // in degrees, takes the rotation back in degrees.
            rotateAngle = rotateAngle / 180.0 * Math.PI;

            // A short file only raises a warning; parsing still goes on.
            if (rowSize <= 1000)
            {
                YUI.WPF.YControls.YMessageBox.ShowWindow("IE轨迹文件记录少于1000条，时间太短！", true);
            }

            try
            {
                var firstText = lines[0];
                // The end time comes from the next-to-last line; a file with fewer than two lines
                // throws here and is reported by the catch below.
                var lastText = lines[rowSize - 2];

                var result1 = ParseIeRecord(firstText, out DateTime start, out _, out _, out _, out _, out _, out _, out _, out _, out _);
                var result2 = ParseIeRecord(lastText, out DateTime end, out _, out _, out _, out _, out _, out _, out _, out _, out _);
                // If either bound fails to parse, nothing is loaded and the splines are not built.
                if (!result1 || !result2)
                {
                    YUI.WPF.YControls.YMessageBox.ShowWindow("IE轨迹文件记录读取错误！", true);
                    return;
                }
                StartDateTime = start; EndDateTime = end;
                // Vectors are sized to every line and cut to the records that parse, so a line
                // that fails to parse leaves no zero time in the sorted order.
                TimeData = Vector<double>.Build.Dense(rowSize, 0); Z = Vector<double>.Build.Dense(rowSize, 0);
                X = Vector<double>.Build.Dense(rowSize, 0); Y = Vector<double>.Build.Dense(rowSize, 0);
                Latitude = Vector<double>.Build.Dense(rowSize, 0); Longtitude = Vector<double>.Build.Dense(rowSize, 0);
                HeadAngle = Vector<double>.Build.Dense(rowSize, 0);
                RollAngle = Vector<double>.Build.Dense(rowSize, 0);
                PitchAngle = Vector<double>.Build.Dense(rowSize, 0);

                int count = 0;
                for (int i = 0; i < lines.Length; i++)
                {
                    var record = lines[i];
                    var parseResult = ParseIeRecord(record, out DateTime dt, out double time, out double latitude, out double longtitude, out double x, out double y, out double z, out double headAngle, out double rollAngle, out double pitchAngle);
                    if (!parseResult)
                        continue;
                    //GPS秒
                    TimeData[count] = time;
                    //东北天
                    X[count] = offsetN + scale * (Math.Cos(rotateAngle) * x - Math.Sin(rotateAngle) * y);
                    Y[count] = offsetE + scale * (Math.Sin(rotateAngle) * x + Math.Cos(rotateAngle) * y);
                    Z[count] = offsetH + z;
                    HeadAngle[count] = headAngle + rotateAngle / Math.PI * 180;
                    RollAngle[count] = rollAngle;
                    PitchAngle[count] = pitchAngle;
                    Latitude[count] = latitude;
                    Longtitude[count] = longtitude;
                    count++;
                }
                Vector<double> Records(Vector<double> v) => v.SubVector(0, count);
                TimeData = Records(TimeData); X = Records(X); Y = Records(Y); Z = Records(Z);
                Latitude = Records(Latitude); Longtitude = Records(Longtitude);
                HeadAngle = Records(HeadAngle); RollAngle = Records(RollAngle); PitchAngle = Records(PitchAngle);
            }
            catch (Exception)
            {
                YUI.WPF.YControls.YMessageBox.ShowWindow("解析IE轨迹时间失败！\n时间格式为：年 月 日 时 分 秒 GPS周 GPS秒", true);
            }

            // The splines are built outside the try, from whatever was loaded, so an error here
            // reaches the constructor's catch. InterpolateAkimaSorted expects TimeData in
            // ascending order, so the file's records must be in time order.
            XSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), X.ToArray());
            YSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), Y.ToArray());
            ZSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), Z.ToArray());
            HeadAngleSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), HeadAngle.ToArray());
            RollAngleSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), RollAngle.ToArray());
            PitchAngleSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), PitchAngle.ToArray());
            LongtitudeSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), Longtitude.ToArray());
            LatitudeSpline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateAkimaSorted(TimeData.ToArray(), Latitude.ToArray());

            // The route polyline keeps a vertex about every metre; only this reader sets it.
            RoutePolyline2D = ResampleRoutePolyline2D(1);
        }

        /// <summary>
        /// UTC时间转GPS周、GPS秒
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="second"></param>
        /// <param name="weekNo"></param>
        /// <param name="secondOfweek"></param>
        /// <returns></returns>
        double UTC2GPS(int year, int month, int day, int hour, int minute, double second, out int weekNo, out double secondOfweek)
        {
            //从1980年到现在共有几年
            int daysBefore = 0, daysThisYear = 0;
            // Sums 365 or 366 days for each whole year from 1980 up to the given year, using the
            // Gregorian leap-year rule.
            for (int i = 1980; i < year; i++)
            {
                //闰年往前
                if ((i % 4 == 0 && i % 100 != 0) || i % 400 == 0)
                    daysBefore += 366;
                else
                    daysBefore += 365;
            }

            // Adds the days of each whole month before the given one; February, the default case,
            // gets 29 in a leap year.
            for (int i = 1; i < month; i++)
            {
                switch (i)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        daysThisYear += 31;
                        break;
                    case 4:
                    case 6:
                    case 9:
                    case 11:
                        daysThisYear += 30;
                        break;
                    default:
                        if ((year % 4 == 0 && year % 100 != 0) || year % 400 == 0)
                            daysThisYear += 29;
                        else
                            daysThisYear += 28;
                        break;
                }
            }
            // Subtracting 6 makes the sixth day of January 1980 day 0, the start of week 0; the
            // thirteenth day of that month gives days = 7 and week 1.
            int days = daysThisYear + day + daysBefore - 6;
            weekNo = days / 7;
            // A fixed 18 seconds is added to the second of week, so it can pass 604800 late in the
            // week, while the total stays consistent. Example: days = 7 at midnight gives week 1,
            // second of week 18 and a total of 604818.
            secondOfweek = days % 7 * 86400 + hour * 3600 + minute * 60 + second + 18;
            double totalSecond = weekNo * 7 * 24 * 60 * 60 + secondOfweek;
            return totalSecond;
        }
    }
}
