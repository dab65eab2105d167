/*
 * Checks ProjectDirectory, ScanFileInfo, OrthoImageInfo and ScanDirectoryInfo against folder trees
 * built in temp directories. The facts cover the standard subfolders created on opening, which
 * scan entries are listed for each scanner type and scan object, reading tag and dist side files,
 * index navigation in mileage order, ortho image ordering, big TIFF lookup, preview clearing and
 * tag validity labels. CreateFolders turns slash-separated paths into real folders before a
 * project is opened.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class ProjectDirectoryTests
    {
        private static void CreateFolders(TempDirectory dir, params string[] folders)
        {
            foreach (var folder in folders)
                Directory.CreateDirectory(dir.Combine(folder.Split('/')));
        }

        [Fact]
        public void OpeningAProjectCreatesItsFoldersAndListsItsScans()
        {
            using var dir = new TempDirectory();
            CreateFolders(dir, "scan/b_preview_1", "scan/a_preview_0", "scan/other", "scan/x.fls", "scan/left/l.fls");

            var auto = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingAsc);

            // Opening the project creates each of these folders.
            Assert.All(new[] { "cad", "image", "reports", "scan", "feature", "sensor", "slice", "video", "track", "scan/pano" },
                folder => Assert.True(Directory.Exists(dir.Combine(folder.Split('/')))));
            // AutoCorrect lists only the *_preview_N folders, leaving out "other" and "x.fls".
            Assert.Equal(new[] { "a_preview_0", "b_preview_1" }, auto.ScanFiles.Select(s => s.Name));
            // The scan/left folder created above no longer exists after the project is opened with
            // AutoCorrect.
            Assert.False(Directory.Exists(dir.Combine("scan", "left")));
            // HandCorrect lists the ".fls" entries directly under scan.
            Assert.Equal(new[] { "x.fls" }, new ProjectDirectory(dir.Path, Scanner.HandCorrect, ScanOrder.MileAscRingAsc).ScanFiles.Select(s => s.Name));

            CreateFolders(dir, "scan/right/r.fls", "scan/middle/m2.fls", "scan/middle/m1.fls", "scan/left/l.fls");
            var trackBalt = new ProjectDirectory(dir.Path, Scanner.HandCorrect, ScanOrder.MileAscRingAsc, ScanObjectCode.TrackBalt);
            // For TrackBalt, middle entries come first in name order, then left, then right.
            Assert.Equal(new[] { "m1.fls", "m2.fls", "l.fls", "r.fls" }, trackBalt.ScanFiles.Select(s => s.Name));
        }

        [Fact]
        public void LoadScanFileInfosReadsTagsImagesAndDistances()
        {
            using var dir = new TempDirectory();
            CreateFolders(dir, "scan/a_preview_0");
            string scan = dir.Combine("scan", "a_preview_0");
            // Each tag line is one JSON object; ring numbers 7 and 9 end up in the keywords after
            // the scan name, which appears twice.
            File.WriteAllLines(Path.Combine(scan, "a_preview_0.tag"), new[] { "{\"RingNumber\":7,\"Valid\":true}", "{\"RingNumber\":9,\"Valid\":true}" });
            File.WriteAllText(Path.Combine(scan, "a_preview_0.tiff"), "");
            File.WriteAllText(Path.Combine(scan, "a_preview_0_bolt.jpg"), "");
            File.WriteAllText(Path.Combine(scan, "a_preview_0_pseudo.png"), "");
            File.WriteAllText(Path.Combine(scan, "a_preview_0.dist"), "[{\"Mileage\":\"12\"}]");
            var project = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingAsc);

            var info = project.LoadScanFileInfos().Single();

            Assert.Equal(new[] { "a_preview_0", "a_preview_0", "7", "9" }, info.Keywords);
            // File names are stored without extensions.
            Assert.Equal(("a_preview_0", "a_preview_0_bolt", "a_preview_0_pseudo"), (info.TiffFileName, info.JpgFileName, info.PngFileName));
            Assert.Equal("12", info.RangingInfos.Single().Mileage);
            // Ring 8 falls between tagged rings 7 and 9 and counts as contained; 10 does not, and
            // an empty info contains nothing.
            Assert.True(info.IsContainRingNumber(8));
            Assert.False(info.IsContainRingNumber(10));
            Assert.False(new ScanFileInfo().IsContainRingNumber(0));
        }

        [Fact]
        public void NavigationFollowsTheMileageOrder()
        {
            using var dir = new TempDirectory();
            CreateFolders(dir, "scan/a_preview_0", "scan/a_preview_1", "scan/a_preview_2");
            var ascending = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingDesc);
            var descending = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileDescRingAsc);

            // Ascending order starts at index 0, and descending order starts at the last index, 2.
            Assert.Equal((0, 2), (ascending.GetFirstOrDefaultLoadScanFileIndex(), descending.GetFirstOrDefaultLoadScanFileIndex()));
            Assert.Equal((2, 0), (ascending.GetNextScanFileIndex(1), descending.GetNextScanFileIndex(1)));
            Assert.Equal((0, 2), (ascending.GetPrevScanFileIndex(1), descending.GetPrevScanFileIndex(1)));
            // Stepping past either end, or from index 3 outside the list, gives null.
            Assert.Null(ascending.GetNextScanFileIndex(2));
            Assert.Null(descending.GetPrevScanFileIndex(2));
            Assert.Null(ascending.GetPrevScanFileIndex(3));
        }

        [Fact]
        public void OrthoImagesAreOrderedByNameOrByMileage()
        {
            using var dir = new TempDirectory();
            var project = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingDesc);
            foreach (var name in new[] { "12.bmp", "9.bmp", "x.bmp" })
                File.WriteAllText(dir.Combine("image", name), "");

            // Names are ordered as numbers, so 9 comes before 12, and "x.bmp" is left out.
            Assert.Equal(new[] { "9.bmp", "12.bmp" }, project.GetOrderdSingleOrthoImageFiles().Select(f => f.Name));
            foreach (var name in new[] { "b.png", "a.png", "a_annotation.png", "temp1.png", "K12+100.50-K12+050.00.tiff",
                "K12+200.00-K12+300.00.tiff", "K12+000.00-K12+100.00.tiff", "K12+000.00-K12+100.00_height.tiff" })
                File.WriteAllText(dir.Combine("image", name), "");

            // Once PNGs exist they are listed instead of the BMPs, leaving out the "_annotation"
            // and "temp" files.
            Assert.Equal(new[] { "a.png", "b.png" }, project.GetOrderdSingleOrthoImageFiles().Select(f => f.Name));
            var merged = project.GetOrderedMergeOrthoImageFiles();
            // "K12+000.00" reads as 12 * 1000 + 0 = 12000; the range whose end is below its start
            // and the "_height" file are left out.
            Assert.Equal(new[] { 12000.0, 12200 }, merged.Select(m => m.StartMileage));
            Assert.Equal(12300, merged[1].EndMileage);
            var ringImage = new OrthoImageInfo("12345.png");
            // A numeric name gives a single mileage used as both start and end.
            Assert.Equal((12345.0, 12345.0), (ringImage.StartMileage, ringImage.EndMileage));
            // A folder that does not exist gives null.
            Assert.Null(project.GetOrderedMergeOrthoImageFiles(dir.Combine("missing")));
        }

        [Fact]
        public void FileLookupsClearingAndMovingToTemp()
        {
            using var dir = new TempDirectory();
            CreateFolders(dir, "scan/a_preview_0", "scan/all");
            var project = new ProjectDirectory(dir.Path, Scanner.AutoCorrect, ScanOrder.MileAscRingAsc);
            string scan = dir.Combine("scan", "a_preview_0");
            File.WriteAllText(dir.Combine("scan", "Intensity.tiff"), "");
            File.WriteAllText(dir.Combine("scan", "all", "Depth.tiff"), "");
            File.WriteAllText(Path.Combine(scan, "a_preview_0.tiff"), "");
            File.WriteAllText(Path.Combine(scan, "a_preview_0_bolt.jpg"), "");
            File.WriteAllText(Path.Combine(scan, "a_preview_0_pseudo.png"), "");

            // The intensity TIFF is found directly under scan, and the depth TIFF in scan/all.
            Assert.Equal(dir.Combine("scan", "Intensity.tiff"), project.GetIntensityBigTiffFile());
            Assert.True(File.Exists(project.GetDepthBigTiffFile()));
            Assert.Null(project.GetPseudoBigTiffFile());
            // A scan folder with no tag file gives null.
            Assert.Null(ProjectDirectory.FindMatchTag(scan));
            Assert.Equal("强度影像+深度影像+伪彩色影像", project.ScanFiles[0].HasPreviewImage);

            ProjectDirectory.ClearPreviewImage(project);
            // Clearing removes the preview TIFF and JPG but keeps the PNG, and the scan's label
            // shrinks to match.
            Assert.Equal(new[] { "a_preview_0_pseudo.png" }, Directory.GetFiles(scan).Select(Path.GetFileName));
            Assert.Equal("+伪彩色影像", project.ScanFiles[0].HasPreviewImage);

            var image = new OrthoImageInfo(Path.Combine(scan, "a_preview_0_pseudo.png"));
            image.MoveToTempFile();
            // The file moves into a temp subfolder beside it.
            Assert.True(File.Exists(Path.Combine(scan, "temp", "a_preview_0_pseudo.png")));
            Assert.False(File.Exists(image.FullFileName));
        }

        [Fact]
        public void HasInvalidTagTellsHowManyTagsAreValid()
        {
            using var dir = new TempDirectory();
            var scan = new ScanDirectoryInfo(new DirectoryInfo(dir.Path));
            string tagFile = ScanDirectoryInfo.DefaultTagFilePathName(dir.Path);

            // The same instance reports four different labels as the tag file changes, so the file
            // is read again on each access: none when missing, then all valid, some invalid and
            // all invalid.
            Assert.Equal("未标记", scan.HasInvalidTag);
            File.WriteAllLines(tagFile, new[] { "{\"Valid\":true}", "{\"Valid\":true}" });
            Assert.Equal("正确标记", scan.HasInvalidTag);
            File.WriteAllLines(tagFile, new[] { "{\"Valid\":true}", "{\"Valid\":false}" });
            Assert.Equal("部分无效标记", scan.HasInvalidTag);
            File.WriteAllLines(tagFile, new[] { "{\"Valid\":false}" });
            Assert.Equal("全部无效标记", scan.HasInvalidTag);
        }
    }
}
