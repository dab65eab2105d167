/*
 * Derives the geometry for unrolling a circular scan into an image from a Tag, a scanner status
 * and a pixel size, all within one constructor. VectorX and VectorY are get-only and are filled
 * there with the x and y of each valid scan point on a circle of the default diameter, measured
 * from the scanner.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Drawing.Imaging;


namespace Talrodex.Core
{
    /// <summary>
    /// 正射投影参数
    /// </summary>
    public struct OrthoProjectionParameter
    {
        /// <summary>
        /// 中心x
        /// </summary>
        public double CenterX { get; set; }
        /// <summary>
        /// 中心y
        /// </summary>
        public double CenterY { get; set; }
        /// <summary>
        /// 直径
        /// </summary>
        public double Diameter { get; set; }
        /// <summary>
        /// 有效扫描角
        /// </summary>
        public double ValidScanAng { get; set; }
        /// <summary>
        /// 有效扫描点数
        /// </summary>
        public int ValidScanPointNumber { get; set; }
        /// <summary>
        /// 扫描间隔
        /// </summary>
        public double LineInterval { get; set; }

        /// <summary>
        /// 图像高度
        /// </summary>
        public int ImageHeight
        {
            get;
            set;
        }
        /// <summary>
        /// 图像宽度
        /// </summary>
        public int ImageWidth
        {
            get;
            set;
        }
        public MathNet.Numerics.LinearAlgebra.Vector<double> VectorX { get; }
        public MathNet.Numerics.LinearAlgebra.Vector<double> VectorY { get; }
        public double OrthoImageResolution { get; set; }



        /// <summary>
        /// 正射投影参数构造函数
        /// </summary>
        /// <param name="tag">扫描参数</param>
        /// <param name="scannerWorkStatus">扫描仪工作状态</param>
        /// <param name="resolution">设置的分辨率</param>
        public OrthoProjectionParameter(Tag tag, ScannerWorkStatus scannerWorkStatus, double resolution) : this()
        {
            CenterX = tag.DefCenterX;
            CenterY = tag.DefCenterY;
            Diameter = tag.DefDiameter;

            // Both track indices count inclusively, so left 900 and right 100 give 801 points.
            // ValidScanAng then scales the full ScanAngle by that share of ScanPointNumber, so 801
            // of 1000 points over 360 degrees give about 288.4 degrees.
            ValidScanPointNumber = scannerWorkStatus.LeftTrackBaltIndex - scannerWorkStatus.RightTrackBaltIndex+1;
            ValidScanAng = ValidScanPointNumber * 1.0 / tag.ScanPointNumber* tag.ScanAngle;


            OrthoImageResolution = resolution;
            // thetaR is pi minus half the unscanned gap, so 270 valid degrees give 180 - 45 = 135
            // degrees, in radians. srcAngle then follows from the law of sines, with CenterY
            // opposite srcAngle and half the diameter opposite thetaR, and effAngle is the
            // remaining angle of that triangle.
            double thetaR = Math.PI - ((360 - ValidScanAng) * 0.5 / 180 * Math.PI);
            double srcAngle = Math.Asin(Math.Sin(thetaR) / (Diameter * 0.5) * CenterY);
            double effAngle = Math.PI - thetaR - srcAngle;
            double correctHeight = Diameter * (Math.PI - effAngle);
            double widthCorr = tag.DefWidth;
            ImageWidth = (int)(widthCorr / resolution);
            // The width is DefWidth divided by the resolution, truncated. The height keeps the
            // ratio correctHeight : DefWidth, so it comes to about correctHeight / resolution
            // pixels.
            ImageHeight = (int)(ImageWidth * (correctHeight / widthCorr));
            LineInterval = resolution;
            VectorX = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(ValidScanPointNumber);
            VectorY = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(ValidScanPointNumber);
            double step = ValidScanAng / 180 * Math.PI / ValidScanPointNumber;
            // Angles are taken from the vertical, and the arc is symmetric about it. For example,
            // 270 degrees starts at -135 degrees.
            double minAng = -0.5 * ValidScanAng / 180 * Math.PI;
            for (int i = 0; i < ValidScanPointNumber; i++)
            {
                double angl = minAng + i * step;
                VectorX[i] = Diameter * 0.5 * Math.Sin(angl) * -1;
                VectorY[i] = Diameter * 0.5 * Math.Cos(angl);


            }






        }
    }
}
