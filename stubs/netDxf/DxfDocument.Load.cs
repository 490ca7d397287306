// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    public partial class DxfDocument
    {
        /// <summary>
        /// Reads an ASCII DXF file: its layers, blocks and the entities that this stand-in models.
        /// Anything else is skipped. Throws when the file is not DXF.
        /// </summary>
        public static DxfDocument Load(string file)
        {
            // This stub reads every file as UTF-8 text and throws on binary DXF, whose first line
            // is no group code. netDxf also reads binary DXF, and for files older than AutoCAD
            // 2007 it decodes text with the header's $DWGCODEPAGE.
            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            List<(int Code, string Value)> pairs = new List<(int, string)>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                if (!int.TryParse(lines[i].Trim(), out int code)) throw new InvalidDataException("Not a DXF file: " + file);
                pairs.Add((code, lines[i + 1].Trim()));
            }
            if (!pairs.Any(p => p.Code == 0 && p.Value == "EOF")) throw new InvalidDataException("Not a DXF file: " + file);

            // Each record starts at a group code 0 and runs to the next one.
            List<List<(int Code, string Value)>> records = new List<List<(int, string)>>();
            foreach (var pair in pairs)
            {
                if (pair.Code == 0) records.Add(new List<(int, string)>());
                if (records.Count > 0) records.Last().Add(pair);
            }
            return new DxfReader().Read(records);
        }

        private class DxfReader
        {
            private readonly DxfDocument doc = new DxfDocument();
            private readonly Dictionary<string, Block> blocks = new Dictionary<string, Block>();
            private readonly Dictionary<string, DimensionStyle> dimStyles = new Dictionary<string, DimensionStyle>();

            private Block GetBlock(string name)
            {
                if (!blocks.TryGetValue(name, out Block block)) blocks[name] = block = new Block(name);
                return block;
            }

            private DimensionStyle GetStyle(string name)
            {
                if (!dimStyles.TryGetValue(name, out DimensionStyle style)) dimStyles[name] = style = new DimensionStyle(name);
                return style;
            }

            private Layer GetLayer(string name)
            {
                Layer layer = doc.Layers.FirstOrDefault(l => l.Name == name);
                if (layer == null) doc.Layers.Add(layer = new Layer(name));
                return layer;
            }

            public DxfDocument Read(List<List<(int Code, string Value)>> records)
            {
                string section = null;
                List<EntityObject> target = null;
                Polyline polyline = null;
                foreach (var record in records)
                {
                    string type = record[0].Value;
                    string name = Text(record, 2, "");
                    if (type == "SECTION")
                    {
                        section = name;
                        target = section == "ENTITIES" ? doc.entities : null;
                    }
                    else if (section == "TABLES" && type == "LAYER")
                    {
                        // Math.Abs drops the sign of code 62, which in DXF marks a layer that is
                        // turned off, so every layer read here ends up visible. netDxf keeps that
                        // sign as the layer's visibility.
                        GetLayer(name).Color = new AciColor((short)Math.Abs(Number(record, 62, 7)));
                    }
                    else if (section == "TABLES" && type == "DIMSTYLE")
                    {
                        DimensionStyle style = GetStyle(name);
                        style.TextHeight = Number(record, 140, style.TextHeight);
                        style.ArrowSize = Number(record, 41, style.ArrowSize);
                        style.TextOffset = Number(record, 147, style.TextOffset);
                        style.LengthPrecision = (short)Number(record, 271, style.LengthPrecision);
                        style.ExtLineExtend = Number(record, 44, style.ExtLineExtend);
                        style.ExtLineOffset = Number(record, 42, style.ExtLineOffset);
                        if (Number(record, 142, 0) > 0) style.DimArrow1 = style.DimArrow2 = DimensionArrowhead.ArchitecturalTick;
                    }
                    else if (section == "BLOCKS" && type == "BLOCK")
                    {
                        // Model and paper space entities are read from ENTITIES only.
                        target = name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase)
                            ? null : GetBlock(name).Entities;
                    }
                    else if (type == "ENDBLK")
                    {
                        target = null;
                    }
                    else if (type == "VERTEX" && polyline != null)
                    {
                        polyline.Vertexes.Add(Point(record, 10));
                    }
                    else if (type == "SEQEND")
                    {
                        polyline = null;
                    }
                    else if (target != null)
                    {
                        EntityObject entity = ReadEntity(type, record);
                        if (entity == null) continue;
                        polyline = entity as Polyline;
                        entity.Layer = GetLayer(Text(record, 8, "0"));
                        entity.Color = new AciColor((short)Number(record, 62, 256));
                        entity.Normal = Point(record, 210, new Vector3(0, 0, 1));
                        target.Add(entity);
                    }
                }
                return doc;
            }

            private EntityObject ReadEntity(string type, List<(int Code, string Value)> record)
            {
                switch (type)
                {
                    case "LINE":
                        return new Line(Point(record, 10), Point(record, 11));
                    case "LWPOLYLINE":
                        LwPolyline lw = new LwPolyline { IsClosed = ((int)Number(record, 70, 0) & 1) == 1 };
                        foreach (var pair in record)
                        {
                            double number = pair.Code == 10 || pair.Code == 20 || pair.Code == 42 ? Parse(pair.Value) : 0;
                            if (pair.Code == 10) lw.Vertexes.Add(new LwPolylineVertex(number, 0));
                            else if (pair.Code == 20) lw.Vertexes.Last().Position = new Vector2(lw.Vertexes.Last().Position.X, number);
                            else if (pair.Code == 42) lw.Vertexes.Last().Bulge = number;
                        }
                        return lw;
                    case "POLYLINE":
                        return new Polyline { IsClosed = ((int)Number(record, 70, 0) & 1) == 1 };
                    case "ARC":
                        return new Arc(Point(record, 10), Number(record, 40, 0), Number(record, 50, 0), Number(record, 51, 360));
                    case "ELLIPSE":
                        Vector3 axis = Point(record, 11);
                        double major = 2 * Math.Sqrt(axis.X * axis.X + axis.Y * axis.Y);
                        return new Ellipse
                        {
                            Center = Point(record, 10),
                            MajorAxis = major,
                            MinorAxis = major * Number(record, 40, 1),
                            Rotation = Math.Atan2(axis.Y, axis.X) * 180 / Math.PI,
                            StartAngle = Number(record, 41, 0) * 180 / Math.PI,
                            EndAngle = Number(record, 42, 2 * Math.PI) * 180 / Math.PI
                        };
                    case "INSERT":
                        return new Insert(GetBlock(Text(record, 2, "")))
                        {
                            Position = Point(record, 10),
                            Scale = new Vector3(Number(record, 41, 1), Number(record, 42, 1), Number(record, 43, 1)),
                            Rotation = Number(record, 50, 0)
                        };
                    case "TEXT":
                        return new Text { Position = Point(record, 10), Height = Number(record, 40, 1), Value = Text(record, 1, "") };
                    case "MTEXT":
                        string value = string.Concat(record.Where(p => p.Code == 3).Select(p => p.Value)) + Text(record, 1, "");
                        return new MText { Position = Point(record, 10), Height = Number(record, 40, 1), Value = value };
                    case "WIPEOUT":
                        // Clip vertices are image pixels from the top left corner; the u and v vectors give a pixel's size in the drawing.
                        Wipeout wipeout = new Wipeout();
                        Vector3 origin = Point(record, 10), u = Point(record, 11), v = Point(record, 12);
                        double rows = Number(record, 23, 1);
                        foreach (Vector2 pixel in Points(record, 14))
                        {
                            double px = pixel.X + 0.5, py = rows - pixel.Y - 0.5;
                            wipeout.ClippingBoundary.Vertexes.Add(new Vector2(origin.X + u.X * px + v.X * py, origin.Y + u.Y * px + v.Y * py));
                        }
                        return wipeout;
                    case "LEADER":
                        return new Leader(Points(record, 10));
                    case "HATCH":
                        // Only line edges are read; a path of another kind comes back empty.
                        List<List<EntityObject>> paths = new List<List<EntityObject>>();
                        // netDxf also reads arc, ellipse, polyline and spline edges of hatch
                        // boundaries. Here those edges are skipped entirely.
                        for (int i = 0; i < record.Count; i++)
                        {
                            if (record[i].Code == 93) paths.Add(new List<EntityObject>());
                            else if (record[i].Code == 72 && record[i].Value == "1" && paths.Count > 0 && i + 4 < record.Count && record[i + 1].Code == 10)
                            {
                                paths.Last().Add(new Line(new Vector2(Parse(record[i + 1].Value), Parse(record[i + 2].Value)), new Vector2(Parse(record[i + 3].Value), Parse(record[i + 4].Value))));
                            }
                        }
                        return new Hatch(new HatchPattern(Text(record, 2, "SOLID")), paths.Select(p => new HatchBoundaryPath(p)).ToList(), false);
                    case "DIMENSION":
                        DimensionStyle dimStyle = GetStyle(Text(record, 3, "Standard"));
                        int kind = (int)Number(record, 70, 0) & 7;
                        if (kind == 4)
                        {
                            Vector3 center = Point(record, 10), onCurve = Point(record, 15);
                            return new RadialDimension(new Vector2(center.X, center.Y), new Vector2(onCurve.X, onCurve.Y), Number(record, 40, 0), dimStyle);
                        }
                        // In this stub, angular, diameter and ordinate dimensions give null and
                        // are dropped, though netDxf has classes for each of them. An aligned
                        // dimension (kind 1) becomes a LinearDimension here, where netDxf reads it
                        // as an AlignedDimension.
                        if (kind > 1) return null;
                        Vector3 first = Point(record, 13), second = Point(record, 14), onLine = Point(record, 10);
                        double rotation = Number(record, 50, 0), radians = rotation * Math.PI / 180;
                        // The offset is the dimension line's distance to the left of the points' middle, along the rotation.
                        double offset = -(onLine.X - (first.X + second.X) / 2) * Math.Sin(radians) + (onLine.Y - (first.Y + second.Y) / 2) * Math.Cos(radians);
                        return new LinearDimension(new Vector2(first.X, first.Y), new Vector2(second.X, second.Y), offset, rotation, dimStyle);
                    // Entity types with no case here, CIRCLE among them, are dropped by Read's
                    // null check. netDxf reads these as well.
                    default:
                        return null;
                }
            }

            private static double Parse(string value)
            {
                return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            private static string Text(List<(int Code, string Value)> record, int code, string fallback)
            {
                foreach (var pair in record) if (pair.Code == code) return pair.Value;
                return fallback;
            }

            private static double Number(List<(int Code, string Value)> record, int code, double fallback)
            {
                string text = Text(record, code, null);
                return text == null ? fallback : Parse(text);
            }

            private static List<Vector2> Points(List<(int Code, string Value)> record, int code)
            {
                List<double> xs = record.Where(p => p.Code == code).Select(p => Parse(p.Value)).ToList();
                List<double> ys = record.Where(p => p.Code == code + 10).Select(p => Parse(p.Value)).ToList();
                return xs.Zip(ys, (x, y) => new Vector2(x, y)).ToList();
            }

            private static Vector3 Point(List<(int Code, string Value)> record, int code, Vector3 fallback = default)
            {
                return new Vector3(Number(record, code, fallback.X), Number(record, code + 10, fallback.Y), Number(record, code + 20, fallback.Z));
            }
        }
    }
}
