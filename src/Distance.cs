/*
 * Computes 2D distances from a point to a point, a segment, a rectangle outline, a polyline or a
 * closed polygon. Every shape case except the point reduces to PointToSegmentDistance, which uses
 * only pairwise point distances. It snaps near-coincident points to 0 and returns the nearer
 * endpoint when the foot of the perpendicular falls outside the segment. Otherwise it derives the
 * height from Heron's formula. PointToShapeDistance picks the case from the runtime type of the
 * shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;

namespace Talrodex.Core
{
    //本类的内容均为点到线的距离，因此将点视为原始点，线的两个端点依次视为点1、点2，三角形的三个顶点依次视为点0、点1、点2
        
    /// <summary>
    /// 计算距离
    /// </summary>
    public static class Distance
    {
        //点到线段的距离，线段两端点分别为点1和点2（下标1和2可理解为，点1和点2是任意顺序的）
        private static double PointToSegmentDistance(double pointX0, double pointY0, double lineX1, double lineY1, double lineX2, double lineY2)
        {
            double result;

            //为了更严谨，将原始点与其中一个线段坐标相同视为点与线的距离为0（尽管不是0，但视为0）
            if (PointToPointDistance(pointX0, pointY0, lineX1, lineY1) <= 1e-6 ||
                PointToPointDistance(pointX0, pointY0, lineX2, lineY2) <= 1e-6)
            {
                result = 0;
                return result;
            }

            //假设两论坐标在同一坐标处，则视为点到线的距离，也是点到坐标的距离
            if (PointToPointDistance(lineX1, lineY1, lineX2, lineY2) <= 1e-6)
            {
                // A segment shorter than 1e-6 is treated as a single point; this must come before
                // the Heron step, which divides by the segment length.
                result = PointToPointDistance(pointX0, pointY0, lineX1, lineY1);
                return result;
            }

            //点到线1或点2点的距离，大于线1和点2的距离（组成钝角三角形的形状）,则点到线的距离，为点到颈点的距离
            if (Math.Pow(PointToPointDistance(pointX0, pointY0, lineX2, lineY2), 2) >= (Math.Pow(
                         PointToPointDistance(lineX1, lineY1, lineX2, lineY2), 2) +
                     Math.Pow(PointToPointDistance(pointX0, pointY0, lineX1, lineY1), 2)))
            {
                // When PB² ≥ AB² + PA², the angle at endpoint A is 90° or more, so the
                // perpendicular foot lies outside the segment and A is the nearest point.
                result = PointToPointDistance(pointX0, pointY0, lineX1, lineY1);
                return result;
            }
            if (Math.Pow(PointToPointDistance(pointX0, pointY0, lineX1, lineY1), 2) >= (Math.Pow(
                         PointToPointDistance(lineX1, lineY1, lineX2, lineY2), 2) +
                     Math.Pow(PointToPointDistance(pointX0, pointY0, lineX2, lineY2), 2)))
            {
                // Mirror test for endpoint B. E.g. P(3,0), A(-1,0), B(1,0): PB² = 4 ≥ 4 + 16 fails
                // above, PA² = 16 ≥ 4 + 4 holds here, so the result is PB = 2.
                result = PointToPointDistance(pointX0, pointY0, lineX2, lineY2);
                return result;
            }

            //海伦公式求三角形的面积，进而求点0到线段（点1和点2）的距离
            double p = (PointToPointDistance(lineX1, lineY1, lineX2, lineY2) +
                        PointToPointDistance(pointX0, pointY0, lineX1, lineY1) +
                        PointToPointDistance(pointX0, pointY0, lineX2, lineY2)) / 2;
            // For nearly collinear points rounding can make the product slightly negative, so it
            // is taken as 0 there and the area is 0 rather than NaN.
            double triangleArea = Math.Sqrt(Math.Max(0, p * (p - PointToPointDistance(lineX1, lineY1, lineX2, lineY2)) *
                                            (p - PointToPointDistance(pointX0, pointY0, lineX1, lineY1)) *
                                            (p - PointToPointDistance(pointX0, pointY0, lineX2, lineY2))));

            //利用三角形面积公式S=1/2*a*H,反算H。
            result = 2 * triangleArea / PointToPointDistance(lineX1, lineY1, lineX2, lineY2); //高即是所要求的最短距离
            // Height on base AB is 2 × area / |AB|. E.g. P(0,1), A(-1,0), B(1,0): sides √2, √2 and
            // 2, p = 1 + √2, area = 1, height = 2 × 1 / 2 = 1.
            return result;
        }

        /// <summary>
        /// Plain Euclidean distance, which every other method here builds on.
        /// </summary>
        public static double PointToPointDistance(double x1, double y1, double x2, double y2)
        {
            return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }

        /// <summary>
        /// 转换为点到矩形各边距离之中最短的距离
        /// </summary>
        /// <param name="pointX0"></param>
        /// <param name="pointY0"></param>
        /// <param name="rectLeft"></param>
        /// <param name="rectRight"></param>
        /// <param name="rectTop"></param>
        /// <param name="rectBottom"></param>
        /// <returns></returns>
        private static double PointToRectangleDistance(double pointX0, double pointY0, double rectLeft, double rectRight, double rectTop, double rectBottom)
        {
            // Measures to each of the four edges, so a point inside the rectangle gets its
            // distance to the nearest edge, not 0.
            double line1 = PointToSegmentDistance(pointX0, pointY0, rectLeft, rectTop, rectRight, rectTop);
            double line2 = PointToSegmentDistance(pointX0, pointY0, rectRight, rectTop, rectRight, rectBottom);
            double line3 = PointToSegmentDistance(pointX0, pointY0, rectLeft, rectBottom, rectRight, rectBottom);
            double line4 = PointToSegmentDistance(pointX0, pointY0, rectLeft, rectTop, rectLeft, rectBottom);
            return new List<double>() { line1, line2, line3, line4 }.Min();
        }

        /// <summary>
        /// 计算点距离折线距离
        /// </summary>
        /// <param name="pointX0"></param>
        /// <param name="pointY0"></param>
        /// <param name="pointList"></param>
        /// <returns></returns>
        public static double PointToPolylineDistance(double pointX0, double pointY0, List<Point> pointList)
        {
            // Starts at double.MaxValue, so a list with fewer than two points returns
            // double.MaxValue.
            double min = double.MaxValue;
            for (int i = 0; i < pointList.Count - 1; i++)
            {
                // Each consecutive pair of points is one segment, and the result is the smallest
                // segment distance.
                var distance = PointToSegmentDistance(pointX0, pointY0, pointList[i].X, pointList[i].Y, pointList[i + 1].X, pointList[i + 1].Y);
                if (distance < min)
                {
                    min = distance;
                }
            }
            return min;
        }

        /// <summary>
        /// 点到图形的距离
        /// </summary>
        /// <param name="pointX0"></param>
        /// <param name="pointY0"></param>
        /// <param name="shape">图形</param>
        /// <returns></returns>
        public static double PointToShapeDistance(double pointX0, double pointY0, object shape)
        {
            double toShapeDistance = 0;
            // Only Rect, Polyline, Polygon and Point are handled; any other object throws.
            if (shape is Rect rectangle)
            {
                toShapeDistance = PointToRectangleDistance(pointX0, pointY0, rectangle.Left, rectangle.Right, rectangle.Top, rectangle.Bottom);
            }
            else if (shape is Polyline polyline)
            {
                toShapeDistance = PointToPolylineDistance(pointX0, pointY0, polyline.Points.ToList());
            }
            else if (shape is Polygon polygon)
            {
                var points = polygon.Points.ToList();
                // Appending the first vertex adds the closing edge from the last vertex back to
                // the first, so a triangle ABC is measured over AB, BC and CA.
                points.Add(points[0]);
                toShapeDistance = PointToPolylineDistance(pointX0, pointY0, points);
            }
            else if (shape is Point point)
            {
                toShapeDistance = PointToPointDistance(pointX0, pointY0, point.X, point.Y);
            }
            else
            {
                throw new Exception("形状暂不支持");
            }
            return toShapeDistance;
        }
    }
}
