/*
 * Holds one row of a horizontal-curve table for a tunnel or bridge and derives summary figures
 * from it. The stored mileages form three ranges: the line and the left and right track curves.
 * The computed properties reduce them to the overall lowest and highest mileage, their midpoint, a
 * chainage string, the smaller valid radius and the summed range lengths. Any number left unset
 * reads as 0 and still enters these figures.
 */
using EnumsNET;
using MathNet.Numerics;
using Newtonsoft.Json;
using System;
using System.Linq;


namespace Talrodex.Core
{
    /// <summary>
    /// 2021年7月21日 添加
    /// 铁路建界专用（暂不需要）存储文件 设计统计表 子项：水平曲线数据表
    /// </summary>
    public struct HorizontalCurveForRailwayClearance
    {
        /// <summary>
        /// 隧道或桥梁名称
        /// </summary>
        public string ProjectName { set; get; }

        /// <summary>
        /// 合并线路名（上行/下行/联络线）
        /// </summary>
        public string Zone { set; get; }

        /// <summary>
        /// 区间名
        /// </summary>
        public string TunnelOrBridgeName { set; get; }

        /// <summary>
        /// 线路起点
        /// </summary>
        public double LineStartMileage { set; get; }

        /// <summary>
        /// 线路终点
        /// </summary>
        public double LineEndMileage { set; get; }

        /// <summary>
        /// 左线曲线最小曲线半径，单位为米
        /// </summary>
        public double LeftMinCurveRadius { set; get; }

        /// <summary>
        /// 左线曲线起点里
        /// </summary>
        public double LeftCurveStartMileage { set; get; }

        /// <summary>
        /// 左线曲线终点里程
        /// </summary>
        public double LeftCurveEndMileage { set; get; }

        /// <summary>
        /// 左线曲线超高值
        /// </summary>
        public double LeftCurveOutTrackSuperHeight { set; get; }

        /// <summary>
        /// 右线曲线最小曲线半径，单位为米
        /// </summary>
        public double RightMinCurveRadius { set; get; }

        /// <summary>
        /// 右线曲线起点
        /// </summary>
        public double RightCurveStartMileage { set; get; }

        /// <summary>
        /// 右线曲线终点
        /// </summary>
        public double RightCurveEndMileage { set; get; }

        /// <summary>
        /// 右线曲线超高值
        /// </summary>
        public double RightCurveOutTrackSuperHeight { set; get; }

        /// <summary>
        /// 最小里程（综合计算）
        /// </summary>
        public double MinMileage {
            get {
                var lineMin = Math.Min(LineStartMileage, LineEndMileage);
                var leftCurveMin = Math.Min(LeftCurveStartMileage, LeftCurveEndMileage);
                var rightCurveMin = Math.Min(RightCurveStartMileage, RightCurveEndMileage);
                return Math.Min(Math.Min(lineMin, leftCurveMin), rightCurveMin);
            }
        }

        /// <summary>
        /// 最大里程（综合计算）
        /// </summary>
        public double MaxMileage {
            // Mirrors MinMileage; with the ranges above the result is 2000.
            get {
                var lineMax = Math.Max(LineStartMileage, LineEndMileage);
                var leftCurveMax = Math.Max(LeftCurveStartMileage, LeftCurveEndMileage);
                var rightCurveMax = Math.Max(RightCurveStartMileage, RightCurveEndMileage);
                return Math.Max(Math.Max(lineMax, leftCurveMax), rightCurveMax);
            }
        }

        /// <summary>
        /// 中间里程（综合计算）
        /// </summary>
        public double MiddleMileage {
            // Rounded to 2 decimals with Math.Round's default to-even rule; e.g. 1000 and 1500.555
            // average to 1250.2775, returned as 1250.28.
            get {
                double middle = Math.Round((MinMileage + MaxMileage) * 0.5, 2);
                return middle;
            }
        }

        /// <summary>
        /// 桥梁起止里程（综合计算）
        /// </summary>
        public string StartEndMileage {
            // Recomputes the same extremes, rounds them to 2 decimals and splits each into floored
            // kilometres and a metre remainder; e.g. 12345.678 becomes 12345.68, giving 12 and
            // 345.68.
            get {
                var lineMin = Math.Min(this.LineStartMileage, this.LineEndMileage);
                var leftCurveMin = Math.Min(this.LeftCurveStartMileage, this.LeftCurveEndMileage);
                var rightCurveMin = Math.Min(this.RightCurveStartMileage, this.RightCurveEndMileage);
                var lineMax = Math.Max(this.LineStartMileage, this.LineEndMileage);
                var leftCurveMax = Math.Max(this.LeftCurveStartMileage, this.LeftCurveEndMileage);
                var rightCurveMax = Math.Max(this.RightCurveStartMileage, this.RightCurveEndMileage);
                var min = Math.Round(Math.Min(Math.Min(lineMin, leftCurveMin), rightCurveMin), 2);
                var max = Math.Round(Math.Max(Math.Max(lineMax, leftCurveMax), rightCurveMax), 2);
                //起点1****.**
                double minKm = Math.Floor(min / 1000.0);
                // Both chainages are rounded to the 2 decimals shown before the kilometres are split
                // off, so 21999.996 gives "K22+000.00".
                var point1 = Math.Round(min - minKm * 1000, 2).ToString("000.00");
                //终点1****.**
                double maxKm = Math.Floor(max / 1000.0);
                var point2 = Math.Round(max - maxKm * 1000, 2).ToString("000.00");
                // The 000.00 format pads the remainder, so a maximum of 13005.3 shows as
                // K13+005.30 and the whole reads K12+345.68-K13+005.30; a negative mileage such as
                // -0.5 floors to K-1+999.50.
                return string.Format("K{0}+{1}-K{2}+{3}", minKm, point1, maxKm, point2);
            }
        }

        /// <summary>
        /// 左右隧道中最小转弯半径（综合计算）
        /// 按铁路建筑界限系统规范中要求提取
        /// </summary>
        public double MinRadius {
            // A radius of 0 or below marks a side with no curve, and the four branches exclude
            // each other; e.g. left 0, right 800 gives 800, and left 600, right 800 gives 600. NaN
            // results when neither side is positive, and also when a radius is NaN, since every
            // comparison then fails.
            get {
                var minRadius = double.NaN;
                if (this.LeftMinCurveRadius <= 0 && this.RightMinCurveRadius > 0) {
                    minRadius = this.RightMinCurveRadius;
                }
                if (this.LeftMinCurveRadius > 0 && this.RightMinCurveRadius <= 0) {
                    minRadius = this.LeftMinCurveRadius;
                }
                if (this.LeftMinCurveRadius > 0 && this.RightMinCurveRadius > 0) {
                    minRadius = Math.Min(this.LeftMinCurveRadius, this.RightMinCurveRadius);
                }
                if (this.LeftMinCurveRadius <= 0 && this.RightMinCurveRadius <= 0) {
                    minRadius = double.NaN;
                }
                return minRadius;
            }
        }

        /// <summary>
        /// 综合总里程计算
        /// </summary>
        public double TotalMileage {
            get {
                var lineLength = Math.Abs(LineEndMileage - LineStartMileage);
                var leftCurveLength = Math.Abs(LeftCurveEndMileage - LeftCurveStartMileage);
                var rightCurveLength = Math.Abs(RightCurveEndMileage - RightCurveStartMileage);
                return lineLength + leftCurveLength + rightCurveLength;
            }
        }

        /// <summary>
        /// 桥梁中左右隧道中最大超高
        /// </summary>
        public double MaxSuperHeight => Math.Max(this.LeftCurveOutTrackSuperHeight, this.RightCurveOutTrackSuperHeight);
    }
}
