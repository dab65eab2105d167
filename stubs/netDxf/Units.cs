// Stand-in for netDxf's drawing units (netDxf is served by no registry here). The values are
// the DXF $INSUNITS codes.
namespace netDxf.Units
{
    public enum DrawingUnits
    {
        Unitless = 0,
        Millimeters = 4,
        Meters = 6,
    }

    public static class UnitHelper
    {
        /// <summary>
        /// Converts a length between units; a unitless value is left as it is.
        /// </summary>
        public static double ConvertUnit(double value, DrawingUnits from, DrawingUnits to)
        {
            if (from == DrawingUnits.Unitless || to == DrawingUnits.Unitless)
                return value;
            return value * MetersPerUnit(from) / MetersPerUnit(to);
        }

        private static double MetersPerUnit(DrawingUnits unit) => unit == DrawingUnits.Millimeters ? 0.001 : 1;
    }
}
