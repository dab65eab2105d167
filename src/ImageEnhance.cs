/*
 * Turns scanner intensity data into gray images. FaroGrayScaleAdjust remaps raw values to bytes
 * with a piecewise-linear curve chosen by section type. InterpolateMobile2DImage resamples a
 * matrix onto an even grid; its rows are scan points from trackBaltCenterIndex to trackEndIndex
 * and its columns run along the line, and the two private helpers supply the sample positions.
 * CreateImageFromMatrix writes a matrix into an 8-bit gray or 24-bit Bitmap. All methods are
 * static and share no state.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Talrodex.Core
{
    /// <summary>
    /// 多彩影像生成算法
    /// </summary>
    public class ImageEnhance
    {
        /// <summary>
        /// 图像数据矩阵转换为图像
        /// </summary>
        /// <param name="pixelFormat">必须是Format24bppRgb、Format8bppIndexed中的一种</param>
        /// <returns></returns>
        public static Bitmap CreateImageFromMatrix(Matrix<double> frameMatrix, PixelFormat pixelFormat = PixelFormat.Format8bppIndexed) {
            if (frameMatrix is null) {
                return null;
            }
            // Column count becomes the width and row count the height, so element [y, x] is the
            // pixel at column x, row y.
            int width = frameMatrix.ColumnCount;
            int height = frameMatrix.RowCount;
            var bitmap = new Bitmap(width, height, pixelFormat);
            bitmap.SetResolution(96f, 96f);
            switch (pixelFormat) {
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format8bppIndexed:
                break;
                default:
                return null;
            }
            var rect = new Rectangle(0, 0, width, height);
            var bitmapData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            IntPtr ptr = bitmapData.Scan0;
            if(pixelFormat==PixelFormat.Format8bppIndexed) {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++) {
                    palette.Entries[i] = Color.FromArgb(255, i, i, i);
                }
                bitmap.Palette = palette;
                int bytes = bitmapData.Stride * bitmap.Height;//总数据大小：（宽+未使用的）*高
                byte[] srcBytes = new byte[bytes];
                for (int x = 0; x < width; x++) {
                    for (int y = 0; y < height; y++) {
                        // Rows are addressed by Stride, not width, because GDI+ pads each scan
                        // line to a multiple of 4 bytes; the byte cast truncates, so 200.9 is
                        // written as 200.
                        srcBytes[y * bitmapData.Stride  + x] = (byte)frameMatrix[y, x];
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(srcBytes, 0, ptr, bytes);
            }
            if(pixelFormat==PixelFormat.Format24bppRgb) {
                int bytes = bitmapData.Stride * bitmap.Height;//总数据大小：（宽+未使用的）*高
                byte[] srcBytes = new byte[bytes];
                for (int x = 0; x < width; x++) {
                    for (int y = 0; y < height; y++) {
                        int val = (int)frameMatrix[y, x];
                        byte[] intBytes = BitConverter.GetBytes(val);//4字节表示的整数
                        //当val>255时候需要采用三颜色转换
                        int index0 = y * bitmapData.Stride + x * 3;
                        int index1 = y * bitmapData.Stride + x * 3 + 1;
                        int index2 = y * bitmapData.Stride + x * 3 + 2;
                        // Up to 255 a pixel is gray with all three bytes equal; a larger value
                        // keeps its three upper bytes on a little-endian machine, e.g. 70000 =
                        // 0x00011170 gives 0x11, 0x01, 0x00, dropping 0x70.
                        srcBytes[index0] = val <= 255 ? intBytes[0] : intBytes[1];
                        srcBytes[index1] = val <= 255 ? intBytes[0] : intBytes[2];
                        srcBytes[index2] = val <= 255 ? intBytes[0] : intBytes[3];
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(srcBytes, 0, ptr, bytes);
            }
            bitmap.UnlockBits(bitmapData);
            return bitmap;
            

        }

        /// <summary>
        /// 回波强度换算
        /// </summary>
        /// <param name="srcReflection"></param>
        /// <param name="ringCode"></param>
        /// <returns></returns>
        public static byte[] FaroGrayScaleAdjust(int[] srcReflection, ScanObjectCode ringCode) {
            
            // Null or empty input gives null; otherwise one output byte per input value, filled by
            // the single branch matching ringCode.
            if (srcReflection == null || srcReflection.Length == 0) return null;
            byte[] newGrayScale = new byte[srcReflection.Length];
            if(ringCode== ScanObjectCode.Circle) {
                int maxScale = 255;
                int intervalScale = 8;//24bit： 2048/256
                var handdrawLine = Matrix<double>.Build.Dense(33, 2);
                handdrawLine[0, 0] = 0;
                handdrawLine[0, 1] = 0;
                for (int i = 1; i <= 31; i++) {
                    handdrawLine[i, 0] = intervalScale * i;
                }
                // Circle knots sit at inputs 0, 8, …, 248 and 255; outputs are 0.97 × input up to
                // 40, 0.85 × input from 48 to 104, a 1.15 slope up to 224 (226.4), 0.98 × input
                // from 232 to 248 (243.04), then 255.
                for (int i = 1; i <= 5; i++) {
                    handdrawLine[i, 1] = handdrawLine[i, 0] * 0.97;
                }
                for (int i = 6; i <= 13; i++) {
                    handdrawLine[i, 1] = handdrawLine[i, 0] * (0.85);
                }
                for (int i = 14; i <= 28; i++) {
                    // Continues from the knot at 104, so the curve keeps rising.
                    handdrawLine[i, 1] = handdrawLine[13, 1] + (handdrawLine[i, 0] - handdrawLine[13, 0]) * 1.15;
                }
                for (int i = 29; i <= 31; i++) {
                    handdrawLine[i, 1] = handdrawLine[i, 0] * 0.98;
                }
                handdrawLine[32, 0] = maxScale;
                handdrawLine[32, 1] = maxScale;
                // InterpolateSorted expects ascending knot inputs, which the 8-step layout and the
                // final 255 give; e.g. input 120 is the knot 88.4 + 16 × 1.15 = 106.8, stored as
                // 106.
                var fun = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(handdrawLine.Column(0).ToArray(), handdrawLine.Column(1).ToArray());
                for (int i = 0; i < srcReflection.Length; i++) {
                    newGrayScale[i] = (byte)fun.Interpolate(srcReflection[i]);
                }
            } 
            if (ringCode == ScanObjectCode.Horseshoe) {
                int maxScale = 255;
                int intervalScale = 8;//24bit： 2048/256
                var handdrawLine = Matrix<double>.Build.Dense(33, 2);
                handdrawLine[0, 0] = 0;
                handdrawLine[0, 1] = 0;
                for (int i = 1; i <= 31; i++) {
                    handdrawLine[i, 0] = intervalScale * i;
                }
                // Horseshoe uses the same knot inputs with darker tones: 0.5 × input up to 40,
                // then segments anchored at (48, 20), (112, 65) and (232, 205) with slopes 0.8,
                // 1.25 and 2; e.g. 160 → 65 + 48 × 1.25 = 125.
                for (int i = 1; i <= 5; i++) {
                    handdrawLine[i, 1] = handdrawLine[i, 0] * 0.5;
                }
                for (int i = 6; i <= 13; i++) {
                    handdrawLine[i, 1] = 20 + (handdrawLine[i, 0] - 48) * 0.8;
                }
                for (int i = 14; i <= 28; i++) {
                    handdrawLine[i, 1] = 65 + (handdrawLine[i, 0] - 112) * 1.25;
                }
                for (int i = 29; i <= 31; i++) {
                    handdrawLine[i, 1] = 205 + (handdrawLine[i, 0] - 232) * 2;
                }
                handdrawLine[32, 0] = maxScale;
                handdrawLine[32, 1] = maxScale;
                var fun = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(handdrawLine.Column(0).ToArray(), handdrawLine.Column(1).ToArray());
                for (int i = 0; i < srcReflection.Length; i++) {
                    newGrayScale[i] = (byte)fun.Interpolate(srcReflection[i]);
                }
                
            } 
            if (ringCode == ScanObjectCode.TrackBalt) {
                int maxScale = 2047;
                for (int i = 0; i < srcReflection.Length; i++) {
                    // TrackBalt divides by 2047 and applies six linear pieces broken at 0.35,
                    // 0.45, 0.6, 0.7 and 0.8 before scaling to 255; e.g. 1024 → 0.5002 → 0.185 +
                    // 0.0502 × 0.75 ≈ 0.2227 → 56.
                    var rough = srcReflection[i] * 1.0 / maxScale;
                    if (rough < 0.35) {
                        rough *= 0.1;
                    } else if (rough >= 0.35 && rough < 0.45) {
                        rough = 0.035 + (rough - 0.35) * 1.5;
                    } else if (rough >= 0.45 && rough < 0.6) {
                        rough = 0.185 + (rough - 0.45) * 0.75;
                    } else if (rough >= 0.6 && rough < 0.7) {
                        rough = 0.2975 + (rough - 0.6) * 4.0;
                    } else if (rough >= 0.7 && rough < 0.8) {
                        rough = 0.6975 + (rough - 0.7) * 2.5;
                    } else {
                        rough = 0.95 + (rough - 0.8) * 0.25;
                    }
                    newGrayScale[i] = (byte)(rough * 255.0);
                }
            } 
            if (ringCode != ScanObjectCode.Circle && ringCode != ScanObjectCode.Horseshoe && ringCode != ScanObjectCode.TrackBalt) {
                // Any other code keeps only the low 8 bits of each value through an unchecked
                // cast, so 300 becomes 44.
                newGrayScale = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(srcReflection, x => (byte)x));
            } 
            return newGrayScale;
        }

        /// <summary>
        /// 均匀插值（单位：像素）
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        private static double[] UniformInterpolateArray(double start, double end, double interval) {
            // Near-zero intervals give null. The samples are i / count for i from 0 to count − 1,
            // so start and interval matter only through count; e.g. start 0, end 2, interval 0.25
            // gives 0, 0.125, …, 0.875.
            if (Math.Abs(interval) <= 1.0E-05) {
                return null;
            }
            double length = end - start;
            var count = (int)(length / interval);
            // An end before start or more than 100000 samples gives null; a span shorter than one
            // interval gives an empty array.
            if (count < 0 || count > 100000) {
                return null;
            }
            var samples = new double[count];
            for (int i = 0; i < count; i++) {
                samples[i] = i * 1.0 / count;
            }
            return samples;
        }

        /// <summary>
        /// 获取线性等分插值数组（单位：米）
        /// </summary>
        /// <param name="trackBaltCenterIndex">断面索引，通过索引匹配Idex是否在RingModel断面中</param>
        /// <param name="trackStartIndex">用于获取当前断面中轨道数组</param>
        /// <param name="trackEndIndex">用于获取当前断面中轨道数组</param>
        /// <param name="scanAngle"></param>
        /// <param name="scanPointNumber"></param>
        /// <param name="instrumentHeight"></param>
        /// <param name="standardGauge"></param>
        /// <returns></returns>
        private static double[] UniformRightTrackBaltInterpolateArray(int trackBaltCenterIndex,
            int trackStartIndex, int trackEndIndex, double scanAngle,
            int scanPointNumber, double instrumentHeight,
            double standardGauge) {
            //需要计算出承载索中轨道段的插值数组
            double alphaHalf = (360.0 - scanAngle) / 2;
            // Point i lies at alphaHalf, half the unscanned sector, plus i steps; e.g. a 300° scan
            // of 3000 points starts at 30° and steps 0.1°.
            double scanAngleInterval = scanAngle / scanPointNumber;
            //起始点偏移量
            int beginOffset = trackEndIndex - trackBaltCenterIndex + 1;
            // heightArray[k] belongs to scan point trackBaltCenterIndex + k; trackStartIndex must
            // lie above trackBaltCenterIndex, as the track height is read from the slot just
            // before it.
            double[] heightArray = new double[beginOffset];
            //获取承载索高度
            for (int i = trackBaltCenterIndex; i < trackStartIndex; i++) {
                double angle = alphaHalf + i * scanAngleInterval;
                // Height is instrumentHeight × tan of the angle converted from degrees, e.g. 1.5 ×
                // tan 30° ≈ 0.866.
                heightArray[i - trackBaltCenterIndex] = instrumentHeight * Math.Tan(angle / 180.0 * Math.PI);
            }
            //获取轨道起点处的高度
            double trackStartHeight = heightArray[trackStartIndex - trackBaltCenterIndex - 1];
            for (int i = trackStartIndex; i <= trackEndIndex; i++) {
                // On the track the angle is not used: each point adds 0.0005 to the height of the
                // point just before the track, so a 20-point track ends 0.0095 above it.
                heightArray[i - trackBaltCenterIndex] = trackStartHeight + (i - trackStartIndex) * (0.5 / 1000);
            }
            double[] interpolateArray = new double[beginOffset];
            double leftMinLow = heightArray[0];
            double rightMaxTop = heightArray[beginOffset - 1];
            double diff = rightMaxTop - leftMinLow;
            for (int i = 0; i < beginOffset; i++) {
                // Normalised so the first key is 0 and the last is 1; InterpolateSorted later
                // expects these keys ascending, and equal end heights make diff 0 and the keys
                // non-finite.
                interpolateArray[i] = (heightArray[i] - leftMinLow) / diff;
            }
            return interpolateArray;
        }
    

        /// <summary>
        /// 线路累积二维图像插值
        /// </summary>
        /// <param name="srcIntensity">断面数据</param>
        /// <param name="length">扫描长度（米）</param>
        /// <param name="trackBaltCenterIndex">断面中左承载索的下标，-1值不存在左承载索</param>
        /// <param name="trackStartIndex">右轨道面的开始索引</param>
        /// <param name="trackEndIndex">右轨道面的结束索引</param>
        /// <param name="resolution">高精度分辨率（米）</param>
        /// <param name="scanAngle">扫描角</param>
        /// <param name="scanPointNumber">断面扫描点数</param>
        /// <param name="instrumentHeight">扫描仪中心至水平线高度</param>
        /// <param name="standardGauge">标准轨距</param>
        /// <returns></returns>
        public static Matrix<double> InterpolateMobile2DImage(Matrix<double> srcIntensity, double length,
            int trackBaltCenterIndex, int trackStartIndex, int trackEndIndex, double resolution,
            double scanAngle, int scanPointNumber,
            double instrumentHeight,
            double standardGauge) {
            if (srcIntensity is null) {
                return null;
            }
            int oriWidth = srcIntensity.ColumnCount;
            double[] keys = UniformRightTrackBaltInterpolateArray(trackBaltCenterIndex, trackStartIndex, trackEndIndex,
                scanAngle, scanPointNumber, instrumentHeight, standardGauge);
            // Across the section keys locate each source row in [0, 1], and disArrX samples that
            // axis at j / ⌊1 / resolution⌋, e.g. resolution 0.25 gives 0, 0.25, 0.5, 0.75.
            double[] disArrX = UniformInterpolateArray(start: 0.0, end: 1.0, interval: resolution);//输出结果像素的间距数组
            // Original columns sit at j / oriWidth and disArrY at j / ⌊length / resolution⌋, both
            // in [0, 1); e.g. length 2 at resolution 0.25 gives 8 output columns.
            double[] oriDisArrX = UniformInterpolateArray(start: 0.0, end: oriWidth, interval: 1);//原始数据像素的间距数组，厘米为米；5像素为5厘米
            double[] disArrY = UniformInterpolateArray(start: 0.0, end: length, interval: resolution);
            // Each matrix row must match one key, so the row count has to equal trackEndIndex −
            // trackBaltCenterIndex + 1. A sample grid that cannot be built (over 100000 samples or a
            // resolution near zero) also gives null.
            if ((keys == null) || disArrX == null || oriDisArrX == null || disArrY == null || (srcIntensity.RowCount != keys.Length)) {
                return null;
            }

            int disArrYLen = disArrY.Length;
            int destWidth = disArrX.Length;
            //最终需要横轴方向为标准轨距，纵轴方向为线路长度
            Matrix<double> sectionResampled = Matrix<double>.Build.Dense(destWidth, oriWidth);
            // First pass: a spline over each original column's (keys, values) is sampled at
            // disArrX, turning unevenly spaced scan points into destWidth even rows.
            for (int i = 0; i < oriWidth; i++) {
                double[] valRs = srcIntensity.Column(i).ToArray();
                var fun = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(keys, valRs);
                for (int j = 0; j < destWidth; j++) {
                    sectionResampled[j, i] = fun.Interpolate(disArrX[j]);
                }
            }
            Matrix<double> resMat = Matrix<double>.Build.Dense(destWidth, disArrYLen);
            for (int r = 0; r < destWidth; r++) {
                double[] valRs = sectionResampled.Row(r).ToArray();
                // Second pass: each resampled row is splined over the column positions and sampled
                // at disArrY, giving destWidth × disArrYLen.
                var fun2 = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(oriDisArrX, valRs);
                for (int j = 0; j < disArrYLen; j++) {
                    resMat[r, j] = fun2.Interpolate(disArrY[j]);
                }
            }
            return resMat;
        }
    }
}
