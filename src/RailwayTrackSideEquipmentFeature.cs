/*
 * Holds one row of a track-side equipment survey template, and loads all such rows from the first
 * sheet of an .xls workbook through NPOI. Loading goes row by row below the header and skips rows
 * it cannot use. It reports only file-level errors, in a message box, and returns whatever rows
 * were read.
 */
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YUI.WPF.YControls;

namespace Talrodex.Core
{
    /// <summary>
    /// 铁路轨旁设备特征
    /// </summary>
    public class RailwayTrackSideEquipmentFeature
    {
        public int Id { get; set; }
        public string Category { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Department { get; set; }
        public string Code { get; set; }
        public short CadColorIndex { get; set; }

        public static List<RailwayTrackSideEquipmentFeature> LoadFromXls(string xlsFilePathName)
        {
            List<RailwayTrackSideEquipmentFeature> result = new List<RailwayTrackSideEquipmentFeature>();

            try
            {
                if (!File.Exists(xlsFilePathName))
                {
                    throw new Exception($"文件不存在!");
                }

                // FileShare.ReadWrite lets the workbook be opened while another program still has
                // it open for writing.
                using var fs = new FileStream(xlsFilePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var workbook = new HSSFWorkbook(fs);
                var sheet = workbook.GetSheetAt(0);
                // LastRowNum is zero-based, so adding 1 gives the row count; the loop starts at 1
                // to skip the header row.
                int rowNumber = sheet.LastRowNum + 1;

                for (int i = 1; i < rowNumber; i++)
                {
                    // Any failure inside a row, such as a missing row or a non-numeric colour
                    // cell, drops that row silently and moves on.
                    try
                    {
                        var row = sheet.GetRow(i);

                        // Rows whose first cell is not an integer, including blank ones, are
                        // skipped.
                        if (!int.TryParse($"{row.GetCell(0)}", out var id)) { continue; }

                        // A missing cell in columns 1 to 5 reads as an empty string.
                        var category = $"{row.GetCell(1)}";
                        var type = $"{row.GetCell(2)}";

                        var name = $"{row.GetCell(3)}";
                        // Characters not allowed in Windows file names become underscores, e.g.
                        // "A/B:C" becomes "A_B_C".
                        var invalidChars = new List<Char>() { '\\', '/', '*', '?', '"', '<', '>', '|', ':' };
                        name = invalidChars.Aggregate(name, (current, c) => current.Replace(c, '_'));


                        var unit = $"{row.GetCell(4)}";
                        var department = $"{row.GetCell(5)}";
                        // A missing code cell gives null, and a missing or empty colour cell gives -1.
                        var code = row.GetCell(6) == null ? null : $"{row.GetCell(6)}";
                        // short.Parse throws on text such as "red" or on values outside -32768 to
                        // 32767, and the inner catch then drops the row.
                        var cadColorIndex = string.IsNullOrEmpty($"{row.GetCell(7)}") ? (short)-1 : short.Parse($"{row.GetCell(7)}");

                        var feature = new RailwayTrackSideEquipmentFeature()
                        {
                            Id = id,
                            Category = category,
                            Type = type,
                            Name = name,
                            Unit = unit,
                            Department = department,
                            Code = code,
                            CadColorIndex = cadColorIndex
                        };
                        result.Add(feature);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception ex)
            {
                YMessageBox.ShowWindow("导入调查模板xls文件错误！\n" + ex.Message, true);
            }

            return result;
        }

    }
}
