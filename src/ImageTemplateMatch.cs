/*
 * Finds the places where a template image matches in a source image and returns them as boxes
 * [left, top, right, bottom, score]. TemplateMatch grays both images, scores every offset with
 * OpenCV's MatchTemplate and keeps those above a threshold. It passes them to
 * NonMaximumSuppression, which uses BoxIoU to drop boxes overlapping a better one. A preview with
 * the kept boxes can be written to disk.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrodex.Core
{
    /// <summary>
    /// 图像模板匹配算法
    /// </summary>
    public static class ImageTemplateMatch
    {
        /// <summary>
        /// 模板匹配：单模板！
        /// 注意：9月18日彩色图像灰度化后出现数据分布不均！！！！
        /// </summary>
        /// <param name="imageTemplate"></param>
        /// <param name="imageSource"></param>
        /// <param name="threshold"></param>
        /// <param name="iouThreshold"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static List<double[]> TemplateMatch(Mat imageTemplate, Mat imageSource, double threshold = 0.2, double iouThreshold = 0.1,
        TemplateMatchModes mode = TemplateMatchModes.CCoeffNormed, string previewImage = "") {
            // Every Mat registered with the tracker, gray copies and score map included, is
            // disposed when the method returns.
            using var resourcesTracker = new ResourcesTracker();
            if (imageTemplate.Type() != MatType.CV_8UC1) {
                // Converts into a new Mat, so the caller's template is left as it was.
                imageTemplate = resourcesTracker.T(imageTemplate.CvtColor(ColorConversionCodes.BGR2GRAY));//转灰度
            }
            // The clone keeps the source's colours for the preview, since imageSource may be
            // replaced by a gray copy below.
            var image = resourcesTracker.T(imageSource.Clone());
            if (imageSource.Type() != MatType.CV_8UC1) {
                imageSource = resourcesTracker.T(imageSource.CvtColor(ColorConversionCodes.BGR2GRAY));//转灰度
            }
            var imageTemplateWidth = imageTemplate.Width;
            var imageTemplateHeight = imageTemplate.Height;

            var result = resourcesTracker.NewMat();
            Cv2.MatchTemplate(imageSource, imageTemplate, result, mode);
            var res = new List<double[]>();
            for (int y = 0; y < result.Height; y++) {
                for (int x = 0; x < result.Width; x++) {
                    // The score map has one entry per template offset, (source − template + 1) in
                    // each direction; each entry above threshold becomes a template-sized box, so
                    // one match yields many overlapping boxes.
                    if (result.At<float>(y, x) > threshold) {
                        res.Add(new double[] { x, y, x + imageTemplateWidth, y + imageTemplateHeight, result.At<float>(y, x) });
                    }
                }
            }
            res = NonMaximumSuppression(res, iouThreshold);
            //绘制
            if (previewImage != "") {
                for (int i = 0; i < res.Count; i++) {
                    double top = res[i][1];
                    double left = res[i][0];
                    double width = res[i][2] - res[i][0];
                    double height = res[i][3] - res[i][1];
                    var rec = new Rect((int)left, (int)top, (int)width, (int)height);
                    Cv2.Rectangle(image, rec, Scalar.Black, 3);
                    // Boxes are outlined in black on the colour clone with the score to two
                    // decimals at the top-left; the file is written only when a path is given.
                    Cv2.PutText(image, res[i][4].ToString("f2"), new Point(left, top), HersheyFonts.HersheyPlain, 5, Scalar.Red, 5);
                }
                Cv2.ImWrite(previewImage, image);
            }

            return res;
        }
        /// <summary>
        /// 边界框面积(Bounding Box Area)
        /// </summary>
        /// <param name="box"></param>
        /// <returns></returns>
        private static double BoxArea(double[] box) {
            return (box[2] - box[0]) * (box[3] - box[1]);
        }
        /// <summary>
        /// 边界框重叠比率(Intersection over Union)
        /// </summary>
        /// <param name="boxes1"></param>
        /// <param name="boxes2"></param>
        /// <returns></returns>
        private static double BoxIoU(double[] boxes1, double[] boxes2) {
            var area1 = BoxArea(boxes1);
            var area2 = BoxArea(boxes2);
            double xOverlap = Math.Max(0, Math.Min(boxes1[2], boxes2[2]) - Math.Max(boxes1[0], boxes2[0]));
            double yOverlap = Math.Max(0, Math.Min(boxes1[3], boxes2[3]) - Math.Max(boxes1[1], boxes2[1]));
            var intersection = xOverlap * yOverlap;
            // E.g. [0,0,10,10] and [5,0,15,10] overlap 5 × 10 = 50 over a union of 100 + 100 − 50
            // = 150, giving 0.33, above the default 0.1.
            return intersection / (area1 + area2 - intersection);
        }

        /// <summary>
        /// 非极大值抑制
        /// </summary>
        /// <param name="boxes"></param>
        /// <param name="iouThreshold"></param>
        /// <returns></returns>
        public static List<double[]> NonMaximumSuppression(List<double[]> boxes, double iouThreshold = 0.1) {
            var res = new List<double[]>();
            // Sorting builds a new list, so the caller's list is not reordered; results come out
            // by descending score.
            boxes = boxes.OrderByDescending(x => x[4]).ToList();
            for (int i = 0; i < boxes.Count;) {
                var item = boxes[i];
                if (item == null) {
                    i++;
                    continue;
                }
                res.Add(item);
                boxes[i] = null;
                // The kept box is nulled first, so its own IoU is NaN and skipped; every remaining
                // box overlapping it above iouThreshold is nulled and never kept, so identical
                // boxes leave only one.
                var ious = boxes.Select(bbox => bbox is null ? double.NaN : BoxIoU(item, bbox)).ToList();
                for (int j = 0; j < ious.Count; j++) {
                    if (double.IsNaN(ious[j])) {
                        continue;
                    }
                    if (ious[j] > iouThreshold) {
                        boxes[j] = null;
                    }
                }
                i++;
            }
            return res;
        }
    }
}
