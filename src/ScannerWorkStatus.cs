using System;
using Newtonsoft.Json;


namespace Talrodex.Core
{
    /// <summary>
    /// 2021年9月19日 新增
    /// 扫描参数
    /// </summary>
    public class ScannerWorkStatus
    {
        #region 基本属性
        /// <summary>
        /// 扫描设备型号
        /// </summary>
        public Scanner ScannerType { get; }

        /// <summary>
        /// 扫描模式
        /// </summary>
        public ScanMode ScanMode { get; }

        /// <summary>
        /// 断面扫描方向
        /// </summary>
        public ScanOrder ScanOrder { get; }

        /// <summary>
        /// 物方目标
        /// </summary>
        public ScanObjectCode ObjectCode { get; }

        /// <summary>
        /// 线路扫描方向
        /// </summary>
        public MileageOrder MileageOrder => ScanModeConvertToMileageOrder.ToMileageOrder(ScanOrder);

        /// <summary>
        /// 是否执行承载索滤波
        /// </summary>
        public bool IsFilterTrackBalt { set; get; } = false;

        /// <summary>
        /// 是否生成承载索截面正射影像图
        /// </summary>
        public bool IsCreateTrackBaltOrthoImage { set; get; } = false;
        #endregion

        #region 承载索
        /// <summary>
        /// 右承载索索引，正摆（逆时针）有效
        /// </summary>
        public int RightTrackBaltIndex { set; get; }

        /// <summary>
        /// 左承载索索引，反摆（正时针）有效
        /// </summary>
        public int LeftTrackBaltIndex { set; get; }
        #endregion

        #region 轨道
        /// <summary>
        /// 右轨道面开始索引，锻炼不扫描范围
        /// </summary>
        public int RightTrackStartIndex { set; get; } = 0;

        /// <summary>
        /// 右轨道面结束索引，不包含非承载索处
        /// </summary>
        public int RightTrackEndIndex { set; get; } = 0;
        #endregion

        #region 扫描角度
        /// <summary>
        /// 扫描角度（范围）
        /// </summary>
        public double ScanAngle { get; }

        /// <summary>
        /// 设备在一断面原始扫描点数（断面上的点个数），包含空白点云部分
        /// </summary>
        public int OriginalScanPointNumber { set; get; } = 0;

        /// <summary>
        /// 扫描角步幅
        /// </summary>
        public double ScanAngleInterval => OriginalScanPointNumber <= 0 ? 0.0 : ScanAngle / OriginalScanPointNumber;

        /// <summary>
        /// Converts the degree step to radians. For example, 360 degrees over 7200 points gives
        /// 0.05 degrees, about 0.000873 rad. It is zero when no point count is set.
        /// </summary>
        public double ScanRadInterval => (ScanAngleInterval / 180.0) * Math.PI;
        #endregion

        #region 扫描回传数据参数
        /// <summary>
        /// 返回的颜色类型
        /// </summary>
        public int ColorType { get; set; } = 0;
        #endregion

        #region JSON序列化配置
        /// <summary>
        /// These two flags are left out of JSON, so a deserialized object always gets the
        /// initializer values false and true, not the saved ones.
        /// </summary>
        [JsonIgnore]
        public bool SaveTrackBaltImage { set; get; } = false;
        [JsonIgnore]
        public bool SaveTunnelImage { set; get; } = true;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public ScannerWorkStatus(Scanner scannerType, ScanMode scanMode, ScanOrder scanOrder, ScanObjectCode objectCode, int colorType, int originalScanPointNumber, double scanAngle) {
            // ScanAngle and the four enum settings have no setter, so they can only be set here;
            // the parameters carry their properties' names, which is how Json.NET fills them.
            // ColorType and the point count stay writable afterwards.
            ScannerType = scannerType;
            ScanMode = scanMode;
            ScanOrder = scanOrder;
            ObjectCode = objectCode;
            ColorType = colorType;
            OriginalScanPointNumber = originalScanPointNumber;
            ScanAngle = scanAngle;
        }
        #endregion
    }
}
