// Stand-in for netDxf's Vector2 and AciColor (netDxf is served by no registry here).
namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// A true colour.
    /// </summary>
    public class AciColor
    {
        public AciColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        /// <summary>
        /// The 24-bit value of DXF group 420.
        /// </summary>
        public int ToTrueColor() => (R << 16) | (G << 8) | B;
    }
}
