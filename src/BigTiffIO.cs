/*
 * Builds large uncompressed TIFF mosaics with LibTiff.Net by placing source images side by side,
 * and reads rectangles or single pixels back out of such files. Each mosaic method opens its
 * sources and sizes the output header from them. For every row it then reads that row from each
 * source, copies it into one row buffer at that source's column offset, and writes the buffer as
 * one strip. The 3- and 4-band methods first save non-TIFF inputs as temporary TIFFs through
 * System.Drawing and delete them in their finally blocks. The GeoTIFF tags registered by the
 * static constructor are filled by AddGeoTagInfoToTiff before any pixels are written. The readers
 * reopen the file on every call and only accept 8-bit images that are not LZW or PackBits
 * compressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using BitMiracle.LibTiff.Classic;
using System.Drawing.Imaging;
using System.IO;
using OpenCvSharp;

namespace Talrodex.Core
{
    public static class BigTiffIO
    {
        /// <summary>
        /// Holds whatever extender was installed before this class's own, as returned by
        /// SetTagExtender. The lambda reads it each time it runs, which is after SetTagExtender has
        /// returned and the field has been assigned.
        /// </summary>
        private static readonly Tiff.TiffExtendProc parentExtender;

        // LibTiff knows the two GeoTIFF tags only once they are registered, so every Tiff opened
        // from here on gets them, and the extender they replace still runs after them.
        static BigTiffIO()
        {
            parentExtender = Tiff.SetTagExtender(tiff =>
            {
                // Both tags are declared as variable-length DOUBLE arrays with passCount set to
                // true. For that reason every SetField call on them must pass the element count
                // before the array, as AddGeoTagInfoToTiff does with 3 and 6.
                tiff.MergeFieldInfo(new[]
                {
                    new TiffFieldInfo(TiffTag.GEOTIFF_MODELPIXELSCALETAG, TiffFieldInfo.Variable, TiffFieldInfo.Variable, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelPixelScaleTag"),
                    new TiffFieldInfo(TiffTag.GEOTIFF_MODELTIEPOINTTAG, TiffFieldInfo.Variable, TiffFieldInfo.Variable, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelTiepointTag"),
                }, 2);
                parentExtender?.Invoke(tiff);
            });
        }

        public static void AddGeoTagInfoToTiff(Tiff bigTiff)
        {
            bigTiff.SetField(TiffTag.COPYRIGHT, "TALRODEX SOFTWARE SAMPLE SPATIAL");
            // The counts 3 and 6 match the array lengths. The tags were merged with passCount, so
            // LibTiff reads the count from this argument.
            bigTiff.SetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG, 3, new double[] { 1.0d, 1.0d, 0d });
            bigTiff.SetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG, 6, new double[] { 0, 0, 0, 0, 0, 0 });
        }

        #region 合成大影像2022.01
        /// <summary>
        /// 列合成，8位灰度图
        /// </summary>
        /// <param name="originalImagePathList"></param>
        /// <param name="bigTiffOutputPath"></param>
        /// <returns></returns>
        public static bool BigTiffMosaicFor1Band8Bit(List<string> originalImagePathList, string bigTiffOutputPath)
        {
            // Created before the try so that the finally block can close whichever sources were
            // opened. Slots whose Open was never reached stay null, and the ?. skips them.
            Tiff[] subTif = new Tiff[originalImagePathList.Count];
            try
            {
                using (Tiff bigTiff = Tiff.Open(bigTiffOutputPath, "w"))
                {
                    int imageHeight = 0;
                    int[] widthList = new int[originalImagePathList.Count];

                    // An empty list returns false, and the finally block then has nothing to
                    // close.
                    if (originalImagePathList.Count == 0)
                    {
                        return false;
                    }
                    // Widths come from every source, but the height comes only from the first.
                    // Every source is then read for imageHeight rows, so all of them are expected
                    // to be at least that tall. CheckImageHeightIsSame produces such a list.
                    for (int i = 0; i < originalImagePathList.Count; i++)
                    {
                        subTif[i] = Tiff.Open(originalImagePathList[i], "r");
                        widthList[i] = subTif[i].GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                        if (i == 0)
                        {
                            imageHeight = subTif[i].GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                        }
                    }

                    // The mosaic width is the sum of the source widths. For example, widths of
                    // 1000, 800 and 1200 give 3000.
                    bigTiff.SetField(TiffTag.IMAGEWIDTH, widthList.Sum());
                    bigTiff.SetField(TiffTag.IMAGELENGTH, imageHeight);

                    bigTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);//BlackIsZero =1   
                    bigTiff.SetField(TiffTag.XRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.YRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    bigTiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    // One row per strip makes each WriteScanline call its own strip. Rows are
                    // written in increasing j, which is the order uncompressed strip writing
                    // expects.
                    bigTiff.SetField(TiffTag.ROWSPERSTRIP, 1);
                    bigTiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    bigTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    AddGeoTagInfoToTiff(bigTiff);

                    // One byte per pixel for the full mosaic row. The buffer is reused for every
                    // row and fully overwritten each time, because the source widths add up to its
                    // length.
                    byte[] bigTiffByte = new byte[widthList.Sum()];
                    for (int j = 0; j < imageHeight; j++)
                    {
                        for (int iImg = 0; iImg < originalImagePathList.Count; iImg++)
                        {
                            byte[] oneRowByte = new byte[widthList[iImg]];
                            subTif[iImg].ReadScanline(oneRowByte, j);
                            // The destination offset is the sum of the widths before this source.
                            // With widths 1000, 800 and 1200, the third source lands at byte 1800.
                            // This sum is recomputed for every source in every row.
                            System.Buffer.BlockCopy(oneRowByte, 0, bigTiffByte, widthList.Take(iImg).Sum(), widthList[iImg]);
                        }
                        bigTiff.WriteScanline(bigTiffByte, j);
                    }
                    // WriteDirectory finishes the image's directory entry before Close. The using
                    // block disposes the same handle again afterwards.
                    bigTiff.WriteDirectory();
                    bigTiff.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening, reading or writing is printed and turned into false.
                // The finally block still closes the sources.
                Console.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                // The source handles are closed whether or not the mosaic was written.
                foreach (Tiff tif in subTif)
                {
                    tif?.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// 列合成，16位灰度图
        /// </summary>
        /// <param name="originalImagePathList"></param>
        /// <param name="bigTiffOutputPath"></param>
        /// <returns></returns>
        public static bool BigTiffMosaicFor1Band16Bit(List<string> originalImagePathList, string bigTiffOutputPath)
        {
            Tiff[] subTif = new Tiff[originalImagePathList.Count];
            try
            {
                using (Tiff bigTiff = Tiff.Open(bigTiffOutputPath, "w"))
                {
                    int width = 0;
                    int height = 0;
                    if (originalImagePathList.Count == 0)
                    {
                        return false;
                    }
                    // Width and height are taken from the first source alone. Every other source
                    // is read with this same width and height, so all of them must match it.
                    using (var oneTiff = Tiff.Open(originalImagePathList[0], "r"))
                    {
                        width = oneTiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                        height = oneTiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    }

                    // For example, four sources 512 pixels wide give a mosaic 2048 pixels wide.
                    bigTiff.SetField(TiffTag.IMAGEWIDTH, originalImagePathList.Count * width);
                    bigTiff.SetField(TiffTag.IMAGELENGTH, height);

                    bigTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);//BlackIsZero =1    
                    bigTiff.SetField(TiffTag.XRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.YRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                    bigTiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    bigTiff.SetField(TiffTag.ROWSPERSTRIP, 1);
                    bigTiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    bigTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    AddGeoTagInfoToTiff(bigTiff);

                    for (int i = 0; i < originalImagePathList.Count; i++)
                    {
                        subTif[i] = Tiff.Open(originalImagePathList[i], "r");
                    }

                    // read 
                    byte[] bigTiffByte = new byte[width * originalImagePathList.Count * 2];
                    // Two bytes per 16-bit sample. This single row buffer is reused for every
                    // source and every row, since ReadScanline overwrites it before each copy.
                    byte[] oneRowByte = new byte[width * 2];
                    for (int j = 0; j < height; j++)
                    {
                        for (int iImg = 0; iImg < originalImagePathList.Count; iImg++)
                        {
                            subTif[iImg].ReadScanline(oneRowByte, j);
                            // Offsets are in bytes, so source iImg starts at iImg * width * 2.
                            // With width 512, source 2 starts at byte 2048.
                            System.Buffer.BlockCopy(oneRowByte, 0, bigTiffByte, iImg * width * 2, width * 2);
                        }
                        bigTiff.WriteScanline(bigTiffByte, j);
                    }
                    bigTiff.WriteDirectory();
                    bigTiff.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                // The source handles are closed whether or not the mosaic was written.
                foreach (Tiff tif in subTif)
                {
                    tif?.Close();
                }
            }
            return true;
        }
        /// <summary>
        /// 判断List中各影像高度是否相同，不相同则添加白色空白进行调整
        /// </summary>
        /// <param name="imageFiles"></param>
        /// <returns></returns>
        public static string[] CheckImageHeightIsSame(List<string> imageFiles)
        {
            // Pads every image shorter than the tallest one to the tallest height, centring it
            // vertically between white bands, and saves the result as a new TIFF. The returned
            // array keeps the input order. It holds the new path for padded images and the
            // original path for those already at full height. An empty list makes heights.Max()
            // throw.
            string[] correctPhotos = new string[imageFiles.Count];
            int[] heights = new int[imageFiles.Count];
            for (int i = 0; i < imageFiles.Count; i++)
            {
                // Each file is decoded once just to read its height, and decoded again below only
                // if it needs padding.
                using (Bitmap bitmap = new Bitmap(imageFiles[i]))
                {
                    heights[i] = bitmap.Height;
                }
            }
            int maxHeight = heights.Max();
            for (int i = 0; i < imageFiles.Count; i++)
            {
                if (heights[i] != maxHeight)
                {
                    using (Bitmap originBitmapImage = new Bitmap(imageFiles[i]))
                    {
                        // Same width and pixel format as the source, so only the height changes.
                        // Graphics cannot draw on an indexed format, such as an 8-bit gray image, so
                        // such an image is padded as 24-bit RGB.
                        var pixelFormat = (originBitmapImage.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format24bppRgb : originBitmapImage.PixelFormat;
                        using (Bitmap newImage = new Bitmap(originBitmapImage.Width, maxHeight, pixelFormat))
                        {
                            // Copying the source resolution makes DrawImage at a point draw the
                            // source at its pixel size. With a different resolution, the drawn
                            // image would be scaled.
                            newImage.SetResolution(originBitmapImage.HorizontalResolution, originBitmapImage.VerticalResolution);
                            using (Graphics gr = Graphics.FromImage(newImage))
                            {
                                using SolidBrush brushWhite = new SolidBrush(Color.White);
                                // Any odd leftover goes to the bottom band. A 875-pixel image
                                // padded to 1000 gets 62 rows on top and 63 below, and is drawn
                                // starting at y 62.
                                int margin_Height = (maxHeight - originBitmapImage.Height) / 2;
                                Rectangle rectangleTop = new Rectangle(0, 0, originBitmapImage.Width, margin_Height);
                                gr.FillRectangle(brushWhite, rectangleTop);
                                Rectangle rectangleBottom = new Rectangle(0, originBitmapImage.Height + margin_Height, originBitmapImage.Width, maxHeight - originBitmapImage.Height - margin_Height);
                                gr.FillRectangle(brushWhite, rectangleBottom);
                                gr.DrawImage(originBitmapImage, 0, margin_Height);
                            }
                            // ChangeExtension replaces the last extension, so a file named a.png
                            // becomes a.height.tiff in the same folder.
                            string newFilePath = System.IO.Path.ChangeExtension(imageFiles[i], ".height.tiff");
                            newImage.Save(newFilePath, System.Drawing.Imaging.ImageFormat.Tiff);
                            correctPhotos[i] = newFilePath;
                        }
                    }
                }
                else
                {
                    correctPhotos[i] = imageFiles[i];
                }
            }
            return correctPhotos;
        }
        /// <summary>
        /// 列合成，4Band8Bit影像 且转灰度
        /// </summary>
        /// <param name="originalImagePathList"></param>
        /// <param name="bigTiffOutputPath"></param>
        /// <returns></returns>
        public static bool BigTiffMosaicFor4Band8BitTo1Band8Bit(List<string> originalImagePathList, string bigTiffOutputPath, int nullWidth = 100)
        {
            // This check happens before anything is converted or opened, so an empty list creates
            // no files.
            if (originalImagePathList.Count == 0)
            {
                return false;
            }
            // Tells the finally block whether any converted copies exist to delete.
            bool hasTemporaryFiles = false;
            string[] correctPhotos = new string[originalImagePathList.Count];
            for (int i = 0; i < originalImagePathList.Count; i++)
            {
                // The extension comparison is exact and case-sensitive. Anything other than .tif
                // or .tiff, including .TIF, is re-saved as a TIFF through GDI+.
                if (System.IO.Path.GetExtension(originalImagePathList[i]) != ".tif" &&
                   System.IO.Path.GetExtension(originalImagePathList[i]) != ".tiff")
                {
                    // ChangeExtension adds the dot itself, so a.png becomes a.tmp.tiff next to the
                    // input.
                    string outputPath = System.IO.Path.ChangeExtension(originalImagePathList[i], "tmp.tiff");
                    using Bitmap bitmap = new Bitmap(originalImagePathList[i]);
                    bitmap.Save(outputPath, System.Drawing.Imaging.ImageFormat.Tiff);
                    correctPhotos[i] = outputPath;
                    hasTemporaryFiles = true;
                }
                else
                {
                    correctPhotos[i] = originalImagePathList[i];
                }
            }

            // This method has no catch. An exception propagates to the caller after the finally
            // block has closed the sources and deleted the temporary files.
            Tiff[] subTif = new Tiff[originalImagePathList.Count];
            try
            {
                using (Tiff bigTiff = Tiff.Open(bigTiffOutputPath, "w"))
                {
                    int imageHeight = 0;
                    // Only the first source supplies the height. The later sources are read for
                    // the same number of rows.
                    using (var oneTiff = Tiff.Open(correctPhotos[0], "r"))
                    {
                        imageHeight = oneTiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    }

                    int[] widthList = new int[originalImagePathList.Count];
                    for (int i = 0; i < originalImagePathList.Count; i++)
                    {
                        subTif[i] = Tiff.Open(correctPhotos[i], "r");
                        widthList[i] = subTif[i].GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    }
                    // Every seam between two neighbouring sources loses nullWidth columns from
                    // each side. Three sources 1000 wide with nullWidth 100 give 3000 - 2 * 100 *
                    // 2 = 2600 columns. A single source keeps its full width.
                    bigTiff.SetField(TiffTag.IMAGEWIDTH, widthList.Sum() - (originalImagePathList.Count - 1) * nullWidth * 2);
                    bigTiff.SetField(TiffTag.IMAGELENGTH, imageHeight);

                    bigTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);//4Band =5(OPENCV ARGB --> RGBA)
                    bigTiff.SetField(TiffTag.XRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.YRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    bigTiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);//4Band = 4
                    bigTiff.SetField(TiffTag.ROWSPERSTRIP, 1);
                    bigTiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    bigTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    AddGeoTagInfoToTiff(bigTiff);

                    // One byte per output pixel. The buffer is reused for each row, and together
                    // the trimmed pieces cover it exactly.
                    byte[] oneRowByte = new byte[widthList.Sum() - (originalImagePathList.Count - 1) * nullWidth * 2];

                    for (int j = 0; j < imageHeight; j++)
                    {
                        for (int iImg = 0; iImg < originalImagePathList.Count; iImg++)
                        {
                            // The layout is re-read for every source on every row. Only 32 or 8
                            // bits per pixel fill the scanline. Any other depth leaves the freshly
                            // zeroed array, so that source contributes zero bytes to the row.
                            int channelCount = subTif[iImg].GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                            int bitsPerSample = subTif[iImg].GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                            int bitsPerPixel = channelCount * bitsPerSample;
                            byte[] oneScanline = new byte[widthList[iImg]];
                            if (bitsPerPixel == 32)
                            {
                                byte[] oneScanline4 = new byte[widthList[iImg] * 4];
                                subTif[iImg].ReadScanline(oneScanline4, j);
                                // Four bytes per pixel are reduced to one gray byte per pixel, so
                                // the result has widthList[iImg] bytes, the same as the 8-bit
                                // path.
                                oneScanline = Convert32BitScanlineTo8BitScanline(oneScanline4);
                            }
                            if (bitsPerPixel == 8)
                            {
                                subTif[iImg].ReadScanline(oneScanline, j);
                            }
                            // The first image keeps its left edge and loses its right nullWidth
                            // columns, unless it is the only image. Width 1000 keeps columns 0..899 at
                            // offset 0.
                            if (iImg == 0)
                            {
                                oneScanline = oneScanline.Take(oneScanline.Length - (originalImagePathList.Count > 1 ? nullWidth : 0)).ToArray();
                                System.Buffer.BlockCopy(oneScanline, 0, oneRowByte, 0, oneScanline.Length);
                            }
                            else if (iImg == originalImagePathList.Count - 1)
                            {
                                // The last image drops its left nullWidth columns and keeps its
                                // right edge.
                                oneScanline = oneScanline.Skip(nullWidth).ToArray();
                                // The offset is the widths before this image, minus the columns
                                // trimmed from all earlier seams, plus this image's own left trim.
                                // For three sources 1000 wide with nullWidth 100, the last one
                                // starts at 2000 - 400 + 100 = 1700 and fills columns 1700 to
                                // 2599.
                                System.Buffer.BlockCopy(oneScanline, 0, oneRowByte, widthList.Take(iImg).Sum() - iImg * nullWidth * 2 + nullWidth, oneScanline.Length);
                            }
                            else
                            {
                                // A middle image drops nullWidth columns from both sides. Width
                                // 1000 keeps columns 100 to 899.
                                oneScanline = oneScanline.Take(oneScanline.Length - nullWidth).Skip(nullWidth).ToArray();
                                // The same offset rule applies. The middle image of three sources
                                // 1000 wide lands at 1000 - 200 + 100 = 900 and fills columns 900
                                // to 1699, directly after the first image's 900 columns.
                                System.Buffer.BlockCopy(oneScanline, 0, oneRowByte, widthList.Take(iImg).Sum() - iImg * nullWidth * 2 + nullWidth, oneScanline.Length);
                            }
                        }
                        bigTiff.WriteScanline(oneRowByte, j);
                    }
                    bigTiff.WriteDirectory();
                    bigTiff.Close();
                }
            }
            finally
            {
                // The source handles are closed, and then the temporary TIFFs removed, whether
                // or not the mosaic was written.
                for (int i = 0; i < originalImagePathList.Count; i++)
                {
                    subTif[i]?.Close();
                }
                if (hasTemporaryFiles)
                {
                    for (int i = 0; i < correctPhotos.Length; i++)
                    {
                        // Only paths that differ from the inputs were created here, so the
                        // caller's own TIFF files are never deleted.
                        if (correctPhotos[i] != originalImagePathList[i])
                            File.Delete(correctPhotos[i]);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 列合成，3Band8Bit影像 且转灰度
        /// </summary>
        /// <param name="originalImagePathList"></param>
        /// <param name="bigTiffOutputPath"></param>
        /// <returns></returns>
        public static bool BigTiffMosaicFor3Band8BitTo1Band8Bit(List<string> originalImagePathList, string bigTiffOutputPath)
        {
            // Same flow as the 4-band method, without seam trimming. Each source is reduced to one
            // byte per pixel and placed at a fixed offset of iImg * width.
            if (originalImagePathList.Count == 0)
            {
                return false;
            }
            bool hasTemporaryFiles = false;
            string[] correctPhotos = new string[originalImagePathList.Count];
            for (int i = 0; i < originalImagePathList.Count; i++)
            {
                if (System.IO.Path.GetExtension(originalImagePathList[i]) != ".tif" &&
                   System.IO.Path.GetExtension(originalImagePathList[i]) != ".tiff")
                {
                    string outputPath = System.IO.Path.ChangeExtension(originalImagePathList[i], "tmp.tiff");
                    using Bitmap bitmap = new Bitmap(originalImagePathList[i]);
                    bitmap.Save(outputPath, System.Drawing.Imaging.ImageFormat.Tiff);
                    correctPhotos[i] = outputPath;
                    hasTemporaryFiles = true;
                }
                else
                {
                    correctPhotos[i] = originalImagePathList[i];
                }
            }

            // As in the 4-band method, there is no catch here. Failures reach the caller after the
            // sources are closed and the temporary files are removed.
            Tiff[] subTif = new Tiff[originalImagePathList.Count];
            try
            {
                using (Tiff bigTiff = Tiff.Open(bigTiffOutputPath, "w"))
                {
                    int imageHeight = 0;
                    int width = 0;
                    // The first source's width and height are applied to every source. Each source
                    // is read as width pixels of three bytes for imageHeight rows.
                    using (var oneTiff = Tiff.Open(correctPhotos[0], "r"))
                    {
                        width = oneTiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                        imageHeight = oneTiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    }

                    for (int i = 0; i < originalImagePathList.Count; i++)
                    {
                        subTif[i] = Tiff.Open(correctPhotos[i], "r");
                    }
                    // For example, five sources 640 wide give a 3200-byte gray row.
                    int widthAll = width * originalImagePathList.Count;
                    bigTiff.SetField(TiffTag.IMAGEWIDTH, widthAll);
                    bigTiff.SetField(TiffTag.IMAGELENGTH, imageHeight);

                    bigTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);//4Band =5(OPENCV ARGB --> RGBA)
                    bigTiff.SetField(TiffTag.XRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.YRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    bigTiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);//4Band = 4
                    bigTiff.SetField(TiffTag.ROWSPERSTRIP, 1);
                    bigTiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    bigTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    AddGeoTagInfoToTiff(bigTiff);
                    byte[] oneRowByte = new byte[widthAll];
                    for (int j = 0; j < imageHeight; j++)
                    {
                        for (int iImg = 0; iImg < originalImagePathList.Count; iImg++)
                        {
                            byte[] oneScanline = new byte[width];
                            byte[] oneScanline24 = new byte[width * 3];
                            // Reads three bytes per pixel without checking the source's samples
                            // per pixel, then keeps one byte of each three.
                            subTif[iImg].ReadScanline(oneScanline24, j);
                            oneScanline = Convert24BitScanlineTo8BitScanline(oneScanline24);
                            // Source iImg occupies bytes iImg * width up to (iImg + 1) * width - 1
                            // of the row.
                            System.Buffer.BlockCopy(oneScanline, 0, oneRowByte, iImg * width, oneScanline.Length);
                        }
                        bigTiff.WriteScanline(oneRowByte, j);
                    }
                    bigTiff.WriteDirectory();
                    bigTiff.Close();
                }
            }
            finally
            {
                // The source handles are closed, and then the temporary TIFFs removed, whether
                // or not the mosaic was written.
                for (int i = 0; i < originalImagePathList.Count; i++)
                {
                    subTif[i]?.Close();
                }
                if (hasTemporaryFiles)
                {
                    for (int i = 0; i < correctPhotos.Length; i++)
                    {
                        if (correctPhotos[i] != originalImagePathList[i])
                            File.Delete(correctPhotos[i]);
                    }
                }
            }
            return true;
        }

        /// <summary>
        ///  将图像转换为无压缩Tiff图像
        /// </summary>
        /// <param name="inputFile"></param>
        /// <returns></returns>
        public static String TransformImageToNoCompressionTiff(String inputFile)
        {
            // Returns the path of an uncompressed TIFF with the same pixels. An uncompressed TIFF
            // input is returned as it is. A compressed TIFF is copied row by row. Any other format
            // is first saved as a TIFF through GDI+ to a temporary file.
            string tempFile = "";
            // EndsWith here is case-sensitive, so a .TIF input takes the Bitmap conversion path.
            if (inputFile.EndsWith(".tiff") || inputFile.EndsWith(".tif"))
            {
                if (!IsTiffCompressed(inputFile))
                {
                    return inputFile;
                }
                // tempFile stays equal to the input for TIFFs. It does not end in .tmp, so the
                // deletes below never remove the caller's file.
                tempFile = inputFile;
            }
            else
            {
                // For example, a.png becomes a.png.tmp, which holds TIFF data despite its name.
                tempFile = inputFile + ".tmp";
                using (Bitmap bitmap = new Bitmap(inputFile))
                {
                    bitmap.Save(tempFile, System.Drawing.Imaging.ImageFormat.Tiff);
                }
            }

            //optFile defined
            String outputFile = inputFile + ".nocompression.tiff";
            // An existing output is returned without being checked or rewritten. Only the GDI+
            // temporary file is cleaned up.
            if (File.Exists(outputFile))
            {
                if (tempFile.EndsWith(".tmp"))
                {
                    File.Delete(tempFile);
                }
                return outputFile;
            }
            //write Tiff
            using (Tiff outputTif = Tiff.Open(outputFile, "w"))
            {
                using (Tiff inputTif = Tiff.Open(tempFile, "r"))
                {
                    int imageWidth = inputTif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    int imageHeight = inputTif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    int bitsPerSample = inputTif.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                    int samplesPerPixel = inputTif.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                    int photometric = inputTif.GetField(TiffTag.PHOTOMETRIC)[0].ToInt();
                    outputTif.SetField(TiffTag.IMAGEWIDTH, imageWidth);
                    outputTif.SetField(TiffTag.IMAGELENGTH, imageHeight);
                    // Width, height, depth, samples and photometric come from the source.
                    // Resolution, strip size, compression and the GeoTIFF tags are replaced with
                    // this class's fixed values.
                    outputTif.SetField(TiffTag.PHOTOMETRIC, photometric);
                    outputTif.SetField(TiffTag.XRESOLUTION, 96);
                    outputTif.SetField(TiffTag.YRESOLUTION, 96);
                    outputTif.SetField(TiffTag.BITSPERSAMPLE, bitsPerSample);
                    outputTif.SetField(TiffTag.SAMPLESPERPIXEL, samplesPerPixel);
                    outputTif.SetField(TiffTag.ROWSPERSTRIP, 1);
                    outputTif.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    outputTif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    AddGeoTagInfoToTiff(outputTif);
                    // A palette image's colour map must be copied, or the indexed samples lose
                    // their meaning.
                    if (photometric == (int)Photometric.PALETTE)
                    {
                        FieldValue[] raster = inputTif.GetField(TiffTag.COLORMAP);
                        outputTif.SetField(TiffTag.COLORMAP, new object[] { raster[0].ToUShortArray(),raster[1].ToUShortArray(),raster[2].ToUShortArray() });
                    }
                    for (int j = 0; j < imageHeight; j++)
                    {
                        byte[] image8Byte = new byte[imageWidth * bitsPerSample];
                        // ReadScanline decodes row j through the source's codec, and WriteScanline
                        // stores it unencoded because the output is set to Compression.NONE. The
                        // rows must be written in increasing j.
                        inputTif.ReadScanline(image8Byte, j);
                        outputTif.WriteScanline(image8Byte, j);
                    }
                    outputTif.WriteDirectory();
                    outputTif.Close();
                }
            }
            // Runs only after the using blocks have closed both files, so the temporary file is no
            // longer open when it is deleted.
            if (tempFile.EndsWith(".tmp"))
            {
                File.Delete(tempFile);
            }
            return outputFile;
        }

        /// <summary>
        /// 列合成，3Band8Bit影像优化版（已知图像通道为3，无使用BitsPerPixel无压缩版本）
        /// </summary>
        /// <param name="originalImagePath"></param>
        /// <returns></returns>
        public static bool BigTiffMosaicFor3Band8Bit(List<string> originalImagePathList, string bigTiffOutputPath)
        {
            // Same temporary-file flow as the gray mosaics, but the three interleaved 8-bit
            // samples are copied unchanged into an RGB output.
            if (originalImagePathList.Count == 0)
            {
                return false;
            }
            bool hasTemporaryFiles = false;
            string[] correctPhotos = new string[originalImagePathList.Count];
            for (int i = 0; i < originalImagePathList.Count; i++)
            {
                if (System.IO.Path.GetExtension(originalImagePathList[i]) != ".tif" &&
                   System.IO.Path.GetExtension(originalImagePathList[i]) != ".tiff")
                {
                    string outputPath = System.IO.Path.ChangeExtension(originalImagePathList[i], "tmp.tiff");
                    using Bitmap bitmap = new Bitmap(originalImagePathList[i]);
                    bitmap.Save(outputPath, System.Drawing.Imaging.ImageFormat.Tiff);
                    correctPhotos[i] = outputPath;
                    hasTemporaryFiles = true;
                }
                else
                {
                    correctPhotos[i] = originalImagePathList[i];
                }
            }

            Tiff[] subTif = new Tiff[originalImagePathList.Count];
            try
            {
                using (Tiff bigTiff = Tiff.Open(bigTiffOutputPath, "w"))
                {
                    int imageHeight = 0;
                    int width = 0;
                    // All sources are assumed to have the first source's width and height and
                    // three 8-bit samples per pixel. None of them is checked.
                    using (var oneTiff = Tiff.Open(correctPhotos[0], "r"))
                    {
                        width = oneTiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                        imageHeight = oneTiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    }

                    for (int i = 0; i < originalImagePathList.Count; i++)
                    {
                        subTif[i] = Tiff.Open(correctPhotos[i], "r");
                    }
                    int widthAll = width * originalImagePathList.Count;

                    bigTiff.SetField(TiffTag.IMAGEWIDTH, widthAll);
                    bigTiff.SetField(TiffTag.IMAGELENGTH, imageHeight);

                    bigTiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);//4Band =5(OPENCV ARGB --> RGBA)
                    bigTiff.SetField(TiffTag.XRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.YRESOLUTION, 96);
                    bigTiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    bigTiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);//4Band = 4
                    bigTiff.SetField(TiffTag.ROWSPERSTRIP, 1);
                    bigTiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
                    bigTiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    AddGeoTagInfoToTiff(bigTiff);
                    // Three bytes per pixel. For example, four sources 500 wide give a 6000-byte
                    // row.
                    byte[] oneRowByte = new byte[widthAll * 3];
                    for (int j = 0; j < imageHeight; j++)
                    {
                        for (int iImg = 0; iImg < originalImagePathList.Count; iImg++)
                        {
                            byte[] oneScanline = new byte[width * 3];
                            subTif[iImg].ReadScanline(oneScanline, j);
                            // Source iImg starts at byte iImg * width * 3. With width 500, source
                            // 2 starts at byte 3000.
                            System.Buffer.BlockCopy(oneScanline, 0, oneRowByte, iImg * width * 3, oneScanline.Length);
                        }
                        bigTiff.WriteScanline(oneRowByte, j);
                    }
                    bigTiff.WriteDirectory();
                    bigTiff.Close();
                }
            }
            finally
            {
                // The source handles are closed, and then the temporary TIFFs removed, whether
                // or not the mosaic was written.
                for (int i = 0; i < originalImagePathList.Count; i++)
                {
                    subTif[i]?.Close();
                }
                if (hasTemporaryFiles)
                {
                    for (int i = 0; i < correctPhotos.Length; i++)
                    {
                        if (correctPhotos[i] != originalImagePathList[i])
                            File.Delete(correctPhotos[i]);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Takes four bytes per pixel and returns one. A zero fourth byte gives 255. Unequal first
        /// three bytes give 0. Otherwise the shared value is kept. So (10,10,10,255) gives 10,
        /// (10,20,10,255) gives 0, and (x,x,x,0) gives 255.
        /// </summary>
        private static byte[] Convert32BitScanlineTo8BitScanline(byte[] scanline)
        {
            byte[] newScanline = new byte[scanline.Length / 4];
            for (int i = 0; i < newScanline.Length; i++)
            {
                if (scanline[i * 4 + 3] == 0)
                {
                    newScanline[i] = 255;
                }
                else if (scanline[i * 4] != scanline[i * 4 + 1] || scanline[i * 4 + 2] != scanline[i * 4 + 1] || scanline[i * 4 + 2] != scanline[i * 4])
                {
                    newScanline[i] = 0;
                }
                else
                {
                    newScanline[i] = scanline[i * 4];
                }
            }
            return newScanline;
        }

        /// <summary>
        /// Keeps only the first of each three bytes. (200,50,30) becomes 200, and the other two
        /// samples are discarded.
        /// </summary>
        private static byte[] Convert24BitScanlineTo8BitScanline(byte[] scanline)
        {
            byte[] newScanline = new byte[scanline.Length / 3];
            for (int i = 0; i < newScanline.Length; i++)
            {
                newScanline[i] = scanline[i * 3];
            }
            return newScanline;
        }

        #endregion
        #region 读取大影像
        /// <summary>
        /// Wraps the rectangle returned by ReadByteArrayFrom1Band8BitBigTiff in a single-channel
        /// 8-bit Mat with height rows and width columns.
        /// </summary>
        public static Mat ReadMatFrom1Band8BitBigTiff(string bigTiffPath, int x0, int y0, int x1, int y1)
        {
            byte[,] byteArray = ReadByteArrayFrom1Band8BitBigTiff(bigTiffPath, x0, y0, x1, y1);
            return Mat.FromArray(byteArray);
        }
        /// <summary>
        /// Copies columns x0 to x1 - 1 of rows y0 to y1 - 1 into an array indexed [row, column].
        /// For example, x0 10, x1 20, y0 5, y1 8 gives a 3 by 10 array. Equal bounds give an empty
        /// array. Whole scanlines are decoded even for narrow rectangles.
        /// </summary>
        public static byte[,] ReadByteArrayFrom1Band8BitBigTiff(string bigTiffPath, int x0, int y0, int x1, int y1)
        {
            //光追数据为：CompressionScheme=Uncompressed / Deflate / PackBits;SampleFormat=UnsignedInteger / SignedInteger / IEEE floating point;SampleMinimumValue=0;SampleMaximumValue=0xFF;SampleSignificantBits=8;SamplesPerPixel=1
            using (Tiff img = Tiff.Open(bigTiffPath, "r"))
            {
                int imageWidth = img.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                bool isCompression = false; //判断是否压缩
                int bitsPerSample = img.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                int samplesPerPixel = img.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                Compression compression = (Compression)img.GetField(TiffTag.COMPRESSION)[0].ToInt();
                // Only LZW and PackBits count as compressed. Any other compression value passes
                // this check.
                if (compression == Compression.LZW || compression == Compression.PACKBITS) { isCompression = true; } //LZW或PackBits压缩      
                // A file whose layout does not match leaves the using block, so its handle is
                // closed before the exception at the end is thrown.
                if (samplesPerPixel == 1 && bitsPerSample == 8 && !isCompression)
                {
                    int width = x1 - x0;
                    int height = y1 - y0;
                    byte[,] byteArray = new byte[height, width];
                    // One full-width row buffer is reused for every row of the rectangle.
                    byte[] oneScanline = new byte[imageWidth];
                    for (int j = y0; j < y1; j++)
                    {
                        img.ReadScanline(oneScanline, j);
                        for (int i = x0; i < x1; i++)
                        {
                            byteArray[j - y0, i - x0] = oneScanline[i];
                        }
                    }
                    return byteArray;
                }
            }
            throw new Exception("不支持该影像");
        }
        /// <summary>
        /// Decodes the whole of row y and returns column x. The file is reopened on every call, so
        /// reading many pixels this way repeats the open and header parsing each time.
        /// </summary>
        public static byte ReadByteFrom1Band8BitBigTiff(string bigTiffPath, int x, int y)
        {
            //光追数据为：CompressionScheme=Uncompressed / Deflate / PackBits;SampleFormat=UnsignedInteger / SignedInteger / IEEE floating point;SampleMinimumValue=0;SampleMaximumValue=0xFF;SampleSignificantBits=8;SamplesPerPixel=1
            using (Tiff img = Tiff.Open(bigTiffPath, "r"))
            {
                int imageWidth = img.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                bool isCompression = false; //判断是否压缩
                int bitsPerSample = img.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                int samplesPerPixel = img.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                Compression compression = (Compression)img.GetField(TiffTag.COMPRESSION)[0].ToInt();
                if (compression == Compression.LZW || compression == Compression.PACKBITS) { isCompression = true; } //LZW或PackBits压缩      
                if (samplesPerPixel == 1 && bitsPerSample == 8 && !isCompression)
                {
                    byte[] oneScanline = new byte[imageWidth];
                    img.ReadScanline(oneScanline, y);
                    return oneScanline[x];
                }
            }
            throw new Exception("不支持该影像");
        }

        /// <summary>
        /// Any compression value other than NONE returns true. This check is broader than the
        /// readers' own, which only reject LZW and PackBits.
        /// </summary>
        public static bool IsTiffCompressed(string bigTiffPath)
        {
            using (Tiff img = Tiff.Open(bigTiffPath, "r"))
            {
                Compression compression = (Compression)img.GetField(TiffTag.COMPRESSION)[0].ToInt();
                if (compression == Compression.NONE)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits the interleaved three-sample rows into three planes, then merges them in reverse
        /// sample order. The Mat's first channel is sample 2 and its last is sample 0, so a TIFF
        /// stored in RGB order comes out in OpenCV's B, G, R order.
        /// </summary>
        public static Mat ReadMatFrom3Band8BitBigTiff(string bigTiffPath, int x0, int y0, int x1, int y1)
        {
            //光追数据为：CompressionScheme=Uncompressed / Deflate / PackBits;SampleFormat=UnsignedInteger / SignedInteger / IEEE floating point;SampleMinimumValue=0;SampleMaximumValue=0xFF;SampleSignificantBits=8;SamplesPerPixel=1
            using (Tiff img = Tiff.Open(bigTiffPath, "r"))
            {
                int imageWidth = img.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                bool isCompression = false; //判断是否压缩
                int bitsPerSample = img.GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                int samplesPerPixel = img.GetField(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                Compression compression = (Compression)img.GetField(TiffTag.COMPRESSION)[0].ToInt();
                if (compression == Compression.LZW || compression == Compression.PACKBITS) { isCompression = true; } //LZW或PackBits压缩      
                if (samplesPerPixel == 3 && bitsPerSample == 8 && !isCompression)
                {
                    int width = x1 - x0;
                    int height = y1 - y0;
                    byte[,] byteArrayB = new byte[height, width];
                    byte[,] byteArrayG = new byte[height, width];
                    byte[,] byteArrayR = new byte[height, width];
                    // Holds one full interleaved row, three bytes per pixel, reused for every row
                    // in the rectangle.
                    byte[] oneScanline = new byte[imageWidth * 3];
                    for (int j = y0; j < y1; j++)
                    {
                        img.ReadScanline(oneScanline, j);
                        for (int i = x0; i < x1; i++)
                        {
                            // Sample 0 goes into byteArrayB, sample 1 into byteArrayG, and sample
                            // 2 into byteArrayR.
                            byteArrayB[j - y0, i - x0] = oneScanline[i * 3];
                            byteArrayG[j - y0, i - x0] = oneScanline[i * 3 + 1];
                            byteArrayR[j - y0, i - x0] = oneScanline[i * 3 + 2];
                        }
                    }
                    Mat B = Mat.FromArray(byteArrayB);
                    Mat G = Mat.FromArray(byteArrayG);
                    Mat R = Mat.FromArray(byteArrayR);
                    // The target Mat is given the planes' element type and three channels, one per
                    // plane passed to Merge.
                    Mat data = new Mat(new int[] { height, width, samplesPerPixel }, R.Type());
                    Cv2.Merge(new Mat[] { R, G, B }, data);
                    return data;
                }
            }
            throw new Exception("不支持该影像");
        }
        #endregion
    }
}
