// Stand-in for the netDxf tables Talrodex.Core uses (netDxf is served by no registry here).
using netDxf.Units;

namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AciColor Color { get; set; }
    }

    public class BlockRecord
    {
        public DrawingUnits Units { get; set; }
    }
}
