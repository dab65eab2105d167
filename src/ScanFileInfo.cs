/*
 * Holds what is known about one scan: its names and image files, plus the tags, bolt positions,
 * ranging results and known control points read from it, along with a processing status and search
 * keywords. The PropertyChanged attribute weaves change notification into the settable properties.
 * Instances sort by FullName through CompareTo, display their TIFF file name through ToString, and
 * answer ring-number queries from the span of their tags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MathNet.Spatial.Euclidean;
using YUI.WPF.YControls;
using System.Linq;
using PropertyChanged;

namespace Talrodex.Core
{
    /// <summary>
    /// 扫描数据文件信息
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ScanFileInfo:IComparable,IYAutoCompleteBoxKeys
    {
        /// <summary>
        /// 扫描文件路径
        /// </summary>
        public string Name { get; set; }
        
        public string ShortName
        {
            get
            {
                string shortName;
                // A null Name makes this comparison false, so ShortName is then null. Names of 12
                // or more characters keep their last 12 with a "..." prefix; for a 20-character
                // name that is characters 8 to 19.
                if (Name?.Length >= 12)
                {
                    shortName = "..." + Name.Substring(Name.Length - 12);
                }
                else
                {
                    shortName = Name;
                }
                return shortName;
            }
        }
        
        
        /// <summary>
        ///数据源文件名
        /// </summary>
        public string FullName { get; set; }
        public string TiffFileName { get; set; }
        public string TiffFile { get; set; }
        public string JpgFileName { get; set; }
        public string JpgFile { get; set; }  
        public string PngFileName { get; set; }
        public string PngFile { get; set; }
        /// <summary>
        /// 数据源中定位点坐标
        /// </summary>
        public Tag[] Tags {get;set;}

        /// <summary>
        /// 数据源中螺栓坐标
        /// </summary>
        public Point2D[] Bolts { get; set; }

        /// <summary>
        /// 测距信息
        /// </summary>
        public RangingInfo[] RangingInfos { get; set; }

        /// <summary>
        /// 已知控制点
        /// </summary>
        public ControlPoint[] KnowPoints { get; set; }

        public ScanFileStatus Status { get; set; }
        public IEnumerable<string> Keywords { get; set; }

        /// <summary>
        /// 数据文件是否包含指定拉环号
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public bool IsContainRingNumber(int number)
        {
            if (Tags == null||Tags.Length==0) return false;
            // Only the min and max ring numbers are checked, so with tags on rings 3 and 7, ring 5
            // returns true even though no tag has it.
            int minNumber = Tags.Min(t => t.RingNumber);
            int maxNumber = Tags.Max(t => t.RingNumber);
            return number >= minNumber && number <= maxNumber;
        }
        
        public override string ToString()
        {
            return TiffFileName;
        }

        /// <summary>
        /// 比较数据源文件名
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Any non-ScanFileInfo argument, including null, sorts as less and returns -1.
            // Otherwise FullName values are compared ordinally, so case and culture are ignored as
            // sort keys and a null FullName sorts first.
            if (!(obj is ScanFileInfo another))
                return -1;
            
            return String.Compare(FullName, another?.FullName, StringComparison.Ordinal);
        }

        public enum ScanFileStatus
        {
            /// <summary>
            /// 未进行
            /// </summary>
            Undone = 0,
            /// <summary>
            /// 进行中
            /// </summary>
            Processing = 1,
            /// <summary>
            /// 已完成
            /// </summary>
            Done = 2
        }
    }
}
