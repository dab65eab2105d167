/*
 * Tests Slice's row-range access, its compressed coordinates, its pseudo-colouring around the
 * rails and its platform and half-width measurements. SliceOf builds small hand-made slices with
 * zero intensities and 12.5 as the second constructor value, which reappears in the half-width
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class SliceTests
    {
        private static Slice SliceOf(double scanAngle, params (double X, double Y)[] points) =>
            new Slice(0, 12.5, Matrix<double>.Build.DenseOfRowArrays(points.Select(p => new[] { p.X, p.Y })), new byte[points.Length], scanAngle, points.Length);

        [Fact]
        public void GetCoordRunsThroughTheBlindZoneWhenStartIsAfterEnd()
        {
            var slice = SliceOf(300, Enumerable.Range(0, 300).Select(i => ((double)i, (double)i)).ToArray());

            // A start row after the end row wraps past the last row back to row 0.
            var wrapped = slice.GetCoord(290, 5);

            // Rows 290–299 are followed by rows 0–4.
            Assert.Equal(Enumerable.Range(290, 10).Concat(Enumerable.Range(0, 5)).Select(i => (double)i), wrapped.Column(0));
            // The end row is exclusive, so 5..10 gives 5 rows; an empty or negative range gives
            // null.
            Assert.Equal(5, slice.GetCoord(5, 10).RowCount);
            Assert.Null(slice.GetCoord(5, 5));
            Assert.Null(slice.GetCoord(-20, -10));
        }

        [Fact]
        public void ZipCoord2DSamplesAndDropsPointsNearTheOrigin()
        {
            // The first 10 rows sit at (0.05, 0), close to the origin.
            var slice = SliceOf(300, Enumerable.Range(0, 300).Select(i => i < 10 ? (0.05, 0.0) : (2.7 * Math.Cos(i), 2.7 * Math.Sin(i))).ToArray());

            Assert.Equal(290, slice.ZipCoord2D.RowCount);
            slice.ZipPointNumber = 100;
            // 96 fits keeping every third row, 100 in all, and dropping rows 0, 3, 6 and 9 that
            // lie near the origin.
            Assert.Equal(96, slice.ZipCoord2D.RowCount);
        }

        [Fact]
        public void ApplyPseduoColorMarksTheRailsBelowTheirHeight()
        {
            // Four scanned rows of a nominal 8534-point scan line.
            var coords = Matrix<double>.Build.DenseOfRowArrays(new[] { -0.72, 0.01 }, new[] { 0.72, 0.0 }, new[] { 0, 0.5 }, new[] { 0.7175, 0.2 });
            // Four rows with intensities 10–40 but a nominal point count of 8534.
            var slice = new Slice(0, 12.5, coords, new byte[] { 10, 20, 30, 40 }, 300, 8534);

            // Rails at x = ±0.7175 and height 0.
            slice.ApplyPseduoColor(null, new Point2D(-0.7175, 0), new Point2D(0.7175, 0));

            Assert.Equal(4, slice.PseudoColor.Count);
            // The rows beside the left and right rail get red and green; the others get a grey of
            // their own intensity.
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), slice.PseudoColor[0]);
            Assert.Equal(System.Drawing.Color.Green.ToArgb(), slice.PseudoColor[1]);
            Assert.Equal(System.Drawing.Color.FromArgb(30, 30, 30).ToArgb(), slice.PseudoColor[2]);
            Assert.Equal(System.Drawing.Color.FromArgb(40, 40, 40).ToArgb(), slice.PseudoColor[3]);
        }

        [Fact]
        public void PlatformHalfWidthTakesTheNarrowerSideFound()
        {
            var left = new[] { (-1.6, 0.95), (-1.6, 1.0), (-1.6, 1.05) };
            var right = new[] { (1.7, 0.96), (1.7, 1.0), (1.7, 1.04) };

            // Both walls reach height 1.0; the narrower left side wins with half-width 1.6 and its
            // top height 1.05.
            SliceOf(300, left.Concat(right).ToArray()).CalculateRailwayPlatformHalfWidth(1.0, out double halfWidth, out double height);
            Assert.Equal((1.6, 1.05), (halfWidth, height));
            // A lone left point is not enough, so the right side's 1.7 is used.
            SliceOf(300, right.Concat(new[] { (-1.6, 1.0) }).ToArray()).CalculateRailwayPlatformHalfWidth(1.0, out halfWidth, out height);
            Assert.Equal((1.7, 1.04), (halfWidth, height));
            // No points at height 3.0 give NaN for both outputs.
            SliceOf(300, left.Concat(right).ToArray()).CalculateRailwayPlatformHalfWidth(3.0, out halfWidth, out height);
            Assert.True(double.IsNaN(halfWidth) && double.IsNaN(height));
        }

        [Fact]
        public void HalfWidthKeepsTheSmallestCurveReducedWidthPerHeight()
        {
            var slice = SliceOf(300, (-2.0, 0.99), (-2.1, 1.0), (-2.2, 1.01), (2.3, 0.99), (2.4, 1.0), (2.5, 1.01));
            // double.MaxValue marks a height with no width yet, and the right slot already holds
            // (1.0, 3).
            var leftWidths = new List<Point2D> { new Point2D(double.MaxValue, 0), new Point2D(double.MaxValue, 0) };
            var rightWidths = new List<Point2D> { new Point2D(1.0, 3), new Point2D(double.MaxValue, 0) };

            slice.CalculateHalfWidth(new List<double> { 1.0, 2.0 }, 405, 440, ref leftWidths, ref rightWidths);

            // The left side at height 1.0 takes the nearest wall point, 2.0, and records 12.5 as
            // Y.
            Assert.Equal(2.0, leftWidths[0].X, 9);
            Assert.Equal(12.5, leftWidths[0].Y);
            // The existing 1.0 on the right is smaller than any new width, so it is kept.
            Assert.Equal(new Point2D(1.0, 3), rightWidths[0]);
            // Nothing lies near height 2.0, so that slot keeps double.MaxValue.
            Assert.Equal(double.MaxValue, leftWidths[1].X);
        }
    }
}
