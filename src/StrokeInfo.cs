using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;

namespace Talrodex.Core
{
    /// <summary>
    /// Ink笔画枚举类型转换为字符串
    /// </summary>
    public class StrokeTypeToStringConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Assumes value is a non-null enum. For a value that has no named field, GetField
            // returns null and the next call throws.
            string enumstring = value.ToString();
            System.Reflection.FieldInfo fieldinfo = value.GetType().GetField(enumstring);
            object[] objs = fieldinfo.GetCustomAttributes(typeof(DescriptionAttribute), false);//将这个字段的Description特性读出来
            //如果未加特性直接返回，否则就返回特性的值
            if (objs.Length == 0) return enumstring;
            DescriptionAttribute da = (DescriptionAttribute)objs[0];
            return da.Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way only.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 施工环片标记信息
    /// </summary>
    public class SegmentStrokeInfo
    {
        /// <summary>
        /// 环号
        /// </summary>
        public int RingNumber { get; set; }

        /// <summary>
        /// 环中心点的里程（以线路为里程参考的绝对值）
        /// </summary>
        public double RingMileage { get; set; }

        /// <summary>
        /// 环片号是否有效
        /// </summary>
        public bool TagValid { get; set; }

        /// <summary>
        /// 环片号某列数据的列索引
        /// </summary>
        public int TagColIndex { get; set; }

        /// <summary>
        /// 环片号某行数据的行索引（即该截面索引）
        /// </summary>
        public int TagRowIndex { get; set; }

        /// <summary>
        /// 环片号某行数据时，其中单个数据点的列索引
        /// </summary>
        public int? TagSegmentIndex { get; set; }

        /// <summary>
        /// 环的宽度
        /// </summary>
        public double RingWidth { get; set; }
    }

    /// <summary>
    /// inkpage笔画相关信息
    /// </summary>
    public class StrokeInfo
    {
        /// <summary>
        /// 发生病害的图片索引
        /// </summary>
        public int FileIndex { get; set; }

        public string Guid { get; set; } = "";

        public string FeatureType { get; set; } = "";

        public string Description { get; set; } = "";
        
        /// <summary>
        /// 病害的起始里程（非根据环片计算，而是根据实际线路计算的绝对里程）
        /// </summary>
        public double StartMileage { get; set; }

        /// <summary>
        /// 病害的中点里程
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double Mileage
        {
            get
            {
                // Derived value, excluded from JSON. Example: start 100 and end 104 gives 102.
                var mileage = (this.StartMileage + this.EndMileage) * 0.5;
                return mileage;
            }
        }

        /// <summary>
        /// 病害的终止里程
        /// </summary>
        public double EndMileage { get; set; }

        /// <summary>
        /// 根据环片位置计算的aaa+bbbm里程格式
        /// </summary>
        public string LocalMileage { get; set; }

        /// <summary>
        /// 病害的类型
        /// </summary>
        public StrokeType Type { get; set; }

        /// <summary>
        /// 病害的笔触（用InkPage来描述病害）
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Stroke Stroke { get; set; }

        /// <summary>
        /// 病害的相关文本图标
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<TextBlock> PointNames { get; set; }

        /// <summary>
        /// 病害的相关位置图标
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<Border> Points { get; set; }

        /// <summary>
        /// 病害的笔触描述信息
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 病害的备注文本图标
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public TextBlock Remark { get; set; }

        /// <summary>
        /// 病害底部边缘线的长度
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double Length => Math.Round(Math.Abs(this.EndMileage - this.StartMileage), 2);

        /// <summary>
        /// 病害所在环片的高度/施工缝的高度/漏水感症的漏水高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 隧道限界离墙面的最小半宽
        /// </summary>
        public double MinHalfWidth { get; set; }

        /// <summary>
        /// 隧道限界在左右最大边处的Y坐标
        /// </summary>
        public double MaxHeightToTrack { get; set; }

        /// <summary>
        /// 隧道限界在左右最小边处的Y坐标
        /// </summary>
        public double MinHeightToTrack { get; set; }

        /// <summary>
        /// 病害的厚度/直径
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// 病害的左右面方向
        /// </summary>
        public string Side { get; set; }

        /// <summary>
        /// 病害中心点的经度坐标
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// 病害中心点的纬度坐标
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// 病害中心点的北坐标系坐标值
        /// </summary>
        public double CoordN { get; set; }

        /// <summary>
        /// 病害中心点的东坐标系坐标值
        /// </summary>
        public double CoordE { get; set; }

        /// <summary>
        /// 病害中心点的高程系坐标值
        /// </summary>
        public double CoordH { get; set; }

        /// <summary>
        /// 病害中心点处的当地时间
        /// </summary>
        public DateTime LocalDateTime { get; set; }

        /// <summary>
        /// 病害中心点处的全景照片
        /// </summary>
        public string CurrentPanoImage { get; set; }

        /// <summary>
        /// 病害的颜色数据
        /// </summary>
        public Brush Color { get; set; }
    }
}
