/*
 * Declares ScanMode, the ways a scan was taken, and ScanObjectCode, the kinds of structure
 * scanned, with each member labelled through a Description attribute holding display text.
 */
using Accord.Math;
using MathNet.Numerics.LinearAlgebra;
using System.Drawing;

namespace Talrodex.Core
{
    /// <summary>
    /// Site is 0, and the four mobile modes follow as 1 to 4.
    /// </summary>
    public enum ScanMode
    {
        [System.ComponentModel.Description("设站扫描")]
        Site,
        [System.ComponentModel.Description("移动2D(正向)")]
        Mobile2D_Forward,
        [System.ComponentModel.Description("移动2D(反向)")]
        Mobile2D_Backward,
        [System.ComponentModel.Description("移动3D(车头)")]
        Mobile3D_Front,
        [System.ComponentModel.Description("移动3D(车尾)")]
        Mobile3D_Rear,
    }
    public enum ScanObjectCode
    {
        [System.ComponentModel.Description("单圆")]
        Circle,
        [System.ComponentModel.Description("马蹄形隧道")]
        Horseshoe,
        [System.ComponentModel.Description("矩形隧道")]
        Rectangle,
        [System.ComponentModel.Description("大圆")]
        BigCircle,
        [System.ComponentModel.Description("其它形式")]
        Others,
        [System.ComponentModel.Description("双圆")]
        DoubleCircle,
        [System.ComponentModel.Description("道床")]
        TrackBalt,
        [System.ComponentModel.Description("铁路")]
        Railway,
        [System.ComponentModel.Description("公路")]
        Road,
        /// <summary>
        /// JingZhi is the only member here without a Description attribute; like the others it
        /// takes its value from its position, which is 9.
        /// </summary>
        JingZhi,
    }
}
