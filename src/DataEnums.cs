namespace Talrodex.Core
{
    /// <summary>
    /// 数据分类
    /// </summary>
    public enum Classification
    {
        /// <summary>
        /// 缺陷,评估结论
        /// </summary>
        Void,

        /// <summary>
        /// 表面
        /// </summary>
        TunnelStructure,

        /// <summary>
        /// 道床
        /// </summary>
        BaseFloor,

        /// <summary>
        /// 凸起
        /// </summary>
        Protrude,

        /// <summary>
        /// 凹陷
        /// </summary>
        Concave,

        /// <summary>
        /// 未分类
        /// </summary>
        Unclassfied,
    }

    /// <summary>
    /// 数据选项类型
    /// </summary>
    public enum DataEnumType
    {
        /// <summary>
        /// Marks a data option that has no enumerated choices.
        /// </summary>
        NoEnum,
        /// <summary>
        /// Marks a data option whose values come from the survey symbol set.
        /// </summary>
        Symbol,   
    }
}
