/*
 * Checks RangingInfo against synthetic sections, where row r of a 360-row slice lies at r degrees
 * on a radius chosen per row. Update turns named points at given rows into distances for each
 * RangingType, fails on rows out of range or at the origin, and needs a circle vector for segment
 * dislocation. LoadRangeFile collects the .dist files of a project's scan folders and sorts them
 * by mileage. Section, Chord and Ranging build the inputs and the expected values that all tests
 * share.
 */
using System;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class RangingTests
    {
        /// <summary>
        /// A 360-point section, row r at r degrees, of the radius that radius(r) gives.
        /// </summary>
        private static Slice Section(Func<int, double> radius) =>
            new Slice(0, 0, Matrix<double>.Build.Dense(360, 2, (r, c) => radius(r) * (c == 0 ? Math.Cos(r * Math.PI / 180) : Math.Sin(r * Math.PI / 180))), new byte[360], 360, 360);

        /// <summary>
        /// Expected chord between two rows on the 2.7 circle is 2R·sin(Δθ/2), with the row gap in
        /// degrees times π/360 giving the half-angle in radians. Rounding to four places matters
        /// because the asserts compare Update's distances exactly. Example: Chord(0, 90) =
        /// 5.4·sin(π/4) ≈ 3.8184.
        /// </summary>
        private static double Chord(int rowA, int rowB) => Math.Round(2 * 2.7 * Math.Sin(Math.Abs(rowA - rowB) * Math.PI / 360), 4);

        private static RangingInfo Ranging(RangingType type, params int[] rows) =>
            new RangingInfo { Type = type, Points = rows.Select(r => new RangingPoint { Name = "P" + r, Row = r }).ToList() };

        [Fact]
        public void UpdateMeasuresTheChordsOfEachDistanceType()
        {
            var slice = Section(r => 2.7);
            var single = Ranging(RangingType.SingleDistance, 0, 180);
            var twice = Ranging(RangingType.DoubleDistance, 0, 10, 90, 100);
            var three = Ranging(RangingType.ThreeDistance, 0, 30, 90);
            var four = Ranging(RangingType.QuadrupleDistance, 0, 10, 60, 100, 120);

            // With every row on the circle and none at the origin, each type must report success
            // without a circle vector.
            Assert.All(new[] { single, twice, three, four }, r => Assert.True(r.Update(slice, null)));

            Assert.Equal(5.4, single.Distances[0].Distance);
            Assert.Equal(("P0", "P180"), (single.Distances[0].StartName, single.Distances[0].EndName));
            Assert.Equal(2.7, single.Points[0].X);
            // DoubleDistance pairs the first point with the third and the second with the fourth,
            // giving rows 0–90 and 10–100.
            Assert.Equal(new[] { Chord(0, 90), Chord(10, 100) }, twice.Distances.Select(d => d.Distance));
            Assert.Equal(new[] { Chord(0, 90), Chord(30, 90), Chord(0, 30) }, three.Distances.Select(d => d.Distance));
            // QuadrupleDistance measures point pairs (0,4), (0,2), (4,2) and (1,3), in that order.
            Assert.Equal(new[] { Chord(0, 120), Chord(0, 60), Chord(120, 60), Chord(10, 100) }, four.Distances.Select(d => d.Distance));
        }

        [Fact]
        public void UpdateGivesNullForARowOutOfRangeOrAPointAtTheOrigin()
        {
            var slice = Section(r => r == 5 ? 0 : 2.7);
            var outOfRange = Ranging(RangingType.SingleDistance, 0, 360);
            var atOrigin = Ranging(RangingType.DoubleDistance, 0, 10, 5, 100);

            Assert.False(outOfRange.Update(slice, null));
            Assert.Null(outOfRange.Distances[0]);
            // A single bad pair makes Update return false and leaves that slot null, yet the other
            // pair is still measured.
            Assert.False(atOrigin.Update(slice, null));
            Assert.Null(atOrigin.Distances[0]);
            Assert.Equal(Chord(10, 100), atOrigin.Distances[1].Distance);
        }

        [Fact]
        public void SegmentDislocationComparesTheRadiiEitherSide()
        {
            var slice = Section(r => r < 100 ? 2.705 : r < 200 ? 2.7 : 2.75);
            var ranging = Ranging(RangingType.SegmentDislocation, 100, 200, 5, 150, 300);

            // Without a circle vector this type cannot update at all, and Distances stays null
            // rather than being emptied.
            Assert.False(ranging.Update(slice, null));
            Assert.Null(ranging.Distances);
            Assert.True(ranging.Update(slice, Vector<double>.Build.Dense(3)));

            var distances = ranging.Distances;
            // One entry per point: the 2.705/2.7 step at row 100 gives 0.005, the row-200 step
            // gives NaN and row 5 gives null, while rows 150 and 300 inside flat runs give 0.
            Assert.Equal(0.005, distances[0].Distance);
            Assert.True(double.IsNaN(distances[1].Distance));
            Assert.Null(distances[2]);
            Assert.Equal(new[] { 0.0, 0.0 }, distances.Skip(3).Select(d => d.Distance));
        }

        [Fact]
        public void LoadRangeFileOrdersTheProjectsDistancesByMileage()
        {
            using var dir = new TempDirectory();
            foreach (var (scan, mileages) in new[] { ("a_preview_0", "\"9\",\"11\""), ("a_preview_1", "\"10\"") })
            {
                Directory.CreateDirectory(dir.Combine("scan", scan));
                // Mileage is written as a JSON string, e.g.
                // [{"Type":2,"Mileage":"9"},{"Type":2,"Mileage":"11"}].
                string json = "[" + string.Join(",", mileages.Split(',').Select(m => $"{{\"Type\":2,\"Mileage\":{m}}}")) + "]";
                File.WriteAllText(dir.Combine("scan", scan, scan + ".dist"), json);
            }

            var ascending = RangingInfo.LoadRangeFile(new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingAsc));
            var descending = RangingInfo.LoadRangeFile(new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileDescRingAsc));

            // The strings sort ordinally, not numerically, so "10" < "11" < "9"; descending order
            // reverses this.
            Assert.Equal(new[] { "10", "11", "9" }, ascending.Select(r => r.Mileage));
            Assert.Equal(new[] { "9", "11", "10" }, descending.Select(r => r.Mileage));
            Assert.Equal(RangingType.SingleDistance, ascending[0].Type);
        }

        [Fact]
        public void DeserializeFromDistFileGivesNullForMissingAndBrokenFiles()
        {
            using var dir = new TempDirectory();
            string broken = dir.Combine("broken.dist");
            File.WriteAllText(broken, "[{\"Mileage\":");

            // Both a missing file and truncated JSON give null rather than throwing.
            Assert.Null(RangingInfo.DeserializeFromDistFile(dir.Combine("missing.dist")));
            Assert.Null(RangingInfo.DeserializeFromDistFile(broken));
        }
    }
}
