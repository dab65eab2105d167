/*
 * Fits a polynomial robustly with RANSAC and groups ring-template matches found in scan images
 * into ring gaps. RansacPolynomialFit draws random minimal samples and fits each with MathNet's
 * Fit.Polynomial. It counts each sample's inliers through Inliers, then refits on the best inlier
 * set; the loop can stop early at an adaptive bound on the number of draws. ExtractRingGapColIndex
 * maps each match centre to a uniform column through the scan order, sorts all columns and
 * averages each cluster that has enough matches.
 */
using MathNet.Numerics;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Talrodex.Core
{
    /// <summary>
    /// 螺栓孔识别分环与RANSAC多项式拟合
    /// </summary>
    public static class AutoDetectBolt
    {
        /// <summary>
        /// RANSAC多项式拟合：随机抽取minSampleCount个点拟合，保留内点最多的模型，再用其内点重新拟合
        /// </summary>
        /// <param name="fitY">每个x处的拟合值</param>
        /// <param name="model">多项式系数，从常数项开始</param>
        /// <returns>最终模型的内点比例（0到1）</returns>
        public static double RansacPolynomialFit(double[] x, double[] y, out double[] fitY, out double[] model, int polynomialDegree, int minSampleCount, double errorThreshold, int maxIterations, double probability)
        {
            var random = new Random();
            int[] bestInliers = new int[0];
            double neededIterations = double.PositiveInfinity;
            for (int iteration = 0; iteration < maxIterations && iteration < neededIterations; iteration++)
            {
                // Ordering every index by a random key and taking the first minSampleCount gives a
                // sample without repeats; with fewer points than that, every point is taken.
                int[] sample = Enumerable.Range(0, x.Length).OrderBy(i => random.Next()).Take(minSampleCount).ToArray();
                double[] candidate = Fit.Polynomial(sample.Select(i => x[i]).ToArray(), sample.Select(i => y[i]).ToArray(), polynomialDegree);
                int[] inliers = Inliers(x, y, candidate, errorThreshold);
                if (inliers.Length > bestInliers.Length)
                {
                    bestInliers = inliers;
                    // Draws needed for an all-inlier sample with the given probability, at the best
                    // inlier share so far. A share so small that 1 - allInlier rounds to 1 gives no
                    // usable bound, and the draws go on to maxIterations.
                    double allInlier = Math.Pow((double)inliers.Length / x.Length, minSampleCount);
                    double logOutlier = Math.Log(1 - allInlier);
                    // E.g. 80 inliers of 100, minSampleCount 3 and probability 0.99: allInlier is
                    // 0.512, log(0.488) ≈ -0.717 and log(0.01) ≈ -4.605, so about 6.4 draws are
                    // needed and the loop ends after iteration 6; when every point is an inlier
                    // the bound is 0 and the loop stops at once.
                    neededIterations = allInlier >= 1 ? 0 : logOutlier < 0 ? Math.Log(1 - probability) / logOutlier : double.PositiveInfinity;
                }
            }
            model = Fit.Polynomial(bestInliers.Select(i => x[i]).ToArray(), bestInliers.Select(i => y[i]).ToArray(), polynomialDegree);
            // model is an out parameter, which a lambda cannot capture, so this local carries it
            // into the Select.
            double[] coefficients = model;
            fitY = x.Select(v => Polynomial.Evaluate(v, coefficients)).ToArray();
            // The share is recounted against the refitted model, so it can differ from the share
            // that chose the best sample.
            return (double)Inliers(x, y, model, errorThreshold).Length / x.Length;
        }

        private static int[] Inliers(double[] x, double[] y, double[] model, double errorThreshold)
        {
            return Enumerable.Range(0, x.Length).Where(i => Math.Abs(Polynomial.Evaluate(x[i], model) - y[i]) <= errorThreshold).ToArray();
        }

        /// <summary>
        /// 在各扫描的螺栓图像中匹配环模板，返回每条环缝（至少minBoltCount个匹配）的均匀列值，升序
        /// </summary>
        /// <param name="minRow">搜索的起始行</param>
        /// <param name="maxRow">搜索的结束行，不大于minRow时搜索所有行</param>
        public static List<int> ExtractRingGapColIndex(ProjectDirectory projectDirectory, int minRow, int maxRow, int minBoltCount, double threshold)
        {
            var gaps = new List<int>();
            using var template = Cv2.ImRead(projectDirectory.RingTemplateFile.FullName, ImreadModes.Grayscale);
            var mileageOrder = projectDirectory.ScanOrder.ToMileageOrder();
            var cols = new List<int>();
            for (int fileIndex = 0; fileIndex < projectDirectory.ScanFiles.Count; fileIndex++)
            {
                // Scans without this image are skipped, but fileIndex still counts them, so the
                // index passed on stays the scan's position in ScanFiles.
                string boltImage = ScanDirectoryInfo.DefaultDepthImageFilePathName(projectDirectory.ScanFiles[fileIndex].ScanFilePathName.FullName);
                if (!File.Exists(boltImage))
                {
                    continue;
                }
                using var image = Cv2.ImRead(boltImage, ImreadModes.Grayscale);
                // RowRange keeps rows minRow up to maxRow - 1, capped at the image height;
                // cropping rows leaves column positions unchanged, so match centres need no
                // offset.
                using var rows = maxRow > minRow ? image.RowRange(minRow, Math.Min(maxRow, image.Rows)) : image.Clone();
                foreach (var box in ImageTemplateMatch.TemplateMatch(template, rows, threshold))
                {
                    int centre = (int)Math.Round((box[0] + box[2]) / 2);
                    cols.Add(Tag.CalculateUniformColIndex(mileageOrder, centre, fileIndex));
                }
            }
            cols.Sort();
            // Matches less than a template width apart belong to one ring gap.
            var gap = new List<int>();
            for (int i = 0; i <= cols.Count; i++)
            {
                // E.g. template width 30 and columns 100, 110, 125, 160: 110 and 125 join, 160 is
                // 35 past 125 and starts a new cluster; with minBoltCount 2 the first averages
                // 111.67, giving 112, and the lone 160 is dropped.
                if (i == cols.Count || (gap.Count > 0 && cols[i] - gap[gap.Count - 1] >= template.Width))
                {
                    if (gap.Count >= minBoltCount)
                    {
                        gaps.Add((int)Math.Round(gap.Average()));
                    }
                    gap.Clear();
                }
                if (i < cols.Count)
                {
                    gap.Add(cols[i]);
                }
            }
            return gaps;
        }
    }
}
