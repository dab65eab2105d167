/*
 * Holds the shared enumerations for scanner settings, survey and drawing tools, line codes, view
 * and ordering choices, camera views, carriers and image colouring. It also holds ZScoreOutput, a
 * struct whose four lists carry the input series of a threshold segmentation along with its signal
 * flags, means and standard deviations. Most members carry a System.ComponentModel Description
 * attribute holding either display text or a short letter code. Values are implicit unless set, so
 * each member's number is its position in declaration order.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Talrodex.Core
{
    /// <summary>
    /// 三维阈值分割的结果
    /// </summary>
    public struct ZScoreOutput
    {
        /// <summary>
        /// 原始的数据
        /// </summary>
        public List<double> input;

        /// <summary>
        /// 标志数据，等于0，表示位置段，等于1表示通过3倍标准差，等于-1表示小于3倍标准差
        /// </summary>
        public List<int> signals;

        /// <summary>
        /// 1个周期的均值
        /// </summary>
        public List<double> avgFilter;

        /// <summary>
        /// 1个周期的标准差
        /// </summary>
        public List<double> filtered_stddev;
    }

    /// <summary>
    /// 255灰色，色阶有单位 每米多少像素。30dpm 45dpm和150dpm
    /// 头字母+开头，如果分辨率是50的就是h+50就是"h50"，分辨率200就是l200
    /// 低分辨率: 30dpm
    /// 高分辨率: 45dpm
    /// 超高分辨率:150dpm
    /// </summary>
    public enum ZFResolution
    {
        /// <summary>
        /// 低分辨率: 30dpm
        /// </summary>
        [Description("l")]
        Low,

        /// <summary>
        /// 高分辨率: 45dpm
        /// </summary>
        [Description("h")]
        High,

        /// <summary>
        /// 超高分辨率:150dpm
        /// </summary>
        [Description("sh")]
        SuperHigh,
    }

    /// <summary>
    /// 扫描频率:50,100,200
    /// 50Hz
    /// 100Hz
    /// 200Hz
    /// </summary>
    public enum ZFFrequency
    {
        /// <summary>
        /// These codes run opposite to the rates: the slowest rate gets "h" and the fastest "l".
        /// ZFResolution also uses "h" and "l" with other meanings, so a code alone does not tell
        /// which enum it came from.
        /// </summary>
        [Description("h")]
        Frequency50,

        [Description("n")]
        Frequency100,

        [Description("l")]
        Frequency200,

    }

    /// <summary>
    /// 数据采集仪器型号
    /// </summary>
    public enum Scanner
    {
        /// <summary>
        /// Only the four instrument members carry a Description, each holding a brand name.
        /// </summary>
        [Description("Faro")]
        FARO,

        [Description("Z+F")]
        ZF,

        [Description("Leica")]
        Leica,

        [Description("Riegl")]
        Riegl,

        /// <summary>
        /// AutoCorrect, NoCorrect and HandCorrect have no Description attribute, unlike the members
        /// above.
        /// </summary>
        AutoCorrect,

        NoCorrect,

        HandCorrect,
    }

    /// <summary>
    /// 调查项目的类别
    /// </summary>
    public enum SymbolType
    {
        /// <summary>
        /// DragMove shares its name and Description with FeatureSurveyType.DragMove. The two enums
        /// are distinct types, so a value must be cast or matched by name to pass from one to the
        /// other.
        /// </summary>
        [Description("拖动")]
        DragMove,

        [Description("擦除")]
        Erase,

        [Description("标注")]
        Tag,

        [Description("坐标")]
        Coordinate,

        [Description("剖面")]
        Profile,

        [Description("测线")]
        Ranging,

        [Description("调查")]
        Feature,
    }

    /// <summary>
    /// 特征采集方式
    /// </summary>
    public enum FeatureSurveyType
    {
        [Description("拖动")]
        DragMove,

        [Description("新建")]
        Add,

        [Description("选择")]
        Select,
    }

    /// <summary>
    /// 测量类型
    /// </summary>
    public enum RangingType
    {
        /// <summary>
        /// 剖面获取
        /// </summary>
        Profile,

        /// <summary>
        /// 坐标获取
        /// </summary>
        Coordinate,

        /// <summary>
        /// IntraDistanceRanging
        /// 单测线测量
        /// </summary>
        SingleDistance,

        /// <summary>
        /// IntraDistanceRanging
        /// 双测线测量
        /// </summary>
        DoubleDistance,

        /// <summary>
        /// IntraDistanceRanging
        /// 三测线测量
        /// </summary>
        ThreeDistance,

        /// <summary>
        /// IntraDistanceRanging
        /// 四测线测量
        /// </summary>
        QuadrupleDistance,

        /// <summary>
        /// InterDistanceRanging
        /// 管片错台
        /// </summary>
        SegmentDislocation,

        /// <summary>
        /// InterDistanceRanging
        /// 纵向错台测量
        /// </summary>
        RingDislocation,
    }

    /// <summary>
    /// 绘制类型
    /// </summary>
    public enum StrokeType
    {
        /// <summary>
        /// None's Description is the English word "None", while the other members hold Chinese
        /// display text.
        /// </summary>
        [Description("None")]
        None,

        [Description("标记")]
        Segment,

        /// <summary>
        /// Coordinate through RingDislocation share their names with RangingType members, but the
        /// values differ: Coordinate is 2 here and 1 there, and RingDislocation is 9 here and 7
        /// there. Converting between the two must therefore go by name rather than by a numeric
        /// cast.
        /// </summary>
        [Description("坐标")]
        Coordinate,

        [Description("剖面")]
        Profile,

        [Description("单测线")]
        SingleDistance,

        [Description("双测线")]
        DoubleDistance,

        [Description("三测线")]
        ThreeDistance,

        [Description("四测线")]
        QuadrupleDistance,

        [Description("管片错台")]
        SegmentDislocation,

        [Description("纵向错台")]
        RingDislocation,

        [Description("矩形")]
        Rectangle,

        [Description("点")]
        Point,

        [Description("多边形")]
        Polygon,

        [Description("多段线")]
        Polyline,
    }

    /// <summary>
    /// 线路编码
    /// </summary>
    public enum LineCode
    {
        /// <summary>
        /// Right is pinned to 0 and the rest count up from it in declaration order, so Others is 7.
        /// Inserting a member would shift every later value.
        /// </summary>
        [Description("右线")]
        Right = 0,

        [Description("左线")]
        Left,

        [Description("上行线")]
        Up,

        [Description("下行线")]
        Down,

        [Description("入场线")]
        In,

        [Description("出场线")]
        Out,

        [Description("联络线")]
        Join,

        [Description("其它")]
        Others,
    }

    /// <summary>
    /// 隧道视图类型
    /// </summary>
    public enum OrthoImageType
    {
        [Description("隧道视图")]
        Image,

        [Description("道床视图")]
        Track,

        [Description("调查视图")]
        FeatureSurvey,

        [Description("多区间视图")]
        MultiSection
    }

    /// <summary>
    /// 里程升序还是降序(y)代表的里程
    /// </summary>
    public enum MileageOrder
    {
        [Description("里程升序")]
        Asc,

        [Description("里程降序")]
        Desc
    }

    /// <summary>
    /// 环号升序还是环号降序
    /// </summary>
    public enum RingOrder
    {
        [Description("环号升序")]
        Asc,

        [Description("环号降序")]
        Desc
    }

    /// <summary>
    /// Unlike most enums here it has no Description attributes, so its names are its only labels.
    /// </summary>
    public enum OrthoImageMenuType
    {
        PointInfo,
        LineInfo,
        PlaneInfo,
        FeatureInfo,
    }

    /// <summary>
    /// Each member pairs a MileageOrder with a RingOrder, mileage first, so the value equals 2 ×
    /// mileage order + ring order. For example, MileDescRingAsc = 2 × 1 + 0 = 2.
    /// </summary>
    public enum ScanOrder
    {
        [Description("里升环升")]
        MileAscRingAsc = 0,

        [Description("里升环降")]
        MileAscRingDesc,

        [Description("里降环升")]
        MileDescRingAsc,

        [Description("里降环降")]
        MileDescRingDesc,
    }

    /// <summary>
    /// 弦线的选择方式
    /// </summary>
    public enum ChordMethod
    {
        [Description("圆形收敛")]
        MetroCircleDiameter,

        [Description("指定高度")]
        SpecifiedHeight,

        [Description("指定测线")]
        SpecifiedLocation,

        [Description("桥隧限界")]
        TunnelBridgeClearance,
    }

    /// <summary>
    /// 透视视频的显示类型
    /// </summary>
    public enum PerspectiveVideoMethod
    {
        [Description("3D点云")]
        Slice,

        [Description("投影影像")]
        Orthophoto,
    }

    /// <summary>
    /// 全景相机的视图类型
    /// <list type="定制视图">
    /// <item>                     <see cref="Forward"/>               </item>
    /// <item>                     <see cref="Left"/>                  </item>
    /// <item>                     <see cref="Right"/>                 </item>
    /// <item>                     <see cref="Top"/>                   </item>
    /// <item>                     <see cref="Bottom"/>                </item>
    /// <item>                     <see cref="FullView"/>              </item>
    /// </list>  
    /// </summary>
    public enum PerspectiveCameraCode
    {
        /// <summary>
        /// Forward is pinned to 0, and FullView, at 5, follows the five single-direction views.
        /// </summary>
        [Description("前视图")]
        Forward = 0,

        [Description("左视图")]
        Left,

        [Description("右视图")]
        Right,

        [Description("顶视图")]
        Top,

        [Description("底视图")]
        Bottom,

        [Description("全视图")]
        FullView,
    }

    /// <summary>
    /// 云台类型的载车
    /// </summary>
    public enum Carrier
    {
        /// <summary>
        /// Values are implicit, running from 0 for Metro_B2_Carrier to 12 for Other_Carrier. The
        /// Description holds the display text, including the speed limits in the railway entries.
        /// </summary>
        [Description("地铁B2")]
        Metro_B2_Carrier,

        [Description("地铁B1-1500V")]
        Metro_B1_1500V_Carrier,

        [Description("地铁B1-750V")]
        Metro_B1_750V_Car_Carrier,

        [Description("地铁A1")]
        Metro_A1_Carrier,

        [Description("地铁A2")]
        Metro_A2_Carrier,

        /// <summary>
        /// The two mixed-traffic members split at 160 km/h: LowSpeed covers speeds up to and
        /// including it, and HighSpeed covers speeds above it, as their Descriptions state.
        /// </summary>
        [Description("<=160km/h客货共线")]
        Railway_Mixed_Carrier_LowSpeed,

        [Description("客运专线")]
        Passenger_Dedicated_Line,

        [Description(">160km/h客货共线")]
        Railway_Mixed_Carrier_HighSpeed,

        [Description("市域铁路A型车")]
        Suburban_Railway_A,

        [Description("市域铁路B型车")]
        Suburban_Railway_B,

        [Description("市域铁路C型车")]
        Suburban_Railway_C,

        [Description("市域铁路D型车")]
        Suburban_Railway_D,

        [Description("其它车辆")]
        Other_Carrier,
    }

    /// <summary>
    /// 单色 或者 伪彩色， 变换影像的渲染
    /// </summary>
    public enum ImageColorType
    {
        /// <summary>
        /// GrayIntensity is value 0, the default for this enum.
        /// </summary>
        [Description("灰度影像")]
        GrayIntensity,

        [Description("伪彩色影像")]
        PseudoColor,
    }
}
