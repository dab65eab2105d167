/*
 * Reads the first lightweight polyline of a DXF file as an outline, and writes route text files
 * out as a DXF point drawing. LoadFromFile guesses the real unit, converts vertices to metres and
 * fixes their direction. LoadLwPolylineFromFile applies the same guess only to the unit tag.
 * SaveRouteDxfAsync works on a worker task and makes one coloured layer per route file.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using YUI.WPF.YControls;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using netDxf.Units;
using Point = System.Windows.Point;

namespace Talrodex.Core
{
    /// <summary>
    /// 读取dxf文件帮助类
    /// </summary>
    public static class DxfHelper
    {
        /// <summary>
        /// Throws for an empty name, a missing file, or a file whose entities hold no lightweight
        /// polyline; only the first such polyline is read.
        /// </summary>
        public static Point[] LoadFromFile(string file)
        {
            if (string.IsNullOrEmpty(file)) throw new Exception("文件名不能为空");
            if (!File.Exists(file)) throw new Exception("文件不存在");
            var block = Block.Load(file);
            if (!(block.Entities.FirstOrDefault(e => e.Type == netDxf.Entities.EntityType.LightWeightPolyline) is LwPolyline lwpolyline)) throw new Exception("文件内不存在图形");
            var unit = netDxf.Units.DrawingUnits.Millimeters;

            // A file tagged millimetres whose largest vertex Y is at most 1000 is read as metres.
            // A top Y of 5.4 stays 5.4 m, while 5400 becomes 5.4 m. Files with any other unit tag
            // are converted as millimetres.
            if (block.Record.Units == netDxf.Units.DrawingUnits.Millimeters)
            {
                var maxYValue = lwpolyline.Vertexes.Max(pt => pt.Position.Y);
                if (maxYValue <= 1000)
                {
                    unit = netDxf.Units.DrawingUnits.Meters;
                }
            }

           // Coordinates are rounded to three decimals, i.e. whole millimetres once in metres.
           var ring= lwpolyline.Vertexes
                .Select(v => new Point(Math.Round(ConvertUnit(v.Position.X, unit),3), Math.Round(ConvertUnit(v.Position.Y, unit),3))).ToList();

            var start = ring.FirstOrDefault();
            var last = ring.LastOrDefault();

            //按照逆时针方向从左到右排列的最后再按顺时针方向排列和
            if (start.X<0 && start.X<last.X)
            {
                // When the first point lies left of the origin and left of the last point, the
                // order is reversed, so the end with the greater X comes first.
                ring.Reverse();
            }

            return ring.ToArray();
        }

        /// <summary>
        /// Returns the polyline with its vertices unchanged and sets only the block record's unit
        /// tag: Meters under the same 1000 rule, or Millimeters for any tag other than millimetres.
        /// </summary>
        public static LwPolyline LoadLwPolylineFromFile(string file)
        {
            if (string.IsNullOrEmpty(file)) throw new Exception("文件名不能为空");
            if (!File.Exists(file)) throw new Exception("文件不存在");
            var block = Block.Load(file);
            if (!(block.Entities.FirstOrDefault(e => e.Type == netDxf.Entities.EntityType.LightWeightPolyline) is LwPolyline lwpolyline)) throw new Exception("文件内不存在图形");

            if (block.Record.Units == netDxf.Units.DrawingUnits.Millimeters)
            {
                var maxYValue = lwpolyline.Vertexes.Max(pt => pt.Position.Y);
                if (maxYValue <= 1000)
                {
                    block.Record.Units = netDxf.Units.DrawingUnits.Meters;
                }
            }
            else
            {
                block.Record.Units = netDxf.Units.DrawingUnits.Millimeters;
            }

            return lwpolyline;
        }

        public static async Task SaveRouteDxfAsync(string[] routeFilePathNames)
        {
            if (routeFilePathNames == null || routeFilePathNames.Length < 1)
            {
                return;
            }

            var defaultRouteDirectory = Path.GetDirectoryName(routeFilePathNames.FirstOrDefault());
            var dxfFileName = Path.Combine(defaultRouteDirectory, $"IE解算轨迹展点图.dxf");

            await Task.Run(() =>
            {
                // Declared outside the try so that the error message can show the last line read.
                string line = "";
                try
                {
                    DxfDocument dxf = new DxfDocument(DxfVersion.AutoCad2007);
                    for (int i = 0; i < routeFilePathNames.Length; i++)
                    {
                        var routeFilePathName = routeFilePathNames[i];
                        var fileName = Path.GetFileNameWithoutExtension(routeFilePathName);

                        using StreamReader sr = File.OpenText(routeFilePathName);
                        Layer layer = new Layer(fileName);
                        // Layer colours start at the second palette entry: the first file takes
                        // Colors[1], and the thirteenth wraps to Colors[0].
                        var currentColorIndex = (i + 1) % ColorHelper.Colors.Length;
                        var customColor = ColorHelper.GetColor(currentColorIndex);
                        layer.Color = new AciColor(customColor.R, customColor.G, customColor.B);

                        dxf.Layers.Add(layer);

                        line = sr.ReadLine();
                        double mile = 0;
                        // Reading stops at the end of the file or at the first empty line.
                        while (!string.IsNullOrEmpty(line))
                        {
                            // Runs of whitespace become single commas, so columns can be split and
                            // read by index.
                            line = System.Text.RegularExpressions.Regex.Replace(line, "\\s+", ",");
                            string[] lines = line.Split(',');

                            var temMile = Math.Floor(Convert.ToDouble(lines[5]));
                            var temYaw = Convert.ToDouble(lines[10]);
                            var temX = Convert.ToDouble(lines[11]);
                            var temY = Convert.ToDouble(lines[12]);

                            // A point is written only when the floored mileage moves at least 1
                            // from the last written one. E.g. 10.2, 10.9 and 11.3 floor to 10, 10
                            // and 11, giving points for the first and third rows.
                            if (Math.Abs(mile - temMile) >= 1)
                            {
                                // The point is built as (column 12, column 11, column 10), placing
                                // the value read as Y on the DXF X axis and the yaw in Z.
                                var netDxfPoint = new netDxf.Entities.Point(temY, temX, temYaw);
                                netDxfPoint.Layer = layer;
                                netDxfPoint.Color = layer.Color;

                                dxf.AddEntity(netDxfPoint);
                                mile = temMile;
                            }

                            line = sr.ReadLine();
                        }
                        sr.Close();
                    }
                    dxf.Save(dxfFileName, true);
                    // Success is reported only once the file is saved.
                    YMessageBox.ShowWindow("生成IE解算轨迹DXF文件！", true);
                    Process.Start(defaultRouteDirectory);
                }
                catch (Exception ex)
                {
                    YMessageBox.ShowWindow(ex.Message + "\n" + line, true);
                }
            });
        }

        private static double ConvertUnit(double value, DrawingUnits unit)
        {
            return UnitHelper.ConvertUnit(value, unit, DrawingUnits.Meters);
        }
    }
}
