// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public partial class DxfDocument
    {
        /// <summary>Writes the document as ASCII DXF in UTF-8.</summary>
        public void Save(string file)
        {
            // This stub always writes ASCII and returns nothing. netDxf's Save also takes a flag
            // for binary output and returns a bool.
            File.WriteAllText(file, new DxfWriter(this).Write(), new UTF8Encoding(false));
        }

        private class DxfWriter
        {
            private readonly DxfDocument doc;
            private readonly StringBuilder text = new StringBuilder();
            private int handle = 1;
            private readonly List<Block> blocks = new List<Block>();
            private readonly List<Layer> layers = new List<Layer>();
            private readonly List<DimensionStyle> dimStyles = new List<DimensionStyle> { new DimensionStyle("Standard") };
            private readonly Dictionary<string, string> blockRecords = new Dictionary<string, string>();
            private readonly Dictionary<Dimension, string> dimBlocks = new Dictionary<Dimension, string>();
            private string textStyle;

            public DxfWriter(DxfDocument doc)
            {
                this.doc = doc;
                foreach (Layer layer in doc.Layers) AddLayer(layer);
                Collect(doc.entities);
            }

            private void AddLayer(Layer layer)
            {
                if (!layers.Any(l => l.Name == layer.Name)) layers.Add(layer);
            }

            // Gathers the blocks, layers and dimension styles that the entities reach.
            private void Collect(IEnumerable<EntityObject> entities)
            {
                foreach (EntityObject entity in entities)
                {
                    AddLayer(entity.Layer);
                    if (entity is Dimension dim)
                    {
                        if (dim.Style != null && !dimStyles.Any(s => s.Name == dim.Style.Name)) dimStyles.Add(dim.Style);
                        if (!dimBlocks.ContainsKey(dim)) dimBlocks[dim] = "*D" + (dimBlocks.Count + 1);
                    }
                    if (entity is Insert insert && !blocks.Any(b => b.Name == insert.Block.Name))
                    {
                        blocks.Add(insert.Block);
                        Collect(insert.Block.Entities);
                    }
                }
            }

            private string Next()
            {
                return (handle++).ToString("X");
            }

            private void Pair(int code, object value)
            {
                string s = value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                text.Append(code.ToString().PadLeft(3)).Append("\r\n").Append(s).Append("\r\n");
            }

            private void Point(int code, double x, double y, double z)
            {
                Pair(code, x);
                Pair(code + 10, y);
                Pair(code + 20, z);
            }

            private void Point(int code, Vector3 v) { Point(code, v.X, v.Y, v.Z); }

            private void Point(int code, Vector2 v) { Point(code, v.X, v.Y, 0); }

            public string Write()
            {
                string modelSpace = null;
                foreach (string name in new[] { "*Model_Space", "*Paper_Space" }.Concat(blocks.Select(b => b.Name)).Concat(dimBlocks.Values))
                {
                    blockRecords[name] = Next();
                    modelSpace = modelSpace ?? blockRecords[name];
                }

                Pair(0, "SECTION");
                Pair(2, "TABLES");
                string vport = Table("VPORT", 1);
                Record("VPORT", vport, "AcDbViewportTableRecord", "*Active");
                Point(10, 0, 0, 0);
                Point(11, 1, 1, 0);
                Pair(12, 0.0);
                Pair(22, 0.0);
                Point(16, 0, 0, 1);
                Point(17, doc.Viewport.ViewTarget);
                Pair(40, doc.Viewport.ViewHeight);
                Pair(41, 1.5);
                EndTable();

                string ltype = Table("LTYPE", 3);
                foreach (string name in new[] { "ByBlock", "ByLayer", "Continuous" })
                {
                    Record("LTYPE", ltype, "AcDbLinetypeTableRecord", name);
                    Pair(3, name == "Continuous" ? "Solid line" : "");
                    Pair(72, 65);
                    Pair(73, 0);
                    Pair(40, 0.0);
                }
                EndTable();

                string layerTable = Table("LAYER", layers.Count);
                foreach (Layer layer in layers)
                {
                    Record("LAYER", layerTable, "AcDbLayerTableRecord", layer.Name);
                    Pair(62, layer.Color.Index);
                    Pair(6, "Continuous");
                }
                EndTable();

                string styleTable = Table("STYLE", 1);
                textStyle = Record("STYLE", styleTable, "AcDbTextStyleTableRecord", "Standard");
                Pair(40, 0.0);
                Pair(41, 1.0);
                Pair(50, 0.0);
                Pair(71, 0);
                Pair(42, 2.5);
                Pair(3, "txt");
                Pair(4, "");
                EndTable();

                string appid = Table("APPID", 1);
                Record("APPID", appid, "AcDbRegAppTableRecord", "ACAD");
                EndTable();

                string dimTable = Table("DIMSTYLE", dimStyles.Count);
                foreach (DimensionStyle style in dimStyles)
                {
                    Record("DIMSTYLE", dimTable, "AcDbDimStyleTableRecord", style.Name);
                    Pair(140, style.TextHeight);
                    Pair(41, style.ArrowSize);
                    Pair(147, style.TextOffset);
                    // Oblique ticks are drawn in place of arrows when DIMTSZ is set.
                    if (style.DimArrow1 == DimensionArrowhead.ArchitecturalTick) Pair(142, style.ArrowSize);
                    Pair(271, style.LengthPrecision);
                    Pair(44, style.ExtLineExtend);
                    Pair(42, style.ExtLineOffset);
                    Pair(340, textStyle);
                }
                EndTable();

                string recordTable = Table("BLOCK_RECORD", blockRecords.Count);
                foreach (KeyValuePair<string, string> record in blockRecords)
                {
                    Pair(0, "BLOCK_RECORD");
                    Pair(5, record.Value);
                    Pair(330, recordTable);
                    Pair(100, "AcDbSymbolTableRecord");
                    Pair(100, "AcDbBlockTableRecord");
                    Pair(2, record.Key);
                }
                EndTable();
                Pair(0, "ENDSEC");

                Pair(0, "SECTION");
                Pair(2, "BLOCKS");
                WriteBlock("*Model_Space", new List<EntityObject>());
                WriteBlock("*Paper_Space", new List<EntityObject>());
                foreach (Block block in blocks) WriteBlock(block.Name, block.Entities);
                foreach (KeyValuePair<Dimension, string> dim in dimBlocks) WriteBlock(dim.Value, new List<EntityObject>(), dim.Key);
                Pair(0, "ENDSEC");

                Pair(0, "SECTION");
                Pair(2, "ENTITIES");
                foreach (EntityObject entity in doc.entities) WriteEntity(entity, modelSpace);
                Pair(0, "ENDSEC");

                Pair(0, "SECTION");
                Pair(2, "OBJECTS");
                // The OBJECTS section here holds only the root dictionary and an empty group
                // dictionary. netDxf also writes objects such as the layout dictionary and its
                // layouts.
                string root = Next(), groups = Next();
                Pair(0, "DICTIONARY");
                Pair(5, root);
                Pair(330, 0);
                Pair(100, "AcDbDictionary");
                Pair(281, 1);
                Pair(3, "ACAD_GROUP");
                Pair(350, groups);
                Pair(0, "DICTIONARY");
                Pair(5, groups);
                Pair(330, root);
                Pair(100, "AcDbDictionary");
                Pair(281, 1);
                Pair(0, "ENDSEC");
                Pair(0, "EOF");

                string body = text.ToString();
                text.Clear();
                Pair(0, "SECTION");
                Pair(2, "HEADER");
                Pair(9, "$ACADVER");
                // Any version other than AutoCad2018 is labelled AC1024 (AutoCAD 2010) in this
                // stub. netDxf writes the code of the document's own version, for example AC1027
                // for AutoCad2013.
                Pair(1, doc.Version == DxfVersion.AutoCad2018 ? "AC1032" : "AC1024");
                Pair(9, "$DWGCODEPAGE");
                Pair(3, "ANSI_1252");
                Pair(9, "$HANDSEED");
                Pair(5, Next());
                Pair(0, "ENDSEC");
                return text + body;
            }

            private string Table(string name, int count)
            {
                string h = Next();
                Pair(0, "TABLE");
                Pair(2, name);
                Pair(5, h);
                Pair(330, 0);
                Pair(100, "AcDbSymbolTable");
                Pair(70, count);
                if (name == "DIMSTYLE")
                {
                    Pair(100, "AcDbDimStyleTable");
                    Pair(71, 0);
                }
                return h;
            }

            private void EndTable()
            {
                Pair(0, "ENDTAB");
            }

            private string Record(string type, string table, string subclass, string name)
            {
                string h = Next();
                Pair(0, type);
                Pair(type == "DIMSTYLE" ? 105 : 5, h);
                Pair(330, table);
                Pair(100, "AcDbSymbolTableRecord");
                Pair(100, subclass);
                Pair(2, name);
                Pair(70, 0);
                return h;
            }

            private void WriteBlock(string name, List<EntityObject> entities, Dimension dim = null)
            {
                string owner = blockRecords[name];
                Pair(0, "BLOCK");
                Pair(5, Next());
                Pair(330, owner);
                Pair(100, "AcDbEntity");
                if (name == "*Paper_Space") Pair(67, 1);
                Pair(8, "0");
                Pair(100, "AcDbBlockBegin");
                Pair(2, name);
                Pair(70, dim == null ? 0 : 1);
                Point(10, 0, 0, 0);
                Pair(3, name);
                Pair(1, "");
                foreach (EntityObject entity in entities) WriteEntity(entity, owner);
                if (dim != null) WriteDimensionGeometry(dim, owner);
                Pair(0, "ENDBLK");
                Pair(5, Next());
                Pair(330, owner);
                Pair(100, "AcDbEntity");
                if (name == "*Paper_Space") Pair(67, 1);
                Pair(8, "0");
                Pair(100, "AcDbBlockEnd");
            }

            private string Head(string type, EntityObject entity, string owner, string subclass)
            {
                string h = Next();
                Pair(0, type);
                Pair(5, h);
                Pair(330, owner);
                Pair(100, "AcDbEntity");
                Pair(8, entity.Layer.Name);
                if (entity.Color.Index != 256) Pair(62, entity.Color.Index);
                Pair(100, subclass);
                return h;
            }

            private void Normal(EntityObject entity)
            {
                if (entity.Normal.X != 0 || entity.Normal.Y != 0 || entity.Normal.Z != 1) Point(210, entity.Normal);
            }

            private void WriteEntity(EntityObject entity, string owner)
            {
                // An entity whose type has no case below writes nothing at all, so it silently
                // vanishes from the file. netDxf writes every entity type it models.
                switch (entity)
                {
                    case Line line:
                        Head("LINE", line, owner, "AcDbLine");
                        Point(10, line.StartPoint);
                        Point(11, line.EndPoint);
                        Normal(line);
                        break;
                    case LwPolyline lw:
                        Head("LWPOLYLINE", lw, owner, "AcDbPolyline");
                        Pair(90, lw.Vertexes.Count);
                        Pair(70, lw.IsClosed ? 1 : 0);
                        foreach (LwPolylineVertex v in lw.Vertexes)
                        {
                            Pair(10, v.Position.X);
                            Pair(20, v.Position.Y);
                            if (v.Bulge != 0) Pair(42, v.Bulge);
                        }
                        Normal(lw);
                        break;
                    case Polyline poly:
                        string polyHandle = Head("POLYLINE", poly, owner, "AcDb3dPolyline");
                        Pair(66, 1);
                        Point(10, 0, 0, 0);
                        Pair(70, 8 | (poly.IsClosed ? 1 : 0));
                        foreach (Vector3 v in poly.Vertexes)
                        {
                            Head("VERTEX", poly, polyHandle, "AcDbVertex");
                            Pair(100, "AcDb3dPolylineVertex");
                            Point(10, v);
                            Pair(70, 32);
                        }
                        Pair(0, "SEQEND");
                        Pair(5, Next());
                        Pair(330, polyHandle);
                        Pair(100, "AcDbEntity");
                        Pair(8, poly.Layer.Name);
                        break;
                    case Arc arc:
                        Head("ARC", arc, owner, "AcDbCircle");
                        Point(10, arc.Center);
                        Pair(40, arc.Radius);
                        Normal(arc);
                        Pair(100, "AcDbArc");
                        Pair(50, arc.StartAngle);
                        Pair(51, arc.EndAngle);
                        break;
                    case Ellipse ellipse:
                        Head("ELLIPSE", ellipse, owner, "AcDbEllipse");
                        Point(10, ellipse.Center);
                        double r = ellipse.Rotation * Math.PI / 180;
                        Point(11, ellipse.MajorAxis / 2 * Math.Cos(r), ellipse.MajorAxis / 2 * Math.Sin(r), 0);
                        Point(210, ellipse.Normal);
                        Pair(40, ellipse.MinorAxis / ellipse.MajorAxis);
                        Pair(41, ellipse.StartAngle * Math.PI / 180);
                        Pair(42, ellipse.EndAngle * Math.PI / 180);
                        break;
                    case Insert insert:
                        Head("INSERT", insert, owner, "AcDbBlockReference");
                        Pair(2, insert.Block.Name);
                        Point(10, insert.Position);
                        Pair(41, insert.Scale.X);
                        Pair(42, insert.Scale.Y);
                        Pair(43, insert.Scale.Z);
                        Pair(50, insert.Rotation);
                        break;
                    case MText mtext:
                        Head("MTEXT", mtext, owner, "AcDbMText");
                        Point(10, mtext.Position);
                        Pair(40, mtext.Height);
                        Pair(71, 1);
                        Pair(72, 5);
                        string value = mtext.Value;
                        for (; value.Length > 250; value = value.Substring(250)) Pair(3, value.Substring(0, 250));
                        Pair(1, value);
                        Pair(7, "Standard");
                        break;
                    case Text txt:
                        Head("TEXT", txt, owner, "AcDbText");
                        Point(10, txt.Position);
                        Pair(40, txt.Height);
                        Pair(1, txt.Value);
                        Pair(100, "AcDbText");
                        break;
                    case Hatch hatch:
                        Head("HATCH", hatch, owner, "AcDbHatch");
                        Point(10, 0, 0, 0);
                        Point(210, 0, 0, 1);
                        Pair(2, hatch.Pattern.Name);
                        Pair(70, hatch.Pattern.Name == "SOLID" ? 1 : 0);
                        Pair(71, 0);
                        Pair(91, hatch.BoundaryPaths.Count);
                        foreach (HatchBoundaryPath path in hatch.BoundaryPaths)
                        {
                            List<Line> edges = path.Edges.OfType<Line>().ToList();
                            Pair(92, 1);
                            Pair(93, edges.Count);
                            foreach (Line edge in edges)
                            {
                                Pair(72, 1);
                                Pair(10, edge.StartPoint.X);
                                Pair(20, edge.StartPoint.Y);
                                Pair(11, edge.EndPoint.X);
                                Pair(21, edge.EndPoint.Y);
                            }
                            Pair(97, 0);
                        }
                        Pair(75, 0);
                        Pair(76, 1);
                        Pair(98, 0);
                        break;
                    case Leader leader:
                        Head("LEADER", leader, owner, "AcDbLeader");
                        Pair(3, "Standard");
                        Pair(71, 1);
                        Pair(72, 0);
                        Pair(73, 3);
                        Pair(76, leader.Vertexes.Count);
                        foreach (Vector2 v in leader.Vertexes) Point(10, v);
                        break;
                    case LinearDimension linear:
                        WriteDimension(linear, owner, 0, linear.OnDimensionLine(linear.SecondReferencePoint), linear.OnDimensionLine(Middle(linear)));
                        Pair(100, "AcDbAlignedDimension");
                        Point(13, linear.FirstReferencePoint);
                        Point(14, linear.SecondReferencePoint);
                        Pair(50, linear.Rotation);
                        Pair(100, "AcDbRotatedDimension");
                        break;
                    case RadialDimension radial:
                        WriteDimension(radial, owner, 4, radial.SecondReferencePoint, Middle(radial));
                        Pair(100, "AcDbRadialDimension");
                        Point(15, radial.FirstReferencePoint);
                        Pair(40, radial.Offset);
                        break;
                }
            }

            private static Vector2 Middle(Dimension dim)
            {
                return new Vector2((dim.FirstReferencePoint.X + dim.SecondReferencePoint.X) / 2, (dim.FirstReferencePoint.Y + dim.SecondReferencePoint.Y) / 2);
            }

            private void WriteDimension(Dimension dim, string owner, int type, Vector2 definitionPoint, Vector2 textPoint)
            {
                Head("DIMENSION", dim, owner, "AcDbDimension");
                Pair(2, dimBlocks[dim]);
                Point(10, definitionPoint);
                Point(11, textPoint);
                Pair(70, type);
                Pair(42, dim.Measurement);
                Pair(3, dim.Style == null ? "Standard" : dim.Style.Name);
            }

            // The drawn form of a dimension: its lines, ticks and measurement text, in colour ByBlock.
            private void WriteDimensionGeometry(Dimension dim, string owner)
            {
                DimensionStyle style = dim.Style ?? dimStyles[0];
                List<Line> lines = new List<Line>();
                Vector2 from, to;
                if (dim is LinearDimension linear)
                {
                    from = linear.OnDimensionLine(linear.FirstReferencePoint);
                    to = linear.OnDimensionLine(linear.SecondReferencePoint);
                    foreach ((Vector2 point, Vector2 foot) in new[] { (linear.FirstReferencePoint, from), (linear.SecondReferencePoint, to) })
                    {
                        Vector2 dir = Unit(point, foot);
                        double length = Distance(point, foot);
                        if (length > style.ExtLineOffset) lines.Add(Segment(point, dir, style.ExtLineOffset, length + style.ExtLineExtend));
                    }
                }
                else
                {
                    from = dim.SecondReferencePoint;
                    to = dim.FirstReferencePoint;
                }
                lines.Add(new Line(from, to));
                Vector2 along = Unit(from, to);
                Vector2 tick = new Vector2((along.X - along.Y) / Math.Sqrt(2), (along.X + along.Y) / Math.Sqrt(2));
                // This stub draws oblique ticks at the ends, whatever arrowheads the style names.
                // A linear dimension gets one tick at each end and a radial dimension gets a tick
                // only at the point on the curve. netDxf draws the arrowheads that the dimension
                // style specifies.
                foreach (Vector2 end in dim is LinearDimension ? new[] { from, to } : new[] { to })
                {
                    lines.Add(Segment(end, tick, -style.ArrowSize / 2, style.ArrowSize / 2));
                }
                foreach (Line line in lines)
                {
                    line.Color = new AciColor(0);
                    WriteEntity(line, owner);
                }

                double angle = Math.Atan2(along.Y, along.X);
                if (angle > Math.PI / 2 || angle <= -Math.PI / 2) angle += Math.PI;
                double lift = style.TextOffset + style.TextHeight / 2;
                Head("MTEXT", new MText { Color = new AciColor(0) }, owner, "AcDbMText");
                Point(10, (from.X + to.X) / 2 - Math.Sin(angle) * lift, (from.Y + to.Y) / 2 + Math.Cos(angle) * lift, 0);
                Pair(40, style.TextHeight);
                Pair(71, 5);
                Pair(72, 5);
                Pair(1, (dim is RadialDimension ? "R" : "") + dim.Measurement.ToString("F" + style.LengthPrecision, CultureInfo.InvariantCulture));
                Pair(7, "Standard");
                Point(11, Math.Cos(angle), Math.Sin(angle), 0);
            }

            private static double Distance(Vector2 from, Vector2 to)
            {
                return Math.Sqrt((to.X - from.X) * (to.X - from.X) + (to.Y - from.Y) * (to.Y - from.Y));
            }

            private static Vector2 Unit(Vector2 from, Vector2 to)
            {
                double length = Distance(from, to);
                return length == 0 ? new Vector2(1, 0) : new Vector2((to.X - from.X) / length, (to.Y - from.Y) / length);
            }

            private static Line Segment(Vector2 origin, Vector2 dir, double start, double end)
            {
                return new Line(new Vector2(origin.X + dir.X * start, origin.Y + dir.Y * start), new Vector2(origin.X + dir.X * end, origin.Y + dir.Y * end));
            }
        }
    }
}
