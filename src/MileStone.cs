namespace Talrodex.Core
{
    /// <summary>
    /// 里程碑
    /// </summary>
    public class MileStone
    {
        /// <summary>
        /// "沪杭""苏州"//当前工区
        /// </summary>
        public string Zone { get; set; }
        /// <summary>
        /// 轨面坐标查表行号
        /// </summary>
        public int LineUpDown { get; set; }
        /// <summary>
        /// 轨面坐标查表列号
        /// </summary>
        public int ColIndex { get; set; }

        /// <summary>
        /// 里程
        /// </summary>
        public double Mileage { get; set; }
        /// <summary>
        /// 格式化的里程字符串
        /// </summary>
        public string MileageFormatString => Tag.ConvertFormatMileageString(Mileage, LineUpDown, 2);


    }
}
