using System;

namespace Talrodex.Core
{
    /// <summary>
    /// 管片拼缝角点或螺栓孔三维点
    /// </summary>
    public class TagPoint
    {
        /// <summary>
        /// Ring and mileage locate the point; ColIndex and Width describe its column.
        /// </summary>
        public int RingNumber { get; set; }
        public double Mileage { get; set; }
        //管片拼缝角点或螺栓孔列号
        public int ColIndex { get; set; }
        //管片拼缝角点或螺栓孔列宽度；或轨道宽度
        public double Width { get; set; }
        //分块块编号 1_1，封顶块编号3_3
        public Segment SegmentInfo { get; set; }
        //是否拼缝角点或螺栓孔点 false 轨道标识实测数据
        public bool Valid { get; set; }
    }

    /// <summary>
    /// Block geometry in a ring, with angles giving the block's start, seam and arc span.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// 块序号
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 块名
        /// </summary>
        public string Name { get; set; }
        //标准块位于非标准块下标
        public int RowIndex { get; set; }
        /// <summary>
        /// 块的线角度
        /// </summary>
        public double StartAngle { get; set; }
        /// <summary>
        /// 块的拼缝点角度
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// 块的弧长角度
        /// </summary>
        public double WedgeAngle { get; set; }
    }
}
