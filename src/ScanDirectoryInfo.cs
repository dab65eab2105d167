/*
 * Wraps a scan folder's DirectoryInfo and reports which derived files it holds by searching the
 * folder each time a property is read, so nothing is cached and results follow the disk. Most Has*
 * checks first require the folder to exist. HasPreviewImage joins the three image checks into one
 * label, and HasInvalidTag reads the tag file located by DefaultTagFilePathName. The static
 * Default*FilePathName helpers place each product file inside the scan path itself, named after
 * that path.
 */
using System;
using System.IO;
using System.Linq;

namespace Talrodex.Core
{
    public class ScanDirectoryInfo
    {
        /// <summary>
        /// Stores the DirectoryInfo as given; Name and the pattern-based Has* checks treat a null
        /// one like a missing folder.
        /// </summary>
        public ScanDirectoryInfo(DirectoryInfo info)
        {
            ScanFilePathName = info;
        }

        public DirectoryInfo ScanFilePathName { get; }

        public string Name => ScanFilePathName?.Exists ?? false ? ScanFilePathName.Name : null;

        public bool HasTag
        {
            get
            {
                // The ! applies to the nullable result, so a null folder gives null ?? false and
                // does not return here; it falls through to the null-conditional search below and
                // ends as false at the length check.
                if (!ScanFilePathName?.Exists??false) return false;
                // Hidden tag files are excluded here; the other Has* checks count hidden files
                // too.
                var files = ScanFilePathName?.GetFiles("*.tag").Where(file => !file.Attributes.HasFlag(FileAttributes.Hidden))
                    .ToArray();
                return files != null && files.Length != 0;
            }
        }

        public bool HasTiff => (ScanFilePathName?.Exists ?? false) && ScanFilePathName.GetFiles("*.tiff").Length != 0;

        public bool HasJpg=> (ScanFilePathName?.Exists ?? false) && ScanFilePathName.GetFiles("*.jpg").Length != 0;

        public bool HasPng => (ScanFilePathName?.Exists ?? false) && ScanFilePathName.GetFiles("*.png").Length != 0;

        /// <summary>
        /// A point cloud counts as present if there is either a subdirectory matching *.potree or a
        /// .las file.
        /// </summary>
        public bool HasPointCloud => (ScanFilePathName?.Exists ?? false) && (ScanFilePathName.GetDirectories("*.potree").Length != 0 || ScanFilePathName.GetFiles("*.las").Length != 0);

        public string HasInvalidTag
        {
            get
            {
                // The result stays at the first status when no tag file exists at the default
                // path.
                var result = "未标记";
                //tif是否有标记
                string tagFileName = DefaultTagFilePathName(ScanFilePathName.FullName);
                if (File.Exists(tagFileName))
                {
                    var tags = Tag.DeserializeFromTagFile(tagFileName).ToList();
                    if (tags.Count==0)
                    {
                        result = "未标记";
                    }
                    // These checks run in sequence and a later match overwrites an earlier one. If
                    // all tags are valid, only this check matches. If the tags are mixed, the next
                    // check matches last. If all are invalid, the next two both match and the
                    // final one wins.
                    if (tags.Count > 0 && tags.All(tag => tag.Valid))
                    {
                        result = "正确标记";
                    }
                    if (tags.Count > 0 && tags.Any(tag => !tag.Valid))
                    {
                        result = "部分无效标记";
                    }
                    if (tags.Count > 0 && tags.All(tag => !tag.Valid))
                    {
                        result = "全部无效标记";
                    }
                }
                return result;
            }
        }

        public string HasPreviewImage
        {
            get
            {
                var result = "";
                // Labels are appended with a "+" separator. For example, TIFF and PNG present
                // gives the TIFF label followed by the "+" PNG label, while JPG alone gives a
                // result that starts with "+".
                if (HasTiff)
                {
                    result = "强度影像";
                }

                if (HasJpg)
                {
                    result += "+深度影像";
                }

                if (HasPng)
                {
                    result += "+伪彩色影像";
                }

                return result;
            }
        }

        public bool HasControlPoint => (ScanFilePathName?.Exists ?? false) && ScanFilePathName.GetFiles("*.point").Length != 0;

        public static string DefaultTagFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            // Path.GetExtension is compared with a case-sensitive Equals. For "D:\s\A01.fls" this
            // gives "D:\s\A01.fls\A01.tag"; for "D:\s\A01" it gives "D:\s\A01\A01.tag"; for any
            // other extension the full name is kept, so "A01.x" gives "A01.x\A01.x.tag". The
            // sibling helpers below follow the same rule with their own suffix.
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + ".tag") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + ".tag");
        }

        public static string DefaultDepthImageFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + "_bolt.jpg") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + "_bolt.jpg");
        }

        public static string DefaultPseudoPngFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + "_pseudo.png") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + "_pseudo.png");
        }

        public static string DefaultAiResultFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + "_AI.txt") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + "_AI.txt");
        }

        public static string DefaultDistFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + ".dist") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + ".dist");
        }

        public static string DefaultPointFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + ".point") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + ".point");
        }

        public static string DefaultTiffFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            // Path.GetExtension returns null for a null path, so this helper returns null for null
            // input.
            if (extension == null) return null;
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + ".tiff") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + ".tiff");
        }

        public static string DefaultLasFilePathName(string scanFilePathName)
        {
            string extension = Path.GetExtension(scanFilePathName);
            return extension.Equals(".fls") ? Path.Combine(scanFilePathName, Path.GetFileNameWithoutExtension(scanFilePathName) + ".las") : Path.Combine(scanFilePathName, Path.GetFileName(scanFilePathName) + ".las");
        }
    }
}
