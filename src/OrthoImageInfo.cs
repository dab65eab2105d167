/*
 * Describes an orthophoto file: it derives start and end mileage from the file name when
 * constructed, and it can move the file into a temp subfolder beside it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using YUI.WPF.YControls;


namespace Talrodex.Core
{
    public class OrthoImageInfo
    {
        /// <summary>
        /// 正射影像图文件名
        /// </summary>
        public string FileName { set; get; }
        /// <summary>
        /// 正射影像图文件名全名
        /// </summary>
        public string FullFileName { set; get; }
        /// <summary>
        /// 正射影像图里程
        /// </summary>
        public double StartMileage { get; private set; } = double.MinValue;
        /// <summary>
        /// 正射影像图里程
        /// </summary>
        public double EndMileage { get; private set; } = double.MinValue;
        public OrthoImageInfo(string fullFileName) {
            FullFileName = fullFileName;
            FileName = System.IO.Path.GetFileNameWithoutExtension(fullFileName);
            ParseImageMileage(fullFileName);
        }
        /// <summary>
        /// 解析影像里程
        /// </summary>    
        private void ParseImageMileage(string fullFileName) {
            string fileName = System.IO.Path.GetFileNameWithoutExtension(fullFileName);
            // A name that is a whole integer, such as 12345, sets both mileages to it.
            if (int.TryParse(fileName, out int fullCode)) {
                StartMileage = EndMileage = fullCode;
                return;
            }
            StartMileage = EndMileage = 0;
            // Otherwise both start at 0, and each digits+digits.digits match is read as kilometres
            // and metres: K12+345.6-K12+400.0 gives StartMileage 12345.6 and EndMileage 12400; a
            // single match sets both, and further matches are ignored.
            string pattern = @"(\d+\+\d+\.\d+)";
            var matches = Regex.Matches(fileName, pattern);
            int matchNumber = 0;
            foreach (Match match in matches) {
                matchNumber++;
                string[] tmps = match.Value.Split('+');
                int.TryParse(tmps[0], out int m);
                double.TryParse(tmps[1], out double n);
                switch (matchNumber) {
                    case 1:
                        StartMileage = m * 1000 + n;
                        EndMileage = StartMileage;
                        break;
                    case 2:
                        EndMileage = m * 1000 + n;
                        break;
                }
            }
        }
        /// <summary>
        ///  2021年07月28日 新增
        /// 将当前影像备份到临时文件夹，即创建影像副本用于后续生产，防止影像文件被修改和破坏
        /// </summary> 
        public void MoveToTempFile() {
            if (!File.Exists(FullFileName)) return;
            // DirectoryInfo is used here only to reach the folder that holds the file.
            var fileInfo = new DirectoryInfo(FullFileName);
            var dirInfoParent = fileInfo.Parent;
            if (dirInfoParent == null || !dirInfoParent.Exists) throw (new Exception("移动文件至临时文件夹失败！"));
            try {
                string dirTargetInfo = System.IO.Path.Combine(dirInfoParent.FullName, "temp"); ;
                if (!Directory.Exists(dirTargetInfo)) Directory.CreateDirectory(dirTargetInfo);
                var source = new FileInfo(FullFileName);
                var target = System.IO.Path.Combine(dirTargetInfo, System.IO.Path.GetFileName(FullFileName));
                // An existing same-named file in temp is deleted first, as MoveTo with a single
                // path does not overwrite. FullFileName stays unchanged, so afterwards it names
                // the old location and a second call returns at once.
                if (File.Exists(target)) File.Delete(target);
                source.MoveTo(target);
            } catch (Exception e) {
                // Errors after the parent check are shown and not rethrown; only a missing parent
                // folder throws.
                YMessageBox.ShowWindow(e.Message,true);
            }
        }
        public override string ToString() {
            return FileName;
        }
    }
}
