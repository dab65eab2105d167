using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Talrodex.Core
{
    /// <summary>
    /// Resamples one cross-section of scanner intensities so each output sample covers an equal
    /// share of the profile, not an equal scan angle.
    /// </summary>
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
            var t_ScanAngle = new double[scanPointCount];

            // Profile length divided by the resolution, truncated. A 20 m profile at 0.005 gives
            // 4000 samples, and it must give at least 2 for the normalisation below.
            var t_InterpolatePointCount = (int)(profileLine.Length / interpolateDistance);

            var t_IntegralAngle = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(t_InterpolatePointCount, 0);

            var t_UniformProjectionAngle = new double[t_InterpolatePointCount];

            // Builds the cumulative angle seen from the scanner between consecutive profile
            // points. Element 0 stays 0.
            for (int i = 1; i < t_InterpolatePointCount; i++)
            {
                var t_PointB = profileLine.GetPointAtLengthFromStart(i * interpolateDistance);
                var t_PointA = profileLine.GetPointAtLengthFromStart((i - 1) * interpolateDistance);

                var lineLength = t_PointB.DistanceTo(t_PointA);
                var AOLength = scannerCenterPoint2D.DistanceTo(t_PointA);
                var BOLength = scannerCenterPoint2D.DistanceTo(t_PointB);
                // Law of cosines for the angle at the scanner between points A and B. Rounding can
                // push the ratio just past 1, so it is capped at 1, where Acos gives 0, not NaN.
                var rad = Math.Acos(Math.Min(1, (AOLength * AOLength + BOLength * BOLength - lineLength * lineLength) / (2 * AOLength * BOLength)));

                t_IntegralAngle[i] = t_IntegralAngle[i - 1] + rad;
            }

            // Scales the cumulative angle to the range 0 to 1, so the last entry is exactly 1.
            var t_UniformIntegralAngle = t_IntegralAngle / t_IntegralAngle[t_InterpolatePointCount - 1];

            for (int i = 0; i < t_InterpolatePointCount; i++)
            {
                // An even spacing over 0 to 1 along the profile. The 1e-9 offset lifts every value
                // slightly, so even the first one is not exactly zero.
                t_UniformProjectionAngle[i] = i * 1.0 / (t_InterpolatePointCount - 1) + 1e-9;
            }

            for (int i = 0; i < scanPointCount; i++)
            {
                // Assumes the scan points cover the whole profile in equal angular steps. Point i
                // sits at the fraction i/scanPointCount of the total angle.
                var radRange = i * 1.0 / scanPointCount;

                for (int j = 0; j < t_InterpolatePointCount - 1; j++)
                {
                    var angle1 = t_UniformIntegralAngle[j];
                    var angle2 = t_UniformIntegralAngle[j + 1];

                    // Finds the profile segment whose cumulative-angle range holds this scan
                    // fraction, and interpolates linearly within it, so scan points sharing a
                    // segment get distinct, rising positions.
                    if (radRange >= angle1 && radRange < angle2)
                    {
                        var ang = (j + (radRange - angle1) / (angle2 - angle1)) / (t_InterpolatePointCount - 1);
                        // If no segment matches, the entry stays 0.
                        t_ScanAngle[i] = ang;
                        break;
                    }
                }
            }

            InterpolatePointCount = t_InterpolatePointCount;
            UniformProjectionAngle = t_UniformProjectionAngle;
            UniformScanAngle = t_ScanAngle;
        }

        /// <summary>
        /// Returns an array sized to the projection grid. A null input, or one whose length differs
        /// from the scan count, gives all zeros.
        /// </summary>
        public double[] Apply(double[] srcIntensity)
        {
            var t_TargetIntensity = new double[UniformProjectionAngle.Length];

            if (srcIntensity == null || srcIntensity.Length != UniformScanAngle.Length)
            {
                return t_TargetIntensity;
            }

            // InterpolateSorted expects the x values in ascending order. UniformScanAngle is
            // non-decreasing by construction.
            var t_Spline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(UniformScanAngle, srcIntensity);

            for (int i = 0; i < t_TargetIntensity.Length; i++)
            {
                // LinearSpline extrapolates outside the range of the scan angles, using the end
                // segments.
                t_TargetIntensity[i] = t_Spline.Interpolate(UniformProjectionAngle[i]);
            }

            return t_TargetIntensity;
        }
    }
}
