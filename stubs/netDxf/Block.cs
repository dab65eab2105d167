// Stand-in for netDxf's Block.Load (netDxf is served by no registry here): reads the header's
// $INSUNITS and the LWPOLYLINEs of an ASCII DXF's ENTITIES section.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using netDxf.Entities;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf.Blocks
{
    public class Block
    {
        public List<EntityObject> Entities { get; } = new List<EntityObject>();

        public BlockRecord Record { get; } = new BlockRecord();

        public static Block Load(string file)
        {
            var block = new Block();
            string[] lines = File.ReadAllLines(file);
            string section = null, variable = null;
            LwPolyline polyline = null;
            double x = 0;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code = int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture);
                string value = lines[i + 1].Trim();
                if (code == 0)
                {
                    polyline = null;
                    if (value == "LWPOLYLINE" && section == "ENTITIES")
                    {
                        polyline = new LwPolyline();
                        block.Entities.Add(polyline);
                    }
                    else if (value == "ENDSEC")
                    {
                        section = null;
                    }
                }
                else if (code == 2 && section == null)
                {
                    section = value;
                }
                else if (code == 9)
                {
                    variable = value;
                }
                else if (code == 70 && section == "HEADER" && variable == "$INSUNITS")
                {
                    block.Record.Units = (DrawingUnits)int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (polyline != null)
                {
                    // A polyline's closed flag, elevation, widths and bulges are skipped here, so
                    // each vertex has only a position, whereas netDxf's LwPolyline keeps them.
                    if (code == 8)
                        polyline.Layer = new Layer(value);
                    else if (code == 10)
                        x = double.Parse(value, CultureInfo.InvariantCulture);
                    else if (code == 20)
                        polyline.Vertexes.Add(new LwPolylineVertex(new Vector2(x, double.Parse(value, CultureInfo.InvariantCulture))));
                }
            }
            return block;
        }
    }
}
