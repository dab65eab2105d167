/*
 * Resamples scanner intensity data into images of a circular cross-section with MathNet linear
 * splines, first along the scan direction and then across slices. MetroCircleQuickOrthoProjection
 * maps scan indices to angles around the circle's centre, resamples each slice at evenly spaced
 * centre angles and stretches the slices to the image width. SerializeUniversalProjectionImage
 * cuts a row range out of each slice, projects every column through a UniversalProjection,
 * stretches the result over the mileage span and saves it as PNG.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;


namespace Talrodex.Core
{
    public class Orthoprojection
    {


        public static Matrix<double> MetroCircleQuickOrthoProjection(Matrix<double> srcReflection, Tag tag, ScannerWorkStatus scannerWorkStatus, double orthoImageResolution)
        {
            var orthoParam = new OrthoProjectionParameter(tag, scannerWorkStatus, orthoImageResolution);

            double centerX = orthoParam.CenterX;
            double centerY = orthoParam.CenterY;
            double radius = orthoParam.Diameter * 0.5;
            double vsr = orthoParam.ValidScanAng / 180.0 * Math.PI;
            // Atan2 measures angles from the x axis, and the unscanned gap is centred on -90
            // degrees, so 270 valid degrees give a minAng of -45 and a maxAng of 225 degrees.
            double minAng = (-90.0 + ((360.0 - orthoParam.ValidScanAng) / 2)) / 180 * Math.PI;
            double maxAng = minAng + vsr;


            int rows = orthoParam.ImageHeight;
            int cols = orthoParam.ImageWidth;
            // The image starts filled with 255 and is returned unchanged when there is no source
            // data.
            var ortho = Matrix<double>.Build.Dense(rows, cols, 255);
            if (srcReflection == null) { return ortho; }

            var scanPointNumber = srcReflection.RowCount;
            var sliceZF = srcReflection.ColumnCount;
            var resscan = new double[scanPointNumber];
            var heightScan = new double[rows];
            var resang = vsr / orthoParam.ValidScanPointNumber;


            int N = 40000;
            double step = Math.PI * 2 / N;
            // Walks the circle around its centre in 40000 steps. For each wall point, the angle
            // seen from the origin picks a scan index, and resscan keeps the centre angle of the
            // last point that lands on that index.
            for (double angl = -Math.PI / 2; angl < 1.5 * Math.PI; angl += step)
            {
                double wallY = radius * Math.Sin(angl) + centerY;
                double wallX = radius * Math.Cos(angl) + centerX;
                double wallAngle = Math.Atan2(wallY, wallX);
                // Shifts the (-pi, pi] result of Atan2 into [-pi/2, 3pi/2), so the span from
                // minAng to maxAng has no break.
                if (wallAngle < -Math.PI / 2)
                {
                    wallAngle = wallAngle + Math.PI * 2;
                }
                var scanIndex = (int)((wallAngle - minAng) / resang);
                if (wallAngle >= minAng && wallAngle <= maxAng && scanIndex >= 0 && scanIndex < scanPointNumber)
                {

                    resscan[scanIndex] = angl;
                }
            }
            // Rows are evenly spaced centre angles from the first index's angle up to, but not
            // reaching, the last index's angle. These are even steps of arc length along the wall.
            var mHeight = resscan[0];
            var mMaxHeight = resscan[scanPointNumber - 1];
            for (int i = 0; i < rows; i++)
            {
                heightScan[i] = mHeight + (mMaxHeight - mHeight) / rows * i;
            }

            var reflectionScan = Matrix<double>.Build.Dense(rows, sliceZF);
            for (int k = 0; k < sliceZF; k++)
            {
                double[] yr = srcReflection.Column(k).ToArray();
                var lspline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(resscan, yr);
                for (int i = 0; i < heightScan.Length; i++)
                {
                    reflectionScan[i, k] = lspline.Interpolate(heightScan[i]);
                }
            }
            var mSliceZF = new double[sliceZF];
            var mCols = new double[cols];
            for (int i = 0; i < sliceZF; i++)
            {
                // Slices and image columns are both spread over 0..1; for example, 3 slices sit at
                // 0, 0.5 and 1. Each row is therefore stretched to the image width.
                mSliceZF[i] = i / (sliceZF - 1.0);
            }
            for (int i = 0; i < cols; i++)
            {
                mCols[i] = i / (cols - 1.0);
            }
            for (int i = 0; i < rows; i++)
            {
                double[] yr = reflectionScan.Row(i).ToArray();
                var lspline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(mSliceZF, yr);
                for (int k = 0; k < cols; k++)
                {
                    ortho[i, k] = lspline.Interpolate(mCols[k]);
                }
            }
            return ortho;
        }



        /// <summary>
        /// 赋值小循环
        /// </summary>
        public static void SerializeUniversalProjectionImage(List<Slice> slices, UniversalProjection projection, int? startRowIndex, int? endRowIndex, string imageFilePathName)
        {
            // A lifted comparison with a null bound is false, so the early return happens only
            // when both bounds are given and start is at or past end.
            if (slices == null || slices.Count == 0 || startRowIndex >= endRowIndex)
            {
                return;
            }
            var dataStartRow = 0;
            var dataEndRow = 0;

            // A missing start, or one at or beyond the first slice's last point index, falls back
            // to 0; the end falls back to that last index. With 1000 points, a start of 200 and no
            // end give rows 200 to 999, which is 800 rows.
            if (!startRowIndex.HasValue || startRowIndex >= slices.FirstOrDefault().SrcScanPointNumber - 1)
            {
                dataStartRow = 0;
            }
            else
            {
                dataStartRow = startRowIndex.Value;
            }
            if (!endRowIndex.HasValue || endRowIndex >= slices.FirstOrDefault().SrcScanPointNumber - 1)
            {
                dataEndRow = slices.FirstOrDefault().SrcScanPointNumber - 1;
            }
            else
            {
                dataEndRow = endRowIndex.Value;
            }

            var rCount = dataEndRow - dataStartRow + 1;
            var cCount = slices.Count;

            // The output height is the profile line length divided by the resolution, truncated,
            // and orthoRow gives each projected column that many rows.
            int orthoRowCount = (int)(projection.ProfileLine.Length / projection.Resolution);
            var reflectionRow = Matrix<double>.Build.Dense(rCount, cCount, 0);
            for (int i = 0; i < cCount; i++)
            {
                var slice = slices.ElementAt(i);
                var reflection = slice.Intensity;
                for (int j = 0; j < rCount; j++)
                {
                    reflectionRow[j, i] = reflection[j + dataStartRow];
                }
            }
            // The width covers the mileage span at the same resolution, so a span of 10 at 0.005
            // gives 2000 columns. Slices are placed evenly by list position, not by their own
            // mileage.
            var mileageDif = slices.Max(slice => slice.Mileage) - slices.Min(slice => slice.Mileage);
            int orthoColumnCount = (int)(mileageDif / projection.Resolution);

            //正射投影 
            var orthoRow = Matrix<double>.Build.Dense(orthoRowCount, cCount);
            for (int i = 0; i < cCount; i++)
            {
                var reflection = reflectionRow.Column(i).ToArray();
                var orthoReflection = projection.Apply(reflection);
                orthoRow.SetColumn(i, orthoReflection);
            }

            var orthoCol = Matrix<double>.Build.Dense(orthoRowCount, orthoColumnCount);
            double[] orthox = new double[cCount];
            double[] scanx = new double[orthoColumnCount];
            for (int k = 0; k < cCount; k++)
            {
                orthox[k] = k / (cCount - 1.0);
            }
            for (int k = 0; k < orthoColumnCount; k++)
            {
                scanx[k] = k / (orthoColumnCount - 1.0);
            }

            for (int i = 0; i < orthoRowCount; i++)
            {
                double[] y = orthoRow.Row(i).ToArray();
                var linearSpline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(orthox, y);
                for (int k = 0; k < orthoColumnCount; k++)
                {
                    orthoCol[i, k] = linearSpline.Interpolate(scanx[k]);

                }
            }

            // The 8-bit indexed bitmap is saved as PNG and disposed when the method returns.
            using var orthoImage = ImageEnhance.CreateImageFromMatrix(orthoCol, PixelFormat.Format8bppIndexed);
            //--------------------保存图片--------------------------------
            orthoImage.Save(imageFilePathName, ImageFormat.Png);
        }


    }
}
