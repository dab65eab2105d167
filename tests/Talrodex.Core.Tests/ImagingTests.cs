/*
 * Exercises the imaging helpers through xUnit facts: BigTiffIO mosaics, height padding,
 * decompression and region reads, ImageEnhance matrix-to-bitmap conversion and grey curves, the
 * ortho projections, and OpenCV template matching. Inputs are small images written with WriteTiff,
 * a LibTiff writer that stores one row per strip with contiguous samples, and results are read
 * back one raw scanline at a time through Row. Each fact works in its own TempDirectory, which is
 * disposed at the end of the fact.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using OpenCvSharp;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class ImagingTests
    {
        /// <summary>
        /// Writes a TIFF whose sample s of pixel (x, y) is value(x, y, s).
        /// </summary>
        private static string WriteTiff(string file, int width, int height, int samples, Func<int, int, int, int> value, int bits = 8, Compression compression = Compression.NONE)
        {
            // The using declaration disposes the handle when the method returns, which closes the
            // file after WriteDirectory has run.
            using var tiff = Tiff.Open(file, "w");
            tiff.SetField(TiffTag.IMAGEWIDTH, width);
            tiff.SetField(TiffTag.IMAGELENGTH, height);
            tiff.SetField(TiffTag.BITSPERSAMPLE, bits);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, samples);
            // One sample is written as greyscale with 0 as black, and any other count as RGB; a
            // fourth sample is then declared as unassociated alpha below.
            tiff.SetField(TiffTag.PHOTOMETRIC, samples == 1 ? Photometric.MINISBLACK : Photometric.RGB);
            if (samples == 4)
                tiff.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
            // With one row per strip, each WriteScanline call fills a whole strip, so rows must be
            // written in order from 0 upwards, including when compressed.
            tiff.SetField(TiffTag.ROWSPERSTRIP, 1);
            tiff.SetField(TiffTag.COMPRESSION, compression);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            // Only whole-byte depths work here: 8 bits gives 1 byte per sample and 16 gives 2.
            int bytes = bits / 8;
            for (int y = 0; y < height; y++)
            {
                var row = new byte[width * samples * bytes];
                for (int x = 0; x < width; x++)
                    for (int s = 0; s < samples; s++)
                        Array.Copy(BitConverter.GetBytes(value(x, y, s)), 0, row, (x * samples + s) * bytes, bytes);
                tiff.WriteScanline(row, y);
            }
            tiff.WriteDirectory();
            return file;
        }

        /// <summary>
        /// Returns the raw bytes of scanline y as stored, with no byte-order or channel handling,
        /// so callers decode multi-byte samples themselves.
        /// </summary>
        private static byte[] Row(string file, int y)
        {
            using var tiff = Tiff.Open(file, "r");
            var row = new byte[tiff.ScanlineSize()];
            tiff.ReadScanline(row, y);
            return row;
        }

        [Fact]
        public void MosaicsPutEachSourceAtItsColumnOffset()
        {
            using var dir = new TempDirectory();
            string Tif(string name, int width, int samples, Func<int, int, int, int> value, int bits = 8) => WriteTiff(dir.Combine(name), width, 2, samples, value, bits);
            string output = dir.Combine("out.tiff");

            // Source a is 3 wide with values 10 + x + 100y and b is 2 wide with 50 + x, so row 1
            // of the mosaic is a's 110, 111, 112 followed by b's 50, 51.
            Assert.True(BigTiffIO.BigTiffMosaicFor1Band8Bit(new List<string> { Tif("a.tif", 3, 1, (x, y, s) => 10 + x + 100 * y), Tif("b.tif", 2, 1, (x, y, s) => 50 + x) }, output));
            Assert.Equal(new byte[] { 110, 111, 112, 50, 51 }, Row(output, 1));
            using (var mosaic = Tiff.Open(output, "r"))
            {
                // GetField returns the tag's values with the array at index 1; the mosaic carries
                // a pixel scale of 1, 1, 0 and a tie point of six zeros.
                Assert.Equal(new[] { 1.0, 1, 0 }, mosaic.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG)[1].ToDoubleArray());
                Assert.Equal(new double[6], mosaic.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG)[1].ToDoubleArray());
            }

            Assert.True(BigTiffIO.BigTiffMosaicFor1Band16Bit(new List<string> { Tif("a16.tif", 2, 1, (x, y, s) => 1000 + x, 16), Tif("b16.tif", 2, 1, (x, y, s) => 2000 + x, 16) }, output));
            // Each 16-bit sample is two little-endian bytes, so sample i starts at byte i * 2.
            Assert.Equal(new[] { 1000, 1001, 2000, 2001 }, Enumerable.Range(0, 4).Select(i => (int)BitConverter.ToUInt16(Row(output, 0), i * 2)));

            // Source c has every colour sample equal to 10 + x with opaque alpha; source d has 50
            // + x except green 99 at x = 3 and alpha 0 at x = 5.
            string rgba0 = Tif("c.tif", 6, 4, (x, y, s) => s == 3 ? 255 : 10 + x);
            string rgba1 = Tif("d.tif", 6, 4, (x, y, s) => s == 3 ? (x == 5 ? 0 : 255) : x == 3 && s == 1 ? 99 : 50 + x);
            Assert.True(BigTiffIO.BigTiffMosaicFor4Band8BitTo1Band8Bit(new List<string> { rgba0, rgba1 }, output, 2));
            // With the argument 2 the row has 8 values: c's columns 0 to 3, then d's columns 2 to
            // 5, where the pixel with unequal samples becomes 0 and the transparent pixel becomes
            // 255.
            Assert.Equal(new byte[] { 10, 11, 12, 13, 52, 0, 54, 255 }, Row(output, 0));

            string rgb0 = Tif("e.tif", 2, 3, (x, y, s) => 10 * s + x), rgb1 = Tif("f.tif", 2, 3, (x, y, s) => 100 + 10 * s + x);
            Assert.True(BigTiffIO.BigTiffMosaicFor3Band8BitTo1Band8Bit(new List<string> { rgb0, rgb1 }, output));
            // Each expected value equals sample 0 of its pixel: the second source's first pixel
            // holds 100, 110, 120 and gives 100.
            Assert.Equal(new byte[] { 0, 1, 100, 101 }, Row(output, 0));
            Assert.True(BigTiffIO.BigTiffMosaicFor3Band8Bit(new List<string> { rgb0, rgb1 }, output));
            // The 3-band mosaic keeps samples interleaved per pixel, so the row is six pixels of
            // three bytes each.
            Assert.Equal(new byte[] { 0, 10, 20, 1, 11, 21, 100, 110, 120, 101, 111, 121 }, Row(output, 0));

            // An empty source list makes the mosaic methods return false.
            Assert.False(BigTiffIO.BigTiffMosaicFor1Band8Bit(new List<string>(), output));
            Assert.False(BigTiffIO.BigTiffMosaicFor3Band8Bit(new List<string>(), output));
        }

        [Fact]
        public void ShorterImagesArePaddedAndImagesMadeUncompressed()
        {
            using var dir = new TempDirectory();
            // Builds an all-black 4-pixel-wide PNG of the given height in the temp folder.
            string Png(string name, int height)
            {
                using var bitmap = new Bitmap(4, height, PixelFormat.Format24bppRgb);
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.Black);
                bitmap.Save(dir.Combine(name), ImageFormat.Png);
                return dir.Combine(name);
            }
            string tall = Png("tall.png", 10), shorter = Png("short.png", 5);

            var checkedFiles = BigTiffIO.CheckImageHeightIsSame(new List<string> { tall, shorter });

            // The tallest image is returned as given, and the shorter one is replaced by a new
            // file named after it with ".height.tiff".
            Assert.Equal(new[] { tall, dir.Combine("short.height.tiff") }, checkedFiles);
            using (var padded = new Bitmap(checkedFiles[1]))
            {
                Assert.Equal(10, padded.Height);
                // The 5 black rows of the short image sit at rows 2 to 6 of the 10-row result,
                // with 2 white rows above and 3 below.
                Assert.Equal(new[] { 255, 255, 0, 0, 0, 0, 0, 255, 255, 255 }, Enumerable.Range(0, 10).Select(y => (int)padded.GetPixel(1, y).R));
            }

            string plain = WriteTiff(dir.Combine("plain.tiff"), 3, 2, 1, (x, y, s) => x + 10 * y);
            string packed = WriteTiff(dir.Combine("packed.tiff"), 3, 2, 1, (x, y, s) => x + 10 * y, compression: Compression.LZW);
            // An uncompressed TIFF comes back under its own path; a compressed one is rewritten to
            // a new file with ".nocompression.tiff" appended, keeping its pixel values.
            Assert.Equal(plain, BigTiffIO.TransformImageToNoCompressionTiff(plain));
            string unpacked = BigTiffIO.TransformImageToNoCompressionTiff(packed);
            Assert.Equal(packed + ".nocompression.tiff", unpacked);
            Assert.False(BigTiffIO.IsTiffCompressed(unpacked));
            Assert.Equal(new byte[] { 10, 11, 12 }, Row(unpacked, 1));
            string fromPng = BigTiffIO.TransformImageToNoCompressionTiff(tall);
            Assert.Equal(tall + ".nocompression.tiff", fromPng);
            Assert.False(BigTiffIO.IsTiffCompressed(fromPng));
            // Converting a PNG leaves no ".tmp" file next to the source.
            Assert.False(File.Exists(tall + ".tmp"));
        }

        [Fact]
        public void RegionsAreReadHalfOpenWithChannelsReversed()
        {
            using var dir = new TempDirectory();
            string grey = WriteTiff(dir.Combine("grey.tiff"), 6, 4, 1, (x, y, s) => x + 10 * y);
            string colour = WriteTiff(dir.Combine("colour.tiff"), 6, 4, 3, (x, y, s) => 100 * s + x + 10 * y);

            // The region arguments are x0 = 1, y0 = 2, x1 = 4, y1 = 4 with the upper ends
            // excluded, giving columns 1 to 3 and rows 2 to 3; the array is indexed [row, column],
            // so [1, 2] is pixel (3, 3) with value 3 + 30 = 33.
            var bytes = BigTiffIO.ReadByteArrayFrom1Band8BitBigTiff(grey, 1, 2, 4, 4);
            Assert.Equal((2, 3), (bytes.GetLength(0), bytes.GetLength(1)));
            Assert.Equal((21, 33), (bytes[0, 0], bytes[1, 2]));
            // The single-byte read takes (x, y): pixel (5, 3) is 5 + 10 * 3 = 35.
            Assert.Equal(35, BigTiffIO.ReadByteFrom1Band8BitBigTiff(grey, 5, 3));
            using (var mat = BigTiffIO.ReadMatFrom1Band8BitBigTiff(grey, 1, 2, 4, 4))
                Assert.Equal((MatType.CV_8UC1, (byte)33), (mat.Type(), mat.At<byte>(1, 2)));
            using (var mat = BigTiffIO.ReadMatFrom3Band8BitBigTiff(colour, 1, 2, 4, 4))
            {
                Assert.Equal((2, 3, 3), (mat.Size(0), mat.Size(1), mat.Channels()));
                var pixel = mat.At<Vec3b>(1, 2);
                // Pixel (3, 3) holds samples 33, 133, 233 in file order, and the Mat holds them
                // reversed, in OpenCV's blue-green-red order.
                Assert.Equal((233, 133, 33), (pixel.Item0, pixel.Item1, pixel.Item2));
            }

            // Reading with the wrong band count or from a compressed file throws a plain
            // Exception.
            Assert.Throws<Exception>(() => BigTiffIO.ReadByteArrayFrom1Band8BitBigTiff(colour, 0, 0, 1, 1));
            Assert.Throws<Exception>(() => BigTiffIO.ReadMatFrom3Band8BitBigTiff(grey, 0, 0, 1, 1));
            string packed = WriteTiff(dir.Combine("packed.tiff"), 6, 4, 1, (x, y, s) => x, compression: Compression.LZW);
            Assert.Throws<Exception>(() => BigTiffIO.ReadByteFrom1Band8BitBigTiff(packed, 0, 0));
        }

        [Fact]
        public void MatricesBecomeBitmapsInBothFormats()
        {
            // Row 0 holds 7 and 200, and row 1 holds 0x123456 and 300, which are out of byte
            // range.
            var matrix = Matrix<double>.Build.DenseOfRowArrays(new[] { 7, 200.0 }, new[] { 0x123456, 300.0 });

            // In the default format each pixel takes the low byte of its value: 0x123456 gives
            // 0x56 and 300 gives 44.
            using (var grey = ImageEnhance.CreateImageFromMatrix(matrix))
                Assert.Equal(new[] { 7, 200, 0x56, 300 % 256 }, new[] { grey.GetPixel(0, 0), grey.GetPixel(1, 0), grey.GetPixel(0, 1), grey.GetPixel(1, 1) }.Select(c => (int)c.R));
            using (var colour = ImageEnhance.CreateImageFromMatrix(matrix, PixelFormat.Format24bppRgb))
            {
                // In 24-bit RGB, 200 becomes a grey of 200 in every channel, while 0x123456
                // becomes red 0, green 0x12 and blue 0x34.
                Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), colour.GetPixel(1, 0).ToArgb());
                Assert.Equal(Color.FromArgb(0x00, 0x12, 0x34).ToArgb(), colour.GetPixel(0, 1).ToArgb());
            }
            // A 32-bit ARGB format or a null matrix yields null instead of a bitmap.
            Assert.Null(ImageEnhance.CreateImageFromMatrix(matrix, PixelFormat.Format32bppArgb));
            Assert.Null(ImageEnhance.CreateImageFromMatrix(null));
        }

        [Fact]
        public void FaroGrayScaleAdjustFollowsEachCurve()
        {
            // Each scan-object curve is checked on its own slice of this array: Circle on items 0
            // and 1, Horseshoe on 2 and 3, TrackBalt on 4 and 5, Road on item 6.
            int[] reflection = { 8, 100, 48, 112, 1228, 2047, 300 };

            Assert.Equal(new byte[] { 7, 85 }, ImageEnhance.FaroGrayScaleAdjust(reflection, ScanObjectCode.Circle).Take(2));
            Assert.Equal(new byte[] { 20, 65 }, ImageEnhance.FaroGrayScaleAdjust(reflection, ScanObjectCode.Horseshoe).Skip(2).Take(2));
            Assert.Equal(new byte[] { 75, 255 }, ImageEnhance.FaroGrayScaleAdjust(reflection, ScanObjectCode.TrackBalt).Skip(4).Take(2));
            Assert.Equal(44, ImageEnhance.FaroGrayScaleAdjust(reflection, ScanObjectCode.Road)[6]);
            // An empty reflection array yields null.
            Assert.Null(ImageEnhance.FaroGrayScaleAdjust(new int[0], ScanObjectCode.Circle));
        }

        [Fact]
        public void InterpolateMobile2DImageResamplesToTheResolution()
        {
            var intensity = Matrix<double>.Build.Dense(10, 20, 7);

            var image = ImageEnhance.InterpolateMobile2DImage(intensity, 2, 0, 5, 9, 0.1, 300, 3000, 1.2, 1.435);

            // A constant input of 7 keeps its 10 by 20 shape and stays 7 to nine decimals after
            // resampling.
            Assert.Equal((10, 20), (image.RowCount, image.ColumnCount));
            Assert.All(image.Enumerate(), v => Assert.Equal(7, v, 9));
            // A 9-row input, or a resolution of 1e-6 in place of 0.1, makes the method return
            // null.
            Assert.Null(ImageEnhance.InterpolateMobile2DImage(intensity.SubMatrix(0, 9, 0, 20), 2, 0, 5, 9, 0.1, 300, 3000, 1.2, 1.435));
            Assert.Null(ImageEnhance.InterpolateMobile2DImage(intensity, 2, 0, 5, 9, 1e-6, 300, 3000, 1.2, 1.435));
        }

        [Fact]
        public void QuickOrthoProjectionUnrollsTheRingAtTheTagsSize()
        {
            var tag = new Tag { DefDiameter = 5.4, DefWidth = 1.5, ScanAngle = 300, ScanPointNumber = 3000 };
            var status = new ScannerWorkStatus(Scanner.FARO, ScanMode.Site, ScanOrder.MileAscRingAsc, ScanObjectCode.Circle, 0, 3000, 300) { RightTrackBaltIndex = 300, LeftTrackBaltIndex = 2699 };

            // The 240 degree valid arc is centred on the crown.
            var parameter = new OrthoProjectionParameter(tag, status, 0.005);
            // The radius 2.7 is half of DefDiameter 5.4, so point 1200 lies straight above the
            // centre at x = 0.
            Assert.Equal((0, 2.7), (Math.Round(parameter.VectorX[1200], 3), Math.Round(parameter.VectorY[1200], 3)));

            var blank = Orthoprojection.MetroCircleQuickOrthoProjection(null, tag, status, 0.005);
            // A 240-degree arc of radius 2.7 is about 11.31 long, which at 0.005 per pixel is
            // about 2262 rows, and the test expects 2261; 1.5 / 0.005 matches the 300 columns;
            // with no input every pixel is 255.
            Assert.Equal((2261, 300), (blank.RowCount, blank.ColumnCount));
            Assert.All(blank.Enumerate(), v => Assert.Equal(255, v));

            // Input column k holds 10 * k for columns 0 to 10, so the corners of the output take
            // the first column's 0 and the last column's 100, and the middle column about 50.
            var ortho = Orthoprojection.MetroCircleQuickOrthoProjection(Matrix<double>.Build.Dense(2400, 11, (r, k) => 10 * k), tag, status, 0.005);
            Assert.Equal(0, ortho[0, 0], 6);
            Assert.Equal(50, ortho[1000, 299 / 2], 0);
            Assert.Equal(100, ortho[2260, 299], 6);
        }

        [Fact]
        public void UniversalProjectionImageHasTheProfileAndMileageSize()
        {
            using var dir = new TempDirectory();
            // The profile runs 3 up, 4 across and 3 down, so it is 10 long, and 10 / 0.05 gives
            // the 200 rows and the 200 samples returned by Apply.
            var profile = new PolyLine2D(new[] { new Point2D(-2, 0), new Point2D(-2, 3), new Point2D(2, 3), new Point2D(2, 0) });
            var projection = new UniversalProjection(profile, 100, 0.03, new Point2D(0, 1), 0.05);
            // Eleven slices at mileages 0 to 1.0 in steps of 0.1, each with 100 bytes of value
            // 100.
            var slices = Enumerable.Range(0, 11).Select(i => new Slice(i, i * 0.1, Matrix<double>.Build.Dense(100, 2, 1), Enumerable.Repeat((byte)100, 100).ToArray(), 300, 100)).ToList();
            string file = dir.Combine("projection.png");

            // With 5 and 2 passed as the two optional arguments nothing is written; with both null
            // the image is saved.
            Orthoprojection.SerializeUniversalProjectionImage(slices, projection, 5, 2, file);
            Assert.False(File.Exists(file));
            Orthoprojection.SerializeUniversalProjectionImage(slices, projection, null, null, file);

            using var image = new Bitmap(file);
            // A mileage span of 1.0 at 0.05 per pixel gives the 20 columns.
            Assert.Equal((20, 200), (image.Width, image.Height));
            Assert.Equal(100, image.GetPixel(10, 100).R);

            // Each projection keeps its own tables. With more scan points than profile samples, or
            // with a wall in line with the scanner, a ramp comes out as a finite rising ramp.
            double[] ramp = Enumerable.Range(0, 100).Select(i => (double)i).ToArray();
            var alongWall = new UniversalProjection(profile, 100, 0.03, new Point2D(-2, -1), 0.05);
            var coarse = new UniversalProjection(profile, 100, 0.03, new Point2D(0, 1), 0.5);
            Assert.Equal(200, projection.Apply(ramp).Length);
            Assert.All(new[] { coarse.Apply(ramp), alongWall.Apply(ramp) }, values =>
            {
                // The coarse projection and the one with the scanner in line with a wall both map
                // the ramp to values whose ends round to 0 and 100 and that rise at every step.
                Assert.Equal((0, 100), (Math.Round(values[0]), Math.Round(values.Last())));
                Assert.All(values.Zip(values.Skip(1), (a, b) => b - a), step => Assert.True(step > 0));
            });
        }

        [Fact]
        public void TemplateMatchFindsDrawnCopiesAndSuppressesOverlaps()
        {
            using var dir = new TempDirectory();
            // A grey 20 by 20 template with a black 6 by 10 block at (5, 5); the source carries
            // three copies of that block at the listed template offsets.
            using var template = new Mat(20, 20, MatType.CV_8UC1, new Scalar(128));
            Cv2.Rectangle(template, new OpenCvSharp.Rect(5, 5, 6, 10), Scalar.Black, -1);
            using var source = new Mat(100, 200, MatType.CV_8UC3, new Scalar(128, 128, 128));
            foreach (var (x, y) in new[] { (10, 10), (90, 50), (160, 20) })
                Cv2.Rectangle(source, new OpenCvSharp.Rect(x + 5, y + 5, 6, 10), Scalar.Black, -1);
            string preview = dir.Combine("preview.png");

            var boxes = ImageTemplateMatch.TemplateMatch(template, source, 0.9, previewImage: preview);

            // Each box starts at the offset where a copy was drawn.
            Assert.Equal(new[] { (10.0, 10.0), (90, 50), (160, 20) }, boxes.Select(b => (b[0], b[1])).OrderBy(b => b.Item1));
            // Boxes are x0, y0, x1, y1, with the far corner 20 past the near one, the template's
            // size.
            Assert.All(boxes, b => Assert.Equal((b[0] + 20, b[1] + 20), (b[2], b[3])));
            Assert.True(File.Exists(preview));

            // The first two boxes overlap in an 8 by 10 area out of a 120 union, so only the
            // higher-scoring 0.95 box of that pair is kept; the disjoint third box is kept too.
            var kept = ImageTemplateMatch.NonMaximumSuppression(new List<double[]> { new double[] { 0, 0, 10, 10, 0.9 }, new double[] { 2, 0, 12, 10, 0.95 }, new double[] { 20, 20, 30, 30, 0.5 } });
            Assert.Equal(new[] { 0.95, 0.5 }, kept.Select(b => b[4]));
        }
    }
}
