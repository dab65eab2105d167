/*
 * Tests LeastSquareFit's circle, ellipse, line, chord, dislocation, diameter and circle-filter
 * routines on points from Ellipse. Ellipse is a seeded generator of ellipses with optional uniform
 * noise and a radial step that is a function of the angle in degrees. The circle vector passed
 * around holds centre x, centre y and diameter, and CircleFit's xyp output feeds
 * CalculateDiameter.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class SectionFitTests
    {
        /// <summary>
        /// Points on an ellipse with semi-axes a (x) and b (y) around (cx, cy), every 360/count
        /// degrees, with uniform noise of the given amplitude.
        /// </summary>
        private static Matrix<double> Ellipse(int count, double a, double b, double cx = 0, double cy = 0, double noise = 0, Func<double, double> step = null)
        {
            // A fixed seed makes the noise, and so every tolerance below, repeatable.
            var random = new Random(3);
            return Matrix<double>.Build.Dense(count, 2, (i, j) =>
            {
                double angle = i * 2 * Math.PI / count;
                // The step gets the angle in degrees and adds its offset to both semi-axes, and
                // the noise is uniform in ±noise/2.
                double r = (step?.Invoke(i * 360.0 / count) ?? 0) + (random.NextDouble() - 0.5) * noise;
                return j == 0 ? cx + (a + r) * Math.Cos(angle) : cy + (b + r) * Math.Sin(angle);
            });
        }

        [Fact]
        public void CircleFitRecoversCentreAndDiameterWithinItsWindow()
        {
            var xy = Ellipse(720, 2.7, 2.7, 0.1, -0.2, 0.004);

            var circle = LeastSquareFit.CircleFit(xy, null, out var xyp);

            // The result holds centre x, centre y and then the diameter, not the radius.
            Assert.Equal(0.1, circle[0], 2);
            Assert.Equal(-0.2, circle[1], 2);
            Assert.Equal(5.4, circle[2], 2);
            Assert.InRange(circle[3], 0.5, 1);
            // Only 90 of the 720 input rows come back in xyp.
            Assert.Equal(90, xyp.RowCount);
            // A prior diameter of 4.0, far from the data's 5.4, makes the fit give null, as do
            // only 20 points.
            Assert.Null(LeastSquareFit.CircleFit(xy, Vector<double>.Build.Dense(new[] { 0, 0, 4.0 }), out _));
            Assert.Null(LeastSquareFit.CircleFit(xy.SubMatrix(0, 20, 0, 2), null, out _));
        }

        [Fact]
        public void EllipseLineAndChordFits()
        {
            var ellipse = LeastSquareFit.EllipseFit(Ellipse(720, 2.75, 2.65), Vector<double>.Build.Dense(new[] { 0, 0, 5.4 }));
            // Five values: the centre (0, 0), the full axes 5.5 and 5.3, and a rotation of 0.
            Assert.Equal(new[] { 0, 0, 5.5, 5.3, 0 }, ellipse.Select(v => Math.Round(v, 3)));

            double a = 0, b = 0;
            LeastSquareFit.LineFit(Matrix<double>.Build.DenseOfRowArrays(new[] { 0, 1.0 }, new[] { 1, 3.0 }, new[] { 2, 5.0 }), ref a, ref b);
            // Points (0,1), (1,3), (2,5) lie on y = 2x + 1; a receives the intercept 1 and b the
            // slope 2.
            Assert.Equal((1.0, 2.0), (Math.Round(a, 9), Math.Round(b, 9)));
            LeastSquareFit.LineFit(null, ref a, ref b);
            Assert.True(double.IsNaN(a) && double.IsNaN(b));

            var chords = LeastSquareFit.CalculateMetroMaxMinChord(Ellipse(720, 2.75, 2.65), Vector<double>.Build.Dense(new[] { 0, 0, 5.4 }));
            // The first chord pair spans the major axis and the second pair the minor axis.
            Assert.Equal(5.5, chords[0].DistanceTo(chords[1]), 3);
            Assert.Equal(5.3, chords[2].DistanceTo(chords[3]), 3);
        }

        [Fact]
        public void SegmentDislocationMeasuresADrawnStepAndItsRun()
        {
            var xy = Ellipse(720, 2.7, 2.7, step: angle => angle >= 90 ? 0.01 : 0);
            // A column of ones is appended as the third column, the layout the dislocation routine
            // reads.
            var xyp = xy.Append(Matrix<double>.Build.Dense(720, 1, 1));

            // The 0.01 outward step starting at 90° is reported as −0.01, while a diameter of 8.0
            // that fits nothing gives NaN.
            Assert.Equal(-0.01, LeastSquareFit.CalculateSegmentDislocation(xyp, Vector<double>.Build.Dense(new[] { 0, 0, 5.41 }), 90));
            Assert.True(double.IsNaN(LeastSquareFit.CalculateSegmentDislocation(xyp, Vector<double>.Build.Dense(new[] { 0, 0, 8.0 }), 90)));

            // A run of 0.015 over indices 100–119; the result starts at index 100.
            var dislocations = Vector<double>.Build.Dense(360, i => i >= 100 && i < 120 ? 0.015 : 0);
            Assert.Equal(new[] { 100, 123, 2.4, 0.0125 }, LeastSquareFit.CalulateMaxDislocationVector(dislocations, 0, 360, 1, 0.1).Select(v => Math.Round(v, 6)));
        }

        [Fact]
        public void CalculateDiameterAgreesOnTheFittedAndIntersectedWidths()
        {
            var circle = LeastSquareFit.CircleFit(Ellipse(2880, 2.7, 2.7), null, out var xyp);

            // NaN as the third argument is accepted, and the reliability reaches 1 on a noise-free
            // circle.
            double width = LeastSquareFit.CalculateDiameter(xyp, circle, double.NaN, 0.3, 0.02, out double reliability, out var left, out var right);

            Assert.Equal(5.4, width, 3);
            Assert.Equal(1, reliability);
            Assert.Equal(-2.7, left.X, 2);
            Assert.Equal(2.7, right.X, 2);
            // A null circle gives NaN instead of throwing.
            Assert.True(double.IsNaN(LeastSquareFit.CalculateDiameter(xyp, null, 0, 0.3, 0.02, out reliability, out _, out _)));
        }

        [Fact]
        public void CircleFilterKeepsTheRingAndDropsPointsOffIt()
        {
            var ring = Ellipse(720, 2.7, 2.7, noise: 0.004);
            // 40 off-ring points alternating between radii 2.2 and 3.3.
            var outliers = Matrix<double>.Build.Dense(40, 2, (i, j) => (i % 2 == 0 ? 2.2 : 3.3) * (j == 0 ? Math.Cos(i * 0.3) : Math.Sin(i * 0.3)));

            var filtered = LeastSquareFit.CircleFilter(ring.Stack(outliers), Vector<double>.Build.Dense(new[] { 0, 0, 5.4 }));

            // Only 150–190 of the 760 rows survive, so the ring is thinned as well as cleaned, and
            // all kept radii lie within the ±0.002 noise band.
            Assert.InRange(filtered.RowCount, 150, 190);
            Assert.All(filtered.EnumerateRows(), row => Assert.InRange(Math.Sqrt(row[0] * row[0] + row[1] * row[1]), 2.69, 2.71));
        }
    }
}
