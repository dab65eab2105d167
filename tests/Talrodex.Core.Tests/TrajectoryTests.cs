/*
 * Checks how Pos loads and interpolates a trajectory, and how CoordTransform, Slice and
 * ControlPoint use it. Each test writes its input files into a TempDirectory. IE tracks are
 * sampled by UTC time and trk tracks by mileage. Every expected number follows from the straight
 * lines or the arc that the helpers write, so each assert can be traced by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class TrajectoryTests
    {
        private static readonly DateTime Start = new DateTime(2024, 5, 1, 8, 0, 0);

        /// <summary>
        /// Writes an IE track of 2000 records at 10 Hz, heading north at 1 m/s with heading 30,
        /// roll 1 and pitch 2 degrees, closed by a non-record line as an export is.
        /// </summary>
        private static string WriteIeTrack(TempDirectory dir)
        {
            var lines = new List<string>();
            for (int i = 0; i < 2000; i++)
            {
                var utc = Start.AddMilliseconds(100 * i);
                // GPS time runs 18 leap seconds ahead of UTC. The GPS seconds are therefore the
                // UTC time since the GPS epoch plus 18. Dividing by the 604800 seconds in a week
                // splits that into a week number and the seconds within it.
                double gps = (utc - new DateTime(1980, 1, 6)).TotalSeconds + 18;
                int week = (int)(gps / 604800);
                // After the date, the time and the GPS week fields come latitude and longitude,
                // each rising 1e-4 degree per record. Then come height 20, a northing rising 0.1 m
                // per record, a fixed easting, and heading, roll and pitch.
                lines.Add(FormattableString.Invariant(
                    $"{utc.Year} {utc.Month} {utc.Day} {utc.Hour} {utc.Minute} {utc.Second + utc.Millisecond / 1000.0:F1} {week} {gps - week * 604800.0:F1} {30 + i * 1e-4} {120 + i * 1e-4} 20 {3000000 + i * 0.1} 500000 30 1 2"));
            }
            string file = dir.Combine("track.txt");
            // The last line is not a record. The 2000-count check below expects the loader to skip
            // it.
            File.WriteAllLines(file, lines.Append("END OF TRAJECTORY"));
            return file;
        }

        private static string WriteTrk(TempDirectory dir, string name, Func<int, string> extraColumns)
        {
            string file = dir.Combine(name);
            // There is a header, then mileages 0 to 100 with x fixed at 3000, y = 500 + m and z
            // rising 0.01 per metre. The extra text selects the variant: none, a supplied heading,
            // roll and pitch, or one superelevation value.
            File.WriteAllLines(file, new[] { "mileage x y z" }.Concat(Enumerable.Range(0, 101)
                .Select(m => FormattableString.Invariant($"{m} 3000 {500 + m} {10 + 0.01 * m}{extraColumns(m)}"))));
            return file;
        }

        [Fact]
        public void IeTrackInterpolatesAtUtcTimeWithItsRotationInDegrees()
        {
            using var dir = new TempDirectory();
            var pos = new Pos(WriteIeTrack(dir), offsetN: 10, offsetE: 20, offsetH: 5, rotateAngle: 90);

            // 100050 ms falls halfway between records 1000 and 1001. Traced, that gives northing
            // 3000100.05, longitude 120.10005 and latitude 30.10005.
            var ct = pos.InterpolateAtUtcTime(Start.AddMilliseconds(100050), out double head, out double roll, out double pitch, out double lon, out double lat);

            // Offset[0] is offsetN minus the easting, Offset[1] is offsetE plus the northing, and
            // Offset[2] is height 20 plus offsetH 5. The heading of 30 plus rotateAngle 90 is
            // reported as 360 - 120 = 240.
            Assert.Equal(10 - 500000, ct.Offset[0], 4);
            Assert.Equal(20 + 3000100.05, ct.Offset[1], 4);
            Assert.Equal(25, ct.Offset[2], 6);
            Assert.Equal(360 - (30 + 90), head, 6);
            Assert.Equal(1, roll, 6);
            Assert.Equal(2, pitch, 6);
            Assert.Equal(120.10005, lon, 6);
            Assert.Equal(30.10005, lat, 6);
            // 199900 ms is the last record, index 1999, and the test expects interpolation to
            // still succeed there.
            pos.InterpolateAtUtcTime(Start.AddMilliseconds(199900), out double lastHead, out _, out _, out _, out _);
            Assert.Equal(360 - (30 + 90), lastHead, 6);
            Assert.Equal(2000, pos.X.Count);
            // Down-sampling 2000 records to 100 keeps every 20th one. So points[1].X is the
            // longitude at record 20: 120 + 20 × 1e-4 = 120.002.
            var points = pos.GetDownSampledPoints(100);
            Assert.Equal(100, points.Count);
            Assert.Equal(120.002, points[1].X, 4);
        }

        [Fact]
        public void TrkTrackInterpolatesAtMileage()
        {
            using var dir = new TempDirectory();
            var derived = new Pos(WriteTrk(dir, "four.trk", m => ""));
            var imported = new Pos(WriteTrk(dir, "seven.trk", m => " 45 1.5 0.3"));
            var superelevated = new Pos(WriteTrk(dir, "five.trk", m => " 0.1"));

            // At 50.5 m the position is 3000, 550.5 and 10.505. The pitch comes from a chord that
            // rises 0.01 over a horizontal run of 1, and it is reported with a negative sign.
            var ct = derived.InterpolateAtMileage(50.5);
            Assert.Equal(new[] { 3000, 550.5, 10.505 }, ct.Offset.Select(v => Math.Round(v, 6)));
            Assert.Equal(270, ct.Head, 6);
            Assert.Equal(0, ct.Roll);
            Assert.Equal(-Math.Asin(0.01 / Math.Sqrt(1.0001)) * 180 / Math.PI, ct.Pitch, 6);
            // The supplied heading 45 comes back as 360 - 45 = 315. Roll and pitch are taken as
            // given.
            var ct7 = imported.InterpolateAtMileage(20);
            Assert.Equal(new[] { 315, 1.5, 0.3 }, new[] { ct7.Head, ct7.Roll, ct7.Pitch }.Select(v => Math.Round(v, 6)));
            Assert.Equal(270, superelevated.InterpolateAtMileage(70).Head, 6);
            // The superelevation of 0.1 over the standard 1.435 m gauge becomes the roll angle in
            // degrees.
            Assert.Equal(Math.Atan(0.1 / 1.435) * 180 / Math.PI, superelevated.InterpolateAtMileage(70).Roll, 6);
            // 100.5 lies past the last mileage (100) and -1 lies before the first (0), so both
            // give null.
            Assert.Null(derived.InterpolateAtMileage(100.5));
            Assert.Null(derived.InterpolateAtMileage(-1));
        }

        [Fact]
        public void TrkHeadingTurnsThroughEastAndNorthWithoutAJump()
        {
            using var dir = new TempDirectory();
            // A 400 m curve turning left from a heading of 100 through east and north to 350.
            const double radius = 400;
            // The angle in radians starts at -100 degrees and grows by m / radius per metre.
            // Writing x = r sin θ and y = r cos θ traces the arc with z held at 10.
            double Theta(double m) => -100 * Math.PI / 180 + m / radius;
            string file = dir.Combine("curve.trk");
            File.WriteAllLines(file, new[] { "mileage x y z" }.Concat(Enumerable.Range(0, 768)
                .Select(m => FormattableString.Invariant($"{m} {radius * Math.Sin(Theta(m))} {radius * Math.Cos(Theta(m))} 10"))));

            var pos = new Pos(file);

            // Each chord's heading is stored at its start, so it is the heading half a metre on;
            // the roll of a curve of one radius keeps its sign and size through both crossings.
            foreach (double mileage in new[] { 69.5, 697.5 })
            {
                // The chords that start at 69.5 and 697.5 are checked at 70 and 698. There θ is
                // about -89.97 and -0.02 degrees, so the expected headings are about 270.03 and
                // 359.98.
                Assert.Equal(360 + Theta(mileage + 0.5) * 180 / Math.PI, pos.InterpolateAtMileage(mileage).Head, 6);
                Assert.Equal(pos.InterpolateAtMileage(300).Roll, pos.InterpolateAtMileage(mileage).Roll, 6);
            }
        }

        [Fact]
        public void UnknownOrMissingTrackLeavesThePosEmpty()
        {
            using var dir = new TempDirectory();
            string csv = dir.Combine("track.csv");
            // A .csv file with four numbers per line is not a track type that Pos reads. Like a
            // file that does not exist, it leaves X null.
            File.WriteAllText(csv, "1 2 3 4\n");

            Assert.Null(new Pos(csv).X);
            Assert.Null(new Pos(dir.Combine("missing.txt")).X);
        }

        [Fact]
        public void CoordTransformApplyMountsThenPosesAndSwapsForLeftHand()
        {
            var initial = new CoordTransform(1, 2, 3, 0, 0, 0);
            var pose = new CoordTransform(100, 200, 300, 0, 0, 90);
            var point = new Point2D(0.5, 0.25);

            // The point plus the mount offset gives (1.5, 2.25, 3). With the pose's angle of 90,
            // the left-handed result is (200 - 1.5, 100 + 2.25, 300 + 3). The right-handed result
            // only swaps X and Y. A null mount is expected to give the default Point3D.
            var left = CoordTransform.Apply(point, initial, pose);
            var right = CoordTransform.Apply(point, initial, pose, false);

            Assert.Equal(new[] { 198.5, 102.25, 303 }, new[] { left.X, left.Y, left.Z }.Select(v => Math.Round(v, 9)));
            Assert.Equal(new[] { 102.25, 198.5, 303 }, new[] { right.X, right.Y, right.Z }.Select(v => Math.Round(v, 9)));
            Assert.Equal(new Point3D(), CoordTransform.Apply(point, null, pose));
        }

        [Fact]
        public void SliceApplyCoordTransformMirrorsAlongTrackForDescendingMileage()
        {
            var slice = new Slice(0, 0, Matrix<double>.Build.DenseOfRowArrays(new[] { 1.0, 2 }), new byte[1], 300, 1);
            var identity = new CoordTransform(0, 0, 0, 0, 0, 0);
            var pose = new CoordTransform(10, 20, 30, 0, 0, 0);

            // Ascending and true give X 10 - 2 and Y 20 + 1. Descending and false give X 10 - 2
            // and Y 20 - 1, so the along-track 1 is subtracted. The second result is worked from
            // the row (1, 2), not from the first result.
            slice.ApplyCoordTransform(identity, pose, MileageOrder.Asc, true);
            Assert.Equal(new[] { 21.0, 8, 30 }, slice.CoordXYZ.Row(0));
            slice.ApplyCoordTransform(identity, pose, MileageOrder.Desc, false);
            Assert.Equal(new[] { 8.0, 19, 30 }, slice.CoordXYZ.Row(0));
        }

        [Fact]
        public void ApplyTargetCoordTransformCorrectsBetweenBracketingControlPoints()
        {
            using var dir = new TempDirectory();
            var pos = new Pos(WriteIeTrack(dir));
            var slice = new Slice(0, 0, null, null) { GPSTime = Start.AddSeconds(100) };
            var identity = new CoordTransform(0, 0, 0, 0, 0, 0);
            var controlPoints = new List<ControlPoint>
            {
                new ControlPoint { GpsDateTime = Start.AddSeconds(98), Coord3DX = 1, Coord3DY = 1, Coord3DZ = 1 },
                new ControlPoint { GpsDateTime = Start.AddSeconds(108), Coord3DX = 3, Coord3DY = 1, Coord3DZ = 1 },
            };

            // With no control points, the heading of 30 in the file is reported as 360 - 30 = 330.
            var plain = slice.ApplyTargetCoordTransform(identity, pos, new Point2D(0, 0), null, out double head, out _, out _);
            var corrected = slice.ApplyTargetCoordTransform(identity, pos, new Point2D(0, 0), controlPoints, out _, out _, out _);
            var single = slice.ApplyTargetCoordTransform(identity, pos, new Point2D(0, 0), controlPoints.Take(1).ToList(), out _, out _, out _);

            Assert.Equal(330, head, 6);
            // Slice time 100 s lies 2 of the 10 seconds between the points, so X is corrected by 1
            // + 0.2 × (3 - 1) = 1.4. Y and Z are 1 at both points, so each stays at 1. A single
            // point brackets nothing and gives no correction.
            Assert.Equal(new[] { 1.4, 1, 1 }, new[] { corrected.X - plain.X, corrected.Y - plain.Y, corrected.Z - plain.Z }.Select(v => Math.Round(v, 4)));
            Assert.Equal(plain, single);
            // At a control point's own time its residual applies as it is; outside the points'
            // span no correction is made.
            controlPoints[0].GpsDateTime = Start.AddSeconds(100);
            var atPoint = slice.ApplyTargetCoordTransform(identity, pos, new Point2D(0, 0), controlPoints, out _, out _, out _);
            Assert.Equal(new[] { 1.0, 1, 1 }, new[] { atPoint.X - plain.X, atPoint.Y - plain.Y, atPoint.Z - plain.Z }.Select(v => Math.Round(v, 4)));
            controlPoints[0].GpsDateTime = Start.AddSeconds(101);
            Assert.Equal(plain, slice.ApplyTargetCoordTransform(identity, pos, new Point2D(0, 0), controlPoints, out _, out _, out _));
        }

        [Fact]
        public void LoadControlPointFileReadsOneFilePerFolderInGpsTimeOrder()
        {
            using var dir = new TempDirectory();
            void Write(string folder, string file, string name, string time)
            {
                Directory.CreateDirectory(dir.Combine(folder));
                // Each file holds a JSON array with one point that has a name, a GPS time and
                // Coord3DN.
                File.WriteAllText(dir.Combine(folder, file), $"[{{\"PointName\":\"{name}\",\"GpsDateTime\":\"{time}\",\"Coord3DN\":1.5}}]");
            }
            Write("a", "a.point", "late", "2024-05-01 08:00:10");
            Write("b", "b.point", "early", "2024-05-01 08:00:01");
            Write("c", "c.point", "twice1", "2024-05-01 08:00:00");
            Write("c", "d.point", "twice2", "2024-05-01 08:00:00");
            // Folder c holds two files and folder e holds none. The expected result includes
            // neither, and the points from a and b come back sorted by GPS time.
            Directory.CreateDirectory(dir.Combine("e"));

            var points = ControlPoint.LoadControlPointFile(new DirectoryInfo(dir.Path));

            Assert.Equal(new[] { "early", "late" }, points.Select(p => p.PointName));
            Assert.Equal(Start.AddSeconds(1), points[0].GpsDateTime);
            Assert.Equal(1.5, points[0].Coord3DN);
        }
    }
}
