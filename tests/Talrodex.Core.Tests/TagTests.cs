/*
 * Tests Tag's mileage and ring-number text, its file-and-column indexing with 5000 columns per
 * file, and mileage interpolation and its inverse. It also covers the per-ring and per-mileage
 * column interpolation and the tag file cycle of serialise, read back, load across scans and
 * update. Finally it checks the start angles of metro ring segments. At builds a tag with a fixed
 * 1.5 width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class TagTests
    {
        private static Tag At(int fileIndex, int colIndex, double mileage, int ringNumber = 0, bool valid = true) =>
            new Tag { FileIndex = fileIndex, ColIndex = colIndex, Mileage = mileage, RingNumber = ringNumber, Valid = valid, DefWidth = 1.5 };

        [Fact]
        public void MileageAndRingTextFollowLineCodeAndPrecision()
        {
            // Line codes 0–4 give the prefixes YDK, ZDK, SK, XK and K, with two decimals by
            // default.
            Assert.Equal("YDK12+345.68", Tag.ConvertFormatMileageString(12345.678, 0));
            Assert.Equal("ZDK12+346", Tag.ConvertFormatMileageString(12345.678, 1, 0));
            Assert.Equal("SK12+345.7", Tag.ConvertFormatMileageString(12345.678, 2, 1));
            Assert.Equal("XK12+345.678", Tag.ConvertFormatMileageString(12345.678, 3, 3));
            Assert.Equal("K12+345.6780", Tag.ConvertFormatMileageString(12345.678, 4, 4));
            Assert.Equal("K12+345.67800", Tag.ConvertFormatMileageString(12345.678, 4, 5));
            // A precision of 10 falls back to whole metres.
            Assert.Equal("K12+346", Tag.ConvertFormatMileageString(12345.678, 4, 10));
            // Rounding carries into the kilometre: 12999.996 becomes K13+000.00.
            Assert.Equal("K13+000.00", Tag.ConvertFormatMileageString(12999.996, 4));
            Assert.Equal("K12+999.9995", Tag.ConvertFormatMileageString(12999.9995, 4, 4));
            // NaN gives an empty string.
            Assert.Equal("", Tag.ConvertFormatMileageString(double.NaN, 0));
            // MileStone uses its LineUpDown as the line code with the default precision.
            Assert.Equal("ZDK12+345.68", new MileStone { Mileage = 12345.678, LineUpDown = 1 }.MileageFormatString);
            // The ring number is zero-padded to four digits after the left-line label.
            Assert.Equal("左线,0057环", Tag.ConvertFormatRingNumberString(57, LineCode.Left));
        }

        [Fact]
        public void UniformColumnsSplitIntoFileAndColumnForBothOrders()
        {
            // Ascending gives 2·5000 + 300 = 10300; descending mirrors the column within the file,
            // 2·5000 + (4999 − 300) = 14699.
            Assert.Equal(10300, Tag.CalculateUniformColIndex(MileageOrder.Asc, 300, 2));
            Assert.Equal(14699, Tag.CalculateUniformColIndex(MileageOrder.Desc, 300, 2));
            var ascending = Tag.FromUniformColIndex(MileageOrder.Asc, 10300);
            var descending = Tag.FromUniformColIndex(MileageOrder.Desc, 14699);
            Assert.Equal((2, 300), (ascending.FileIndex, ascending.ColIndex));
            Assert.Equal((2, 300), (descending.FileIndex, descending.ColIndex));
        }

        [Fact]
        public void MileageIsInterpolatedBetweenValidTags()
        {
            // The invalid tag at column 2500 carries mileage 999 and must be skipped.
            var tags = new List<Tag> { At(0, 0, 100), At(1, 0, 105), At(2, 0, 110), At(1, 2500, 999, valid: false) };

            // Column 2500 of file 0 is halfway to file 1's tag, so 100 + 5·0.5 = 102.5.
            Assert.Equal(102.5, Tag.GetMileage(MileageOrder.Asc, 0, 2500, tags), 9);
            // Without a valid tag after the point, the mileage is 0.
            Assert.Equal(0, Tag.GetMileage(MileageOrder.Asc, 0, 2500, tags.Skip(2).ToList()));
            Assert.Equal(1, Tag.InverseMileageFileIndex(tags, 106, MileageOrder.Asc, out double min, out double max));
            // 106 falls in file 1, which spans 105 up to just below file 2's 110; a mileage of 200
            // lies in no file and gives −1.
            Assert.Equal((105, 109.999), (min, Math.Round(max, 6)));
            Assert.Equal(-1, Tag.InverseMileageFileIndex(tags, 200, MileageOrder.Asc, out _, out _));
        }

        [Fact]
        public void TagsInterpolateColumnsByRingAndByMileage()
        {
            var tags = new List<Tag> { At(0, 1000, 1000, 100), At(0, 3000, 1006, 104) };
            var status = new ScannerWorkStatus(Scanner.FARO, ScanMode.Site, ScanOrder.MileAscRingAsc, ScanObjectCode.Circle, 0, 3000, 300);

            // One row per ring from 100 to 104: columns step by 2000 / 4 = 500 and mileage by 6 /
            // 4 = 1.5.
            var lines = Tag.InterpolateLineIndex(tags, status);
            Assert.Equal(new[] { 1000.0, 1500, 2000, 2500, 3000 }, lines.Column(0));
            Assert.Equal(new[] { 1000, 1001.5, 1003, 1004.5, 1006 }, lines.Column(1));
            // A single tag, or an invalid second tag, leaves nothing to interpolate and gives
            // null.
            Assert.Null(Tag.InterpolateLineIndex(tags.Take(1).ToList(), status));
            Assert.Null(Tag.InterpolateLineIndex(new List<Tag> { tags[0], At(0, 2000, 1003, 102, valid: false) }, status));

            var byMileage = Tag.InterpolateTagByMileage(tags, MileageOrder.Asc, 990, 1010, 2);
            // Mileage 1000–1006 in steps of 2 gives four tags; the columns split 2000 into thirds
            // and are truncated to 1666 and 2333.
            Assert.Equal(new[] { 1000, 1666, 2333, 3000 }, byMileage.Select(t => t.ColIndex));
            Assert.Equal(new[] { 0, 1, 2, 3 }, byMileage.Select(t => t.RingNumber));
            // Descending order lists the same mileages from 1006 down.
            Assert.Equal(new[] { 1006.0, 1004, 1002, 1000 }, Tag.InterpolateTagByMileage(tags, MileageOrder.Desc, 990, 1010, 2).Select(t => t.Mileage));
            Assert.Null(Tag.InterpolateTagByMileage(new List<Tag>(), MileageOrder.Asc, 0, 1, 1));
        }

        [Fact]
        public void SerializedTagsReadBackAndUpdateInMileageOrder()
        {
            using var dir = new TempDirectory();
            var scans = new[] { "a", "b" }.Select(name => new ScanDirectoryInfo(Directory.CreateDirectory(dir.Combine("scan", name)))).ToList();
            var segment = new Segment { Index = 1, Name = "B1" };
            TagPoint Point(int ring, double mileage, int col) => new TagPoint { RingNumber = ring, Mileage = mileage, ColIndex = col, Width = 1.5, Valid = true, SegmentInfo = segment };
            // The first scan is a JingZhi object and the second a circle, which are read back
            // differently.
            var jingZhi = new ScannerWorkStatus(Scanner.FARO, ScanMode.Site, ScanOrder.MileAscRingAsc, ScanObjectCode.JingZhi, 0, 3000, 300);
            var circle = new ScannerWorkStatus(Scanner.FARO, ScanMode.Site, ScanOrder.MileAscRingAsc, ScanObjectCode.Circle, 0, 3000, 300);
            string tagA = ScanDirectoryInfo.DefaultTagFilePathName(scans[0].ScanFilePathName.FullName);
            string tagB = ScanDirectoryInfo.DefaultTagFilePathName(scans[1].ScanFilePathName.FullName);

            // Four points, all ring 10 at mileage 500, with unordered columns and 103 lying close
            // to 100.
            Tag.SerializeTag(tagA, 0, jingZhi, 5.4, 0, 0, "Z", DateTime.MinValue, 0, 3000, 300,
                new List<TagPoint> { Point(10, 500, 2100), Point(10, 500, 100), Point(10, 500, 1100), Point(10, 500, 103) });
            Tag.SerializeTag(tagB, 1, circle, 5.4, 0, 0, "Z", DateTime.MinValue, 0, 3000, 300,
                new List<TagPoint> { Point(21, 511.5, 1200), Point(20, 510, 200) });

            var fileA = Tag.DeserializeFromTagFile(tagA).ToList();
            // Read-back sorts by column and drops 103, then renumbers the rings 10, 11 and 12.
            Assert.Equal(new[] { 100, 1100, 2100 }, fileA.Select(t => t.ColIndex));
            Assert.Equal(new[] { 10, 11, 12 }, fileA.Select(t => t.RingNumber));
            Assert.Equal("B1", fileA[0].SegmentInfos.Single().Name);
            // File a's mileages step from 500 by the 1.5 width, while file b keeps 510 and 511.5;
            // loading merges both scans in mileage order, reversed for descending.
            Assert.Equal(new[] { 500, 501.5, 503, 510, 511.5 }, Tag.LoadTagFile(new DirectoryInfo(dir.Combine("scan")), ScanOrder.MileAscRingAsc).Select(t => t.Mileage));
            Assert.Equal(new[] { 511.5, 510, 503, 501.5, 500 }, Tag.LoadTagFile(new DirectoryInfo(dir.Combine("scan")), ScanOrder.MileDescRingAsc).Select(t => t.Mileage));

            var time = new DateTime(2024, 5, 1);
            // The zone, time and line code are rewritten in every scan's tag file.
            Tag.UpdateDefineParameter(scans, "W", time, 2);
            Tag.UpdateDefineCircleParameter(scans, 1.2, 6.0, 0.1, 0.2, new List<Segment> { new Segment { Index = 1, Name = "K", Angle = 20, WedgeAngle = 3 } });
            // File b is read back to confirm both updates reached it.
            var updated = Tag.DeserializeFromTagFile(tagB).First();
            Assert.Equal(("W", time, 2), (updated.Zone, updated.Time, updated.LineUpDown));
            Assert.Equal((1.2, 6.0, 0.1, 0.2), (updated.DefWidth, updated.DefDiameter, updated.DefCenterX, updated.DefCenterY));
            Assert.Equal(("K", 20.0, 3.0), (updated.SegmentInfos[0].Name, updated.SegmentInfos[0].Angle, updated.SegmentInfos[0].WedgeAngle));

            Tag.SerializeTag(tagA, 0, jingZhi, 5.4, 0, 0, "Z", DateTime.MinValue, 0, 3000, 300, new List<TagPoint>());
            // Serialising an empty point list deletes the tag file instead of writing an empty
            // one.
            Assert.False(File.Exists(tagA));
        }

        [Fact]
        public void SegmentStartAnglesAndRowsFollowTheMarkedSegmentAroundTheCircle()
        {
            // 3000 rows 0.1° apart, starting at −60°.
            var xy = Matrix<double>.Build.Dense(3000, 2, (r, c) => 2.7 * (c == 0 ? Math.Cos((r * 0.1 - 60) * Math.PI / 180) : Math.Sin((r * 0.1 - 60) * Math.PI / 180)));
            // Row 900 lies at 900 · 0.1 − 60 = 30°.
            var tag = new Tag { ScanAngle = 300, ScanPointNumber = 3000, SegmentInfos = new[] { new Segment { Index = 0, RowIndex = 900 } } };
            var defaults = Enumerable.Range(0, 5).Select(i => new Segment { Index = i, Name = "S" + i, Angle = 72 }).ToArray();

            var segments = tag.InitialMetroCircleRingSegmentInfos(new Slice(0, 0, xy, new byte[3000], 300, 3000), Vector<double>.Build.Dense(new[] { 0, 0, 5.4 }), defaults);

            Assert.Equal(defaults.Select(s => s.Name), segments.Select(s => s.Name));
            // Each later segment starts 72° earlier, wrapping below 0, and row = ((angle + 60) mod
            // 360) / 0.1; e.g. 318° gives 180 and 246° gives 3060, beyond the 3000 scanned rows.
            var expected = new[] { (30.0, 900), (318, 180), (246, 3060), (174, 2340), (102, 1620) };
            for (int i = 0; i < 5; i++)
            {
                Assert.InRange(segments[i].StartAngle, expected[i].Item1 - 0.1, expected[i].Item1 + 0.1);
                Assert.InRange(segments[i].RowIndex, expected[i].Item2 - 2, expected[i].Item2 + 2);
            }
        }
    }
}
