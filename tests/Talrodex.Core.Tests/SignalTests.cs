/*
 * Tests the z-score spike detector, the point-to-polyline distance with its segment cases, and
 * DistanceIntensity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class SignalTests
    {
        [Fact]
        public void ZScorePeaksFlagSpikesUpAndDown()
        {
            var input = new List<double> { 1, 1.1, 0.9, 1, 1.1, 0.9, 1, 5, 1, 1.1, 0.9, -3, 1, 1 };

            // 1.02 at index 4 is the mean of the first five values (5.1 / 5), so the window here
            // holds five values.
            var output = FindZScorePeaks.StartAlgo(input, 5, 3, 0);

            // The upward spike at index 7 is flagged 1 and the downward one at index 11 is flagged
            // −1.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, -1, 0, 0 }, output.signals);
            Assert.Equal(1.02, output.avgFilter[4], 9);
            // Constant input has no spread and must flag nothing.
            Assert.Equal(0, FindZScorePeaks.StartAlgo(new List<double> { 1, 1, 1, 1 }, 2, 3, 0).signals.Sum());
        }

        [Fact]
        public void PointToPolylineDistanceCoversEachSegmentCase()
        {
            // The repeated vertex (4, 0) makes a zero-length middle segment that must not disturb
            // the result.
            var polyline = new List<Point> { new Point(0, 0), new Point(4, 0), new Point(4, 0), new Point(4, 3) };

            Assert.Equal(2, Distance.PointToPolylineDistance(2, 2, polyline), 9);
            Assert.Equal(0, Distance.PointToPolylineDistance(4, 3, polyline));
            // Points past a segment's ends measure to the nearest endpoint: (−3,−4) to (0,0) is 5,
            // and (4,4) to (4,3) is 1.
            Assert.Equal(5, Distance.PointToPolylineDistance(-3, -4, polyline), 9);
            Assert.Equal(1, Distance.PointToPolylineDistance(4, 4, polyline), 9);
            var bent = new List<Point> { new Point(0, 0), new Point(3, 1), new Point(3, 4) };
            // Every point on the slanted segment from (0,0) to (3,1) must measure 0.
            Assert.All(Enumerable.Range(1, 999).Select(i => i / 1000.0), t => Assert.Equal(0, Distance.PointToPolylineDistance(3 * t, t, bent), 6));
            Assert.Equal(5, Distance.PointToPolylineDistance(7, 4, new List<Point> { new Point(4, 0), new Point(4, 0) }), 9);
            // A single point forms no segment and yields double.MaxValue.
            Assert.Equal(double.MaxValue, Distance.PointToPolylineDistance(0, 0, new List<Point> { new Point(1, 1) }));
            Assert.Equal(5, Distance.PointToPointDistance(0, 0, 3, 4));
        }

        [Fact]
        public void DistanceIntensityUsesOnlyTheFirstThreeComponents()
        {
            // The fourth components differ hugely but are ignored: √(4² + 3²) = 5.
            Assert.Equal(5, new DistanceIntensity().Distance(new double[] { 0, 3, 0, 100 }, new double[] { 4, 0, 0, -50 }));
        }
    }
}
