using MathNet.Spatial.Euclidean;


namespace Talrodex.Core
{
    /// <summary>
    /// This is a value type, so assigning or passing it copies Mileage, Point and Attitude
    /// together.
    /// </summary>
    public struct TrackCenterPoint
    {
        /// <summary>
        /// 里程
        /// </summary>
        public double Mileage { set; get; }

        /// <summary>
        /// 世界坐标系下点坐标（J2000）
        /// </summary>
        public Point3D Point { set; get; }

        /// <summary>
        ///  世界坐标系下当前的姿态
        /// </summary>
        public Vector3D Attitude { get; set; }
    }
}
