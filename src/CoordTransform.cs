/*
 * Turns 2D points into 3D coordinates through two stacked rigid transforms, each built from an
 * offset and roll, pitch and heading angles in degrees. The constructor fixes the rotation matrix
 * once. The static Apply runs a point through the initial transform and then the POS transform,
 * and can swap X and Y at the end.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Spatial.Euclidean;
using System;

namespace Talrodex.Core
{
    public class CoordTransform
    {
        /// <summary>
        /// 偏移量
        /// </summary>
        public Vector<double> Offset { get; private set; }
        /// <summary>
        /// 旋转矩阵
        /// </summary>
        public Matrix<double> RotateMatrix { get; private set; }
        /// <summary>
        /// 横滚角
        /// </summary>
        public double Roll { get; private set; }
        /// <summary>
        /// 航偏角
        /// </summary>
        public double Head { get; private set; }
        /// <summary>
        /// 俯仰角
        /// </summary>
        public double Pitch { get; private set; }

        /// <summary>
        /// Angles are taken in degrees and converted to radians. The entries form a combined
        /// rotation that reduces to the identity when all three angles are 0, so the transform then
        /// only adds the offset.
        /// </summary>
        public CoordTransform(double offsetX, double offsetY, double offsetZ, double roll, double pitch, double head)
        {
            Offset = Vector<double>.Build.Dense(3);
            Offset[0] = offsetX;
            Offset[1] = offsetY;
            Offset[2] = offsetZ;
            Roll = roll;
            Pitch = pitch;
            Head = head;
            RotateMatrix = Matrix<double>.Build.Dense(3, 3);

            // Angles in radians
            var rollRad = roll / 180.0 * Math.PI;
            var pitchRad = pitch / 180.0 * Math.PI;
            var headRad = head / 180.0 * Math.PI;
            // With heading 90 and the other angles 0, row 0 is (0,1,0) and row 1 is (-1,0,0), so a
            // vector (1,0,0) maps to (0,-1,0).
            RotateMatrix[0, 0] = Math.Cos(pitchRad) * Math.Cos(headRad);
            RotateMatrix[0, 1] = Math.Cos(rollRad) * Math.Sin(headRad) + Math.Sin(rollRad) * Math.Sin(pitchRad) * Math.Cos(headRad);
            RotateMatrix[0, 2] = Math.Sin(rollRad) * Math.Sin(headRad) - Math.Cos(rollRad) * Math.Sin(pitchRad) * Math.Cos(headRad);

            RotateMatrix[1, 0] = -1 * Math.Cos(pitchRad) * Math.Sin(headRad);
            RotateMatrix[1, 1] = Math.Cos(rollRad) * Math.Cos(headRad) - Math.Sin(rollRad) * Math.Sin(pitchRad) * Math.Sin(headRad);
            RotateMatrix[1, 2] = Math.Sin(rollRad) * Math.Cos(headRad) + Math.Cos(rollRad) * Math.Sin(pitchRad) * Math.Sin(headRad);

            RotateMatrix[2, 0] = Math.Sin(pitchRad);
            RotateMatrix[2, 1] = -1 * Math.Sin(rollRad) * Math.Cos(pitchRad);
            RotateMatrix[2, 2] = Math.Cos(rollRad) * Math.Cos(pitchRad);
        }

        /// <summary>
        /// 坐标变换
        /// </summary>
        /// <param name="point2D"></param>
        /// <param name="initialTransform">变换矩阵,第一次传进来的Initial</param>
        /// <param name="posTransform">变换矩阵，第一次传进来的点，第二次传进来的POS</param>
        /// <param name="leftHandSystem"></param>
        /// <returns></returns>
        public static Point3D Apply(Point2D point2D, CoordTransform initialTransform, CoordTransform posTransform, bool leftHandSystem = true)
        {
            Point3D point3D = new Point3D();
            // If either transform is null the point is not mapped, and the origin (0,0,0) comes
            // back.
            if (initialTransform == null || posTransform == null)
            {
                return point3D;
            }
            // The 2D point is lifted to the plane Z = 0 before rotation.
            Vector<double> vector = Vector<double>.Build.Dense(3, 0);
            vector[0] = point2D.X;
            vector[1] = point2D.Y;

            //先进行初始坐标转换
            Vector<double> vector1 = initialTransform.RotateMatrix * vector + initialTransform.Offset;
            //然后进行POS坐标转换
            Vector<double> vector2 = posTransform.RotateMatrix * vector1 + posTransform.Offset;

            //硬件坐标系的X、Y方向与CAD相反时
            if (leftHandSystem)
            {
                // Swaps X and Y, e.g. (2,5,1) becomes (5,2,1), to convert between the two axis
                // orders; pass false to keep the computed order.
                point3D = new Point3D(vector2[1], vector2[0], vector2[2]);
            }
            else
            {
                point3D = new Point3D(vector2[0], vector2[1], vector2[2]);
            }

            return point3D;
        }

    }
}
