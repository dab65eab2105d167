// Stand-in for netDxf's DxfDocument (netDxf is served by no registry here): writes the layer
// table and the points of a document as an ASCII or a binary DXF.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf.Header
{
    public enum DxfVersion
    {
        AutoCad2007,
    }
}

namespace netDxf
{
    public class DxfDocument
    {
        private readonly List<EntityObject> entities = new List<EntityObject>();

        public DxfDocument(DxfVersion version)
        {
            Version = version;
        }

        public DxfVersion Version { get; }

        public List<Layer> Layers { get; } = new List<Layer>();

        public void AddEntity(EntityObject entity)
        {
            entities.Add(entity);
        }

        /// <summary>
        /// Returns nothing, where netDxf's Save returns a bool.
        /// </summary>
        public void Save(string file, bool isBinary)
        {
            using var stream = File.Create(file);
            using var writer = new BinaryWriter(stream, Encoding.UTF8);
            if (isBinary)
                writer.Write(Encoding.ASCII.GetBytes("AutoCAD Binary DXF\r\n\u001a\0"));
            void Group(short code, object value)
            {
                if (!isBinary)
                {
                    writer.Write(Encoding.UTF8.GetBytes($"{code,3}\r\n{string.Format(CultureInfo.InvariantCulture, "{0}", value)}\r\n"));
                    return;
                }
                writer.Write(code);
                switch (value)
                {
                    case double d: writer.Write(d); break;
                    case short s: writer.Write(s); break;
                    case int n: writer.Write(n); break;
                    default: writer.Write(Encoding.UTF8.GetBytes(value + "\0")); break;
                }
            }
            void Color(AciColor color)
            {
                if (color == null) return;
                Group(62, (short)7);
                Group(420, color.ToTrueColor());
            }

            Group(0, "SECTION");
            Group(2, "HEADER");
            Group(9, "$ACADVER");
            Group(1, "AC1021");
            Group(0, "ENDSEC");
            Group(0, "SECTION");
            Group(2, "TABLES");
            Group(0, "TABLE");
            Group(2, "LAYER");
            Group(70, (short)Layers.Count);
            foreach (var layer in Layers)
            {
                Group(0, "LAYER");
                Group(2, layer.Name);
                Group(70, (short)0);
                Color(layer.Color);
                Group(6, "CONTINUOUS");
            }
            Group(0, "ENDTAB");
            Group(0, "ENDSEC");
            Group(0, "SECTION");
            Group(2, "ENTITIES");
            foreach (var entity in entities)
            {
                // Only POINT entities are written and every other entity is skipped, whereas
                // netDxf writes every entity added to the document.
                if (!(entity is Point point)) continue;
                Group(0, "POINT");
                Group(8, entity.Layer?.Name ?? "0");
                Color(entity.Color);
                Group(10, point.X);
                Group(20, point.Y);
                Group(30, point.Z);
            }
            Group(0, "ENDSEC");
            Group(0, "EOF");
        }
    }
}
