/*
 * Exercises the point filters that clean a ring section before fitting, plus the RANSAC polynomial
 * fit. Polar builds the synthetic rings, and Radii reduces each result to distances from the
 * origin so the asserts can bound them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class SectionFilterTests
    {
        private static double[] Polar(double radius, double degrees) =>
            new[] { radius * Math.Cos(degrees * Math.PI / 180), radius * Math.Sin(degrees * Math.PI / 180) };

        private static IEnumerable<double> Radii(Matrix<double> xy) =>
            xy.EnumerateRows().Select(row => Math.Sqrt(row[0] * row[0] + row[1] * row[1]));

        [Fact]
        public void ConvexHullFilterKeepsOnlyTheRingsHullVertices()
        {
            // 360 ring points at 2.7, 30 inner points at 2.0, 5 at 1.0 and one lone point at
            // radius 5 outside the ring.
            var points = Enumerable.Range(0, 360).Select(i => Polar(2.7, i)).ToList();
            points.AddRange(Enumerable.Range(0, 30).Select(i => Polar(2.0, i * 12)));
            points.AddRange(Enumerable.Range(0, 5).Select(i => Polar(1.0, i * 70)));
            points.Add(Polar(5, 45));

            var hull = LeastSquareFit.ConvexHullFilter(Matrix<double>.Build.DenseOfRowArrays(points));

            // Exactly the 360 ring points must remain: both the inner points and the outside point
            // at radius 5 are gone.
            Assert.Equal(360, hull.RowCount);
            Assert.All(Radii(hull), r => Assert.Equal(2.7, r, 9));
        }

        [Fact]
        public void RansacSplineFilterRebuildsTheRingWithoutOutliers()
        {
            var random = new Random(7);
            // Seeded noise keeps radii within ±0.002 of 2.7, at every half degree.
            var points = Enumerable.Range(0, 720).Select(i => Polar(2.7 + (random.NextDouble() - 0.5) * 0.004, i * 0.5)).ToList();
            points.AddRange(new[] { Polar(4, 10), Polar(6, 100), Polar(3.5, 200), Polar(8, 300) });

            var filtered = LeastSquareFit.RansacSplineFilter(Matrix<double>.Build.DenseOfRowArrays(points));

            // The row count matches the 724 inputs, yet every radius lies near the ring, so the
            // four outliers are replaced, not removed.
            Assert.Equal(724, filtered.RowCount);
            Assert.All(Radii(filtered), r => Assert.InRange(r, 2.65, 2.75));
        }

        [Fact]
        public void RansacDrawsOnWhenTheFirstShareGivesNoBound()
        {
            // A first draw that takes in an outlier fits about its own 8 points of 2000, and
            // (8 / 2000)^8 leaves no usable bound on the draws. A probability of 0.99999 leaves
            // RANSAC's own chance of missing out of the test.
            var random = new Random(5);
            var x = Enumerable.Range(0, 2000).Select(i => -1.5 + 3.0 * i / 2000).ToArray();
            // Three of every five samples lie on v³ − v and the rest are noise of ±1e4.
            var y = x.Select((v, i) => i % 5 < 3 ? v * v * v - v : 2e4 * (random.NextDouble() - 0.5)).ToArray();

            double score = AutoDetectBolt.RansacPolynomialFit(x, y, out _, out _, 7, 8, 0.01, 100000, 0.99999);

            // 0.6 is the 1200-of-2000 share on the cubic, so the inlier score must count exactly
            // those points.
            Assert.Equal(0.6, score);
        }
    }
}
