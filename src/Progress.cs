using System;


namespace Talrodex.Core
{
    /// <summary>
    /// Counts are only stored here; nothing checks that Complete ≤ Total.
    /// </summary>
    public class Progress
    {
        /// <summary>
        /// 文件总数
        /// </summary>
        public int Total { set; get; } = 0;

        /// <summary>
        /// 完成文件数
        /// </summary>
        public int Complete { set; get; } = 0;

        /// <summary>
        /// 当前正在进行的文件名
        /// </summary>
        public string CurrentFile { set; get; } = string.Empty;

        public Progress() {

        }
    }
}
