/*
 * Reads DXF drawings with netDxf and turns them into other forms. One method rebuilds the first
 * block reference of a file in a fresh AutoCAD 2010 document, with wipeouts replaced by closed
 * polylines. Another flattens lines, polylines, arcs and ellipses into straight segments and
 * writes them as JSON contours, centred on their bounding box, next to the source file. Three wall
 * methods turn JSON point loops into Line entities of a block, sharing a string-keyed map so that
 * a segment already drawn in either direction by an earlier call is skipped; the order of those
 * calls therefore decides which list and layer a shared segment ends up in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using log4net;
using Newtonsoft.Json;
using netDxf.Header;
using netDxf.Blocks;
using System.Diagnostics;

namespace Converter
{
    partial class Manager
    {

        /// <summary>
        /// Rewrites the file in place. The first Insert in the document is rebuilt as a new block
        /// of the same name, placed in a new AutoCAD 2010 document that holds only that reference,
        /// and saved over the input path, which is returned. Entities outside that block are not
        /// carried over.
        /// </summary>
        public static string rebuildDxfBlock(string file)
        {
            try{


                // load an existent DXF file
                DxfDocument doc = DxfDocument.Load(file);

                // Every copied entity is moved onto the document's first layer.
                Layer layer = doc.Layers.First();

                // An empty insert list makes this indexing throw, and the catch below turns that
                // into an empty return.
                Insert insert = doc.Inserts[0];

                Block block = new Block(insert.Block.Name);

                // The first pass copies everything except wipeouts, so all copied entities come
                // before the replacement polylines in the new block's entity order.
                foreach (var child in insert.Block.Entities)
                {
                    child.Layer = layer;
                    if (child.GetType() != typeof(Wipeout)){
                        block.Entities.Add((EntityObject)child.Clone());
                    }
                }
                // A second pass over the same entities handles only wipeouts; only the X and Y of
                // each boundary vertex are kept.
                foreach (var child in insert.Block.Entities)
                {
                    if (child.GetType() == typeof(Wipeout))
                    {
                        Wipeout wipeout = (Wipeout)child;
                        LwPolyline lwPolyline = new LwPolyline();
                        // Each Wipeout's clipping boundary becomes a closed lightweight polyline
                        // with the same vertices.
                        foreach (Vector2 vector2  in wipeout.ClippingBoundary.Vertexes){
                            lwPolyline.Vertexes.Add(new LwPolylineVertex(vector2.X, vector2.Y));
                        }
                        // IsClosed adds the edge from the last vertex back to the first.
                        lwPolyline.IsClosed = true;
                        block.Entities.Add(lwPolyline);
                    }
                }
                

                // Only the block is passed, so the original insert's position, scale and rotation
                // are not copied.
                Insert newInsert = new Insert(block);

                DxfDocument newDoc = new DxfDocument(DxfVersion.AutoCad2010);
                newDoc.AddEntity(newInsert);

                // save the DXF document to a file
                newDoc.Save(file);
                return file;
            }
            catch (Exception e)
            {
				// Failures go to the app log and the console, and the empty string signals the
				// failure to the caller.
				AppLog.Debug(e.StackTrace);
				AppLog.Debug(e.Message);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return "";
            }

        }

        /// <summary>
        /// Flattens the drawing's lines, polylines, ellipses and arcs into straight segments and
        /// stores their bounding-box size in width and height. Each segment is written as a
        /// two-point array, relative to the box centre, under "contours" in a JSON file at the
        /// input path with a .json extension. That path is returned, or an empty string on failure.
        /// </summary>
        public static string readParquet(string file, ref double width, ref double height)
        {
            
            try
            {

                // load an existent DXF file
                DxfDocument doc = DxfDocument.Load(file);

                DxfDocument newDoc = new DxfDocument();

                JObject parquetObject = new JObject();

                // lines holds every segment in the output frame: each point's X is multiplied by
                // the entity's Normal.Z and Y is kept, so an entity whose normal is (0, 0, -1) is
                // mirrored across the Y axis.
                List<Line> lines = new List<Line>();

                foreach (var line in doc.Lines)
                {
                    // Zero-length lines are dropped, so they neither add a contour nor widen the
                    // bounding box.
                    if (line.StartPoint.X == line.EndPoint.X && line.StartPoint.Y == line.EndPoint.Y)
                    {
                        continue;
                    }
                    newDoc.AddEntity((Line)line.Clone());

                    Vector2 startPoint = new Vector2(line.StartPoint.X * line.Normal.Z, line.StartPoint.Y);
                    Vector2 endPoint = new Vector2(line.EndPoint.X * line.Normal.Z, line.EndPoint.Y);
                    lines.Add(new Line(startPoint, endPoint));
                }

                foreach (var lwpolyline in doc.LwPolylines)
                {
                    newDoc.AddEntity((LwPolyline)lwpolyline.Clone());

                    // Only the Line and Arc results of Explode are used; anything else it returns
                    // is skipped.
                    List<EntityObject> explodedEntities = lwpolyline.Explode();
                    for(var i = 0; i < explodedEntities.Count; i++){
                        if (explodedEntities[i].GetType() == typeof(Line))
                        {
                            Line line = (Line)explodedEntities[i];
                            Vector2 startPoint = new Vector2(line.StartPoint.X * line.Normal.Z, line.StartPoint.Y);
                            Vector2 endPoint = new Vector2(line.EndPoint.X * line.Normal.Z, line.EndPoint.Y);
                            lines.Add(new Line(startPoint, endPoint));
                            continue;
                        }
                        if (explodedEntities[i].GetType() == typeof(Arc))
                        {
                            Arc arc = (Arc)explodedEntities[i];

                            // Sets the segment count for the arc. When both angles are non-zero,
                            // it is the absolute span truncated to an integer, halved with integer
                            // division, plus 2; for example, 30° to 120.5° gives 90 / 2 + 2 = 47.
                            // An arc that starts or ends at exactly 0° always gets 180.
                            double delta = (arc.StartAngle != 0 && arc.EndAngle != 0) ? ((int)Math.Abs(arc.EndAngle - arc.StartAngle) / 2) + 2 : 180;
                            // ToPolyline samples points along the arc, and each consecutive pair
                            // becomes one segment.
                            LwPolyline points = arc.ToPolyline((int)delta);
                            for(var j = 0; j < points.Vertexes.Count - 1; j++)
                            {
                                Vector2 startPoint = new Vector2(points.Vertexes[j].Position.X * points.Normal.Z, points.Vertexes[j].Position.Y);
                                // The arc is open, so the last vertex starts no segment.
                                Vector2 endPoint = new Vector2(points.Vertexes[j + 1].Position.X * points.Normal.Z, points.Vertexes[j + 1].Position.Y);
                                lines.Add(new Line(startPoint, endPoint));
                            }
                            continue;
                        }
                    }
                }

                // Heavy polylines follow the same path as lightweight ones, except that their arc
                // pieces get one fewer segment (+1 instead of +2).
                foreach (var polyline in doc.Polylines)
                {
                    newDoc.AddEntity((Polyline)polyline.Clone());

                    List<EntityObject> explodedEntities = polyline.Explode();
                    for (var i = 0; i < explodedEntities.Count; i++)
                    {
                        if (explodedEntities[i].GetType() == typeof(Line))
                        {
                            Line line = (Line)explodedEntities[i];
                            Vector2 startPoint = new Vector2(line.StartPoint.X * line.Normal.Z, line.StartPoint.Y);
                            Vector2 endPoint = new Vector2(line.EndPoint.X * line.Normal.Z, line.EndPoint.Y);
                            lines.Add(new Line(startPoint, endPoint));
                            continue;
                        }
                        if (explodedEntities[i].GetType() == typeof(Arc))
                        {
                            Arc arc = (Arc)explodedEntities[i];

                            double delta = (arc.StartAngle != 0 && arc.EndAngle != 0) ? ((int)Math.Abs(arc.EndAngle - arc.StartAngle) / 2) + 1 : 180;
                            LwPolyline points = arc.ToPolyline((int)delta);
                            for (var j = 0; j < points.Vertexes.Count - 1; j++)
                            {
                                Vector2 startPoint = new Vector2(points.Vertexes[j].Position.X * points.Normal.Z, points.Vertexes[j].Position.Y);
                                Vector2 endPoint = new Vector2(points.Vertexes[j + 1].Position.X * points.Normal.Z, points.Vertexes[j + 1].Position.Y);
                                lines.Add(new Line(startPoint, endPoint));
                            }
                            continue;
                        }
                    }
                }

                foreach (var ell in doc.Ellipses)
                {
                    newDoc.AddEntity((Ellipse)ell.Clone());

                    // Ellipses use the +1 rule.
                    double delta = (ell.StartAngle != 0 && ell.EndAngle != 0) ? ((int)Math.Abs(ell.EndAngle - ell.StartAngle) / 2) + 1 : 180;
                    LwPolyline points = ell.ToPolyline((int)delta);
                    // The modulo index joins the last vertex back to the first, so each sampled
                    // ellipse becomes a closed loop of Count segments rather than Count − 1.
                    for (var j = 0; j < points.Vertexes.Count; j++)
                    {
                        Vector2 startPoint = new Vector2(points.Vertexes[j].Position.X * points.Normal.Z, points.Vertexes[j].Position.Y);
                        Vector2 endPoint = new Vector2(points.Vertexes[(j + 1) % points.Vertexes.Count].Position.X * points.Normal.Z, points.Vertexes[(j + 1) % points.Vertexes.Count].Position.Y);
                        lines.Add(new Line(startPoint, endPoint));
                    }
                }


                // Standalone arcs use the +2 rule of lightweight-polyline arcs and, like them,
                // stay open: n vertices give n − 1 segments.
                foreach (var arc in doc.Arcs)
                {
                    newDoc.AddEntity((Arc)arc.Clone());

                    double delta = (arc.StartAngle != 0 && arc.EndAngle != 0) ? ((int)Math.Abs(arc.EndAngle - arc.StartAngle) / 2) + 2 : 180;
                    LwPolyline points = arc.ToPolyline((int)delta);
                    for (var j = 0; j < points.Vertexes.Count - 1; j++)
                    {
                        Vector2 startPoint = new Vector2(points.Vertexes[j].Position.X * points.Normal.Z, points.Vertexes[j].Position.Y);
                        Vector2 endPoint = new Vector2(points.Vertexes[j + 1].Position.X * points.Normal.Z, points.Vertexes[j + 1].Position.Y);
                        lines.Add(new Line(startPoint, endPoint));
                    }
                }

                // Block references are only cloned into newDoc; their contents add nothing to
                // lines, width or height.
                foreach (var insert in doc.Inserts)
                {
                    newDoc.AddEntity((Insert)insert.Clone());

                }

                // Both lists collect every segment endpoint, so each segment contributes two
                // values to each list.
                List<double> xAxis = new List<double>();
                List<double> yAxis = new List<double>();
                foreach (var line in lines)
                {
                    xAxis.Add(line.StartPoint.X);
                    xAxis.Add(line.EndPoint.X);
                    yAxis.Add(line.StartPoint.Y);
                    yAxis.Add(line.EndPoint.Y);
                }
                // When no segment was collected, width and height keep the caller's values, but
                // Max on the empty lists below throws, so the method ends in the catch with an
                // empty return.
                if (xAxis.Count > 0)
                {
                    width = xAxis.Max() - xAxis.Min();
                }
                if (yAxis.Count > 0)
                {
                    height = yAxis.Max() - yAxis.Min();
                }
                // The centre is the middle of the bounding box. For example, X from 0 to 200 and Y
                // from −50 to 50 give width 200, height 100 and centre (100, 0), so the point (0,
                // 50) is written as x −100, y 50.
                Vector2 center = new Vector2((xAxis.Max() + xAxis.Min()) / 2, (yAxis.Max() + yAxis.Min()) / 2);

                JArray contours = new JArray();

                foreach (var line in lines)
                {
                    // Each contour is one segment, written as [{x, y}, {x, y}] from start to end;
                    // segments are not joined into longer chains.
                    JArray pointsJSON = new JArray();

                    JObject startPoints = new JObject();
                    startPoints.Add("x", line.StartPoint.X - center.X);
                    startPoints.Add("y", line.StartPoint.Y - center.Y);
                    pointsJSON.Add(startPoints);

                    JObject endPoints = new JObject();
                    endPoints.Add("x", line.EndPoint.X - center.X);
                    endPoints.Add("y", line.EndPoint.Y - center.Y);
                    pointsJSON.Add(endPoints);

                    contours.Add(pointsJSON);
                }

                parquetObject.Add("contours", contours);

                // File.Create replaces any existing JSON file of that name.
                using (FileStream fs = File.Create(Path.ChangeExtension(file, "json")))
                {
                    // GetBytes does not emit the byte-order mark even though the encoding is built
                    // with one, so the file holds only the JSON text.
                    Byte[] info = new UTF8Encoding(true).GetBytes(parquetObject.ToString());
                    // Add some information to the file.
                    fs.Write(info, 0, info.Length);
                }

                return Path.ChangeExtension(file, "json");
            }
            catch (Exception e)
            {
                AppLog.Debug(e.StackTrace);
                AppLog.Debug(e.Message);
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return "";
            }

        }

        /// <summary>
        /// Sums (x2 − x1)(y2 + y1) / 2 over every edge of the closed loop, with the last point
        /// wrapping to the first; this equals minus the signed area. A negative sum means
        /// counter-clockwise in a Y-up frame, and the list is then reversed in place so it ends up
        /// clockwise. For example, (0,0), (1,0), (1,1), (0,1) sums to −1 and is reversed. Empty,
        /// single-point or zero-area lists give 0 and are left unchanged.
        /// </summary>
        private static void checkOrReversePoints(List<Vector2> points)
        {
            double sum = 0.0;
            for (int i = 0; i < points.Count; i++)
            {
                int j = (i + 1) % points.Count;
                Vector2 v1 = points[i];
                Vector2 v2 = points[j];
                sum += (v2.X - v1.X) * (v2.Y + v1.Y) / 2;
            }
            if (sum < 0)
            {
                points.Reverse();
            }
        }

        /// <summary>
        /// Samples the arc with a precision of 30 and treats each returned vertex as an offset from
        /// the centre, shifting it by Center; only X and Y are used, so the arc's normal and
        /// elevation play no part.
        /// </summary>
        private static List<Vector2> generatePointsForArc(Arc arc){
            List<Vector2> points = new List<Vector2>();
            foreach(var v in arc.PolygonalVertexes(30)){
                points.Add(new Vector2(v.X + arc.Center.X, v.Y + arc.Center.Y));
            }
            return points;
        }

        /// <summary>
        /// Does the same as the arc version, for ellipses.
        /// </summary>
        private static List<Vector2> generatePointsForEllipse(Ellipse ellipse)
        {
            List<Vector2> points = new List<Vector2>();
            foreach (var v in ellipse.PolygonalVertexes(30))
            {
                points.Add(new Vector2(v.X + ellipse.Center.X, v.Y + ellipse.Center.Y));
            }
            return points;
        }

        /// <summary>
        /// Draws each closed outline of outLines into the block and appends one list of copies per
        /// outline to lines, even when every segment was a duplicate and the list is empty. Points
        /// arrive as {x, y} objects and are mapped to (−y·100, −x·100), so {x: 1.5, y: 2} becomes
        /// (−200, −150).
        /// </summary>
        public static void drawOutWallLine(Block block, JArray outLines, Dictionary<string, Line> vectorLineMap, List<List<Line>> lines)
        {
            foreach (JArray outline in outLines)
            {
                int n = outline.Count;
                List<Line> outlineLines = new List<Line>();
                for (int i = 0; i < n; ++i)
                {
                    // Each index i pairs with the point before it, and i = 0 pairs with the last
                    // point, which closes the loop; a one-point outline yields a single
                    // zero-length segment.
                    int previous = i - 1;
                    if (previous < 0) previous = n - 1;
                    Vector2 start = new Vector2(-(double)outline[previous]["y"] * 100, -(double)outline[previous]["x"] * 100);
                    Vector2 end = new Vector2(-(double)outline[i]["y"] * 100, -(double)outline[i]["x"] * 100);
                    // The key joins the four coordinates as text. Both directions are stored, so a
                    // segment already drawn by this or an earlier call, either way round, is
                    // skipped here.
                    if (!vectorLineMap.ContainsKey(start.X + "" + start.Y + "" + end.X + "" + end.Y) && !vectorLineMap.ContainsKey(end.X + "" + end.Y + "" + start.X + "" + start.Y))
                    {
                        // Unlike the middle and inner walls, no layer is set on these segments.
                        Line segment = new Line(start, end);
                        block.Entities.Add(segment);
                        // lines receives clones, so later changes to those entries do not touch
                        // the entities in the block.
                        outlineLines.Add((Line)segment.Clone());
                        vectorLineMap[start.X + "" + start.Y + "" + end.X + "" + end.Y] = segment;
                        vectorLineMap[end.X + "" + end.Y + "" + start.X + "" + start.Y] = segment;
                    }
                }
                lines.Add(outlineLines);
            }
        }
        /// <summary>
        /// Draws the single closed loop middleWalls on wallLayer, skipping segments already in
        /// vectorLineMap. Only when the shared mode is "middle" are new segments also grouped by
        /// direction in lineMap and scored in rotationMap.
        /// </summary>
        public static void drawMiddleWallLine(Block block, JArray middleWalls, Dictionary<string, Line> vectorLineMap, Dictionary<double, List<Line>> lineMap, Dictionary<double, double[]> rotationMap)
        {
            int n = middleWalls.Count;
            for (int i = 0; i < n; ++i)
            {
                int previous = i - 1;
                if (previous < 0) previous = n - 1;
                Vector2 start = new Vector2(-(double)middleWalls[previous]["y"] * 100, -(double)middleWalls[previous]["x"] * 100);
                Vector2 end = new Vector2(-(double)middleWalls[i]["y"] * 100, -(double)middleWalls[i]["x"] * 100);
                if (!vectorLineMap.ContainsKey(start.X + "" + start.Y + "" + end.X + "" + end.Y) && !vectorLineMap.ContainsKey(end.X + "" + end.Y + "" + start.X + "" + start.Y))
                {
                    Line segment = new Line(start, end);
                    segment.Layer = wallLayer;
                    vectorLineMap[start.X + "" + start.Y + "" + end.X + "" + end.Y] = segment;
                    vectorLineMap[end.X + "" + end.Y + "" + start.X + "" + start.Y] = segment;
                    block.Entities.Add(segment);
                    if(mode == "middle")
                    {
                        // lineFormula gets the coordinates scaled by a further 100. For each
                        // angle, rotationMap keeps the result with the largest element at index 3,
                        // and the first one seen wins ties.
                        double[] formulaLine = lineFormula(start.X * 100, start.Y * 100, end.X * 100, end.Y * 100);
                        // Gives the direction in degrees, in the range (−180, 180]. A segment from
                        // (0,0) to (0,100) gives 90, and the same segment drawn the other way
                        // gives −90, a separate key. Keys are exact doubles, so nearly parallel
                        // segments are not merged.
                        double ang = Math.Atan2((end.Y - start.Y), (end.X - start.X)) / Math.PI * 180;
                        if (!rotationMap.ContainsKey(ang) || rotationMap[ang][3] < formulaLine[3])
                        {
                            rotationMap[ang] = formulaLine;
                        }
                        // lineMap holds the same Line object as the block, not a copy.
                        lineMap[ang] = lineMap.ContainsKey(ang) ? lineMap[ang] : new List<Line>();
                        lineMap[ang].Add(segment);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same loop and de-duplication as the middle walls, for inWalls, with grouping
        /// gated on mode "inner". In addition, clones of all new segments go to linesExclude as one
        /// list per call, which is empty if every segment was a duplicate.
        /// </summary>
        public static void drawInnerWallLine(Block block, JArray inWalls, Dictionary<string, Line> vectorLineMap, Dictionary<double, List<Line>> lineMap, Dictionary<double, double[]> rotationMap, List<List<Line>> linesExclude)
        {
            int n = inWalls.Count;
            List<Line> innerLines = new List<Line>();
            for (int i = 0; i < n; ++i)
            {
                int previous = i - 1;
                if (previous < 0) previous = n - 1;
                Vector2 start = new Vector2(-(double)inWalls[previous]["y"] * 100, -(double)inWalls[previous]["x"] * 100);
                Vector2 end = new Vector2(-(double)inWalls[i]["y"] * 100, -(double)inWalls[i]["x"] * 100);
                if (!vectorLineMap.ContainsKey(start.X + "" + start.Y + "" + end.X + "" + end.Y) && !vectorLineMap.ContainsKey(end.X + "" + end.Y + "" + start.X + "" + start.Y))
                {
                    Line segment = new Line(start, end);
                    segment.Layer = wallLayer;
                    block.Entities.Add(segment);
                    vectorLineMap[start.X + "" + start.Y + "" + end.X + "" + end.Y] = segment;
                    vectorLineMap[end.X + "" + end.Y + "" + start.X + "" + start.Y] = segment;
                    // innerLines gets a clone, while the block and lineMap share the original.
                    innerLines.Add((Line)segment.Clone());
                    if (mode == "inner")
                    {
                        double[] formulaLine = lineFormula(start.X * 100, start.Y * 100, end.X * 100, end.Y * 100);
                        double ang = Math.Atan2((end.Y - start.Y), (end.X - start.X)) / Math.PI * 180;
                        if (!rotationMap.ContainsKey(ang) || rotationMap[ang][3] < formulaLine[3])
                        {
                            rotationMap[ang] = formulaLine;
                        }
                        lineMap[ang] = lineMap.ContainsKey(ang) ? lineMap[ang] : new List<Line>();
                        lineMap[ang].Add(segment);
                    }
                }
            }
            linesExclude.Add(innerLines);
        }

    }
}
