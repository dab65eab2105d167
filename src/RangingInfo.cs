/*
 * Holds one ranging record: a type, a mileage string, named points and the distances computed from
 * them, and loads such records from JSON .dist files. Update reads the slice's X and Y arrays at
 * each point's Row, writes rounded coordinates back into the points, and rebuilds Distances in a
 * fixed order for each Type. LoadRangeFile gathers the records of every scan file in a project
 * through DeserializeFromDistFile. It then sorts them by mileage in the direction of the project's
 * scan order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Talrodex.Core
{
    /// <summary>
    /// Row is the index into a slice's scan point arrays. X and Y are filled in by the distance
    /// calculations, rounded to four places.
    /// </summary>
    public class RangingPoint
    {
        public string Name { get; set; }

        public int Column { get; set; }

        public int Row { get; set; }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// For a segment dislocation both names are the same point's name, and Distance may be NaN.
    /// </summary>
    public class RangingDistance
    {
        public string StartName { get; set; }

        public string EndName { get; set; }

        public double Distance { get; set; }
    }

    /// <summary>
    /// Update reads a fixed number of entries from Points for each Type: two, four, three, five and
    /// five.
    /// </summary>
    public class RangingInfo
    {
        #region 基本属性

        /// <summary>
        /// 测距点类型
        /// </summary>
        public RangingType Type { get; set; }

        /// <summary>
        /// 测距点里程
        /// </summary>
        public string Mileage { get; set; }

        /// <summary>
        /// 测距点坐标
        /// </summary>
        public List<RangingPoint> Points { get; set; }

        /// <summary>
        /// 测距距离
        /// </summary>
        public List<RangingDistance> Distances { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        #endregion

        #region 核心计算

        /// <summary>
        /// Returns null when the slice is null, when either Row is outside 0 to ScanPointNumber -
        /// 1, or when either point lies within 0.01 of the origin. Otherwise it stores both rounded
        /// coordinates into the points and returns their straight-line distance; for example, (3,
        /// 4) to (6, 8) gives 5.
        /// </summary>
        RangingDistance CalculateCoordinateAndDistance(Slice slice, RangingPoint ptStart, RangingPoint ptEnd)
        {
            if (slice == null) { return null; }

            int revStart = ptStart.Row;
            int revEnd = ptEnd.Row;

            RangingDistance distance = null;

            if (revStart >= 0 && revStart < slice.ScanPointNumber &&
                revEnd >= 0 && revEnd < slice.ScanPointNumber)
            {
                double startX = slice.CoordX[revStart];
                double startY = slice.CoordY[revStart];
                double endX = slice.CoordX[revEnd];
                double endY = slice.CoordY[revEnd];

                MathNet.Spatial.Euclidean.Point2D p2DStart = new MathNet.Spatial.Euclidean.Point2D(startX, startY);
                MathNet.Spatial.Euclidean.Point2D p2DEnd = new MathNet.Spatial.Euclidean.Point2D(endX, endY);
                MathNet.Spatial.Euclidean.Point2D p2DZero = new MathNet.Spatial.Euclidean.Point2D(0, 0);
                // Points within 0.01 of the origin are treated as empty returns and give no
                // distance.
                bool bIsNonZeroStart = p2DStart.DistanceTo(p2DZero) > 0.01;
                bool bIsNonZeroEnd = p2DEnd.DistanceTo(p2DZero) > 0.01;
                if (bIsNonZeroStart && bIsNonZeroEnd)
                {
                    ptStart.X = Math.Round(startX, 4);
                    ptStart.Y = Math.Round(startY, 4);
                    ptEnd.X = Math.Round(endX, 4);
                    ptEnd.Y = Math.Round(endY, 4);

                    distance = new RangingDistance()
                    {
                        StartName = ptStart.Name,
                        EndName = ptEnd.Name,
                        Distance = Math.Round(p2DStart.DistanceTo(p2DEnd), 4)
                    };
                }
            }

            return distance;
        }

        /// <summary>
        /// Compares the distances to the centre of the scan points that lie offset rows before and
        /// after pointF. For example, 2.51 and 2.50 give 0.01, which is kept, while 2.53 and 2.50
        /// give 0.03, which is at least 0.02 and becomes NaN. Checking only the two outer indices
        /// is enough, because pointF.Row lies between them.
        /// </summary>
        RangingDistance CalculateSegmentDislocation(Slice slice, RangingPoint pointF, double centerX, double centerY, int offset = 10)
        {
            if (slice == null) { return null; }

            int revF = pointF.Row;
            // With the default offset of 10, a Row below 10, or a Row of ScanPointNumber - 10 or
            // more, gives null.
            int revSF = pointF.Row - offset;
            int revEF = pointF.Row + offset;
            RangingDistance distance = null;

            if (revSF >= 0 && revSF < slice.ScanPointNumber &&
                 revEF >= 0 && revEF < slice.ScanPointNumber)
            {
                // pointF's coordinates are written here, before the centre check, so they change
                // even when null is returned.
                pointF.X = Math.Round(slice.CoordX[revF], 4);
                pointF.Y = Math.Round(slice.CoordY[revF], 4);

                double sfX = slice.CoordX[revSF];
                double sfY = slice.CoordY[revSF];
                double efX = slice.CoordX[revEF];
                double efY = slice.CoordY[revEF];

                MathNet.Spatial.Euclidean.Point2D p2DSF = new MathNet.Spatial.Euclidean.Point2D(sfX, sfY);
                MathNet.Spatial.Euclidean.Point2D p2DEF = new MathNet.Spatial.Euclidean.Point2D(efX, efY);
                MathNet.Spatial.Euclidean.Point2D p2DC = new MathNet.Spatial.Euclidean.Point2D(centerX, centerY);
                // Neighbours within 1.5 of the centre are rejected.
                bool bIsOkStart = p2DSF.DistanceTo(p2DC) > 1.5;
                bool bIsOkEnd = p2DEF.DistanceTo(p2DC) > 1.5;
                if (bIsOkStart && bIsOkEnd)
                {
                    // Positive when the earlier neighbour is farther from the centre than the
                    // later one.
                    double dislocation = Math.Round(p2DSF.DistanceTo(p2DC) - p2DEF.DistanceTo(p2DC), 4);
                    if (Math.Abs(dislocation) >= 0.02)
                    { dislocation = double.NaN; }

                    distance = new RangingDistance()
                    {
                        StartName = pointF.Name,
                        EndName = pointF.Name,
                        Distance = dislocation
                    };
                }
            }

            return distance;
        }

        /// <summary>
        /// Recomputes Distances from the slice for the current Type and returns true only when the
        /// results that type needs are present. circle holds the fitted centre in its first two
        /// entries and is used only for SegmentDislocation. Null results stay in Distances so that
        /// each position keeps its meaning.
        /// </summary>
        public bool Update(Slice slice, MathNet.Numerics.LinearAlgebra.Vector<double> circle)
        {
            bool update = false;

            if (Type == RangingType.Profile)
            {
            }

            if (Type == RangingType.SingleDistance)
            {
                RangingPoint ptStart = Points[0];
                RangingPoint ptEnd = Points[1];
                RangingDistance dis = CalculateCoordinateAndDistance(slice, ptStart, ptEnd);

                Distances = new List<RangingDistance>();
                Distances.Add(dis);
                if (dis != null) { update = true; }
            }

            if (Type == RangingType.DoubleDistance)
            {
                // The pairs are Points[0] to Points[2] and Points[1] to Points[3], not neighbours
                // in the list.
                RangingPoint ptStart1 = Points[0];
                RangingPoint ptStart2 = Points[2];
                RangingPoint ptEnd1 = Points[1];
                RangingPoint ptEnd2 = Points[3];

                RangingDistance dis1 = CalculateCoordinateAndDistance(slice, ptStart1, ptStart2);
                RangingDistance dis2 = CalculateCoordinateAndDistance(slice, ptEnd1, ptEnd2);

                Distances = new List<RangingDistance>();
                Distances.Add(dis1);
                Distances.Add(dis2);
                if (dis1 != null && dis2 != null) { update = true; }
            }

            if (Type == RangingType.ThreeDistance)
            {
                RangingPoint ptStart = Points[0];
                RangingPoint ptStart1 = Points[1];
                RangingPoint ptEnd = Points[2];

                // Points[2] is the shared end; the list holds 0-2, then 1-2, then 0-1.
                RangingDistance dis2 = CalculateCoordinateAndDistance(slice, ptStart, ptEnd);
                RangingDistance dis21 = CalculateCoordinateAndDistance(slice, ptStart1, ptEnd);
                RangingDistance dis3 = CalculateCoordinateAndDistance(slice, ptStart, ptStart1);
                Distances = new List<RangingDistance>();
                Distances.Add(dis2);
                Distances.Add(dis21);
                Distances.Add(dis3);
                if (dis3 != null && dis21 != null && dis2 != null) { update = true; }
            }

            if (Type == RangingType.QuadrupleDistance)
            {
                RangingPoint ptStart = Points[0];
                RangingPoint ptStart1 = Points[1];
                RangingPoint ptStart2 = Points[2];
                RangingPoint ptEnd1 = Points[3];
                RangingPoint ptEnd = Points[4];

                RangingDistance dis2 = CalculateCoordinateAndDistance(slice, ptStart, ptEnd);
                RangingDistance dis21 = CalculateCoordinateAndDistance(slice, ptStart1, ptEnd1);
                RangingDistance dis3 = CalculateCoordinateAndDistance(slice, ptStart, ptStart2);
                RangingDistance dis31 = CalculateCoordinateAndDistance(slice, ptEnd, ptStart2);

                // The list order, 0-4, 0-2, 4-2, 1-3, differs from the order in which the values
                // were computed.
                Distances = new List<RangingDistance>();
                Distances.Add(dis2);
                Distances.Add(dis3);
                Distances.Add(dis31);
                Distances.Add(dis21);

                if (dis2 != null && dis21 != null && dis3 != null && dis31 != null) { update = true; }
            }

            if (Type == RangingType.SegmentDislocation && circle != null)
            {
                Distances = new List<RangingDistance>();
                double cenX = circle[0];
                double cenY = circle[1];

                // Each of the first five points gets its own dislocation against the circle
                // centre, using an offset of ten rows.
                for (int i = 0; i < 5; i++)
                {
                    RangingPoint pf = Points[i];
                    RangingDistance distance = CalculateSegmentDislocation(slice, pf, cenX, cenY, 10);
                    Distances.Add(distance);
                    // This type reports an update when at least one of the five results exists.
                    if (distance != null) { update = true; }
                }
            }

            if (Type == RangingType.RingDislocation)
            {
            }

            return update;
        }

        #endregion

        #region 序列化反序列化

        public static List<RangingInfo> LoadRangeFile(ProjectDirectory directory)
        {
            if (directory == null) { return null; }

            List<RangingInfo> dists = new List<RangingInfo>();
            for (int i = 0; i < directory.ScanFiles.Count; i++)
            {
                try
                {
                    // Each scan file's .dist path is derived from its full scan file path. A
                    // failure for one file is ignored, so the remaining files still load.
                    string distFile = ScanDirectoryInfo.DefaultDistFilePathName(directory.ScanFiles[i].ScanFilePathName.FullName);
                    List<RangingInfo> ds = DeserializeFromDistFile(distFile);
                    if (ds != null && ds.Count > 0)
                    {
                        dists.AddRange(ds);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Sorting compares the Mileage strings as text, ascending or descending according to
            // the project's scan order.
            MileageOrder order = ScanModeConvertToMileageOrder.ToMileageOrder(directory.ScanOrder);
            if (order == MileageOrder.Asc)
            {
                dists = dists.OrderBy(range => range.Mileage).ToList();
            }
            else
            {
                dists = dists.OrderByDescending(range => range.Mileage).ToList();
            }

            return dists;
        }

        /// <summary>
        /// Returns null for an empty or missing path, or when reading or parsing fails, in which
        /// case a message box shows the error. Dates in the JSON use the yyyy-MM-dd HH:mm:ss
        /// format.
        /// </summary>
        public static List<RangingInfo> DeserializeFromDistFile(string filePathName)
        {
            List<RangingInfo> dists = null;

            if (string.IsNullOrEmpty(filePathName) || !File.Exists(filePathName))
            { return dists; }

            try
            {
                string json = File.ReadAllText(filePathName);
                dists = YUI.WPF.YUtil.YJsonHelper.DeserializeToList<RangingInfo>(json, "yyyy-MM-dd HH:mm:ss")?.ToList();
            }
            catch (Exception ex)
            {
                YUI.WPF.YControls.YMessageBox.ShowWindow("加载.dist文件失败！\n" + ex.Message, true);
            }
            return dists;
        }

        #endregion
    }
}
