namespace Talrodex.Core
{
    /// <summary>
    /// 扫描采集顺序
    /// </summary>
    public enum ScanOrder
    {
        /// <summary>
        /// 按里程累加从0到N方向扫描，且按照Ring编号由大到小的顺序采集扫描
        /// </summary>
        MileAscRingAsc,
        /// <summary>
        /// 按里程累加从0到N方向扫描，且按照Ring编号由小到大的顺序采集扫描
        /// </summary>
        MileAscRingDesc,
        /// <summary>
        /// 按里程累加从N到0方向扫描，且按照Ring编号由大到小的顺序采集扫描
        /// </summary>
        MileDescRingAsc,
        /// <summary>
        /// 按里程累加从N到0方向扫描，且按照Ring编号由小到大的顺序采集扫描
        /// </summary>
        MileDescRingDesc,
    }

    /// <summary>
    /// 里程编号方向
    /// </summary>
    public enum MileageOrder
    {
        //Asc:ascending 升序
        //desc:descending 降序
        Asc,High_To_Low, //1,      // 里程编号方式：    从小到大 （目的地 -> 出发地）
        /// <summary>
        /// Alias members without explicit values continue the numbering, so Desc is 2 and
        /// Low_To_High is 3.
        /// </summary>
        Desc,Low_To_High, //2      // 里程编号方式：     从大到小（出发地 -> 目的地）
        //正负里程
        Positive_Negative,
    }

    /// <summary>
    /// Ring编号方向
    /// </summary>
    public enum RingOrder
    {
        /// <summary>
        /// Asc is 0, Left_To_Right 1, Desc 2 and Right_To_Left 3, so the aliases are not equal to
        /// the values next to them.
        /// </summary>
        Asc ,Left_To_Right, //1
        Desc, Right_To_Left //2
    }

    /// <summary>
    /// 行驶方向，即自动驾驶车辆行驶方向
    /// </summary>
    public enum StrokeType
    {   
        /// <summary>
        /// Stroke1 and Stroke2 are single directions; All includes both.
        /// </summary>
        Stroke1,
        Stroke2,
        All,
    }
}
