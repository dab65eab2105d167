/*
 * Exercises PointCloudProcess on matrices whose rows are points: x, y and often z, then extra
 * columns such as intensity or a row id that the tests use to see which rows survived. The helpers
 * Rows, Rotation2D and Tunnel build inputs, and every random source is seeded so each run sees the
 * same data. The facts cover clipping, denoising, sampling, normals, neighbour queries, CSV
 * output, rigid transforms, percentiles and 2D and 3D ICP.
 */
using System;
using System.IO;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Xunit;
using Matrix = MathNet.Numerics.LinearAlgebra.Double.Matrix;

namespace Talrodex.Core.Tests
{
    public class PointCloudTests
    {
        private static Matrix Rows(params double[][] rows) => DenseMatrix.OfRowArrays(rows);

        /// <summary>
        /// Builds the counter-clockwise rotation matrix for an angle given in degrees.
        /// </summary>
        private static Matrix Rotation2D(double degrees)
        {
            double a = degrees * Math.PI / 180;
            return Rows(new[] { Math.Cos(a), -Math.Sin(a) }, new[] { Math.Sin(a), Math.Cos(a) });
        }

        /// <summary>
        /// A tunnel outline: an arch of radius 2.7 over a flat floor at y = -1.5.
        /// </summary>
        private static Matrix Tunnel(int count)
        {
            // The fixed seed keeps the third column the same between runs.
            var random = new Random(5);
            return DenseMatrix.OfRowArrays(Enumerable.Range(0, count).Select(i =>
            {
                double t = i * 1.0 / count;
                if (t < 0.25)
                    return new[] { -2.2 + 4.4 * t / 0.25, -1.5, random.NextDouble() };
                // The first quarter of the points is a floor from x = -2.2 to 2.2; the rest sweeps
                // from -0.59 to pi + 0.59 radians, and 2.7 * sin(-0.59) is about -1.5 and 2.7 *
                // cos(0.59) about 2.24, so the arch ends close to the floor's ends.
                double angle = -0.59 + (Math.PI + 1.18) * (t - 0.25) / 0.75;
                return new[] { 2.7 * Math.Cos(angle), 2.7 * Math.Sin(angle), random.NextDouble() };
            }));
        }

        [Fact]
        public void ClipDenoiseAndDownSampleKeepTheRightRows()
        {
            var points = Rows(new[] { 0, 0, 0, 7.0 }, new[] { 6, 0, 0, 8.0 }, new[] { 1, 1, 1, 9.0 }, new[] { -7, 0, 0, 1.0 });
            // With default bounds only the rows at the origin and at (1, 1, 1) stay, marked 7 and
            // 9; the rows at x = 6 and x = -7 are dropped.
            Assert.Equal(new[] { 7.0, 9 }, PointCloudProcess.Clip(points).Column(3));
            // When no row falls inside the bounds given here, null comes back.
            Assert.Null(PointCloudProcess.Clip(points, 10, 11));

            var random = new Random(1);
            // Fifty points inside a 0.05 cube carry ids 0 to 49, and one far point at (5, 5, 5)
            // carries id -1.
            var cloud = DenseMatrix.OfRowArrays(Enumerable.Range(0, 50).Select(i => new[] { random.NextDouble() * 0.05, random.NextDouble() * 0.05, random.NextDouble() * 0.05, i })
                .Concat(new[] { new[] { 5, 5, 5, -1.0 } }));
            var denoised = PointCloudProcess.Denoising(cloud, 0.2, 10);
            // The outlier is removed and the clustered rows keep their order.
            Assert.Equal(Enumerable.Range(0, 50).Select(i => (double)i), denoised.Column(3));
            // Asking for 60, more than the 50 clustered points, leaves nothing, and null is
            // returned.
            Assert.Null(PointCloudProcess.Denoising(cloud, 0.2, 60));

            var sample = PointCloudProcess.DownSampleRandom(cloud, 30);
            // Thirty distinct ids show the sample takes no row twice.
            Assert.Equal(30, sample.Column(3).Distinct().Count());
        }

        [Fact]
        public void NormalsPointOutwardAndObjectDetectionKeepsTheWall()
        {
            var circle = DenseMatrix.OfRowArrays(Enumerable.Range(0, 360).Select(i => new[] { 2.7 * Math.Cos(i * Math.PI / 180), 2.7 * Math.Sin(i * Math.PI / 180) }));
            var normals = PointCloudProcess.ComputeNormalVector(circle, 10);
            // The dot product of each normal with the unit radial direction is about 1, so the
            // normals are unit length and point away from the centre.
            Assert.All(Enumerable.Range(0, 360), i => Assert.InRange(normals[i, 0] * circle[i, 0] / 2.7 + normals[i, 1] * circle[i, 1] / 2.7, 0.999, 1.001));

            var grid = Enumerable.Range(0, 900).Select(i => (A: i / 30 * 0.1, B: i % 30 * 0.1)).ToList();
            // A 30 by 30 grid with 0.1 spacing forms a wall at x = 1 and a floor at y = -1.5
            // spanning x from -5.9 to -3.0.
            var cloud = DenseMatrix.OfRowArrays(grid.Select(g => new[] { 1, g.A, g.B }).Concat(grid.Select(g => new[] { -5.9 + g.A, -1.5, g.B })));
            var wall = PointCloudProcess.ObjectDetection(cloud, -6, 6, -2, 6, 0.9, 1.1);
            Assert.Equal(900, wall.RowCount);
            Assert.All(wall.Column(0), x => Assert.Equal(1, x));
            // Only the 900 wall rows come back, and three input columns become six output columns.
            Assert.Equal(6, wall.ColumnCount);
            Assert.Null(PointCloudProcess.ObjectDetection(cloud, 10, 11, -2, 6, 0.9, 1.1));
        }

        [Fact]
        public void NeighbourQueriesMeasureFromEachSourcePoint()
        {
            double[][] target = { new[] { 0, 0.0 }, new[] { 1, 0.0 }, new[] { 3, 0.0 } };
            double[][] source = { new[] { 0, 0.5 }, new[] { 3, 1.0 } };

            // Source (0, 0.5) is 0.5 from target (0, 0), and (3, 1) is 1 from (3, 0).
            Assert.Equal(new[] { 0.5, 1 }, PointCloudProcess.FindNearestNeighborDistance(source, target));
            var two = PointCloudProcess.FindNeighborDistance(source, target, 2);
            // The two nearest targets to (0, 0.5) are (0, 0) at 0.5 and (1, 0) at the square root
            // of 1.25.
            Assert.Equal((0.5, Math.Sqrt(1.25)), (two[0, 0], two[0, 1]));
            // Counts include the point itself and a neighbour exactly at the radius: (0, 0) and
            // (1, 0) count each other, and (3, 0) only itself.
            Assert.Equal(new[] { 2, 2, 1 }, PointCloudProcess.FindNeighborNumInRadius(target, target, 1));
            Assert.Equal(3, PointCloudProcess.FindFarthestPoint(target, out double[] pair));
            // The farthest pair is (3, 0) and (0, 0), 3 apart.
            Assert.Equal(new[] { 3, 0, 0, 0.0 }, pair);
            // Per point, the farthest distances are 3, 2 and 3.
            Assert.Equal(new[] { 3, 2, 3.0 }, PointCloudProcess.FindFarthestPoint(target, out double[,] pairs));
            Assert.Equal(0, pairs[2, 0]);

            var xyzi = Rows(new[] { 0, 0, 0, 100.0 }, new[] { 1, 0, 0, 50.0 });
            var moved = Rows(new[] { 0.00004, 0, 0, 120.0 }, new[] { 1.3, 0, 0, 50.0 });
            var nearest = PointCloudProcess.FindNearestNeighborDistanceParallel(moved, xyzi, out double[] intensity);
            // Distances use x, y and z only: 0.00004 rounds to 0, and 1.3 - 1 gives 0.3.
            Assert.Equal(new[] { 0, 0.3 }, nearest.Select(d => Math.Round(d, 6)));
            // The second output is the intensity difference of each matched pair: 120 - 100 = 20
            // and 50 - 50 = 0.
            Assert.Equal(new[] { 20, 0.0 }, intensity.Select(d => Math.Round(d, 6)));
            Assert.Equal(nearest, PointCloudProcess.FindNearestNeighborDistance(moved, xyzi, out _));
            Assert.True(PointCloudProcess.IsComputable(moved, xyzi));
            // The check passes with its default argument and fails when -1 is passed.
            Assert.False(PointCloudProcess.IsComputable(moved, xyzi, -1));
        }

        [Fact]
        public void WritePointsAsCsvWritesOneLinePerRow()
        {
            using var dir = new TempDirectory();
            var points = Rows(new[] { 1, 2.5, 3 }, new[] { 4, 5, 6.0 });

            PointCloudProcess.WritePointsAsCsv(points, dir.Combine("a.csv"));
            PointCloudProcess.WritePointsAsCsv(points, dir.Combine("b.csv"), 255, 0, 10);

            // Numbers are written with no padding, so 1.0 becomes "1"; any extra integers are
            // appended to every line.
            Assert.Equal(new[] { "1,2.5,3", "4,5,6" }, File.ReadAllLines(dir.Combine("a.csv")));
            Assert.Equal(new[] { "1,2.5,3,255,0,10", "4,5,6,255,0,10" }, File.ReadAllLines(dir.Combine("b.csv")));
        }

        [Fact]
        public void SvdAndTransformsRecoverAndUndoARigidMove()
        {
            var random = new Random(2);
            var source = DenseMatrix.OfRowArrays(Enumerable.Range(0, 30).Select(i => new[] { random.NextDouble(), random.NextDouble(), random.NextDouble(), i }));
            double a = 0.3;
            var rotation = Rows(new[] { Math.Cos(a), -Math.Sin(a), 0 }, new[] { Math.Sin(a), Math.Cos(a), 0 }, new[] { 0, 0, 1.0 });
            var shift = Rows(new[] { 1.0 }, new[] { -2.0 }, new[] { 0.5 });
            var target = PointCloudProcess.Transformation3D(source, rotation, shift);
            // Only the first three columns are moved; the id column passes through unchanged.
            Assert.Equal(source.Column(3), target.Column(3));

            // Only the xyz columns go into the SVD, which recovers the rotation and shift to
            // within 1e-9.
            PointCloudProcess.ComputeTransfomationBySvd((Matrix)source.SubMatrix(0, 30, 0, 3), (Matrix)target.SubMatrix(0, 30, 0, 3), out Matrix R, out Matrix t);
            Assert.True((R - rotation).FrobeniusNorm() < 1e-9 && (t - shift).FrobeniusNorm() < 1e-9);

            // Inverse overwrites R and t in place with the reverse motion, so applying them to the
            // target gives back the source.
            PointCloudProcess.Inverse(ref R, ref t);
            Assert.True((PointCloudProcess.Transformation3D(target, R, t) - source).FrobeniusNorm() < 1e-9);

            // Noisy, nearly collinear points leave the SVD free to mirror; a rotation comes out.
            var line = DenseMatrix.OfRowArrays(Enumerable.Range(0, 10).Select(i => new[] { i, 2.0 * i, 0.5 * i }));
            var noisyLine = DenseMatrix.OfRowArrays(Enumerable.Range(0, 10).Select(i => new[] { i + 0.01 * random.NextDouble(), 2.0 * i + 0.01 * random.NextDouble(), 0.5 * i }));
            PointCloudProcess.ComputeTransfomationBySvd(line, noisyLine, out R, out _);
            // A determinant of 1 means a proper rotation came back, not a reflection.
            Assert.Equal(1, R.Determinant(), 9);

            var moved2D = PointCloudProcess.Transformation2D(source, PointCloudProcess.GetTransformationFrom2DRt(Rotation2D(90), Rows(new[] { 1.0 }, new[] { 0.0 })));
            // A 90-degree turn plus a shift of (1, 0) sends (x, y) to (1 - y, x), with z and the
            // id column unchanged.
            Assert.Equal(new[] { 1 - source[0, 1], source[0, 0], source[0, 2], 0 }.Select(v => Math.Round(v, 9)), moved2D.Row(0).Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void PercentileRoundsItsIndexHalfToEven()
        {
            double[] values = { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 };

            // The index is p times the count: 0.8 * 10 = 8 picks 8 from the sorted values 0 to 9;
            // 2.5 rounds to 2 and 3.5 to 4.
            Assert.Equal(8, PointCloudProcess.Percentile(values, 0.8));
            Assert.Equal(2, PointCloudProcess.Percentile(values, 0.25));
            Assert.Equal(4, PointCloudProcess.Percentile(values, 0.35));
            // The input array is not reordered.
            Assert.Equal(9, values[0]);
            // p = 1 gives index 10, one past the end.
            Assert.Throws<IndexOutOfRangeException>(() => PointCloudProcess.Percentile(values, 1));
        }

        [Fact]
        public void Icp2DRecoversAKnownMove()
        {
            var target = (Matrix)Tunnel(1200).SubMatrix(0, 1200, 0, 2);
            // The known motion is a 1.5-degree turn and a shift of (0.04, -0.03); the source is
            // the target moved back by its inverse.
            var move = PointCloudProcess.GetTransformationFrom2DRt(Rotation2D(1.5), Rows(new[] { 0.04 }, new[] { -0.03 }));
            var source = PointCloudProcess.Transformation2D(target, (Matrix)move.Inverse());

            var found = PointCloudProcess.IcpRegistration2D(source, target, usingNormal: false);

            // The recovered matrix must be within 0.005 of the motion in Frobenius norm; the
            // message prints it on failure.
            Assert.True((found - move).FrobeniusNorm() < 0.005, found.ToString());
        }

        [Fact]
        public void Icp3DRecoversAKnownMove()
        {
            var random = new Random(6);
            // An outline with an intensity column, and a cluster of scattered points whose normals
            // fail the eigenvalue test, so their rows are dropped.
            var target = DenseMatrix.OfRowArrays(Enumerable.Range(0, 2400).Select(i => new[] { 2.9 * Math.Cos(i * 0.15 * Math.PI / 180), 2.5 * Math.Sin(i * 0.15 * Math.PI / 180), random.NextDouble(), 100 })
                .Concat(Enumerable.Range(0, 600).Select(i => new[] { 0.3 * random.NextDouble(), 0.3 * random.NextDouble(), random.NextDouble(), 50 })));
            // The motion is a 0.02 radian turn about z plus a shift of (0.03, -0.02, 0).
            var move = PointCloudProcess.GetTransformationFrom3DRt(
                Rows(new[] { Math.Cos(0.02), -Math.Sin(0.02), 0 }, new[] { Math.Sin(0.02), Math.Cos(0.02), 0 }, new[] { 0, 0, 1.0 }), Rows(new[] { 0.03 }, new[] { -0.02 }, new[] { 0.0 }));
            var source = PointCloudProcess.Transformation3D(target, (Matrix)move.Inverse());

            var found = PointCloudProcess.IcpRegistration3D(source, target);

            Assert.True((found - move).FrobeniusNorm() < 0.005, found.ToString());
        }
    }
}
