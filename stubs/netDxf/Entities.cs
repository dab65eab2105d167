// Stand-in for the netDxf entities Talrodex.Core uses (netDxf is served by no registry here).
using System.Collections.Generic;
using netDxf.Tables;

namespace netDxf.Entities
{
    public enum EntityType
    {
        LightWeightPolyline,
        Point,
    }

    public abstract class EntityObject
    {
        protected EntityObject(EntityType type)
        {
            Type = type;
        }

        public EntityType Type { get; }

        public Layer Layer { get; set; }

        /// <summary>
        /// The entity's own colour; null draws it in its layer's colour.
        /// </summary>
        public AciColor Color { get; set; }
    }

    public class LwPolylineVertex
    {
        public LwPolylineVertex(Vector2 position)
        {
            Position = position;
        }

        public Vector2 Position { get; set; }
    }

    public class LwPolyline : EntityObject
    {
        public LwPolyline() : base(EntityType.LightWeightPolyline)
        {
        }

        public List<LwPolylineVertex> Vertexes { get; } = new List<LwPolylineVertex>();
    }

    public class Point : EntityObject
    {
        public Point(double x, double y, double z) : base(EntityType.Point)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}
