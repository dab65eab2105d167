/*
 * Creates and keeps the fixed folder layout of a scanning project under a base folder, and fixes
 * the paths of its reports, CAD drawings, feature files and images. The constructor creates any
 * missing subfolders, reads the gauge outline for the chosen carrier from a DXF in the
 * application's ReportTemplates folder, and lists the scan folders into ScanFiles. ScanFiles is
 * the shared state behind LoadScanFileInfos, ClearPreviewImage and the index navigation methods,
 * which step forwards or backwards as the scan order maps to ascending or descending mileage.
 * Other members return sorted image lists, find per-scan tag, dist and las files, build names from
 * ring numbers or times, and delete computed results once the user agrees.
 */
using MathNet.Spatial.Euclidean;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using YControls = YUI.WPF.YControls;

namespace Talrodex.Core
{
    /// <summary>
    /// The only state besides the get-only paths is ScanFiles and the settable SignatureFile. Every
    /// path is fixed in the constructor from BaseDirectory, so a different base folder needs a new
    /// instance.
    /// </summary>
    public class ProjectDirectory
    {

        public DirectoryInfo BaseDirectory { get; }

        /// <summary>
        /// ScannerType and ScanObjectCode together decide how InitialScanFiles finds scan folders.
        /// ScanOrder sets the direction of index navigation and the fallback sort of single ortho
        /// images.
        /// </summary>
        public Scanner ScannerType { get; }
        public ScanOrder ScanOrder { get; }
        public ScanObjectCode ScanObjectCode { get; }
        public DirectoryInfo CadDirectory { get; }

        public DirectoryInfo ImageDirectory { get; }

        public DirectoryInfo ReportsDirectory { get; }

        public DirectoryInfo ScanDirectory { get; }

        /// <summary>
        /// The three per-scanner folders under scan are set only when ScanObjectCode is TrackBalt
        /// and stay null otherwise, so code that reads them must check the scan object first, as
        /// InitialScanFiles does.
        /// </summary>
        public DirectoryInfo LeftScannerScanDirectory { get; }
        public DirectoryInfo MiddleScannerScanDirectory { get; }
        public DirectoryInfo RightScannerScanDirectory { get; }

        public DirectoryInfo PanoImageDirectory { get; }

        /// <summary>
        /// Replaced as a whole by LoadScanFiles. It is null when the scan folder is missing or the
        /// scanner type matches none of the cases in InitialScanFiles, and is sorted by folder name
        /// within each group.
        /// </summary>
        public List<ScanDirectoryInfo> ScanFiles { get; private set; }

        public DirectoryInfo SensorDirectory { get; }

        public DirectoryInfo SliceDirectory { get; }
        public DirectoryInfo VideoDirectory { get; }

        public DirectoryInfo TrackDirectory { get; }

        public DirectoryInfo FeatureDirectory { get; }
        public FileInfo FeatureFile { get; }
        public FileInfo RingTemplateFile { get; }

        public FileInfo FeatureXlsFile { get; }
        public FileInfo FeatureDxfFile { get; }
        public FileInfo LasFile { get; }

        /// <summary>
        /// Despite the name this holds a folder path, scan/all.potree, which is not created here.
        /// </summary>
        public DirectoryInfo PotreeFile { get; }
        public FileInfo DiameterReportFile { get; }
        public FileInfo DiameterStatisticReportFile { get; }
        public FileInfo EllipseScaleStatisticReportFile { get; }
        public FileInfo DislocationReportFile { get; }
        public FileInfo DiameterAndDislocationReportFile { get; }
        public FileInfo DiameterAndGuageReportFile { get; }
        public FileInfo CadReportFile { get; }
        public FileInfo RangingInfoReportFile { get; }
        /// <summary>
        /// The only settable path, so callers can point the signature image somewhere other than
        /// the default signature.png in the base folder.
        /// </summary>
        public FileInfo SignatureFile { get; set; }
        public FileInfo RingSliceDxf { get; }
        public FileInfo RingDislocationDxf { get; }
        public FileInfo ProfileDxf { get; }
        /// <summary>
        /// Null when the carrier has no gauge file mapped or the file is missing from
        /// ReportTemplates; otherwise it holds the outline points in the order the DXF yields them.
        /// </summary>
        public PolyLine2D GuagePolyline { get; }

      
        /// <summary>
        /// 当前项目载体
        /// </summary>
        public Carrier CarrierType { get; }
        /// <summary>
        /// 铁路建筑实际限界测量输出报表模板
        /// </summary>
        public FileInfo RailwayStructureClearanceDataXls { get; }

        /// <summary>
        /// Builds the layout in a fixed order: ScanDirectory before its children, CarrierType
        /// before GetGuagePolyline reads it, and LoadScanFiles last because it needs the scan
        /// folders in place. Only the base folder's existence is checked, and a missing base throws
        /// before any subfolder is made.
        /// </summary>
        public ProjectDirectory(
            string baseDirectory,
            Scanner scannerType,
            ScanOrder scanOrder,
            ScanObjectCode scanObjectCode = ScanObjectCode.Circle,
            Carrier carrierType = Carrier.Metro_B2_Carrier)
        {
            BaseDirectory = new DirectoryInfo(baseDirectory);
            ScannerType = scannerType;
            ScanOrder = scanOrder;
            ScanObjectCode = scanObjectCode;
            if (!BaseDirectory.Exists) throw new Exception("文件夹不存在");
            CadDirectory = FindOrCreateDirectory(BaseDirectory, "cad");
            ImageDirectory = FindOrCreateDirectory(BaseDirectory, "image");
            ReportsDirectory = FindOrCreateDirectory(BaseDirectory, "reports");
            ScanDirectory = FindOrCreateDirectory(BaseDirectory, "scan");
            FeatureDirectory = FindOrCreateDirectory(BaseDirectory, "feature");
            // For TrackBalt projects the left, middle and right folders are found or created. For
            // every other scan object they are deleted recursively with their contents, so opening
            // a project with another scan object discards those scans.
            if (scanObjectCode == ScanObjectCode.TrackBalt)
            {
                LeftScannerScanDirectory = FindOrCreateDirectory(ScanDirectory, "left");
                MiddleScannerScanDirectory = FindOrCreateDirectory(ScanDirectory, "middle");
                RightScannerScanDirectory = FindOrCreateDirectory(ScanDirectory, "right");
            }
            else
            {
                DeleteTrackBaltScanDirectory();
            }

            // The pano folder is created under scan for every scan object, unlike the per-scanner
            // folders.
            PanoImageDirectory = FindOrCreateDirectory(ScanDirectory, "pano");
            SensorDirectory = FindOrCreateDirectory(BaseDirectory, "sensor");
            SliceDirectory = FindOrCreateDirectory(BaseDirectory, "slice");
            VideoDirectory = FindOrCreateDirectory(BaseDirectory, "video");
            TrackDirectory = FindOrCreateDirectory(BaseDirectory, "track");

            // These FileInfo objects only name paths; none of the files is created or checked
            // here, so callers must test Exists before reading.
            FeatureFile = new FileInfo(Path.Combine(FeatureDirectory.FullName, "feature.json"));
            RingTemplateFile = new FileInfo(Path.Combine(FeatureDirectory.FullName, "ringTemplate.png"));
            FeatureXlsFile = new FileInfo(Path.Combine(FeatureDirectory.FullName, "实物调查表.xls"));
            FeatureDxfFile = new FileInfo(Path.Combine(FeatureDirectory.FullName, "实物调查展点图.dxf"));
            LasFile = new FileInfo(Path.Combine(ScanDirectory.FullName, "all.las"));
            PotreeFile = new DirectoryInfo(Path.Combine(ScanDirectory.FullName, "all.potree"));
            DiameterReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "直径+管片错台.xls"));
            DiameterStatisticReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "多期直径统计表.xlsx"));
            EllipseScaleStatisticReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "多期椭圆度统计表.xls"));
            DislocationReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "环间错台.xls"));
            DiameterAndDislocationReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "直径收敛+管片错台+环间错台.xls"));
            DiameterAndGuageReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "断面收敛+限界.xlsx"));
            RangingInfoReportFile = new FileInfo(Path.Combine(ReportsDirectory.FullName, "测线成果统计表.xls"));
            CadReportFile = new FileInfo(Path.Combine(CadDirectory.FullName, "直径与错台总图.dxf"));
            SignatureFile = new FileInfo(Path.Combine(BaseDirectory.FullName, "signature.png"));

            RingSliceDxf = new FileInfo(Path.Combine(CadDirectory.FullName, "断面.dxf"));
            RingDislocationDxf = new FileInfo(Path.Combine(CadDirectory.FullName, "环间错台.dxf"));
            ProfileDxf = new FileInfo(Path.Combine(CadDirectory.FullName, "定距断面.dxf"));

            // The clearance template comes from the application's own ReportTemplates folder, not
            // from the project, so every project shares the same file.
            RailwayStructureClearanceDataXls = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplates", "铁路建筑实际限界测量和数据格式TBT3308-2013.xlsx"));
            CarrierType = carrierType;
            GuagePolyline = GetGuagePolyline();
            LoadScanFiles();
        }
        /// <summary>
        /// 加载扫描文件信息
        /// </summary>
        public void LoadScanFiles()
        {
            // Call again after scan folders are added or removed on disk. The list is rebuilt from
            // the current contents, so indices held by callers may then point to other entries.
            this.ScanFiles = InitialScanFiles(ScannerType, ScanObjectCode);
        }

        /// <summary>
        /// Reads every scan folder again on each call, giving one ScanFileInfo per ScanFiles entry
        /// in the same order. It returns null, not an empty list, when ScanFiles is null.
        /// </summary>
        public List<ScanFileInfo> LoadScanFileInfos()
        {
            return ScanFiles?.Select(dir => LoadScanFileInfo(dir.ScanFilePathName)).ToList();
        }

        /// <summary>
        /// 根据扫描文件夹的目录信息加载扫描文件信息类
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        private ScanFileInfo LoadScanFileInfo(DirectoryInfo directory)
        {

            /*tag文件（必选）*/
            Tag[] tags;
            try
            {
                // Only the first .tag file that is not hidden is read. A parse failure, or no
                // matching file at all, leaves tags as null rather than throwing, so the scan
                // still loads without ring numbers.
                tags = Tag.DeserializeFromTagFile(directory.GetFiles("*.tag").FirstOrDefault(tag => !tag.Attributes.HasFlag(FileAttributes.Hidden))?.FullName)?.ToArray();
            }
            catch
            {
                tags = null;
            }

            /*tiff文件（可选）*/
            FileInfo tiffInfo = directory.GetFiles("*.tiff").FirstOrDefault();

            /*jpg图像文件名，实拍文件*/
            FileInfo boltPicture = directory.GetFiles("*bolt.jpg").FirstOrDefault();

            /*png图像文件, 伪彩色文件*/
            FileInfo pseudoPicture = directory.GetFiles("*pseudo.png").FirstOrDefault();

            // Keywords start with the folder name, then the TIFF name without its extension, then
            // each ring number as text. For a folder Scan001.fls holding Scan001.tiff and tags for
            // rings 100 and 101, this gives Scan001.fls, Scan001, 100, 101.
            List<string> keywords = new() { directory.Name };///关键字集合,用于搜索匹配
            if (tiffInfo != null)
                keywords.Add(tiffInfo.Name.Replace(tiffInfo.Extension, ""));
            if (tags != null && tags.Length > 0)
            {
                keywords.AddRange(tags.Select(tag => tag.RingNumber.ToString()));
            }

            /*范围标签文件(可选)*/
            RangingInfo[] rangingInfos = null;
            // Only the first .dist file is read; when there is none, rangingInfos stays null and
            // no message is shown.
            string rangingInfoFile = directory.GetFiles("*.dist").FirstOrDefault()?.FullName;
            try
            {
                if (rangingInfoFile != null)
                {
                    var json = File.ReadAllText(rangingInfoFile);
                    // The JSON is read as a list of RangingInfo, with the given date-time pattern
                    // passed to the helper, then copied into an array.
                    rangingInfos = YUI.WPF.YUtil.YJsonHelper.DeserializeToList<RangingInfo>(json, "yyyy-MM-dd HH:mm:ss")?.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Unlike a bad tag file, a bad .dist file is reported to the user in a message box
                // naming the file. Loading still goes on, with no ranging data.
                rangingInfos = null;
                YControls.YMessageBox.ShowWindow($"加载测线文件失败！\n{rangingInfoFile}\n{ex.Message}", true);
            }


            string tiffFileName = tiffInfo != null ? tiffInfo.Name.Replace(tiffInfo?.Extension, "") : null;
            // Every new entry starts as Undone. The path and name fields are null for each
            // optional file not found, and the name fields hold the file name without its
            // extension.
            ScanFileInfo scanFileInfo = new()
            {
                Name = directory.Name,
                Status = ScanFileInfo.ScanFileStatus.Undone,
                FullName = directory.FullName,
                TiffFile = tiffInfo?.FullName,
                TiffFileName = tiffFileName,
                JpgFile = boltPicture?.FullName,
                JpgFileName = boltPicture?.Name.Replace(boltPicture.Extension, ""),
                PngFile = pseudoPicture?.FullName,
                PngFileName = pseudoPicture?.Name.Replace(pseudoPicture.Extension, ""),
                Tags = tags,
                RangingInfos = rangingInfos,
                Keywords = keywords
            };
            return scanFileInfo;
        }

        /// <summary>
        /// Lists only the .jpg files directly in scan/pano, in whatever order the file system
        /// returns them.
        /// </summary>
        public List<FileInfo> LoadPanoImages()
        {
            return PanoImageDirectory.GetFiles("*.jpg", SearchOption.TopDirectoryOnly).ToList();
        }

        /// <summary>
        /// Static and returns at once on a null project, but it walks ScanFiles directly, so the
        /// project must have a non-null scan list. For each scan it deletes, when present, the
        /// default TIFF and depth image paths that ScanDirectoryInfo derives from the scan folder
        /// path.
        /// </summary>
        public static void ClearPreviewImage(ProjectDirectory projectDirectory)
        {
            if (projectDirectory == null) return;
            foreach (ScanDirectoryInfo scanDirectoryInfo in projectDirectory.ScanFiles)
            {
                // A failure is reported and the loop moves to the next scan, so one locked file
                // does not stop the others from being cleared.
                try
                {
                    string tiffFile = ScanDirectoryInfo.DefaultTiffFilePathName(scanDirectoryInfo.ScanFilePathName.FullName);
                    if (File.Exists(tiffFile)) File.Delete(tiffFile);

                    string depthImageFilePathName = ScanDirectoryInfo.DefaultDepthImageFilePathName(scanDirectoryInfo.ScanFilePathName.FullName);
                    if (File.Exists(depthImageFilePathName)) File.Delete(depthImageFilePathName);
                }
                catch (Exception exception)
                {
                    YControls.YMessageBox.ShowWindow($"清除预览文件失败！\n{exception.Message}", true);
                }
            }
        }
        /// <summary>
        /// 根据当前载体类型读取限界dxf文件，生成限界多段线
        /// </summary>
        /// <returns></returns>
        private PolyLine2D GetGuagePolyline()
        {
            // The carrier is mapped to a gauge outline DXF name. Other_Carrier and any unmapped
            // value return null at once, without looking for a file.
            string dxfFileName = "";
            switch (CarrierType)
            {
                case Carrier.Metro_A1_Carrier:
                    dxfFileName = "地铁A1车型设备限界.dxf";
                    break;
                case Carrier.Metro_A2_Carrier:
                    dxfFileName = "地铁A2车型设备限界.dxf";
                    break;
                case Carrier.Metro_B1_1500V_Carrier:
                    dxfFileName = "地铁B1车型DC1500V下部设备限界.dxf";
                    break;
                case Carrier.Metro_B1_750V_Car_Carrier:
                    dxfFileName = "地铁B1车型DC750V下部设备限界.dxf";
                    break;
                case Carrier.Metro_B2_Carrier:
                    dxfFileName = "地铁B2车型设备限界.dxf";
                    break;
                case Carrier.Railway_Mixed_Carrier_LowSpeed:
                    dxfFileName = "时速低于160站台建筑限界1.dxf";
                    break;
                case Carrier.Railway_Mixed_Carrier_HighSpeed:
                    dxfFileName = "时速高于160基本建筑限界3.dxf";
                    break;
                case Carrier.Passenger_Dedicated_Line:
                    dxfFileName = "客运专线铁路基本建筑限界4.dxf";
                    break;
                case Carrier.Suburban_Railway_A:
                    dxfFileName = "市域A型车设备限界.dxf";
                    break;
                case Carrier.Suburban_Railway_B:
                    dxfFileName = "市域B型车设备限界.dxf";
                    break;
                case Carrier.Suburban_Railway_C:
                    dxfFileName = "市域C型车设备限界.dxf";
                    break;
                case Carrier.Suburban_Railway_D:
                    dxfFileName = "市域D型车设备限界.dxf";
                    break;
                case Carrier.Other_Carrier:
                    return null;
                default:
                    return null;
            }
            // A missing gauge file shows a message and yields null instead of throwing, which
            // leaves GuagePolyline null.
            var guageFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplates", dxfFileName);
            if (!File.Exists(guageFile))
            {
                YControls.YMessageBox.ShowWindow($"在指定目录下不存在{dxfFileName}",true);
                return null;
            }

            // DxfHelper returns WPF points, which are converted one by one to MathNet Point2D and
            // joined into a polyline in the order read.
            List<Point> pointList = DxfHelper.LoadFromFile(guageFile).ToList();
            IEnumerable<Point2D> point2Ds = pointList.Select(point => new Point2D(point.X, point.Y));
            PolyLine2D poly = new(point2Ds);
            return poly;
        }


        /// <summary>
        /// 摄像机录制的视频
        /// </summary>
        /// <param name="cameraCode"></param>
        /// <returns></returns>
        public FileInfo GetVideoFileInfo(PerspectiveCameraCode cameraCode)
        {
            // Stays null for any camera code not listed. For listed codes the path under video is
            // returned whether or not the .avi exists; for example, Bottom gives video/bottom.avi.
            FileInfo fileInfo = null;
            switch (cameraCode)
            {
                case PerspectiveCameraCode.Forward:
                    fileInfo = new FileInfo(Path.Combine(VideoDirectory.FullName, "forward.avi"));
                    break;
                case PerspectiveCameraCode.Bottom:
                    fileInfo = new FileInfo(Path.Combine(VideoDirectory.FullName, "bottom.avi"));
                    break;
                case PerspectiveCameraCode.Left:
                    fileInfo = new FileInfo(Path.Combine(VideoDirectory.FullName, "left.avi"));
                    break;
                case PerspectiveCameraCode.Right:
                    fileInfo = new FileInfo(Path.Combine(VideoDirectory.FullName, "right.avi"));
                    break;
                case PerspectiveCameraCode.Top:
                    fileInfo = new FileInfo(Path.Combine(VideoDirectory.FullName, "top.avi"));
                    break;
                case PerspectiveCameraCode.FullView:
                    fileInfo = new FileInfo(Path.Combine(VideoDirectory.FullName, "fullview.avi"));
                    break;
            }
            return fileInfo;
        }

        /// <summary>
        /// 查找指定名称的子文件夹，不存在则创建。
        /// </summary>
        /// <returns></returns>
        private DirectoryInfo FindOrCreateDirectory(DirectoryInfo directoryInfo, string name)
        {
            // Matching lowercases each existing subfolder name before comparing it with name, so
            // an existing Scan or SCAN folder is reused rather than a second scan folder being
            // created. name must therefore be given in lowercase, as every caller here does.
            DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();
            DirectoryInfo dirInfo = directoryInfos.FirstOrDefault(d => d.Name.ToLower() == name) ?? directoryInfo.CreateSubdirectory(name);
            return dirInfo;
        }
        /// <summary>
        /// 由于存在车顶扫描和单线扫描，因此当非车顶扫描时，删掉left，middle和right文件夹.
        /// </summary>
        /// <returns></returns>
        private void DeleteTrackBaltScanDirectory()
        {
            // Deletion is recursive and runs from the constructor, so any scans under left, middle
            // or right are removed when the project opens with a scan object other than TrackBalt.
            // Exceptions from Directory.Delete are not caught here.
            var leftDir = Path.Combine(ScanDirectory.FullName, "left");
            if (Directory.Exists(leftDir))
            {
                Directory.Delete(leftDir, true);
            }

            var middleDir = Path.Combine(ScanDirectory.FullName, "middle");
            if (Directory.Exists(middleDir))
            {
                Directory.Delete(middleDir, true);
            }

            var rightDir = Path.Combine(ScanDirectory.FullName, "right");
            if (Directory.Exists(rightDir))
            {
                Directory.Delete(rightDir, true);
            }
        }

        /// <summary>
        /// 清除解算生成的文件
        /// 除扫描文件和视频文件外，其余的清空
        /// </summary>
        /// <returns></returns>
        public void ClearComputeResultFiles()
        {
            // Any result other than true cancels. The four clear steps run in the order slice,
            // image, report, cad, and each catches its own errors, so a failure in one still lets
            // the later ones run. The scan, video, sensor, feature and track folders are not
            // touched.
            var result = YControls.YMessageBox.ShowWindow("即将删除解算成果文件,是否继续？", "清除解算", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result != true) return;
            try
            {
                ClearSliceDirectory();
                ClearImageDirectory();
                ClearReportDirectory();
                ClearCadDirectory();
            }
            catch (Exception ex)
            {
                YControls.YMessageBox.ShowWindow($"删除解算成果文件失败！\n{ex.Message}", true);
            }
        }

        /// <summary>
        /// 清除Slice文件夹下生成的文件
        /// </summary>
        private void ClearSliceDirectory()
        {
            // Top-level files are removed first, then each subfolder with its contents. The first
            // failure stops the rest of this folder, shows a message and opens the folder in
            // Explorer so the user can see what is left.
            DirectoryInfo sliceDirectoryInfo = SliceDirectory;
            try
            {
                foreach (FileInfo sliceSubFileInfo in sliceDirectoryInfo.GetFiles())
                {
                    sliceSubFileInfo.Delete();
                }
                foreach (DirectoryInfo sliceSubDirectoryInfo in sliceDirectoryInfo.GetDirectories())
                {
                    sliceSubDirectoryInfo.Delete(true);

                }
            }
            catch (Exception e)
            {
                YControls.YMessageBox.ShowWindow($"清除slice文件出错！\n关闭程序后，重新打开项目，然后清除解算!\n{e.Message}", true);
                System.Diagnostics.Process.Start("explorer.exe", sliceDirectoryInfo.FullName);
            }

        }
        /// <summary>
        /// 清除Image文件夹下生成的文件
        /// </summary>
        private void ClearImageDirectory()
        {
            DirectoryInfo imageDirectoryInfo = ImageDirectory;
            try
            {
                foreach (FileInfo imageSubFileInfo in imageDirectoryInfo.GetFiles())
                {
                    imageSubFileInfo.Delete();
                }
                // The temp check is an exact, case-sensitive match on the folder name, so a folder
                // named Temp is deleted.
                foreach (DirectoryInfo imageSubDirectoryInfo in imageDirectoryInfo.GetDirectories())
                {
                    //为很多文件夹里可能还存在临时解算生成的图片文件
                    if (imageSubDirectoryInfo.Name.Equals("temp")) continue;
                    imageSubDirectoryInfo.Delete(true);
                }
            }
            catch (Exception e)
            {
                YControls.YMessageBox.ShowWindow($"清除image文件出错！\n关闭程序后，重新打开项目，然后清除解算!\n{e.Message}", true);
                System.Diagnostics.Process.Start("explorer.exe", imageDirectoryInfo.FullName);
            }

        }

        /// <summary>
        /// 清除CAD文件夹下生成的文件
        /// </summary>
        private void ClearCadDirectory()
        {
            // Works like the slice folder: files first, then subfolders recursively, with Explorer
            // opened at the first failure.
            DirectoryInfo cadDirectoryInfo = CadDirectory;
            try
            {
                foreach (FileInfo cadSubFileInfo in cadDirectoryInfo.GetFiles())
                {
                    cadSubFileInfo.Delete();
                }
                foreach (DirectoryInfo cadSubDirectoryInfo in cadDirectoryInfo.GetDirectories())
                {
                    cadSubDirectoryInfo.Delete(true);

                }
            }
            catch (Exception e)
            {
                YControls.YMessageBox.ShowWindow($"清除cad文件出错！\n关闭程序后，重新打开项目，然后清除解算!\n{e.Message}", true);
                System.Diagnostics.Process.Start("explorer.exe", cadDirectoryInfo.FullName);

            }
        }

        /// <summary>
        /// 清除Reports文件夹下生成的文件
        /// </summary>
        private void ClearReportDirectory()
        {
            // Runs before the CAD clear, so a failure here is reported and opens Explorer, but the
            // CAD folder is still cleared afterwards.
            DirectoryInfo reportDirectoryInfo = ReportsDirectory;
            try
            {
                foreach (FileInfo ReportSubFileInfo in reportDirectoryInfo.GetFiles())
                {
                    ReportSubFileInfo.Delete();
                }
                foreach (DirectoryInfo ReportSubDirectoryInfo in reportDirectoryInfo.GetDirectories())
                {
                    ReportSubDirectoryInfo.Delete(true);
                }
            }
            catch (Exception e)
            {
                YControls.YMessageBox.ShowWindow($"清除reports文件出错！\n关闭程序后，重新打开项目，然后清除解算!\n{e.Message}", true);
                System.Diagnostics.Process.Start("explorer.exe", reportDirectoryInfo.FullName);
            }
        }


        /// <summary>
        /// For project P1 this gives P1.talrodex directly in the base folder; the file is neither
        /// checked nor created.
        /// </summary>
        public string GetProjectFile(string project) => Path.Combine(BaseDirectory.FullName, project + ".talrodex");

        /// <summary>
        /// 获取扫描文件匹配的tag或rbd文件
        /// </summary>
        /// <param name="scanFilePathName"></param>
        /// <returns></returns>
        public static string FindMatchTag(string scanFilePathName)
        {
            // The tag file is looked for inside the scan folder itself: scan\Scan001.fls gives
            // scan\Scan001.fls\Scan001.tag. A path not ending in lowercase .fls keeps its full
            // name, so Scan001 or Scan001.FLS get .tag appended. The result is null when the file
            // does not exist.
            string tagFilePathName;
            DirectoryInfo directoryInfo = new DirectoryInfo(scanFilePathName);
            if (scanFilePathName.EndsWith(".fls"))
            {
                tagFilePathName = Path.Combine(scanFilePathName, directoryInfo.Name.Replace(".fls", ".tag"));
            }
            else
            {
                tagFilePathName = Path.Combine(scanFilePathName, directoryInfo.Name + ".tag");
            }
            return File.Exists(tagFilePathName) ? tagFilePathName : null;
        }

        /// <summary>
        /// 获取扫描文件匹配的rangingInfo或rbd文件
        /// </summary>
        /// <param name="scanFilePathName"></param>
        /// <returns></returns>
        public static string FindMatchRangeLable(string scanFilePathName)
        {
            // Uses the same naming rule as FindMatchTag with .dist, so it returns only a .dist
            // file named after the scan folder. LoadScanFileInfo instead takes the first .dist in
            // the folder, whatever its name.
            string rangingInfoPathName;
            DirectoryInfo directoryInfo = new(scanFilePathName);
            if (scanFilePathName.EndsWith(".fls"))
            {
                rangingInfoPathName = Path.Combine(scanFilePathName, directoryInfo.Name.Replace(".fls", ".dist"));
            }
            else
            {
                rangingInfoPathName = Path.Combine(scanFilePathName, directoryInfo.Name + ".dist");
            }
            return File.Exists(rangingInfoPathName) ? rangingInfoPathName : null;
        }

        public static string FindMatchLas(string scanFilePathName)
        {
            // The same rule again for the point cloud: scan\Scan001.fls gives
            // scan\Scan001.fls\Scan001.las, or null when that file is missing.
            string filePathName;
            DirectoryInfo directoryInfo = new(scanFilePathName);
            if (scanFilePathName.EndsWith(".fls"))
            {
                filePathName = Path.Combine(scanFilePathName, directoryInfo.Name.Replace(".fls", ".las"));
            }
            else
            {
                filePathName = Path.Combine(scanFilePathName, directoryInfo.Name + ".las");
            }
            return File.Exists(filePathName) ? filePathName : null;
        }


        public string GetSingleRingScanImage(int ringNumber)
        {
            // Ring numbers are zero-padded to four digits so names sort as text in ring order:
            // ring 12 gives 0012.bmp. Numbers of five or more digits are written in full, such as
            // 12345.bmp.
            return Path.Combine(ImageDirectory.FullName, $"{ringNumber:D4}.bmp");
        }
        public string GetMultiRingScanImage(int startRingNumber, int endRingNumber)
        {
            // Start 5 and end 120 give 0005-0120.png in the image folder.
            return Path.Combine(ImageDirectory.FullName, $"{startRingNumber:D4}-{endRingNumber:D4}.png");
        }

        public string GetTrackFile(DateTime time)
        {
            // The file goes in the sensor folder, not TrackDirectory, and is named by the time
            // down to the second in yyyyMMddHHmmss form, so two calls within the same second give
            // the same path.
            return Path.Combine(BaseDirectory.FullName, $"sensor/{time:yyyyMMddHHmmss}.trk");
        }

        /// <summary>
        /// 初始化扫描信息列表
        /// </summary>
        /// <param name="scannerType">扫描方式</param>
        /// <param name="scanObjectCode">扫描对象： 盾构机 或者 轨道车</param>
        /// <returns></returns>
        private List<ScanDirectoryInfo> InitialScanFiles(Scanner scannerType, ScanObjectCode scanObjectCode)
        {
            // Returns null, not an empty list, when the scan folder is missing or the scanner type
            // has no case below.
            if (ScanDirectory.Exists == false) { return null; }
            List<ScanDirectoryInfo> scanFiles = null;
            switch (scannerType)
            {
                case Scanner.AutoCorrect:
                case Scanner.NoCorrect:
                    // Auto-corrected and uncorrected scans use subfolders whose names contain
                    // _preview_, sorted by name.
                    scanFiles = ScanDirectory
                        .GetDirectories()
                        .Where(dir => dir.Name.Contains("_preview_"))
                        .OrderBy(f => f.Name)
                        .Select(f => new ScanDirectoryInfo(f))
                        .ToList();
                    break;
                case Scanner.HandCorrect:
                    // Hand-corrected track scans list .fls folders from middle, then left, then
                    // right, each sorted by name on its own. The groups are appended, not merged:
                    // with two middle and three left scans, index 2 is the first left scan, and
                    // navigation runs straight across the group boundary.
                    if (scanObjectCode == ScanObjectCode.TrackBalt)
                    {
                        var middles = MiddleScannerScanDirectory
                            .GetDirectories()
                            .OrderBy(f => f.Name)
                            .Where(f => f.Name.EndsWith(".fls"))
                            .Select(f => new ScanDirectoryInfo(f))
                            .ToList();
                        var lefts = LeftScannerScanDirectory
                            .GetDirectories()
                            .OrderBy(f => f.Name)
                            .Where(f => f.Name.EndsWith(".fls"))
                            .Select(f => new ScanDirectoryInfo(f))
                            .ToList();
                        var rights = RightScannerScanDirectory
                            .GetDirectories()
                            .OrderBy(f => f.Name)
                            .Where(f => f.Name.EndsWith(".fls"))
                            .Select(f => new ScanDirectoryInfo(f))
                            .ToList();
                        scanFiles = new List<ScanDirectoryInfo>();
                        scanFiles.AddRange(middles);
                        scanFiles.AddRange(lefts);
                        scanFiles.AddRange(rights);
                    }
                    else
                    {
                        // Other hand-corrected scans take the .fls folders directly under scan.
                        // The ending test is case-sensitive, so a folder ending in .FLS is
                        // skipped.
                        scanFiles = ScanDirectory
                            .GetDirectories()
                            .OrderBy(f => f.Name)
                            .Where(f => f.Name.EndsWith(".fls"))
                            .Select(f => new ScanDirectoryInfo(f))
                            .ToList();
                    }
                    break;
            }

            return scanFiles;
        }

        /// <summary>
        /// 获取第一个 ScanFileIndex
        /// </summary>
        /// <returns></returns>
        public int? GetFirstOrDefaultLoadScanFileIndex()
        {
            // The starting scan depends on mileage order: index 0 for ascending and the last index
            // for descending, so a list of five starts at 4 when descending. The result is null
            // for a null or empty list, or for a mileage order other than these two.
            int? index = null;
            if (ScanFiles == null || ScanFiles.Count == 0) return index;
            switch (ScanModeConvertToMileageOrder.ToMileageOrder(ScanOrder))
            {
                case MileageOrder.Asc:
                    index = 0;//升序,加载第1个扫描文件
                    break;
                case MileageOrder.Desc:
                    index = ScanFiles.Count - 1;//降序加载最后一个扫描文件
                    break;
            }
            return index;
        }

        /// <summary>
        /// 获取上一个扫描文件索引
        /// </summary>
        /// <returns></returns>
        public int? GetPrevScanFileIndex(int? currentIndex)
        {
            // Previous is one index back when ascending and one index forward when descending. At
            // the end of the range, or when the index is outside the list, the result is null; a
            // null currentIndex also yields null, because every comparison with it is false. With
            // five scans in descending order, current 2 gives 3 and current 4 gives null.
            int? index = null;
            if (ScanFiles == null || ScanFiles.Count == 0 || currentIndex < 0 || currentIndex >= ScanFiles.Count) return index;
            switch (ScanModeConvertToMileageOrder.ToMileageOrder(this.ScanOrder))
            {
                case MileageOrder.Asc:
                    if (currentIndex >= 1)
                        index = currentIndex - 1;
                    break;
                case MileageOrder.Desc:
                    if (currentIndex < ScanFiles.Count - 1)
                        index = currentIndex + 1;
                    break;

                default:
                    break;
            }
            return index;
        }

        /// <summary>
        /// 获取下一个扫描文件索引
        /// </summary>
        /// <returns></returns>
        public int? GetNextScanFileIndex(int? currentIndex)
        {
            // Mirrors GetPrevScanFileIndex: ascending moves forward and descending moves back.
            // With five scans ascending, current 4 gives null and current 1 gives 2.
            int? index = null;
            if (ScanFiles == null || ScanFiles.Count == 0 || currentIndex < 0 || currentIndex >= ScanFiles.Count) return index;
            switch (ScanModeConvertToMileageOrder.ToMileageOrder(this.ScanOrder))
            {
                case MileageOrder.Asc:

                    if (currentIndex < ScanFiles.Count - 1)
                        index = currentIndex + 1;
                    break;
                case MileageOrder.Desc:
                    if (currentIndex >= 1)
                        index = currentIndex - 1;
                    break;
                default:
                    break;
            }
            return index;
        }


        /// <summary>
        /// 返回解析后的单文件圆心正射影像全路径
        /// 取png文件,不包括_annotation和temp文件;没有时取文件名为环号的文件
        /// </summary>
        /// <returns></returns>
        public FileSystemInfo[] GetOrderdSingleOrthoImageFiles()
        {
            // The main rule keeps .png files whose base name contains neither _annotation nor
            // temp. The extension test is case-sensitive, so .PNG files are left out. When at
            // least one file matches, they are returned sorted by name whatever the ScanOrder.
            var dirInfo = ImageDirectory;
            var fileSystemInfos = dirInfo?.GetFileSystemInfos()
                .Where(f => !Path.GetFileNameWithoutExtension(f.Name).Contains("_annotation")
                && Path.GetExtension(f.Name).Equals(".png")
                && !Path.GetFileNameWithoutExtension(f.Name).Contains("temp")
                ).ToList();
            if (fileSystemInfos == null) return null;
            FileSystemInfo[] fileSystemInfo = null;
            if (fileSystemInfos.Any())
            {
                fileSystemInfo = fileSystemInfos.OrderBy(f => f.Name).ToArray();
            }
            else
            {
                //针对以前的单文件模式,只取文件名为环号的文件。
                fileSystemInfos = dirInfo?.GetFileSystemInfos().
                    Where(f => int.TryParse(Path.GetFileNameWithoutExtension(f.Name), out int ringNumber)).
                    ToList();
                // The fallback keeps every entry, file or folder, of any extension whose base name
                // parses as an integer, such as 0012.bmp. MileAscRingAsc and MileDescRingDesc sort
                // by name ascending and the two mixed orders descending; any other ScanOrder
                // leaves the result null. Sorting is by text, so unpadded names put 10 before 9.
                switch (this.ScanOrder)
                {
                    case ScanOrder.MileAscRingAsc:
                        fileSystemInfo = fileSystemInfos.OrderBy(f => f.Name).ToArray();
                        break;
                    case ScanOrder.MileAscRingDesc:
                        fileSystemInfo = fileSystemInfos.OrderByDescending(f => f.Name).ToArray();
                        break;
                    case ScanOrder.MileDescRingAsc:
                        fileSystemInfo = fileSystemInfos.OrderByDescending(f => f.Name).ToArray();
                        break;
                    case ScanOrder.MileDescRingDesc:
                        fileSystemInfo = fileSystemInfos.OrderBy(f => f.Name).ToArray();
                        break;
                }

            }
            return fileSystemInfo;
        }

        /// <summary>
        /// 返回解析后的单文件隧道中心线铅垂面正射影像全路径
        /// 取png文件,不包括_annotation和temp文件;没有时取文件名为环号的文件
        /// </summary>
        /// <returns></returns>
        public FileSystemInfo[] GetOrderdSingleTrackOrthoImageFiles()
        {
            // Applies the same selection and ordering as GetOrderdSingleOrthoImageFiles to the
            // track folder instead of the image folder.
            var dirInfo = TrackDirectory;
            var fileSystemInfos = dirInfo?.GetFileSystemInfos()
                .Where(f => !Path.GetFileNameWithoutExtension(f.Name).Contains("_annotation")
                && Path.GetExtension(f.Name).Equals(".png")
                && !Path.GetFileNameWithoutExtension(f.Name).Contains("temp")
                ).ToList();
            if (fileSystemInfos == null) return null;
            FileSystemInfo[] fileSystemInfo = null;
            if (fileSystemInfos.Any())
            {
                fileSystemInfo = fileSystemInfos.OrderBy(f => f.Name).ToArray();
            }
            else
            {
                //针对以前的单文件模式,只取文件名为环号的文件。
                fileSystemInfos = dirInfo?.GetFileSystemInfos().
                    Where(f => int.TryParse(Path.GetFileNameWithoutExtension(f.Name), out int ringNumber)).
                    ToList();
                switch (this.ScanOrder)
                {
                    case ScanOrder.MileAscRingAsc:
                        fileSystemInfo = fileSystemInfos.OrderBy(f => f.Name).ToArray();
                        break;
                    case ScanOrder.MileAscRingDesc:
                        fileSystemInfo = fileSystemInfos.OrderByDescending(f => f.Name).ToArray();
                        break;
                    case ScanOrder.MileDescRingAsc:
                        fileSystemInfo = fileSystemInfos.OrderByDescending(f => f.Name).ToArray();
                        break;
                    case ScanOrder.MileDescRingDesc:
                        fileSystemInfo = fileSystemInfos.OrderBy(f => f.Name).ToArray();
                        break;
                }

            }
            return fileSystemInfo;
        }



        /// <summary>
        /// 返回解析后的拼接正射影像(tiff),不包括_annotation和height影像
        /// 返回按起始里程排序后的列表
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<OrthoImageInfo> GetOrderedMergeOrthoImageFiles(string path = "")
        {
            // A null or empty path falls back to the image folder; a missing folder returns null
            // here, whereas the track variant throws.
            if (string.IsNullOrEmpty(path))
                path = ImageDirectory.FullName;
            if (!Directory.Exists(path)) return null;
            // Only names ending in lowercase .tiff are taken, from the top level only. Each is
            // wrapped in OrthoImageInfo. An entry is dropped when StartMileage equals
            // double.MinValue, when EndMileage is not greater than StartMileage, or when the name
            // contains _annotation or height. The rest are sorted by StartMileage, so a span from
            // 100 to 150 comes before one from 150 to 200.
            var files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                .Where(s => s.EndsWith(".tiff"))
                .Select(file => new OrthoImageInfo(file))
                .Where(info => info.StartMileage > double.MinValue
                    && info.EndMileage > info.StartMileage
                    && !info.FileName.Contains("_annotation")
                    && !info.FileName.Contains("height")).OrderBy(image => image.StartMileage).ToList();
            return files;
        }
        public List<OrthoImageInfo> GetOrderedTrackMergeOrthoImageFiles(string path = "")
        {
            if (string.IsNullOrEmpty(path))
                path = TrackDirectory.FullName;
            // Throws when the folder is missing, so callers must catch or check first, unlike the
            // image-folder variant, which returns null.
            if (!Directory.Exists(path)) throw new Exception($"不存在文件夹{path}");
            var files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                .Where(s => s.EndsWith(".tiff"))
                .Select(file => new OrthoImageInfo(file))
                .Where(info => info.StartMileage > double.MinValue
                    && info.EndMileage > info.StartMileage
                    && !info.FileName.Contains("_annotation")
                    && !info.FileName.Contains("height")).OrderBy(image => image.StartMileage).ToList();
            return files;
        }

        public string GetIntensityBigTiffFile()
        {
            // The top-level scan\Intensity.tiff is preferred over scan\all\Intensity.tiff; the
            // result is null when neither exists.
            string file = Path.Combine(ScanDirectory.FullName, "Intensity.tiff");
            if (File.Exists(file))
            {
                return file;
            }

            file = Path.Combine(ScanDirectory.FullName, "all\\Intensity.tiff");
            return File.Exists(file) ? file : null;
        }

        public string GetDepthBigTiffFile()
        {
            // Same lookup order for the depth mosaic: scan\Depth.tiff, then scan\all\Depth.tiff,
            // else null.
            string file = Path.Combine(ScanDirectory.FullName, "Depth.tiff");
            if (File.Exists(file))
            {
                return file;
            }
            string fileAll = Path.Combine(ScanDirectory.FullName, "all\\Depth.tiff");
            return File.Exists(fileAll) ? fileAll : null;
        }
        public string GetPseudoBigTiffFile()
        {
            // Same lookup order for the pseudo-colour mosaic: Pseudo.tiff, then all\Pseudo.tiff,
            // else null.
            string file = Path.Combine(ScanDirectory.FullName, "Pseudo.tiff");
            if (File.Exists(file))
            {
                return file;
            }
            string fileAll = Path.Combine(ScanDirectory.FullName, "all\\Pseudo.tiff");
            return File.Exists(fileAll) ? fileAll : null;
        }
    }
}
