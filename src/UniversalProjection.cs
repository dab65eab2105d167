/*
 * Resamples intensities taken at equal angular steps around a scanner onto equal distance steps
 * along a profile polyline. The constructor builds the tables once: it walks the polyline in
 * Resolution steps, accumulates the angle each step subtends at the scanner centre, and inverts
 * that to give each scan index a fraction of the profile length. Apply then interpolates a scan of
 * ScanPointCount values from those fractions onto evenly spaced ones.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Talrodex.Core
{
    public class UniversalProjection
    {
        public MathNet.Spatial.Euclidean.PolyLine2D ProfileLine { get; private set; }
        public MathNet.Spatial.Euclidean.Point2D ScannerCenterPoint2D { get; private set; }
        public int ScanPointCount { get; private set; }
        public double ScanRadInterval { get; private set; }
        public int InterpolatePointCount { get; private set; }
        public double Resolution { get; private set; }
        /// <summary>
        /// Each instance keeps its own tables, built for its own profile and resolution.
        /// </summary>
        public double[] UniformProjectionAngle { get; private set; }
        public double[] UniformScanAngle { get; private set; }
        /// <summary>
        /// Resolution doubles as the arc-length step, and both tables are built here and never
        /// rebuilt.
        /// </summary>
        public UniversalProjection(MathNet.Spatial.Euclidean.PolyLine2D profileLine, int scanPointCount, double scanRadInterval, MathNet.Spatial.Euclidean.Point2D scannerCenterPoint2D, double resolution)
        {
            ProfileLine = profileLine;
            ScanPointCount = scanPointCount;
            ScanRadInterval = scanRadInterval;
            ScannerCenterPoint2D = scannerCenterPoint2D;
            Resolution = resolution;

            InitialProjectionParameter(profileLine, scanPointCount, scannerCenterPoint2D, resolution);
        }

        private void InitialProjectionParameter(MathNet.Spatial.Euclidean.PolyLine2D profileLine, int scanPointCount, MathNet.Spatial.Euclidean.Point2D scannerCenterPoint2D, double interpolateDistance)
        {
            var scanAngle = new double[scanPointCount];

            // The count is truncated: a 5 m profile at 0.5 gives 10 samples, from 0 to 4.5 m. The
            // last cumulative angle is the divisor below, so at least two samples are needed.
            var interpolatePointCount = (int)(profileLine.Length / interpolateDistance);

            var integralAngle = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(interpolatePointCount, 0);

            var uniformProjectionAngle = new double[interpolatePointCount];

            for (int i = 1; i < interpolatePointCount; i++)
            {
                var pointB = profileLine.GetPointAtLengthFromStart(i * interpolateDistance);
                var pointA = profileLine.GetPointAtLengthFromStart((i - 1) * interpolateDistance);

                var lineLength = pointB.DistanceTo(pointA);
                var AOLength = scannerCenterPoint2D.DistanceTo(pointA);
                var BOLength = scannerCenterPoint2D.DistanceTo(pointB);
                // Law of cosines for the angle at the scanner between points A and B. Rounding can
                // push the ratio just past 1, so it is capped at 1, where Acos gives 0, not NaN.
                var rad = Math.Acos(Math.Min(1, (AOLength * AOLength + BOLength * BOLength - lineLength * lineLength) / (2 * AOLength * BOLength)));

                integralAngle[i] = integralAngle[i - 1] + rad;
            }

            // Dividing by the total angle maps the cumulative angles onto 0 to 1, so they can be
            // compared directly with scan fractions.
            var uniformIntegralAngle = integralAngle / integralAngle[interpolatePointCount - 1];

            for (int i = 0; i < interpolatePointCount; i++)
            {
                // Target positions are evenly spaced fractions of the sampled length, from 0 to 1,
                // each raised by 1e-9.
                uniformProjectionAngle[i] = i * 1.0 / (interpolatePointCount - 1) + 1e-9;
            }

            for (int i = 0; i < scanPointCount; i++)
            {
                // Scan point i sits at fraction i / scanPointCount of the sweep, so the last point
                // falls just below 1.
                var radRange = i * 1.0 / scanPointCount;

                for (int j = 0; j < interpolatePointCount - 1; j++)
                {
                    var angle1 = uniformIntegralAngle[j];
                    var angle2 = uniformIntegralAngle[j + 1];

                    // Finds the profile segment whose cumulative-angle range holds this scan
                    // fraction, and interpolates linearly within it, so scan points sharing a
                    // segment get distinct, rising positions.
                    if (radRange >= angle1 && radRange < angle2)
                    {
                        // For example, normalized angles 0, 0.25 and 1 over three samples put a
                        // scan fraction of 0.5 in segment 1, giving (1 + 0.25 / 0.75) / 2 ≈ 0.667
                        // of the length.
                        var ang = (j + (radRange - angle1) / (angle2 - angle1)) / (interpolatePointCount - 1);
                        // If no segment matches, the entry stays 0.
                        scanAngle[i] = ang;
                        break;
                    }
                }
            }

            InterpolatePointCount = interpolatePointCount;
            UniformProjectionAngle = uniformProjectionAngle;
            UniformScanAngle = scanAngle;
        }

        public double[] Apply(double[] srcIntensity)
        {
            var targetIntensity = new double[UniformProjectionAngle.Length];

            // A missing or wrongly sized scan yields all zeros of the target length instead of an
            // exception.
            if (srcIntensity == null || srcIntensity.Length != UniformScanAngle.Length)
            {
                return targetIntensity;
            }

            // The spline maps profile fraction to intensity, and InterpolateSorted treats
            // UniformScanAngle as already ascending.
            var spline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(UniformScanAngle, srcIntensity);

            for (int i = 0; i < targetIntensity.Length; i++)
            {
                targetIntensity[i] = spline.Interpolate(UniformProjectionAngle[i]);
            }

            return targetIntensity;
        }
    }
}
