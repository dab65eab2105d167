using System.IO;
using OpenCvSharp;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class RingGapTests
    {
        /// <summary>
        /// Draws a grey bolt image with a column of bolt holes at each given centre column. It is
        /// stored as PNG data under the .jpg name (ImRead goes by content): OpenCvSharp's JPEG codec
        /// crashes in a Mono process where System.Drawing has loaded the system libjpeg.
        /// </summary>
        private static void DrawBoltImage(string file, params (int Col, int Count)[] columns)
        {
            using var image = new Mat(220, 1000, MatType.CV_8UC1, new Scalar(128));
            foreach (var (col, count) in columns)
                for (int i = 0; i < count; i++)
                    Cv2.Circle(image, new Point(col, 20 + i * 35), 6, Scalar.Black, -1);
            File.WriteAllBytes(file, image.ImEncode(".png"));
        }

        [Fact]
        public void ExtractRingGapColIndexFindsTheDrawnGaps()
        {
            using var dir = new TempDirectory();
            foreach (var scan in new[] { "a_preview_0", "a_preview_1" })
                Directory.CreateDirectory(dir.Combine("scan", scan));
            var project = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingAsc);
            using (var template = new Mat(20, 20, MatType.CV_8UC1, new Scalar(128)))
            {
                Cv2.Circle(template, new Point(10, 10), 6, Scalar.Black, -1);
                Cv2.ImWrite(project.RingTemplateFile.FullName, template);
            }
            DrawBoltImage(dir.Combine("scan", "a_preview_0", "a_preview_0_bolt.jpg"), (300, 6), (600, 3));
            DrawBoltImage(dir.Combine("scan", "a_preview_1", "a_preview_1_bolt.jpg"), (700, 6));

            var gaps = AutoDetectBolt.ExtractRingGapColIndex(project, 0, 0, 6, 0.2);

            Assert.Equal(new[] { 300, 5700 }, gaps);
        }
    }
}
