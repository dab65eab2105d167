/*
 * Describes one control point, linking a scan mileage and a GPS time (UTC) to row and column
 * indices and to 2D, device and N/E/H coordinates, and reads such points from JSON .point files.
 * LoadControlPointFile walks the direct subfolders of a directory and passes each folder's single
 * .point file to DeserializeFromPointFile. The lists it gets back are merged and sorted by GPS
 * time. Read errors go to a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YUI.WPF.YControls;
using YUI.WPF.YUtil;


namespace Talrodex.Core
{
    /// <summary>
    /// 控制点
    /// </summary>
    public class ControlPoint
    {
        /// <summary>
        /// 控制点名称
        /// </summary>
        public string PointName { set; get; }

        /// <summary>
        /// 设备采集结果文件中对应里程
        /// </summary>
        public double Mileage { set; get; }

        /// <summary>
        /// GPS采集时间，UTC时间
        /// </summary>
        public DateTime GpsDateTime { set; get; } = DateTime.MinValue;

        /// <summary>
        /// 待匹配控制点，当列数为小于0时代表无效
        /// </summary>
        public int RowIndex { set; get; }

        /// <summary>
        /// 待匹配控制点，当列数为小于0时代表无效
        /// </summary>
        public int ColIndex { set; get; }

        /// <summary>
        /// 二维坐标
        /// </summary>
        public double Coord2DX { set;get; } = 0.0d;

        /// <summary>
        /// 二维坐标
        /// </summary>
        public double Coord2DY { set; get; } = 0.0d;

        /// <summary>
        /// 设备坐标系，扫描设备输出的原始的三维坐标系(象限坐标系)XYZ，单位为米
        /// </summary>
        public double Coord3DX { set; get; }

        /// <summary>
        /// 设备坐标系，扫描设备输出的原始的三维坐标系(象限坐标系)XYZ，单位为米
        /// </summary>
        public double Coord3DY { set; get; }

        /// <summary>
        /// 设备坐标系，扫描设备输出的原始的三维坐标系(象限坐标系)XYZ，单位为米
        /// </summary>
        public double Coord3DZ { set; get; }

        /// <summary>
        /// 大地坐标系（NED）：加上高度信息构成的三维坐标值，北方东方高程，N,E,H，单位为米；仅TunnelScanner和BridgeScanner有效
        /// </summary>
        public double Coord3DN { set; get; }

        /// <summary>
        /// 大地坐标系（NED）：加上高度信息构成的三维坐标值，北方东方高程，N,E,H，单位为米；仅TunnelScanner和BridgeScanner有效
        /// </summary>
        public double Coord3DE { set; get; }

        /// <summary>
        /// 大地坐标系（NED）：加上高度信息构成的三维坐标值，北方东方高程，N,E,H，单位为米；仅TunnelScanner和BridgeScanner有效
        /// </summary>
        public double Coord3DH { set; get; }

        /// <summary>
        /// 控制点备注
        /// </summary>
        public string Note { set; get; }

        #region 加载和保存
        /// <summary>
        /// 2021年08月21日 修改
        /// 从控制点文件加载控制点列表
        /// </summary> 
        /// <param name="filePathName"></param>
        /// <returns></returns>
        public static List<ControlPoint> DeserializeFromPointFile(string filePathName) {
            List<ControlPoint> points = null;
            // A null, empty or missing path gives null rather than an empty list, so callers must
            // check for null.
            if (string.IsNullOrEmpty(filePathName) || !System.IO.File.Exists(filePathName)) {
                return null;
            }
            try {
                string json = System.IO.File.ReadAllText(filePathName);
                points = YJsonHelper.DeserializeToList<ControlPoint>(json, "yyyy-MM-dd HH:mm:ss")?.ToList();
            } catch (Exception e) {
                // A read or parse error is shown and swallowed, so points stays null, the same
                // result as a missing file.
                YMessageBox.ShowWindow(string.Format("加载.pos文件失败！\n{0}", e.Message), true);
            }
            return points;
        }
        
        /// <summary>
        /// 加载控制点文件列表（.point）
        /// </summary> 
        public static List<ControlPoint> LoadControlPointFile(System.IO.DirectoryInfo directory) {
            // Returns null only for a null or absent directory; otherwise a list, empty if no
            // subfolder yields a point.
            if (directory == null || !directory.Exists) return null;
            var ext = new List<string> { ".point" };
            var pointList = new List<ControlPoint>();
            // Only immediate subfolders are searched, in name order; .point files lying directly
            // in the given directory are not read.
            var directories = System.IO.Directory.GetDirectories(directory.FullName).OrderBy(s=>s);
            foreach (var item in directories) {
                // The test uses List.Contains with default string equality, so it is
                // case-sensitive: a file ending in .POINT is not picked up.
                var fileInfos = System.IO.Directory.GetFiles(item, "*.*", System.IO.SearchOption.TopDirectoryOnly).Where(s => ext.Contains(System.IO.Path.GetExtension(s))).ToList();
                // A subfolder with zero, or with two or more, .point files is skipped entirely.
                if (fileInfos != null && fileInfos.Count == 1) {
                    var points = DeserializeFromPointFile(fileInfos[0])?.ToList();
                    if (points != null && points.Count > 0) {
                        pointList.AddRange(points);
                    }
                }
            }
            // OrderBy is stable, so points with equal GPS times keep their folder order; a point
            // whose time was never set keeps DateTime.MinValue and sorts first.
            return pointList.OrderBy(point => point.GpsDateTime).ToList();
        }
        #endregion
    }

}
