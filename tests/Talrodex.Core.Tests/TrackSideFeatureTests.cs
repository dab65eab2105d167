/*
 * Builds a small .xls workbook with NPOI in a temporary folder and checks how
 * RailwayTrackSideEquipmentFeature.LoadFromXls turns its rows into features. The rows cover the
 * cases that matter: which rows are kept, how cells that are short or blank get default values,
 * how a name is rewritten, and that a missing file gives an empty result.
 */
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class TrackSideFeatureTests
    {
        [Fact]
        public void LoadFromXlsReadsRowsWithAnIntegerId()
        {
            using var dir = new TempDirectory();
            string file = dir.Combine("features.xls");
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet();
            // Doubles become numeric cells and every other argument is cast to string, so an id
            // column can hold text such as "x". Any argument that is neither a double nor a string
            // would throw on the cast.
            void Row(int index, params object[] cells)
            {
                var row = sheet.CreateRow(index);
                for (int i = 0; i < cells.Length; i++)
                {
                    if (cells[i] is double number) row.CreateCell(i).SetCellValue(number);
                    else row.CreateCell(i).SetCellValue((string)cells[i]);
                }
            }
            // Row 0 holds only header text. Its first cell is not a number, so it gives no
            // feature.
            Row(0, "编号", "类别", "类型", "名称", "单位", "部门", "编码", "颜色");
            Row(1, 1.0, "信号", "信号机", "名称/A:B", "个", "电务", "C01", 3.0);
            // The id here is text, so this row is expected to be dropped, which leaves the ids 1,
            // 3, 4 and 5.
            Row(2, "x", "信号", "信号机", "跳过", "个", "电务");
            // Rows 3 to 5 stop early or leave cells blank. A missing code gives null, a missing or
            // blank colour gives -1, and a missing unit or department gives an empty string.
            Row(3, 3.0, "通信", "电缆", "电缆", "米", "通信");
            Row(4, 4.0, "通信", "光缆", "光缆");
            Row(5, 5.0, "通信", "光缆", "光缆", "米", "通信", "C05", "");
            using (var stream = File.Create(file))
                workbook.Write(stream);

            var features = RailwayTrackSideEquipmentFeature.LoadFromXls(file);

            Assert.Equal(new[] { 1, 3, 4, 5 }, features.Select(feature => feature.Id));
            // The slash and the colon in the name are expected back as underscores.
            Assert.Equal(("信号", "信号机", "名称_A_B", "个", "电务", "C01", (short)3),
                (features[0].Category, features[0].Type, features[0].Name, features[0].Unit, features[0].Department, features[0].Code, features[0].CadColorIndex));
            Assert.Equal((null, (short)-1), (features[1].Code, features[1].CadColorIndex));
            Assert.Equal(("", ""), (features[2].Unit, features[2].Department));
            Assert.Equal(("C05", (short)-1), (features[3].Code, features[3].CadColorIndex));
            Assert.Empty(RailwayTrackSideEquipmentFeature.LoadFromXls(dir.Combine("missing.xls")));
        }
    }
}
