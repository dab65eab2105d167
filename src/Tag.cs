/*
 * Represents one ring mark on a scan's preview image: it ties a scan file and pixel column to a
 * ring number, a mileage and the ring's geometry, and its static routines create, interpolate,
 * renumber, format and store these marks. Positions are compared through a uniform column, which
 * is the file index times the image width plus a column mirrored for descending mileage;
 * CalculateUniformColIndex and FromUniformColIndex convert in both directions. GetMileage,
 * InterpolateLineIndex and InterpolateTagByMileage each build a MathNet linear spline between
 * uniform columns and mileages. Marks are stored as one JSON object per line in a tag file beside
 * each scan, read by LoadTagFile and DeserializeFromTagFile and written by the two
 * SerializeToTagFile overloads. The project-level overload sorts the tags, optionally renumbers
 * rings and chains mileages, then splits the list back into per-file tag files, so generators such
 * as CreateTagFromAiResult and AutoCreateTagFromBolt only need to supply positions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Accord;
using Accord.Collections;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using System.IO;
using YUI.WPF.YControls;
using System.Windows;

namespace Talrodex.Core
{
    public class Tag
    {
        #region Dependency Property
        /// <summary>
        /// Column of the mark within its scan file's preview image. The two-argument constructor
        /// reduces it modulo 5000, but the setter stores any value as given.
        /// </summary>
        public int ColIndex
        {
            get; set;
        }
        public double DefCenterX
        {
            get; set;
        }
        public double DefCenterY
        {
            get; set;
        }
        public double DefDiameter
        {
            get; set;
        }
        public double DefWidth
        {
            get; set;
        }
        /// <summary>
        /// The JsonIgnore properties are computed on access and never written to the tag file. This
        /// one formats the ring's end, Mileage plus DefWidth, at 2 decimals: Mileage 1200 with
        /// DefWidth 1.5 formats 1201.5 as km 1 and metres 201.50.
        /// </summary>
        [JsonIgnore]
        public string EndMileageFormatString
        {
            get { return ConvertFormatMileageString(Mileage + DefWidth, LineUpDown, 2); }
        }
        /// <summary>
        /// 从0开始，第0组、第1组...，文件名对应数字也是如此
        /// </summary>
        public int FileIndex
        {
            get; set;
        }
        /// <summary>
        /// ConvertFormatMileageString casts this value to LineCode to choose the mileage prefix;
        /// values outside its listed cases get the plain K prefix.
        /// </summary>
        public int LineUpDown
        {
            get; set;
        }

        /// <summary>
        /// Mileage at the middle of the ring; Mileage 1200 with DefWidth 1.5 formats 1200.75.
        /// </summary>
        [JsonIgnore]
        public string MiddleMileageFormatString
        {
            get { return ConvertFormatMileageString(Mileage + DefWidth * 0.5, LineUpDown, 2); }
        }
        /// <summary>
        /// Mileage at the ring's start. When the project-level SerializeToTagFile renumbers, it may
        /// overwrite this with the previous tag's Mileage plus DefWidth.
        /// </summary>
        public double Mileage
        {
            get; set;
        }
        public int RingCode
        {
            get; set;
        }
        public int RingNumber
        {
            get; set;
        }
        public double ScanAngle
        {
            get; set;
        }
        /// <summary>
        /// Degrees per scan point: ScanAngle 360 with 3600 points gives 0.1.
        /// </summary>
        [JsonIgnore]
        public double ScanIntervalAngle
        {
            get { return ScanAngle / ScanPointNumber; }
        }
        /// <summary>
        /// The same step in radians, so 0.1 degrees becomes about 0.001745.
        /// </summary>
        [JsonIgnore]
        public double ScanIntervalRad
        {
            get { return ScanAngle / ScanPointNumber / 180.0 * Math.PI; }
        }
        public int ScanPointNumber
        {
            get; set;
        }

        /// <summary>
        /// Segment definitions for this ring. Clone copies only the array reference, and
        /// InitialMetroCircleRingSegmentInfos reads element 0 as its known segment, so code that
        /// clones a tag and edits segments must assign a new array first.
        /// </summary>
        public Segment[] SegmentInfos
        {
            get; set;
        }
        [JsonIgnore]
        public string StartMileageFormatString
        {
            get { return ConvertFormatMileageString(Mileage, LineUpDown, 2); }
        }
        public DateTime Time
        {
            get; set;
        }
        /// <summary>
        /// GetMileage and InterpolateLineIndex skip invalid tags, and
        /// CreateUniformVelocityTagFromExistTags carries them over unchanged. CreateTagFromAiResult
        /// saves the gap fillers it creates as invalid.
        /// </summary>
        public bool Valid
        {
            get; set;
        }
        public string Zone
        {
            get; set;
        }

        #endregion Dependency Property

        #region Constructor
        /// <summary>
        /// Parameterless constructor, used by the JSON reader and by object initialisers.
        /// </summary>
        public Tag()
        {
        }
        /// <summary>
        /// Builds a valid mark at a column and file. The column is reduced modulo 5000, so 5300
        /// becomes 300, and the numeric overload of CalculateUniformColIndex builds its tag through
        /// this constructor.
        /// </summary>
        public Tag(int colIndex, int fileIndex)
        {
            ColIndex = colIndex % 5000;
            FileIndex = fileIndex;
            Valid = true;
        }

        #endregion Constructor

        #region Public Method
        /// <summary>
        /// 根据螺栓识别结果自动分环处理
        /// </summary>
        /// <param name="projectDirectory"></param>
        public static void AutoCreateTagFromBolt(ProjectDirectory projectDirectory, Tag startTag, Tag endTag, int minRow = 0, int maxRow = 0, int previewImageWidth = 5000)
        {
            // Confirmation is asked before any detection runs, because the save at the end
            // replaces the tag files of every scan in the project.
            var result = YMessageBox.ShowWindow("请确认：识别螺栓孔分环并覆盖原有标记？", "分环标记", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == false)
            {
                return;
            }
            //根据两个螺栓孔之间的坐标位置判定出中间剩余环的col坐标
            var boltCols = AutoDetectBolt.ExtractRingGapColIndex(projectDirectory, minRow, maxRow, 6, 0.2);
            // The gap columns are treated as uniform columns across all files. Ring numbers step
            // up for ascending ring order and down otherwise.
            int rowInc = ScanModeConvertToMileageOrder.ToRingOrder(projectDirectory.ScanOrder) == RingOrder.Asc ? 1 : -1;
            List<Tag> tagList = new List<Tag>();
            for (int i = 0; i < boltCols.Count; i++)
            {
                var col = boltCols[i];
                //使用uniform col计算当前tag的col以及fileIndex
                int uniformCol = col;
                // Splitting a uniform column at width 5000 turns 12300 into file 2, column 2300.
                int tagCol = uniformCol % previewImageWidth;
                if (ScanModeConvertToMileageOrder.ToMileageOrder(projectDirectory.ScanOrder) == MileageOrder.Desc)
                {
                    // In descending chainage order, columns are counted from the other edge of the
                    // image, as FromUniformColIndex does. Column 2300 becomes 5000 - 2300 - 1 = 2699.
                    tagCol = previewImageWidth - tagCol - 1;
                }
                int tagFileIndex = uniformCol / previewImageWidth;
                // Each gap becomes a clone of startTag, so it inherits zone, line, geometry and
                // the segment array. Gap i gets ring startTag.RingNumber + (i+1)*rowInc and
                // mileage startTag.Mileage + (i+1)*DefWidth; with ring 100, mileage 2000 and width
                // 1.5 in ascending order, the first gap is ring 101 at 2001.5.
                var tag = startTag.Clone();
                tag.ColIndex = tagCol;
                tag.FileIndex = tagFileIndex;
                tag.RingNumber = startTag.RingNumber + (i + 1) * rowInc;
                tag.Mileage = startTag.Mileage + (i + 1) * startTag.DefWidth;
                tagList.Add(tag);
            }
            // startTag itself is not in the list. Renumbering is on, so the save recomputes rings
            // and mileages from the first tag in sorted order.
            SerializeToTagFile(projectDirectory, tagList, true, 5000);
        }
        /// <summary>
        /// 计算出uniform的列值
        /// </summary>
        /// <param name="mileageOrder"></param>
        /// <param name="tagStart"></param>
        /// <param name="tagEnd"></param>
        /// <param name="uniformColStart"></param>
        /// <param name="uniformColEnd"></param>
        /// <param name="imageWidth"></param>
        /// <returns></returns>
        public static bool CalculateUniformColIndex(MileageOrder mileageOrder, Tag tagStart, Tag tagEnd,
            out int uniformColStart, out int uniformColEnd,
            int imageWidth = 5000)
        {
            // Converts two tags into the uniform column span between them. Either tag may be null
            // but not both; the result is false when both are null or when the arithmetic throws.
            bool success = false;
            uniformColStart = 0;
            uniformColEnd = 0;
            if (tagStart == null && tagEnd == null)
            {
                return success;
            }

            try
            {

                // Ascending: the start is one column before tagStart and the end is tagEnd's
                // column, so tags in file 0 at columns 1000 and 2000 give 999 to 2000. A missing
                // start falls back to the first column of tagEnd's file, and a missing end to the
                // last column of tagStart's file.
                if (mileageOrder == MileageOrder.Asc)
                {
                    if (tagStart != null)
                    {
                        uniformColStart = tagStart.FileIndex * imageWidth + tagStart.ColIndex - 1;
                    }
                    else
                    {
                        uniformColStart = tagEnd.FileIndex * imageWidth;
                    }
                    if (tagEnd != null)
                    {
                        uniformColEnd = tagEnd.FileIndex * imageWidth + tagEnd.ColIndex;
                    }
                    else
                    {
                        uniformColEnd = tagStart.FileIndex * imageWidth + imageWidth - 1;
                    }
                }
                // Descending: each column is mirrored within its file, so file 1 column 300 gives
                // 5000 + 4700 - 1 = 9699. A missing start falls back to tagEnd.FileIndex *
                // imageWidth + imageWidth, and a missing end to the last column of tagStart's
                // file.
                if (mileageOrder == MileageOrder.Desc)
                {
                    if (tagStart != null)
                    {
                        uniformColStart = tagStart.FileIndex * imageWidth + (imageWidth - tagStart.ColIndex) - 1;
                    }
                    else
                    {
                        uniformColStart = tagEnd.FileIndex * imageWidth + imageWidth;
                    }
                    if (tagEnd != null)
                    {
                        uniformColEnd = tagEnd.FileIndex * imageWidth + (imageWidth - tagEnd.ColIndex) - 1;
                    }
                    else
                    {
                        uniformColEnd = tagStart.FileIndex * imageWidth + imageWidth - 1;
                    }
                }
                success = true;
            }
            catch (Exception error)
            {
                // The error is shown in a message box and not rethrown, and the method then
                // returns false.
                YMessageBox.ShowWindow("计算扫描线列值失败！起始标记号=" + tagStart?.RingNumber + "结束标记号=" + tagEnd?.RingNumber + "\n" + error.Message, true);
            }

            return success;
        }
        /// <summary>
        /// 根据扫描序号和列号计算出一个均匀的列逻辑列值
        /// </summary>
        /// <param name="mileageOrder"></param>
        /// <param name="col"></param>
        /// <param name="fileIndex"></param>
        /// <param name="imageWidth"></param>
        /// <returns></returns>
        public static int CalculateUniformColIndex(MileageOrder mileageOrder, int col, int fileIndex, int imageWidth = 5000)
        {
            // The tag goes through the constructor, so col is first reduced modulo 5000 whatever
            // imageWidth is. Passing the same tag as start and end makes the end value this single
            // column's uniform index; file 2 column 300 gives 10300 in ascending order.
            Tag tag = new Tag(col, fileIndex);
            CalculateUniformColIndex(mileageOrder, tag, tag, out _, out int uniformColEnd, imageWidth);
            // The span's end is the column itself, which FromUniformColIndex maps back in both orders.
            return uniformColEnd;
        }

        public static Tag FromUniformColIndex(MileageOrder mileageOrder, int uniformCol, int imageWidth = 5000)
        {
            // This is the inverse split. Uniform 10300 gives file 2, column 300. In descending
            // order uniform 14699 gives column 5000 - 4699 - 1 = 300.
            int fileIndex = Convert.ToInt32(Math.Floor(1.0 * uniformCol / imageWidth));
            // Rounding the remainder of two whole numbers leaves it unchanged, so for non-negative
            // input the column lies in 0..imageWidth-1.
            int colIndex = Convert.ToInt32(Math.Round(1.0 * uniformCol % imageWidth));
            if (mileageOrder == MileageOrder.Desc)
            {
                colIndex = imageWidth - colIndex - 1;//打印图像从右往左为0开始，从左往右为4999
            }
            return new Tag(colIndex, fileIndex);
        }
        /// <summary>
        /// 清除Tag文件
        /// </summary>
        /// <param name="projectDirectory"></param>
        public static void ClearTag(ProjectDirectory projectDirectory)
        {
            // An empty list makes the project-level save ask for confirmation and then delete
            // every scan's tag file.
            SerializeToTagFile(projectDirectory, null, true, 5000);
        }
        /// <summary>
        /// 组装格式化后的里程字符串
        /// </summary>
        /// <param name="mileage"></param>
        /// <param name="lineUpDown"></param>
        /// <param name="precsion"></param>
        /// <returns></returns>
        public static string ConvertFormatMileageString(double mileage, int lineUpDown, int precsion = 2)
        {
            // NaN formats as an empty string, and a precision outside 0..9 is treated as 0.
            if (double.IsNaN(mileage)) return "";
            if (precsion < 0 || precsion >= 10)
            {
                precsion = 0;
            }
            // The km part truncates toward zero and the remainder stays in metres: 12345.678 gives
            // km 12 and 345.678, shown as 345.68 at precision 2.
            int km = (int)Math.Truncate(mileage) / 1000;
            double decimalValue = mileage - km * 1000;
            // If the metres, rounded to the precision shown (at most 5 decimals), reach 1000, the
            // value rolls over to the next km. For example, 12999.996 at 2 decimals becomes
            // "K13+000.00" instead of "K12+1000.00".
            if (Math.Round(decimalValue, Math.Min(precsion, 5)) >= 1000)
            {
                decimalValue = 0;
                km++;
            }
            string decimalValueString;
            // Precisions 0 to 4 pad the metres to three integer digits, so 5.2 shows as 005.20.
            // Precisions 5 to 9 all use five decimals without padding.
            switch (precsion)
            {
                case 0:
                    {
                        decimalValueString = decimalValue.ToString("000");
                        break;
                    }
                case 1:
                    {
                        decimalValueString = decimalValue.ToString("000.0");
                        break;
                    }
                case 2:
                    {
                        decimalValueString = decimalValue.ToString("000.00");
                        break;
                    }
                case 3:
                    {
                        decimalValueString = decimalValue.ToString("000.000");
                        break;
                    }
                case 4:
                    {
                        decimalValueString = decimalValue.ToString("000.0000");
                        break;
                    }
                default:
                    {
                        decimalValueString = decimalValue.ToString("0.00000");
                        break;
                    }
            }
            string clientString;
            // The prefix comes from lineUpDown read as a LineCode, and unlisted values use K. The
            // km and metre parts are then joined with a plus sign.
            switch ((LineCode)lineUpDown)
            {
                case LineCode.Right:
                    {
                        clientString = "YDK";
                        break;
                    }
                case LineCode.Left:
                    {
                        clientString = "ZDK";
                        break;
                    }
                case LineCode.Up:
                    {
                        clientString = "SK";
                        break;
                    }
                case LineCode.Down:
                    {
                        clientString = "XK";
                        break;
                    }
                default:
                    {
                        clientString = "K";
                        break;
                    }
            }
            clientString += km.ToString("0") + "+" + decimalValueString;
            return clientString;
        }
        public static string ConvertFormatRingNumberString(int ringNumber, LineCode lineCode)
        {
            // Joins the line code's description, the ring number padded to four digits (37 becomes
            // 0037) and a suffix.
            return lineCode.GetDescription() + "," + ringNumber.ToString("0000") + "环";
        }
        /// <summary>
        /// 根据AI预处理模型识别的分环，生成Tag
        /// </summary>
        /// <param name="projectDirectory"></param>
        /// <param name="mileageOrder"></param>
        /// <param name="defaultSegment"></param>
        /// <param name="ringWidth"></param>
        /// <param name="defDiameter"></param>
        /// <param name="defCenterX"></param>
        /// <param name="defCenterY"></param>
        /// <param name="zone"></param>
        /// <param name="scanDateTime"></param>
        /// <param name="lineUpDown"></param>
        /// <param name="scanPointNumber"></param>
        /// <param name="scanAngle"></param>
        /// <param name="acceptScaleDiff">间距不等接受的差异阈值，上下浮动一定比例范围时不进行重新识别，而直接插值</param>
        /// <param name="prevViewImageWidth"></param>
        public static void CreateTagFromAiResult(ProjectDirectory projectDirectory, MileageOrder mileageOrder,
            Segment defaultSegment, double ringWidth, double defDiameter, double defCenterX, double defCenterY,
            string zone, DateTime scanDateTime,
            int lineUpDown, int scanPointNumber, double scanAngle,
            double acceptScaleDiff = 0.2,//接受的比例差范围
            int prevViewImageWidth = 5000)
        {

            //解析AI结果——先识别后插值
            List<Tag> tagTmp = new List<Tag>();
            // fileIndex advances for every scan, including scans with no AI result file. It
            // therefore stays equal to the scan's position in ScanFiles, which SerializeToTagFile
            // later uses to send each tag back to its file.
            int fileIndex = 0;
            foreach (var scanDirInfo in projectDirectory.ScanFiles)
            {
                string aiResultFilePathName = ScanDirectoryInfo.DefaultAiResultFilePathName(scanDirInfo.ScanFilePathName.FullName);
                if (!File.Exists(aiResultFilePathName))
                {
                    fileIndex++;
                    continue;
                }
                var lines = File.ReadAllLines(aiResultFilePathName);
                foreach (var line in lines)
                {
                    if (line == null) continue;
                    // Each line holds space-separated values, the column first and the row second.
                    // A value that fails to parse becomes 0, and a line with fewer than two fields
                    // makes the index access throw.
                    var arr = line.Split(' ');
                    double.TryParse(arr[0], out double col);
                    double.TryParse(arr[1], out double row);
                    // Each detection gets one segment copied from defaultSegment, with the
                    // detected row as its RowIndex and a start angle of 0.
                    Segment[] segmentInfos = new Segment[]
                    {
                        new Segment()
                        {
                        Angle = defaultSegment.Angle,
                        Index = defaultSegment.Index,
                        RowIndex = (int)row,
                        Name = defaultSegment.Name,
                        StartAngle = 0,
                        WedgeAngle = defaultSegment.WedgeAngle,
                        }
                    };
                    // Ring number and mileage stay 0 here; the final save assigns them.
                    var tag = new Tag()
                    {
                        Valid = true,
                        Zone = zone,
                        Time = scanDateTime,
                        FileIndex = fileIndex,
                        LineUpDown = lineUpDown,
                        RingCode = 0,
                        RingNumber = 0,
                        ColIndex = (int)col,
                        SegmentInfos = segmentInfos,
                        DefWidth = ringWidth,
                        DefCenterX = defCenterX,
                        DefCenterY = defCenterY,
                        DefDiameter = defDiameter,
                        ScanPointNumber = scanPointNumber,
                        ScanAngle = scanAngle,
                    };
                    tagTmp.Add(tag);
                }
                fileIndex++;
            }

            // If all files together give fewer than 10 detections, the whole process stops with a
            // message and no file is written.
            if (tagTmp.Count < 10)
            {
                YMessageBox.ShowWindow("AI识别分环数量少于10个，请手工分环处理！", true);
                return;
            }
            //按照里程顺序升序排列
            if (mileageOrder == MileageOrder.Asc)
            {
                // Sorting by file and then by column, with columns reversed for descending
                // mileage, puts the detections in mileage order, so neighbours in the list are
                // neighbouring rings.
                tagTmp = tagTmp.OrderBy(tag => tag.FileIndex).ThenBy(tag => tag.ColIndex).ToList();
            }
            else
            {
                tagTmp = tagTmp.OrderBy(tag => tag.FileIndex).ThenByDescending(tag => tag.ColIndex).ToList();
            }
            List<Tag> tagListAi = new List<Tag>();
            // The first detection is always kept, the middle ones in the loop, and the last after it.
            tagListAi.Add(tagTmp.FirstOrDefault());
            //依次检查相邻间隔，如果下一个间隔离上一个间隔的距离大于20%，则需要插值中间空缺环
            //如果小于20%，则不管，因为上一个间隔可能偏移，影响到下一个间隔的值，导致计算结果不精确
            //检查和解析都从左边开始检查，如果最左边一个经过，那么可以补充插入
            for (int i = 1; i < tagTmp.Count - 1; i++)
            {
                // Each interior detection is compared with both neighbours through uniform spans:
                // nowColDiff covers last to now, and nextColDiff covers now to next.
                var lastTag = tagTmp[i - 1];
                var nowTag = tagTmp[i];
                var nextTag = tagTmp[i + 1];
                // nowTag is added before its gap fillers, so the list stays in mileage order.
                tagListAi.Add(nowTag);

                CalculateUniformColIndex(mileageOrder, lastTag, nowTag, out int nowColStart, out int nowColEnd, prevViewImageWidth);
                CalculateUniformColIndex(mileageOrder, nowTag, nextTag, out int nextColStart, out int nextColEnd, prevViewImageWidth);

                //相邻间距比例差
                int nowColDiff = nowColEnd - nowColStart;
                int nextColDiff = nextColEnd - nowColEnd;
                // scaleDiff compares the two spacings. For example, ascending in file 0 with last
                // at 1000, now at 2000 and next at 4000: the span 999..2000 gives nowColDiff 1001,
                // nextColDiff is 4000 - 2000 = 2000, and scaleDiff is about -0.50, beyond the
                // default 0.2.
                double scaleDiff = 1.0 * nowColDiff / nextColDiff - 1.0;
                if (Math.Abs(scaleDiff) >= acceptScaleDiff)
                {
                    //轮询检查比例间距，插值
                    double startOffset = nowColEnd;//因为插值的目标是填充下一个间隔
                    // Missing rings are filled forward from now at the previous spacing, until a
                    // position comes within acceptScaleDiff of one spacing from next. In the
                    // example, 3001 is inserted, and 4002 exceeds 4000 - 0.2*1001 = 3799.8, so the
                    // loop stops.
                    double intOffset = nowColDiff;
                    // j is also kept below tagTmp.Count - 1 - i, so fewer detections after i allow
                    // fewer insertions.
                    for (int j = 1; i + j < tagTmp.Count - 1; j++)
                    {
                        int nowOffset = (int)(startOffset + j * intOffset);
                        if (nowOffset > nextColEnd - acceptScaleDiff * intOffset)
                        {
                            break;
                        }
                        // Clone is shallow, so obj gets its own copy of the segment before the two
                        // writes below, and nowTag keeps its detected row.
                        var obj = nowTag.Clone();
                        var segment = nowTag.SegmentInfos[0];
                        obj.SegmentInfos = new Segment[] { new Segment { Name = segment.Name, StartAngle = segment.StartAngle, Angle = segment.Angle, WedgeAngle = segment.WedgeAngle } };
                        // Inserted tags are marked invalid and placed on segment index 1 at the
                        // middle row, so later mileage interpolation leaves them out.
                        obj.Valid = false;
                        // The uniform offset is split back into file and column, with the column
                        // mirrored for descending order as in FromUniformColIndex.
                        obj.FileIndex = nowOffset / prevViewImageWidth;
                        obj.ColIndex = mileageOrder == MileageOrder.Asc ? nowOffset % prevViewImageWidth : prevViewImageWidth - nowOffset % prevViewImageWidth - 1;
                        obj.SegmentInfos[0].Index = 1;
                        obj.SegmentInfos[0].RowIndex = obj.ScanPointNumber / 2;
                        tagListAi.Add(obj);
                    }
                }
            }
            tagListAi.Add(tagTmp.Last());
            foreach (var t in tagListAi)
            {
                // Detections reported with row -1 are kept but made invalid and moved to the
                // middle row, for example row 2000 with 4000 scan points.
                if (t.SegmentInfos[0].RowIndex == -1)
                {
                    t.Valid = false;
                    t.SegmentInfos[0].Index = 1;
                    t.SegmentInfos[0].RowIndex = t.ScanPointNumber / 2;//default to middle row
                }
            }
            // Renumbering is on, so rings count from the first tag's ring, which is 0 here, and
            // mileages chain by DefWidth.
            SerializeToTagFile(projectDirectory, tagListAi, true, prevViewImageWidth);
        }

        /// <summary>
        /// 根据现有标记tag标记创建（由多个分段的tag）生成均匀速度里程
        /// </summary>
        public static void CreateUniformVelocityTagFromExistTags(ProjectDirectory projectDirectory, ScannerWorkStatus scannerWorkStatus, int prevViewImageWidth = 5000)
        {
            // Tags come from every scan subfolder, sorted by mileage. A missing directory or fewer
            // than two tags stops with a message.
            List<Tag> tagList = LoadTagFile(projectDirectory.ScanDirectory, scannerWorkStatus.ScanOrder);
            if (tagList == null || tagList?.Count <= 1)
            {
                YMessageBox.ShowWindow("tag标记数量少于2个，请先标记！", true);
                return;
            }
            // The confirmation shows the lowest and highest ring numbers and the width of the
            // first loaded tag.
            var result = YMessageBox.ShowWindow("请确认："
                + "\n最小环 = " + tagList.Min(tag => tag.RingNumber).ToString("0000环")
                + ",分段宽度 = " + tagList.FirstOrDefault().DefWidth.ToString("0.000m")
                + ",最大环 = " + tagList.Max(tag => tag.RingNumber).ToString("0000环")
                + "\n自动分环并覆盖原有标记？", "分环标记", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == false)
            {
                return;
            }
            //内插
            Matrix<double> lineIndex = InterpolateLineIndex(tagList, scannerWorkStatus);
            //生成每一环的标记点,剔除原有的tag
            List<Tag> resultTagList = new List<Tag>();
            //生成新的分环
            Tag copyTag = tagList.Find(tag => tag.Mileage == tagList.Min(t => t.Mileage));
            // The template is the tag with the lowest mileage. Every new ring is a clone of it,
            // and all of them share its SegmentInfos array. Ring numbers start at the template's
            // number and change by one per row of lineIndex.
            int nowRingNumber = copyTag.RingNumber;
            double nowWidth = copyTag.DefWidth;
            Segment[] nowSegmentInfos = copyTag.SegmentInfos;
            // lineIndex has one row per ring from the lowest ring number to the highest, evenly
            // spaced in mileage, so the valid input tags are replaced by evenly spaced ones.
            for (int i = 0; i < lineIndex.RowCount; i++)
            {
                //第一列是扫描仪(****Uniform)列，第二列是对应环的里程
                var nowMileage = lineIndex[i, 1];//里程值
                int nowCol = (int)lineIndex[i, 0];
                int nowFileIndex = nowCol / prevViewImageWidth;
                // Column 0 of lineIndex is a uniform column and column 1 is the mileage. The
                // uniform column is split back into file and column, mirrored for descending
                // chainage as FromUniformColIndex does.
                int nowTagCol = scannerWorkStatus.MileageOrder == MileageOrder.Asc ? nowCol % prevViewImageWidth : prevViewImageWidth - (nowCol % prevViewImageWidth) - 1;

                //构造新的tag
                Tag obj = copyTag.Clone();
                obj.RingNumber = nowRingNumber;
                obj.FileIndex = nowFileIndex;
                obj.ColIndex = nowTagCol;
                obj.Mileage = nowMileage;
                obj.Valid = true;
                obj.DefWidth = nowWidth;
                obj.SegmentInfos = nowSegmentInfos;
                resultTagList.Add(obj);

                // MileAscRingAsc and MileDescRingDesc count up; MileDescRingAsc and
                // MileAscRingDesc count down.
                switch (scannerWorkStatus.ScanOrder)
                {
                    case ScanOrder.MileAscRingAsc:
                        {
                            nowRingNumber++;
                            break;
                        }
                    case ScanOrder.MileDescRingAsc:
                        {
                            nowRingNumber--;
                            break;
                        }
                    case ScanOrder.MileDescRingDesc:
                        {
                            nowRingNumber++;
                            break;
                        }
                    case ScanOrder.MileAscRingDesc:
                        {
                            nowRingNumber--;
                            break;
                        }
                }
            }
            //恢复原有的无效tag
            List<Tag> oldTags = tagList.Where(tag => !tag.Valid).OrderBy(tag => tag.Mileage).ToList();
            resultTagList.AddRange(oldTags);
            // The new rings already carry their numbers and mileages, and the restored invalid
            // tags keep theirs, so nothing is renumbered on saving.
            SerializeToTagFile(projectDirectory, resultTagList, false, 5000);
        }
        /// <summary>
        /// 反序列化一组TagPoint成Tag序列
        /// </summary>
        /// <param name="filePathName"></param>
        /// <returns></returns>
        public static Queue<Tag> DeserializeFromTagFile(string filePathName)
        {
            // Returns null when the path is empty or the file is missing, and an empty queue for
            // an existing empty file.
            Queue<Tag> tagQueue = new Queue<Tag>();
            if (string.IsNullOrEmpty(filePathName) || !File.Exists(filePathName))
            {
                return null;
            }
            using (var reader = new StreamReader(filePathName))
            {
                // Each line holds one Tag as a JSON object, as the SerializeToTagFile overloads
                // write it.
                var line = reader.ReadLine();
                while (line != null)
                {
                    var tag = JsonConvert.DeserializeObject<Tag>(line);
                    tagQueue.Enqueue(tag);
                    line = reader.ReadLine();
                }
            }
            return tagQueue;
        }

        /// <summary>
        /// 获取文件与列对应的里程值
        /// </summary>
        /// <param name="scannerWorkStatus"></param>
        /// <param name="fileIndex"></param>
        /// <param name="colIndex"></param>
        /// <returns></returns>
        public static string GetFormatMileage(ScannerWorkStatus scannerWorkStatus, int fileIndex, int colIndex, List<Tag> tagList = null)
        {
            //构造fake一个tag
            Tag tag = tagList?.FirstOrDefault()?.Clone();//计算辅助的Tag，使用第一个，里面的信息例如定宽、行列、参数等在前几步已经确定
            // The first tag is cloned only to borrow its LineUpDown for the prefix. A null or
            // empty list yields an empty string.
            if (tag == null)
            {
                return string.Empty;
            }
            // The mileage is interpolated from the valid tags and then formatted as a ring start
            // at 2 decimals.
            var mileage = GetMileage(scannerWorkStatus.MileageOrder, fileIndex, colIndex, tagList);
            tag.Mileage = mileage;
            return tag.StartMileageFormatString;
        }

        /// <summary>
        /// 获取列对应的里程
        /// </summary>
        /// <param name="mileageOrder"></param>
        /// <param name="fileIndex"></param>
        /// <param name="colIndex"></param>
        /// <param name="tagList"></param>
        /// <returns></returns>
        public static double GetMileage(MileageOrder mileageOrder, int fileIndex, int colIndex, List<Tag> tagList = null)
        {

            //无效或者位置不足两个时直接返回
            double result = 0;
            // Returns 0 when there are fewer than two tags, and again below when fewer than two of
            // them are valid.
            if (tagList == null || tagList.Count < 2)
            {
                return result;
            }
            List<double> xList = new List<double>();
            List<double> yList = new List<double>();

            tagList = tagList.Where(tag => tag.Valid).OrderBy(tag => tag.Mileage).ToList();
            if (tagList?.Count < 2)
            {
                return 0;
            }
            // x holds each valid tag's uniform column at width 5000 and y its mileage, and the
            // queried column goes through the same conversion. Tags at columns 1000 and 3000 with
            // mileages 2000 and 2030 give 2015 at column 2000.
            yList = tagList.Select(tag => tag.Mileage).ToList();
            xList = tagList.Select(tag => (double)CalculateUniformColIndex(mileageOrder, tag.ColIndex, tag.FileIndex, 5000)).ToList();

            //线性插值获取
            var linearSpline = LinearSpline.Interpolate(xList, yList);
            result = linearSpline.Interpolate(CalculateUniformColIndex(mileageOrder, colIndex, fileIndex, 5000));
            return result;
        }
        /// <summary>
        /// 根据里程坐标进行插值，转换为环号对应的最小二乘拟合曲线坐标作为扫描仪的列值
        /// </summary>
        /// <param name="tagList"></param>
        /// <param name="scannerWorkStatus"></param>
        /// <returns></returns>
        public static Matrix<double> InterpolateLineIndex(List<Tag> tagList, ScannerWorkStatus scannerWorkStatus)
        {
            // Only valid tags are interpolated, so at least two of them are needed.
            if (tagList == null || tagList.Count(tag => tag.Valid) < 2)
            {
                YMessageBox.ShowWindow("自动分环插值处理时，至少需要起点和终点的标记号和里程信息！", true);
                return null;
            }

            // Only valid tags are used, ordered by file and then column. For descending mileage
            // the files are taken last first, while columns within a file stay ascending. The
            // first tag in this order anchors the mileage, the ring number and the spacing.
            switch (scannerWorkStatus.MileageOrder)
            {
                case MileageOrder.Asc:
                    {
                        tagList = tagList.Where(tag => tag.Valid).OrderBy(tag => tag.FileIndex).ThenBy(tag => tag.ColIndex).ToList();
                        break;
                    }
                case MileageOrder.Desc:
                    {
                        tagList = tagList.Where(tag => tag.Valid).OrderByDescending(tag => tag.FileIndex).ThenBy(tag => tag.ColIndex).ToList();
                        break;
                    }
            }

            double startMileage = tagList.FirstOrDefault().Mileage;
            int startRingNumber = tagList.FirstOrDefault().RingNumber;
            double interval = Math.Abs(tagList.FirstOrDefault().DefWidth);
            // rows counts every ring from the lowest number to the highest, so rings 10 to 14 give
            // 5.
            int rows = Math.Abs(tagList.Max(tag => tag.RingNumber) - tagList.Min(tag => tag.RingNumber)) + 1;
            // x is a mileage rebuilt from each tag's ring distance to the anchor, not the tag's
            // stored Mileage, and y is its uniform column. With the anchor at ring 10, mileage
            // 1000 and width 1.5, ring 14 sits at 1006.
            List<double> xList = tagList.Select(tag => (startMileage + Math.Abs(tag.RingNumber - startRingNumber) * interval)).ToList();
            List<double> yList = tagList.Select(tag => (double)CalculateUniformColIndex(scannerWorkStatus.MileageOrder, tag.ColIndex, tag.FileIndex, 5000)).ToList();
            //线性插值获取
            var linearSpline = LinearSpline.Interpolate(xList, yList);
            //计算等里程点
            List<double> mileageList = new List<double>();
            List<double> colList = new List<double>();
            // Mileages step from the anchor at the ring width, and the spline gives each one a
            // uniform column, truncated to an integer. In the example above the mileages are 1000,
            // 1001.5 and so on up to 1006.
            for (int i = 0; i < rows; i++)
            {
                //从左到右插值
                var mileage = startMileage + i * interval;
                mileageList.Add(mileage);
                int colIndex = (int)linearSpline.Interpolate(mileage);
                colList.Add(colIndex);
            }
            // Column 0 of the result holds the uniform column and column 1 the mileage, one row
            // per ring; CreateUniformVelocityTagFromExistTags reads them in that layout.
            Matrix<double> result = Matrix<double>.Build.Dense(mileageList.Count, 2);
            result.SetColumn(0, colList.ToArray());
            result.SetColumn(1, mileageList.ToArray());
            return result;
        }
        /// <summary>
        /// 加载标记文件
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="scanOrder"></param>
        /// <returns></returns>
        public static List<Tag> LoadTagFile(DirectoryInfo directory, ScanOrder scanOrder)
        {
            // A missing directory gives null, and a directory without tag files gives an empty
            // list.
            if (directory == null || !directory.Exists)
            {
                return null;
            }
            List<string> extList = new List<string>() { ".tag" };
            List<Tag> tagList = new List<Tag>();
            //必须按照目录顺序排序再读取，因为WPF的crt标记顺序有差异，可能会导致排序错误，不可预知
            foreach (var subPath in Directory.GetDirectories(directory.FullName).OrderBy(s => s))
            {
                // Only subfolders holding exactly one file with extension .tag contribute. The
                // extension is compared as an exact string, so its case must match.
                List<string> fileNameList = Directory.GetFiles(subPath, "*.*", SearchOption.TopDirectoryOnly).Where(s => extList.Contains(Path.GetExtension(s))).ToList();
                if (fileNameList?.Count == 1)
                {
                    var tags = DeserializeFromTagFile(fileNameList[0])?.ToList();
                    if (tags?.Count > 0)
                    {
                        tagList.AddRange(tags);
                    }
                }
            }
            // The combined list is ordered by mileage in the direction of the scan order, not by
            // file or column.
            if (ScanModeConvertToMileageOrder.ToMileageOrder(scanOrder) == MileageOrder.Asc)
            {
                tagList = tagList.OrderBy(tag => tag.Mileage).ToList();
            }
            else
            {
                tagList = tagList.OrderByDescending(tag => tag.Mileage).ToList();
            }
            return tagList;
        }
        /// <summary>
        /// 根据一定的间距插值出批量的tag——自动分环功能
        /// </summary>
        /// <param name="tagList"></param>
        /// <param name="mileageOrder"></param>
        /// <param name="startMileage"></param>
        /// <param name="endMileage"></param>
        /// <param name="intervalOfMileage"></param>
        /// <returns></returns>
        public static List<Tag> InterpolateTagByMileage(List<Tag> tagList, MileageOrder mileageOrder,
            double startMileage, double endMileage, double intervalOfMileage)
        {
            // Needs at least one tag. Start and end are then clamped to the range of the tags'
            // mileages.
            if (!tagList.Any())
            {
                YMessageBox.ShowWindow("里程未标记，请先标记里程再进行定距解算！", true);
                return null;
            }
            startMileage = Math.Max(startMileage, tagList.Min(tag => tag.Mileage));
            endMileage = Math.Min(endMileage, tagList.Max(tag => tag.Mileage));
            // This spline maps mileage to uniform column, the reverse of GetMileage.
            List<double> xList = tagList.Select(tag => (double)CalculateUniformColIndex(mileageOrder, tag.ColIndex, tag.FileIndex, 5000)).ToList();
            List<double> yList = tagList.Select(tag => tag.Mileage).ToList();
            List<Tag> resultTags = new List<Tag>();

            //线性插值获取
            var linearSpline = LinearSpline.Interpolate(yList, xList);
            //依次遍历插值
            int ringNumber = 0;
            int lineUpDown = tagList.FirstOrDefault().LineUpDown;
            // Marks are placed from start to end inclusive at the given interval and numbered from
            // 0. Start 100, end 103 and interval 1 give rings 0 to 3 at 100, 101, 102 and 103.
            for (double mileage = startMileage; mileage <= endMileage; mileage += intervalOfMileage)
            {
                int nowCol = (int)linearSpline.Interpolate(mileage);
                int fileIndex = nowCol / 5000;
                // The uniform column is split at the fixed width 5000, with the column mirrored
                // for descending order.
                int col = mileageOrder == MileageOrder.Asc ? (nowCol % 5000) : (5000 - (nowCol % 5000) - 1);

                Tag tag = new Tag()
                {
                    RingNumber = ringNumber,
                    Mileage = mileage,
                    DefWidth = intervalOfMileage,
                    FileIndex = fileIndex,
                    ColIndex = col,
                    LineUpDown = lineUpDown,
                    Valid = true,
                };
                resultTags.Add(tag);
                ringNumber++;
            }
            // For descending mileage the list is reversed so it runs from the highest mileage
            // down. The ring numbers keep their ascending assignment by mileage.
            if (mileageOrder == MileageOrder.Desc)
            {
                resultTags.Reverse();
            }
            return resultTags;
        }

        /// <summary>
        /// 根据里程及环号转文本格式，并通过json格式化后存储
        /// </summary>
        /// <param name="filePathName"></param>
        /// <param name="scannerWorkStatus"></param>
        /// <param name="tagPointList"></param>
        public static void SerializeTag(string filePathName, int scanFileIndex, ScannerWorkStatus scannerWorkStatus,
            double defDiameter, double defCenterX, double defCenterY, string zone, DateTime scanDateTime,
            int lineUpDown, int scanPointNumber, double scanAngle,
            List<TagPoint> tagPointList, bool tagMode = true)
        {
            // An empty point list removes the scan's tag file instead of writing an empty one.
            if (tagPointList == null || tagPointList.Count == 0)
            {
                if (File.Exists(filePathName))
                {
                    File.Delete(filePathName);
                }
                return;
            }
            // Points are handled in column order. The first point supplies the running ring
            // number, the running mileage and the fallback width.
            var sortedTagPointList = tagPointList.OrderBy(tag => tag.ColIndex).ToList();
            //起始环号和里程
            int start = sortedTagPointList.FirstOrDefault().RingNumber;
            double initialMile = sortedTagPointList.FirstOrDefault().Mileage;
            double initialWidth = sortedTagPointList.FirstOrDefault().Width;
            //依次解析
            if (sortedTagPointList.Count > 0)
            {
                List<Tag> tagTmpList = new List<Tag>();
                for (int i = 0; i < sortedTagPointList.Count; i++)
                {
                    TagPoint nowTagPoint = sortedTagPointList.ElementAt(i);
                    // A point is taken when its ring has not been seen, or has been seen at
                    // another column; a second point at the same ring and column is skipped.
                    if (!tagTmpList.Exists(tag => tag.RingNumber == nowTagPoint.RingNumber) ||
                        tagTmpList.Exists(tag => tag.RingNumber == nowTagPoint.RingNumber && tag.ColIndex != nowTagPoint.ColIndex))
                    {
                        //Tag中叠加重复的SegmentInfo信息
                        List<Segment> segInfo = sortedTagPointList.Where(point => point.RingNumber == nowTagPoint.RingNumber && point.ColIndex == nowTagPoint.ColIndex).Select(pt => pt.SegmentInfo).Distinct().ToList();
                        //过滤掉间隔小于指定distance的tag
                        if (tagTmpList.Exists((tag) => Math.Abs(tag.ColIndex - nowTagPoint.ColIndex) <= 5)) continue;

                        // Segments of all points at this ring and column are merged, and a point
                        // within 5 columns of a tag already built is dropped. In tag mode the ring
                        // and mileage come from the running values, otherwise from the point. A
                        // width of 0 or less falls back to the first point's width.
                        Tag nowTag = new Tag
                        {
                            FileIndex = scanFileIndex,
                            RingNumber = tagMode ? start : nowTagPoint.RingNumber,
                            ColIndex = nowTagPoint.ColIndex,
                            Mileage = tagMode ? initialMile : nowTagPoint.Mileage,
                            SegmentInfos = segInfo.ToArray(),
                            Valid = nowTagPoint.Valid,
                            DefDiameter = defDiameter,
                            DefCenterX = defCenterX,
                            DefCenterY = defCenterY,
                            DefWidth = nowTagPoint.Width <= 0 ? initialWidth : nowTagPoint.Width,
                            Zone = zone,
                            Time = scanDateTime,
                            LineUpDown = lineUpDown,
                            ScanPointNumber = scanPointNumber,
                            ScanAngle = scanAngle,
                        };
                        // For JingZhi the running ring moves by one per tag in the direction given
                        // by ScanOrder, and the mileage advances by the tag's width. A first point
                        // at ring 50, mileage 1200 and width 1.2 under MileAscRingAsc gives rings
                        // 50, 51, 52 at 1200, 1201.2, 1202.4. Other object codes take ring and
                        // mileage from each point whatever tagMode is.
                        switch (scannerWorkStatus.ObjectCode)
                        {
                            case ScanObjectCode.JingZhi:
                                {
                                    switch (scannerWorkStatus.ScanOrder)
                                    {
                                        case ScanOrder.MileAscRingAsc: start = nowTag.RingNumber + 1; break;
                                        case ScanOrder.MileDescRingAsc: start = nowTag.RingNumber - 1; break;
                                        case ScanOrder.MileDescRingDesc: start = nowTag.RingNumber + 1; break;
                                        case ScanOrder.MileAscRingDesc: start = nowTag.RingNumber - 1; break;
                                    }
                                    initialMile = nowTag.Mileage + nowTag.DefWidth;
                                    break;
                                }
                            default:
                                {
                                    nowTag.RingNumber = nowTagPoint.RingNumber;
                                    nowTag.Mileage = nowTagPoint.Mileage;
                                    break;
                                }
                        }
                        tagTmpList.Add(nowTag);
                    }
                }
                // Tags are written in column order matching the mileage direction.
                switch (scannerWorkStatus.ScanOrder)
                {
                    case ScanOrder.MileAscRingAsc:
                    case ScanOrder.MileAscRingDesc: tagTmpList = tagTmpList.OrderBy(tag => tag.ColIndex).ToList(); break;
                    case ScanOrder.MileDescRingAsc:
                    case ScanOrder.MileDescRingDesc: tagTmpList = tagTmpList.OrderByDescending(tag => tag.ColIndex).ToList(); break;
                }

                var tagQueue = new Queue<Tag>();
                for (int i = 0; i < tagTmpList.Count; i++)
                {
                    tagQueue.Enqueue(tagTmpList.ElementAt(i));
                }
                SerializeToTagFile(filePathName, tagQueue);
            }
        }
        /// <summary>
        /// 序列化所有Tag标记集合到文件中
        /// </summary>
        /// <param name="filePathName"></param>
        /// <param name="tagQueue"></param>
        public static void SerializeToTagFile(string filePathName, Queue<Tag> tagQueue)
        {
            // Empty or null input deletes the file and returns. If the delete throws, the error is
            // shown and execution continues to the writer.
            if (tagQueue == null || tagQueue.Count == 0)
            {
                try
                {
                    File.Delete(filePathName);
                    return;
                }
                catch (Exception error)
                {
                    YMessageBox.ShowWindow("无法删除tag文件：\n" + filePathName + "\n" + error.Message, true);
                }
            }
            // The writer replaces the file's content with one JSON line per tag, in queue order.
            using (StreamWriter writer = new StreamWriter(filePathName))
            {
                for (int i = 0; i < tagQueue.Count; i++)
                {
                    writer.WriteLine(JsonConvert.SerializeObject(tagQueue.ElementAt(i)));
                }
            }
        }
        /// <summary>
        /// 标记序列化
        /// </summary>
        /// <param name="projectDirectory"></param>
        /// <param name="tagList"></param>
        public static void SerializeToTagFile(ProjectDirectory projectDirectory, List<Tag> tagList, bool autoRingNumberMileage = true, int previewImageWidth = 5000)
        {
            // An empty list is a request to delete. After confirmation each scan's tag file is
            // removed, with a message for any deletion that fails; without confirmation nothing
            // changes.
            if (tagList == null || tagList.Count == 0)
            {
                var result = YMessageBox.ShowWindow("请确认：删除所有标记？", "分环标记", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == true)
                {
                    for (int i = 0; i < projectDirectory.ScanFiles.Count; i++)
                    {
                        string filePathName = ScanDirectoryInfo.DefaultTagFilePathName(projectDirectory.ScanFiles[i].ScanFilePathName.FullName);
                        try
                        {
                            File.Delete(filePathName);
                        }
                        catch (Exception error)
                        {
                            YMessageBox.ShowWindow("删除tag文件失败！\n文件位置=" + filePathName + "\n" + error.Message, true);
                        }
                    }
                }
                return;
            }
            //按照工作状态排序
            var mileageOrder = ScanModeConvertToMileageOrder.ToMileageOrder(projectDirectory.ScanOrder);
            List<Tag> sortedList = new List<Tag>();
            // Tags are ordered by file, descending for descending mileage, then by ascending
            // column. These are the caller's own Tag objects in a new order, so the renumbering
            // below changes the caller's instances.
            switch (mileageOrder)
            {
                case MileageOrder.Asc:
                    {
                        sortedList = tagList.OrderBy(tag => tag.FileIndex).ThenBy(tag => tag.ColIndex).ToList();
                        break;
                    }
                case MileageOrder.Desc:
                    {
                        sortedList = tagList.OrderByDescending(tag => tag.FileIndex).ThenBy(tag => tag.ColIndex).ToList();
                        break;
                    }
            }
            //防止testLaser的自动标记Tag为环号0的推广到其他类型
            if (autoRingNumberMileage && (sortedList?.Any() ?? false))
            {
                //保证环号和里程递增有序
                int nowRingOffset = sortedList.FirstOrDefault().RingNumber;
                // Renumbering keeps the first tag's ring. A tag whose file is two or more away
                // from the previous tag's restarts the count at its own ring and keeps its
                // mileage. Otherwise the ring steps by one as ScanOrder directs, and the mileage
                // becomes the previous mileage plus the previous width. Files 0, 0, 1, 3 with the
                // first ring 10 at 500 and width 1.5 under MileAscRingAsc give rings 10, 11, 12 at
                // 500, 501.5, 503, and the file 3 tag keeps its own values.
                for (int i = 1; i < sortedList.Count(); i++)
                {
                    var nowFileIndex = sortedList.ElementAt(i).FileIndex;//当前文件序号
                    var lastFileIndex = sortedList.ElementAt(i - 1).FileIndex;//上一个文件序号
                                                                              //不相邻序
                    if (Math.Abs(nowFileIndex - lastFileIndex) >= 2)
                    {
                        nowRingOffset = sortedList.ElementAt(i).RingNumber;
                    }
                    else
                    {
                        switch (projectDirectory.ScanOrder)
                        {
                            case ScanOrder.MileAscRingAsc:
                                {
                                    nowRingOffset++;
                                    break;
                                }
                            case ScanOrder.MileAscRingDesc:
                                {
                                    nowRingOffset--;
                                    break;
                                }
                            case ScanOrder.MileDescRingAsc:
                                {
                                    nowRingOffset--;
                                    break;
                                }
                            case ScanOrder.MileDescRingDesc:
                                {
                                    nowRingOffset++;
                                    break;
                                }
                        }
                        sortedList.ElementAt(i).RingNumber = nowRingOffset;
                        sortedList.ElementAt(i).Mileage = sortedList.ElementAt(i - 1).Mileage + sortedList.ElementAt(i - 1).DefWidth;
                    }
                }
            }

            // Each scan's tags go to that scan's file, matched by FileIndex. Tags whose FileIndex
            // matches no scan position are not written, and a scan with no tags has its file
            // deleted.
            for (int idx = 0; idx < projectDirectory.ScanFiles.Count; idx++)
            {
                string filePathName = ScanDirectoryInfo.DefaultTagFilePathName(projectDirectory.ScanFiles[idx].ScanFilePathName.FullName);
                var tmpList = sortedList.Where(tag => tag.FileIndex == idx);
                if (!tmpList.Any())
                {
                    // If the delete fails, the message is shown and the loop falls through, so the
                    // file is then rewritten with no lines.
                    try
                    {
                        File.Delete(filePathName);
                        continue;
                    }
                    catch (Exception error)
                    {
                        YMessageBox.ShowWindow("删除tag文件失败！\n文件位置 = " + filePathName + "\n" + error.Message, true);
                    }
                }
                using (StreamWriter writer = new StreamWriter(filePathName))
                {
                    // Within a file, lines run by ascending column for ascending mileage and by
                    // descending column otherwise.
                    var sorted = ScanModeConvertToMileageOrder.ToMileageOrder(projectDirectory.ScanOrder) == MileageOrder.Asc ?
                     tmpList.OrderBy(tag => tag.ColIndex).ToList() :
                     tmpList.OrderByDescending(tag => tag.ColIndex).ToList();
                    for (int i = 0; i < sorted.Count; i++)
                    {
                        writer.WriteLine(JsonConvert.SerializeObject(sorted.ElementAt(i)));
                    }
                }
            }
        }
        /// <summary>
        /// 更新标记所有文件的标记文件
        /// </summary>
        /// <param name="projectDirectory"></param>
        public static void UpdateAllTagFiles(ProjectDirectory projectDirectory, bool tagMode = true)
        {
            // Acts only in tag mode: it reloads every tag and saves with renumbering, so rings and
            // mileages are recomputed from the first tag. If the scan directory is missing, the
            // load gives null and the save treats that as a delete request, asking first.
            if (!tagMode)
            {
                return;
            }
            //内存参数进行覆盖
            //加载现有内存标记模式的数据，为了正常加载，需要切换到分段模式下加载
            var tagList = LoadTagFile(projectDirectory.ScanDirectory, projectDirectory.ScanOrder);
            SerializeToTagFile(projectDirectory, tagList, true, 5000);
            return;
        }
        /// <summary>
        /// 更新标记文件小提示面板的信息
        /// </summary>
        /// <param name="directories"></param>
        /// <param name="zone"></param>
        /// <param name="scanDateTime"></param>
        /// <param name="lineUpDown"></param>
        public static void UpdateDefineParameter(List<ScanDirectoryInfo> directories, string zone, DateTime scanDateTime, int lineUpDown)
        {
            //修改每一个tag标记文件进行重新序列化
            foreach (var dirInfo in directories)
            {
                // Each scan's tag file is read, given the new zone, time and line code, and
                // rewritten. Scans without a tag file are skipped, and an error on one file is
                // shown without stopping the others.
                string filePathName = ProjectDirectory.FindMatchTag(dirInfo.ScanFilePathName.FullName);
                var tagQueue = DeserializeFromTagFile(filePathName);
                //写入数据
                try
                {
                    if (tagQueue?.Count > 0)
                    {
                        foreach (var tag in tagQueue)
                        {
                            tag.Zone = zone;
                            tag.Time = scanDateTime;
                            tag.LineUpDown = lineUpDown;
                        }
                        Tag.SerializeToTagFile(filePathName, tagQueue);
                    }
                }
                catch (Exception error)
                {
                    YMessageBox.ShowWindow("更新tag文件(项目信息）出错！" + filePathName + "\n" + error.Message, true);
                }
            }
        }
        /// <summary>
        /// 更新tag圆参数定义（定宽上面修改统一放到同一个环的tag中）
        /// </summary>
        /// <param name="directories"></param>
        public static void UpdateDefineCircleParameter(List<ScanDirectoryInfo> directories, double defWidth, double defDiameter, double defCenterX, double defCenterY, List<Segment> segments)
        {
            //修改每一个tag标记文件进行重新序列化
            foreach (var dirInfo in directories)
            {
                // The same per-file read, change and rewrite as UpdateDefineParameter.
                string filePathName = ProjectDirectory.FindMatchTag(dirInfo.ScanFilePathName.FullName);
                var tagQueue = Tag.DeserializeFromTagFile(filePathName);
                //写入数据
                try
                {
                    if (tagQueue?.Count > 0)
                    {
                        foreach (var tag in tagQueue)
                        {
                            // Width, diameter and centre are overwritten on every tag. Each
                            // segment takes its name, angle and wedge angle from the definition
                            // with the same Index; StartAngle, RowIndex and segments without a
                            // match are left as they were.
                            tag.DefWidth = defWidth;
                            tag.DefDiameter = defDiameter;
                            tag.DefCenterX = defCenterX;
                            tag.DefCenterY = defCenterY;
                            for (int i = 0; i < tag.SegmentInfos.Count(); i++)
                            {
                                var segmentInfo = tag.SegmentInfos[i];
                                var matchedDef = segments?.FirstOrDefault(segment => segment.Index == segmentInfo?.Index);
                                if (segmentInfo != null & matchedDef != null)
                                {
                                    segmentInfo.Name = matchedDef.Name;
                                    segmentInfo.Angle = matchedDef.Angle;
                                    segmentInfo.WedgeAngle = matchedDef.WedgeAngle;
                                }
                            }
                        }
                        Tag.SerializeToTagFile(filePathName, tagQueue);
                    }
                }
                catch (Exception error)
                {
                    YMessageBox.ShowWindow("更新tag文件（圆参数）出错！" + filePathName + "\n" + error.Message, true);
                }
            }
        }
        #endregion Public Method

        #region Private Method
        public Tag Clone()
        {
            // MemberwiseClone copies fields only, so the clone shares the SegmentInfos array and
            // its Segment objects with the original.
            return this.MemberwiseClone() as Tag;
        }

        /// <summary>
        /// 反求里程应该出现的测线号，考虑横插
        /// </summary>
        /// <param name="tagList"></param>
        /// <param name="mileage"></param>
        /// <returns></returns>
        public static int InverseMileageFileIndex(List<Tag> tagList, double mileage, MileageOrder mileageOrder, out double minMileage, out double maxMileage)
        {
            // Returns -1, with both bounds equal to the queried mileage, when there are fewer than
            // two tags or no file matches.
            int fileIndex = -1;
            minMileage = maxMileage = mileage;
            if (tagList == null || tagList.Count < 2) return fileIndex;
            int minFileIndex = tagList.Min(tag => tag.FileIndex);
            int maxFileIndex = tagList.Max(tag => tag.FileIndex);
            // Files are tested from the lowest index present to the highest. A file's range runs
            // from the interpolated mileage at column 0 to that at column 4999, and the first file
            // whose range holds the mileage wins. The test only matches when the mileage at column
            // 0 is not above the one at 4999.
            for (int i = minFileIndex; i <= maxFileIndex; i++)
            {
                double left = GetMileage(mileageOrder, i, 0, tagList);
                double right = GetMileage(mileageOrder, i, 4999, tagList);
                if (mileage >= left && mileage <= right)
                {
                    minMileage = left; maxMileage = right;
                    fileIndex = i;
                    break;
                }
            }
            return fileIndex;
        }
        /// <summary>
        /// 标记初始化环宽等分行点数
        /// </summary>
        /// <param name="slice"></param>
        /// <param name="circle"></param>
        /// <param name="defaultSegments"></param>
        public Segment[] InitialMetroCircleRingSegmentInfos(Slice slice, Vector<double> circle, Segment[] defaultSegments)
        {
            // Returns one entry per default segment, in the same order, each with a start angle
            // and a row derived from this tag's first segment.
            Segment[] segmentInfos = new Segment[defaultSegments.Length];

            //最小二乘拟合圆，使用拟合圆继续推算，而不是初始估算圆
            Vector<double> circleFit = LeastSquareFit.CircleFit(slice.Coord2D, circle, out _, true);
            // When the least-squares fit returns null, the given estimate is used instead. The
            // circle vector holds centre x, centre y and diameter, since InitialUnknownSegment
            // uses half of element 2 as the radius.
            if (circleFit == null)
            {
                circleFit = circle;
            }
            // SegmentInfos must hold at least one segment, and its Index and RowIndex are the
            // known reference.
            Segment knownSegment = SegmentInfos[0];
            //设置各个环段的角度和行号
            for (int i = 0; i < defaultSegments.Count(); i++)
            {
                Segment unknownSegment = defaultSegments[i];
                segmentInfos[i] = InitialUnknownSegment(circleFit, knownSegment, unknownSegment, defaultSegments, ScanAngle, ScanPointNumber);//继续单段递推
            }
            return segmentInfos;
        }

        /// <summary>
        /// 由已知段推算未知段的起始角和行号
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="knownSegment"></param>
        /// <param name="unknownSegment"></param>
        /// <param name="defaultSegments"></param>
        /// <param name="scanAngle"></param>
        /// <param name="scanPointNumber"></param>
        /// <returns></returns>
        private Segment InitialUnknownSegment(
            Vector<double> circle, Segment knownSegment,
            Segment unknownSegment, Segment[] defaultSegments,
            double scanAngle, int scanPointNumber)
        {

            //从标记段向未知段迭代绘制
            Segment segmentInfo = new Segment()
            {
                Angle = unknownSegment.Angle,
                Index = unknownSegment.Index,
                Name = unknownSegment.Name,
                WedgeAngle = unknownSegment.WedgeAngle,
            };
            //指定每一个段进行计算：分段【当前段】，【起始角】，【结束列】，
            //现在的算法是终止判定条件是当前段处理完
            int getStartIndex = knownSegment.Index;//分段探索的起始点
            int getEndRowIndex = knownSegment.RowIndex;//当前段的行计算终止点
            int endRowIndex = 0;
            double startAngle = 0;
            //待计算段索引
            int getIndex = unknownSegment.Index;
            // Segment angles in radians, keyed by Index; a repeated Index keeps the last value.
            Dictionary<int, double> angleDic = new Dictionary<int, double>();
            //计算默认的各个分段的弧度数
            foreach (Segment segment in defaultSegments)
            {
                angleDic[segment.Index] = segment.Angle / 180.0 * Math.PI;
            }
            //计算第一个分段行的初始角
            //根据目标段是第几行，反过来作为初值向前递推
            //目标段是第[getEndIndex]段，所以计算行数差值
            double sub = (360.0 - scanAngle) * 0.5;
            // sub is half of the arc the scan does not cover, and inv is the degrees per row. Row
            // r points at r*inv - (90 - sub) degrees, so with ScanAngle 300 and 3000 points (sub
            // 30, inv 0.1) row 1500 points at 90 degrees. offsetRad holds that angle in degrees,
            // and offRad converts it to radians.
            double inv = scanAngle / scanPointNumber;
            double invRad = inv / 180.0 * Math.PI;
            double offsetRad = getEndRowIndex * inv - (90 - sub);
            double offRad = offsetRad / 180.0 * Math.PI;
            //-------------------------------计算起始点---------------------------
            //计算起始点：遍历圆周上的点，找到一个和扫描直线最接近的点
            double delta = 0.0008726646259971648;
            double minDis = Math.PI;
            double minArg = 0;
            // Walks the circle by its parameter arg in fixed steps. It keeps the arg whose point,
            // seen from the origin, has the polar angle closest to the known row's direction.
            // Angles below -pi/2 are raised by 2pi, so they are compared within -pi/2 to 3pi/2
            // like the row angles.
            for (double arg = -Math.PI; arg < Math.PI; arg += delta)
            {
                double x = circle[0] + circle[2] / 2.0 * Math.Cos(arg);
                double y = circle[1] + circle[2] / 2.0 * Math.Sin(arg);
                double nowRad = Math.Atan2(y, x);
                if (nowRad < -Math.PI / 2)
                {
                    nowRad += Math.PI * 2;
                }
                double dis = Math.Abs(nowRad - offRad);
                if (dis < minDis)
                {
                    minDis = dis;
                    minArg = arg;
                }
            }
            // minArg is brought into the range 0 to 2pi.
            if (minArg < 0)
            {
                minArg += Math.PI * 2;
            }

            //计算当前段的初始角度
            double startRad = 0.0;
            //累计地址段弧度
            for (int i = getStartIndex; ; i++)
            {
                // Adds up segment angles from the known segment's index to the target, excluding
                // the target. The index wraps past the largest Index back to 0, and indices with
                // no definition are skipped. With known 2, target 1 and indices 1 to 6, segments 2
                // to 6 are summed; when known equals target nothing is summed.
                int nowIndex = i % (defaultSegments.Max(s => s.Index) + 1);
                if (defaultSegments.All(s => s.Index != nowIndex)) continue;
                else if (nowIndex == getIndex) break;
                startRad += angleDic[nowIndex];
            }
            // The target's start angle is the known point's circle angle minus the arcs before it,
            // in degrees rounded to 4 places and shifted by at most one turn toward 0..360.
            double resultRad = minArg - startRad;
            startAngle = Math.Round(resultRad / Math.PI * 180, 4);
            if (startAngle > 360.0)
            {
                startAngle -= 360.0;
            }

            if (startAngle < 0)
            {
                startAngle += 360.0;
            }
            //按照标记圆的起点位置解算出标记圆上的点
            double tagPtX = circle[0] + circle[2] * 0.5 * Math.Cos(resultRad);
            double tagPtY = circle[1] + circle[2] * 0.5 * Math.Sin(resultRad);
            // The target's start point on the circle is turned back into a polar angle from the
            // origin and unwrapped as above. Its angular distance from the known row, divided by
            // the row step, gives the row offset.
            double tagRad = Math.Atan2(tagPtY, tagPtX);
            if (tagRad < -Math.PI / 2)
            {
                tagRad += Math.PI * 2;
            }
            double distToOffRad = tagRad - offRad;

            // With inv 0.1, a start point 30 degrees past known row 1500 lands on row 1800.
            endRowIndex = getEndRowIndex + (int)(distToOffRad / invRad);
            // Rows beyond scanPointNumber plus the uncovered half-arc in rows are moved back one
            // full turn. With 3000 points, sub 30 and inv 0.1, p is 3300, and row 3500 becomes
            // 3500 - 3600 = -100.
            int p = scanPointNumber + (int)(sub / inv);
            if (endRowIndex > p)
            {
                endRowIndex -= (int)(360.0 / inv);
            }

            // Only StartAngle and RowIndex are computed; the other fields are copied from the
            // unknown segment's definition.
            segmentInfo.StartAngle = startAngle;
            segmentInfo.RowIndex = endRowIndex;
            return segmentInfo;
        }

        #endregion Private Method
    }
}
