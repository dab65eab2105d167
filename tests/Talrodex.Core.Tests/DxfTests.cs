/*
 * Tests DxfHelper.LoadFromFile on small ASCII DXF files that WriteDxf builds in a temporary
 * directory. The tests check the returned coordinates and their order, and the exact exception
 * messages on bad input. The last test checks the gauge outline that a new ProjectDirectory
 * exposes when nothing has been written to its folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class DxfTests
    {
        /// <summary>
        /// Writes an ASCII DXF with a $INSUNITS header (when given) and one LWPOLYLINE.
        /// </summary>
        private static void WriteDxf(string file, int? units, params (double X, double Y)[] points)
        {
            var dxf = new StringBuilder();
            if (units != null)
                dxf.Append($"0\nSECTION\n2\nHEADER\n9\n$INSUNITS\n70\n{units}\n0\nENDSEC\n");
            dxf.Append("0\nSECTION\n2\nENTITIES\n");
            if (points.Length > 0)
            {
                // Group 90 is the vertex count and 70 = 1 marks the polyline closed; the stub
                // loader reads only groups 8, 10 and 20 of a polyline.
                dxf.Append($"0\nLWPOLYLINE\n8\n0\n90\n{points.Length}\n70\n1\n");
                foreach (var (x, y) in points)
                    dxf.Append($"10\n{x}\n20\n{y}\n");
            }
            dxf.Append("0\nENDSEC\n0\nEOF\n");
            File.WriteAllText(file, dxf.ToString());
        }

        [Fact]
        public void LoadFromFileReadsTheOutlineInMetres()
        {
            using var dir = new TempDirectory();
            string metres = dir.Combine("metres.dxf"), millimetres = dir.Combine("millimetres.dxf");
            WriteDxf(metres, 4, (1.5, 0), (1.8, 2.5), (0, 3.8), (-1.8, 2.5), (-1.5, 0));
            // Both files declare units 4 (millimetres), yet the first is expected back unchanged
            // and the second divided by 1000; 3800.4 is expected as exactly 3.8, so the loader's
            // result must be rounded, not only divided.
            WriteDxf(millimetres, 4, (1500, 0), (0, 3800.4), (-1500, 0));

            var ring = DxfHelper.LoadFromFile(metres);
            Assert.Equal(new[] { 1.5, 1.8, 0, -1.8, -1.5 }, ring.Select(p => p.X));
            Assert.Equal(3.8, ring[2].Y);

            var scaled = DxfHelper.LoadFromFile(millimetres);
            Assert.Equal(new[] { 1.5, 0, -1.5 }, scaled.Select(p => p.X));
            Assert.Equal(3.8, scaled[1].Y);
        }

        [Fact]
        public void LoadFromFileReversesARingThatStartsLeftOfZero()
        {
            using var dir = new TempDirectory();
            string file = dir.Combine("left.dxf");
            WriteDxf(file, 4, (-1.5, 0), (0, 3.8), (1.5, 0));

            Assert.Equal(new[] { 1.5, 0, -1.5 }, DxfHelper.LoadFromFile(file).Select(p => p.X));
        }

        [Fact]
        public void LoadFromFileRejectsMissingFilesAndFilesWithoutAPolyline()
        {
            using var dir = new TempDirectory();
            string empty = dir.Combine("empty.dxf");
            // Units but no points give an ENTITIES section with no LWPOLYLINE.
            WriteDxf(empty, 4);

            Assert.Equal("文件不存在", Assert.Throws<Exception>(() => DxfHelper.LoadFromFile(dir.Combine("missing.dxf"))).Message);
            Assert.Equal("文件内不存在图形", Assert.Throws<Exception>(() => DxfHelper.LoadFromFile(empty)).Message);
        }

        [Fact]
        public void ProjectWithTheDefaultCarrierReadsTheShippedGaugeOutline()
        {
            using var dir = new TempDirectory();
            // Nothing is written to the directory, so the nine-vertex outline with a top of 3.85
            // comes from what the project provides by default.
            var project = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingAsc);

            Assert.Equal(9, project.GuagePolyline.VertexCount);
            Assert.Equal(3.85, project.GuagePolyline.Vertices.Max(v => v.Y));
        }
    }
}
