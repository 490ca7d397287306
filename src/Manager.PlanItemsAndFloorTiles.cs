/*
 * Turns room plan JSON into netDxf geometry: furniture and openings become outlines and block
 * inserts, walls become a grey solid hatch, and labels or line maps become dimensions. A second
 * part lays out a floor-tile cutting sheet for one room, one tile drawing per shape. JSON lengths
 * are multiplied by 100 throughout, and JSON x and z become negated drawing axes. drawFurn appends
 * window and door outlines to the caller's linesExclude list, and drawWallHatch reads that list,
 * so it has to run after every drawFurn call whose outlines should be included. drawFloorTile
 * moves the caller's startX through a ref parameter so that later sheets land further to the
 * right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;
using netDxf.Tables;
using netDxf.Entities;
using netDxf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Converter
{
    partial class Manager
    {
        /// <summary>
        /// Builds a rotated rectangle from the item's box, position and Y rotation, then picks
        /// layers, a block symbol and the entities to add by the "furnSet" value; window and door
        /// outlines are also handed back through linesExclude.
        /// </summary>
        public static void drawFurn(Block block, JObject furn, List<List<Line>> linesExclude)
        {
            // Index 0 of "box" is the extent called diffX and index 1 is diffY; both are
            // multiplied by 100 like every other JSON length here.
            double diffX = (double)furn.GetValue("box")[0] * 100;
            double diffY = (double)furn.GetValue("box")[1] * 100;
            // Drawing X comes from negated JSON z, drawing Y from negated JSON x, and drawing Z
            // from JSON y, so plan view looks down the JSON y axis.
            Vector3 position = new Vector3(-(double)furn.GetValue("position")["z"] * 100, -(double)furn.GetValue("position")["x"] * 100, (double)furn.GetValue("position")["y"] * 100);
            // The scale components are reordered the same way as position; below, only Z is read,
            // and only by the bay-window branch.
            Vector3 scale = new Vector3((double)furn.GetValue("scale")["z"], (double)furn.GetValue("scale")["x"], (double)furn.GetValue("scale")["y"]);

            double d2 = diffY / 2;
            double d1 = diffX / 2;

            // dp is the half-diagonal, which is the distance from the centre to each corner.
            double dp = Math.Sqrt(d2 * d2 + d1 * d1);
            double rx = (double)furn["rotation"]["y"];
            // Example: box (2, 1) gives d1 = 100, d2 = 50, dp ≈ 111.8 and atan ≈ 1.107 rad; with
            // rx = 0 the four angles yield corner offsets (50, 100), (-50, 100), (-50, -100) and
            // (50, -100), so diffY spans drawing X and diffX spans drawing Y.
            double atan = Math.Atan2(d1, d2);
            double angle1 = atan + rx;
            double angle2 = Math.PI - atan + rx;
            double angle3 = atan + Math.PI + rx;
            double angle4 = 2 * Math.PI - atan + rx;

            // Each corner is the centre plus dp along its angle, and adding rx to every angle
            // turns the whole rectangle around the centre.
            Vector2 point1 = new Vector2(position.X + dp * Math.Cos(angle1), position.Y + dp * Math.Sin(angle1));
            Vector2 point2 = new Vector2(position.X + dp * Math.Cos(angle2), position.Y + dp * Math.Sin(angle2));
            Vector2 point3 = new Vector2(position.X + dp * Math.Cos(angle3), position.Y + dp * Math.Sin(angle3));
            Vector2 point4 = new Vector2(position.X + dp * Math.Cos(angle4), position.Y + dp * Math.Sin(angle4));

            Line line1 = new Line(point1, point2);
            Line line2 = new Line(point2, point3);
            Line line3 = new Line(point3, point4);
            Line line4 = new Line(point4, point1);

            // The hatch boundary uses clones taken at this point, so the bay-window shift applied
            // to line1 to line4 later does not move the hatch.
            Hatch hatch = new Hatch(HatchPattern.Solid, new List<HatchBoundaryPath> {
                new HatchBoundaryPath(new List<EntityObject> {
                    (Line)line1.Clone(), (Line)line2.Clone(), (Line)line3.Clone(), (Line)line4.Clone()})
            }, true);

            // Only the exact strings "window", "door", "sofa", "cabinet" and "table" get their own
            // branch; any other value, including a missing key, falls through to the plain
            // outline-and-hatch case.
            if ((string)furn.GetValue("furnSet") == "window")
            {
                if ((string)furn.GetValue("feature") == "C")
                {
                    // Moves the outline by half of diffY along the rotation direction. Example: rx
                    // = 0 and d2 = 50 move every point 50 units toward +X.
                    double diffPX = d2 * Math.Cos(rx);
                    double diffPY = d2 * Math.Sin(rx);

                    // Z is written as 0 here, so shifted lines lie flat even though the outline
                    // points came from Vector2 values.
                    line1.StartPoint = new Vector3(line1.StartPoint.X + diffPX, line1.StartPoint.Y + diffPY, 0);
                    line1.EndPoint = new Vector3(line1.EndPoint.X + diffPX, line1.EndPoint.Y + diffPY, 0);
                    line2.StartPoint = new Vector3(line2.StartPoint.X + diffPX, line2.StartPoint.Y + diffPY, 0);
                    line2.EndPoint = new Vector3(line2.EndPoint.X + diffPX, line2.EndPoint.Y + diffPY, 0);
                    line3.StartPoint = new Vector3(line3.StartPoint.X + diffPX, line3.StartPoint.Y + diffPY, 0);
                    line3.EndPoint = new Vector3(line3.EndPoint.X + diffPX, line3.EndPoint.Y + diffPY, 0);
                    line4.StartPoint = new Vector3(line4.StartPoint.X + diffPX, line4.StartPoint.Y + diffPY, 0);
                    line4.EndPoint = new Vector3(line4.EndPoint.X + diffPX, line4.EndPoint.Y + diffPY, 0);
                }

                line1.Layer = windowDoorLayer;
                line2.Layer = windowDoorLayer;
                line3.Layer = windowDoorLayer;
                line4.Layer = windowDoorLayer;

                hatch.Layer = windowDoorLayer;

                block.Entities.Add(line1);
                block.Entities.Add(line2);
                block.Entities.Add(line3);
                block.Entities.Add(line4);

                if ((string)furn.GetValue("feature") == "C")
                {
                    Insert insert = getInsert(bayWindow);
                    insert.Layer = windowDoorLayer;
                    // Converts radians to degrees and turns the symbol by a quarter turn. Example:
                    // rx = π/2 gives 90 − 90 = 0° for the bay window, while the plain window
                    // branch gives 90 + 90 = 180°.
                    insert.Rotation = (rx / Math.PI) * 180 - 90;
                    insert.Position = position;
                    // Both X and Y scale come from diffX against the symbol's first size
                    // component, which keeps the symbol's proportions; Z comes from the item's own
                    // scale.
                    insert.Scale = new Vector3(diffX / bayWindowSize[0], diffX / bayWindowSize[0], scale.Z);
                    block.Entities.Add(insert);
                } else
                {
                    Insert insert = getInsert(window);
                    insert.Layer = windowDoorLayer;
                    insert.Rotation = (rx / Math.PI) * 180 + 90;
                    insert.Position = position;
                    // X and Y use the same factor, which is diffX divided by windowTopSize and
                    // multiplied by the fixed constant, so the symbol keeps its aspect ratio and
                    // the item's Z scale is not used.
                    insert.Scale = new Vector3(0.03937 * diffX / windowTopSize, 0.03937 * diffX / windowTopSize, 1);
                    block.Entities.Add(insert);
                }

                // Fresh clones go into linesExclude so that the outline list and the block do not
                // share the Line objects already added above, some of which may have been shifted.
                List<Line> outline = new List<Line> {
                    (Line)line1.Clone(), (Line)line2.Clone(), (Line)line3.Clone(), (Line)line4.Clone()};
                // drawWallHatch reads these outlines back as extra boundary paths of the wall
                // hatch.
                linesExclude.Add(outline);
            }
            else if ((string)furn.GetValue("furnSet") == "door")
            {
                line1.Layer = windowDoorLayer;
                line2.Layer = windowDoorLayer;
                line3.Layer = windowDoorLayer;
                line4.Layer = windowDoorLayer;

                hatch.Layer = windowDoorLayer;

                block.Entities.Add(line1);
                block.Entities.Add(line2);
                block.Entities.Add(line3);
                block.Entities.Add(line4);

                Insert insert = getInsert(door);
                insert.Layer = windowDoorLayer;
                insert.Rotation = (rx / Math.PI) * 180 + 90;
                insert.Position = position;
                // Uses the same width-only scaling as the plain window, measured against
                // doorTopSize.
                insert.Scale = new Vector3(0.03937 * diffX / doorTopSize, 0.03937 * diffX / doorTopSize, 1);
                block.Entities.Add(insert);

                List<Line> outline = new List<Line> {
                    (Line)line1.Clone(), (Line)line2.Clone(), (Line)line3.Clone(), (Line)line4.Clone()};
                linesExclude.Add(outline);
            }
            else if ((string)furn.GetValue("furnSet") == "sofa")
            {
                line1.Layer = goodsLayer;
                line2.Layer = goodsLayer;
                line3.Layer = goodsLayer;
                line4.Layer = goodsLayer;

                hatch.Layer = windowDoorLayer;

                block.Entities.Add(line1);
                block.Entities.Add(line2);
                block.Entities.Add(line3);
                block.Entities.Add(line4);

                Insert insert = getInsert(sofa);
                insert.Layer = goodsLayer;
                insert.Rotation = (rx / Math.PI) * 180 - 90;
                insert.Position = position;
                // Unlike windows, the sofa is scaled separately in each direction, so diffX and
                // diffY can stretch the symbol unevenly.
                insert.Scale = new Vector3(diffX / sofaSize[0], diffY / sofaSize[1], 1);
                block.Entities.Add(insert);

            }
            else if ((string)furn.GetValue("furnSet") == "cabinet")
            {
                // The long-to-short ratio picks the symbol. Example: 200 × 80 gives 2.5, which
                // selects cabinet, while 120 × 80 gives 1.5, which selects cabinetMiddle. A diffY
                // of 0 makes the ratio infinite and chooses cabinet; both zero gives NaN and
                // chooses cabinetMiddle.
                if ((diffX / diffY) > 2)
                {
                    Insert insert = getInsert(cabinet);
                    insert.Layer = goodsLayer;
                    insert.Rotation = (rx / Math.PI) * 180 - 90;
                    insert.Position = position;
                    insert.Scale = new Vector3(diffX / cabinetSize[0], diffY / cabinetSize[1], 1);
                    block.Entities.Add(insert);
                }
                else
                {
                    Insert insert = getInsert(cabinetMiddle);
                    insert.Layer = goodsLayer;
                    insert.Rotation = (rx / Math.PI) * 180 - 90;
                    insert.Position = position;
                    insert.Scale = new Vector3(diffX / cabinetSizeMiddleDS[0], diffY / cabinetSizeMiddleDS[1], 1);
                    block.Entities.Add(insert);
                }
            }
            else if ((string)furn.GetValue("furnSet") == "table")
            {
                // Tables add only the scaled symbol, with no outline lines and no hatch.
                Insert insert = getInsert(table);
                insert.Layer = goodsLayer;
                insert.Rotation = (rx / Math.PI) * 180 - 90;
                insert.Position = position;
                insert.Scale = new Vector3(diffX / tableSize[0], diffY / tableSize[1], 1);
                block.Entities.Add(insert);
            }
            else
            {
                // Items with an unrecognised furnSet are drawn as the bare rectangle on the goods
                // layer.
                line1.Layer = goodsLayer;
                line2.Layer = goodsLayer;
                line3.Layer = goodsLayer;
                line4.Layer = goodsLayer;

                hatch.Layer = goodsLayer;

                block.Entities.Add(line1);
                block.Entities.Add(line2);
                block.Entities.Add(line3);
                block.Entities.Add(line4);
                // This fallback is the only branch that adds the solid hatch to the block.
                block.Entities.Add(hatch);
            }
        }

        /// <summary>
        /// Puts every wall polygon and every window or door outline into one shared path list, so
        /// all of them become boundaries of a single hatch with one colour.
        /// </summary>
        public static void drawWallHatch(Block block, List<List<Line>> lines, List<List<Line>> linesExclude)
        {
            List<HatchBoundaryPath> paths = new List<HatchBoundaryPath>();
            foreach (List<Line> line in lines)
            {
                paths.Add(new HatchBoundaryPath(line));
            }

            foreach (List<Line> line in linesExclude)
            {
                paths.Add(new HatchBoundaryPath(line));
            }

            // The final argument true is passed for every path set, and the dark grey colour set
            // next applies to the whole combined fill.
            Hatch hatch = new Hatch(HatchPattern.Solid, paths, true);
            hatch.Color = AciColor.DarkGray;
            block.Entities.Add(hatch);
        }

        /// <summary>
        /// Adds one aligned dimension for each JSON label whose scaled length is at least about
        /// 200.1, placing it at offset 200 in the room dimension style.
        /// </summary>
        public static void drawDimension(Block block, JArray labels)
        {
            foreach (JObject label in labels)
            {

                JObject start = (JObject)label.GetValue("start");
                JObject end = (JObject)label.GetValue("end");
                // The distance is computed after the ×100 scaling. Example: start (0, 0) and end
                // (0, 1.5) give 150, so the label is skipped; end (0, 3) gives 300, so it is kept.
                if (Math.Sqrt((-(double)start.GetValue("y") * 100 + (double)end.GetValue("y") * 100) * (-(double)start.GetValue("y") * 100 + (double)end.GetValue("y") * 100) + (-(double)start.GetValue("x") * 100 + (double)end.GetValue("x") * 100) * (-(double)start.GetValue("x") * 100 + (double)end.GetValue("x") * 100)) < 200.1)
                    continue;

                // Arguments go in the order negated y, negated x for the start and then for the
                // end, matching the axis swap used in drawFurn, each multiplied by 100.
                LineFormula lf = new LineFormula(-(double)start.GetValue("y") * 100, -(double)start.GetValue("x") * 100, -(double)end.GetValue("y") * 100, -(double)end.GetValue("x") * 100);

                LinearDimension dim = new LinearDimension(lf.line, 200 , lf.rotation, roomDimStyle);
                dim.Layer = dimLayer;
                block.Entities.Add(dim);
            }
        }

        /// <summary>
        /// The dictionary key of each line list is used as the rotation of every dimension in that
        /// list; each dimension sits at −baseOffset in the general dimension style.
        /// </summary>
        public static void drawDimension(Block block, Dictionary<double, List<Line>> lineMap, Dictionary<double, double[]> rotationMap)
        {
            foreach (double key in lineMap.Keys)
            {
                foreach (Line line in lineMap[key])
                {
                    LinearDimension dim = new LinearDimension(line, -baseOffset, key, dimStyle);
                    dim.Layer = dimLayer;
                    block.Entities.Add(dim);
                }
            }
        }

        /// <summary>
        /// Draws a cutting sheet for one room: a paper frame and title, then for each material a
        /// heading and a grid of tile shapes, each with dimensions and a count. It starts a new
        /// frame 20000 units to the right whenever the column grows taller than 7000. startY is
        /// only read, and startX comes back advanced.
        /// </summary>
        public static void drawFloorTile(DxfDocument dxf, Dictionary<string, Block> blocks, JObject floorTiles, double tileScale, ref double startX, ref double startY, int roomCount, string roomName)
        {
            int totalCount = 0;

            // The first pass adds up the tile entries under every key except "rawWall"; this total
            // only decides whether anything is drawn at all.
            foreach (JProperty floorTile in floorTiles.Properties())
            {
                if (floorTile.Name == "rawWall")
                {
                    continue;
                }
                JObject tileJson = (JObject)floorTiles.GetValue(floorTile.Name);
                totalCount = totalCount + tileJson.Properties().Count();
            }

            // If there are no tiles, nothing is added and startX stays unchanged, so the next room
            // reuses the same position.
            if (totalCount == 0)
            {
                return;
            }

            double yy = startY - 500;

            // The frame symbol is inserted at a fixed scale of 26 with its insertion point at
            // (startX, startY); the title sits 1200 to the left and 500 below.
            Insert insert = getInsert(tilePaperSingle);
            insert.Position = new Vector3(startX, startY, 0);
            insert.Scale = new Vector3(26, 26, 26);
            dxf.AddEntity(insert);

            MText titleText = new MText();
            titleText.Write(roomName + "地面瓷砖切割统计");
            titleText.Position = new Vector3(startX - 1200, yy, 0);
            titleText.Height = 300;
            dxf.AddEntity(titleText);

            yy = yy - 1000;

            // For each material a first loop measures the tiles for the heading, and a second loop
            // draws them; both apply the same edge filter.
            foreach (JProperty floorTile in floorTiles.Properties())
            {
                if (floorTile.Name == "rawWall")
                {
                    continue;
                }
                JObject tileJson = (JObject)floorTiles.GetValue(floorTile.Name);
                if (tileJson.Properties().Count() == 0)
                {
                    continue;
                }

                // tileCount is the total piece count for the material, from the summed "offsets"
                // entries. maxTileHeight is the widest tile extent in X and sets the row height.
                // model is the first non-empty model name.
                int tileCount = 0;
                int drawnCount = 0;
                double maxTileHeight = 0;
                string model = "";
                foreach (JProperty tile in tileJson.Properties())
                {
                    JObject eachTileJson = (JObject)tileJson.GetValue(tile.Name);
                    JArray tileCountour = (JArray)eachTileJson.GetValue("contour");
                    JArray tileCountours = new JArray();
                    for (int k = 0; k < tileCountour.Count; k++)
                    {
                        double y1 = -(double)((JObject)tileCountour[k])["y"] * tileScale * 100;
                        double x1 = -(double)((JObject)tileCountour[k])["x"] * tileScale * 100;
                        double y2 = -(double)((JObject)tileCountour[(k + 1) % tileCountour.Count])["y"] * tileScale * 100;
                        double x2 = -(double)((JObject)tileCountour[(k + 1) % tileCountour.Count])["x"] * tileScale * 100;

                        // A contour point counts only when the edge to the next point, with
                        // wrap-around, is longer than 15 after scaling. Example: with tileScale 1,
                        // points 0.1 apart give 10 and are dropped, while points 0.2 apart give 20
                        // and are kept.
                        if (Math.Sqrt((y2 - y1) * (y2 - y1) + (x2 - x1) * (x2 - x1)) > 15)
                        {
                            tileCountours.Add(tileCountour[k]);
                        }
                    }

                    // A tile needs more than two such edges to be counted or drawn. The filtered
                    // list is used only for this test, and the drawing below still uses every
                    // contour point.
                    if (tileCountours.Count > 2)
                    {
                        JArray tileOffset = (JArray)eachTileJson.GetValue("offsets");
                        tileCount = tileCount + tileOffset.Count;
                        drawnCount++;

                        List<double> allX = new List<double>();
                        for (int k = 0; k < tileCountour.Count; k++)
                        {
                            allX.Add(-(double)((JObject)tileCountour[k])["x"] * tileScale * 100);
                        }
                        // The X span is taken from all contour points, not only the filtered ones.
                        if (maxTileHeight == 0 || maxTileHeight < (allX.Max() - allX.Min()))
                        {
                            maxTileHeight = (allX.Max() - allX.Min());
                        }
                        if (model == "")
                        {
                            model = (string)eachTileJson.GetValue("model");
                        }
                    }
                }

                // Column x positions start 6000 to the left of the frame's insertion point.
                double xx1 = startX - 6000;
                // Starts a new sheet once the drawn column is more than 7000 below startY.
                // Example: with startY 0 and yy at −7200, 7200 > 7000, so startX moves 20000 to
                // the right and yy resets to −500.
                if (startY - yy > 7000)
                {
                    startX = startX + 20000;
                    xx1 = startX - 6000;
                    yy = startY - 500;

                    insert = getInsert(tilePaperSingle);
                    insert.Position = new Vector3(startX, startY, 0);
                    insert.Scale = new Vector3(26, 26, 26);
                    dxf.AddEntity(insert);

                    titleText = new MText();
                    titleText.Write(roomName + "地面瓷砖切割统计");
                    titleText.Position = new Vector3(startX - 1200, yy, 0);
                    titleText.Height = 300;
                    dxf.AddEntity(titleText);

                    yy = yy - 1000;
                }

                titleText = new MText();
                // The heading uses the first model name if it is non-null and non-empty, and
                // otherwise the material key; the piece count is tileCount.
                titleText.Write("材料:" + ((model != null && !model.Equals("")) ? model : floorTile.Name) + " " + tileCount + "片");
                titleText.Position = new Vector3(xx1, yy, 0);
                titleText.Height = 200;
                dxf.AddEntity(titleText);

                // The first row of tiles is placed one full tile height plus 500 below the
                // heading.
                yy = yy - maxTileHeight - 500;

                // j counts only the tiles actually drawn and is not reset on a new sheet, so a
                // grid can continue mid-row on the next frame.
                int j = 0;
                // This loop repeats the same edge filter as the first pass, so the tiles drawn
                // here are exactly the drawnCount tiles counted there.
                foreach (JProperty tile in tileJson.Properties())
                {
                    JObject eachTileJson = (JObject)tileJson.GetValue(tile.Name);
                    JArray tileCountour = (JArray)eachTileJson.GetValue("contour");
                    JArray tileCountours = new JArray();
                    for (int k = 0; k < tileCountour.Count; k++)
                    {
                        double y1 = -(double)((JObject)tileCountour[k])["y"] * tileScale * 100;
                        double x1 = -(double)((JObject)tileCountour[k])["x"] * tileScale * 100;
                        double y2 = -(double)((JObject)tileCountour[(k + 1) % tileCountour.Count])["y"] * tileScale * 100;
                        double x2 = -(double)((JObject)tileCountour[(k + 1) % tileCountour.Count])["x"] * tileScale * 100;

                        if (Math.Sqrt((y2 - y1) * (y2 - y1) + (x2 - x1) * (x2 - x1)) > 15)
                        {
                            tileCountours.Add(tileCountour[k]);
                        }
                    }

                    if (tileCountours.Count > 2)
                    {
                        // The overflow check runs again before every tile, so a long grid can
                        // spill onto several sheets.
                        if (startY - yy > 7000)
                        {
                            startX = startX + 20000;
                            xx1 = startX - 6000;
                            yy = startY - 500;

                            insert = getInsert(tilePaperSingle);
                            insert.Position = new Vector3(startX, startY, 0);
                            insert.Scale = new Vector3(26, 26, 26);
                            dxf.AddEntity(insert);

                            titleText = new MText();
                            titleText.Write(roomName + "地面瓷砖切割统计");
                            titleText.Position = new Vector3(startX - 1200, yy, 0);
                            titleText.Height = 300;
                            dxf.AddEntity(titleText);

                            yy = yy - 1000;
                        }


                        // Nine tiles fit in a row, spaced 1500 apart. Example: j = 10 gives j % 9
                        // = 1, so x = startX − 4500.
                        xx1 = startX - 6000 + j % 9 * 1500;
                        JArray tileOffset = (JArray)eachTileJson.GetValue("offsets");

                        // The block name joins the material key and the tile key, so it is not
                        // tied to the room.
                        Block block = new Block(floorTile.Name + tile.Name);
                        LwPolyline polyline = new LwPolyline();
                        LwPolyline polyline1 = new LwPolyline();

                        List<double> allY = new List<double>();
                        List<double> allX = new List<double>();
                        for (int k = 0; k < tileCountour.Count; k++)
                        {
                            allY.Add(-(double)((JObject)tileCountour[k])["y"] * tileScale * 100);
                            allX.Add(-(double)((JObject)tileCountour[k])["x"] * tileScale * 100);
                        }
                        // The bounding-box centre is subtracted below so the displayed shape and
                        // its dimensions are centred on the insert point. Example: X from 100 to
                        // 300 gives centreX = 200, so the shape spans −100 to 100.
                        double centerY = (allY.Max() + allY.Min()) / 2;
                        double centerX = (allX.Max() + allX.Min()) / 2;

                        List<LineFormula> lines = new List<LineFormula>();
                        for (int k = 0; k < tileCountour.Count; k++)
                        {
                            JObject item = (JObject)tileCountour[k];
                            JObject item1 = (JObject)tileCountour[(k + 1) % tileCountour.Count];
                            lines.Add(new LineFormula(-(double)item["y"] * tileScale * 100 - centerY, -(double)item["x"] * tileScale * 100 - centerX, -(double)item1["y"] * tileScale * 100 - centerY, -(double)item1["x"] * tileScale * 100 - centerX));

                            // polyline holds the centred shape for display, and polyline1 keeps
                            // the scaled, uncentred coordinates for the contour block.
                            polyline.Vertexes.Add(new LwPolylineVertex(-(double)item["y"] * tileScale * 100 - centerY, -(double)item["x"] * tileScale * 100 - centerX));
                            polyline1.Vertexes.Add(new LwPolylineVertex(-(double)item["y"] * tileScale * 100, -(double)item["x"] * tileScale * 100));
                        }

                        for (int k = 0; k < lines.Count; k++)
                        {
                            // Edges longer than 20 get a linear dimension at offset −200. Shorter
                            // edges are treated as possible arc pieces and get a radius dimension
                            // instead.
                            if (lines[k].length > 20)
                            {
                                LinearDimension dim = new LinearDimension(lines[k].line, -200, lines[k].rotation, tileDimStyle);
                                dim.Layer = dimLayer;
                                block.Entities.Add(dim);
                            }
                            else
                            {
                                // The points that getNormalIntersection returns for the pairs (k,
                                // k+1) and (k+1, k+2) are compared. If they match within 0.01,
                                // edge k is skipped because the run with a shared point continues
                                // past it.
                                Vector2 intersection1 = lines[k].getNormalIntersection(lines[(k + 1) % lines.Count]);
                                Vector2 intersection2 = lines[(k + 1) % lines.Count].getNormalIntersection(lines[(k + 2) % lines.Count]);

                                if (Math.Abs(intersection1.X - intersection2.X) < 0.01 && Math.Abs(intersection1.Y - intersection2.Y) < 0.01)
                                {
                                    continue;
                                }

                                // A radius dimension is added only when the point for the pair
                                // (k−1, k) matches the point for (k, k+1). Together with the check
                                // above, this leaves one dimension at the last short edge of each
                                // matching run, measured from that shared point to edge k's start.
                                Vector2 intersection3 = lines[(lines.Count - 1 + k) % lines.Count].getNormalIntersection(lines[k]);
                                if (Math.Abs(intersection3.X - intersection1.X) < 0.01 && Math.Abs(intersection3.Y - intersection1.Y) < 0.01)
                                {
                                    RadialDimension radialDimension = new RadialDimension(intersection3, new Vector2(lines[k].line.StartPoint.X, lines[k].line.StartPoint.Y), 200, arcTileDimStyle);
                                    radialDimension.Layer = dimLayer;
                                    block.Entities.Add(radialDimension);
                                } else
                                {
                                    continue;
                                }
                            }
                        }
                        polyline.IsClosed = true;

                        block.Entities.Add(polyline);

                        // The uncentred outline goes into its own block whose name also includes
                        // the room name, so it keeps the tile's original position.
                        Block block1 = new Block(roomName + floorTile.Name + tile.Name + "contour");
                        polyline1.IsClosed = true;
                        block1.Entities.Add(polyline1);
                        // The dictionary key is the centred block's name, which has no room name,
                        // so Dictionary.Add throws if two rooms share a material key and tile key.
                        blocks.Add(block.Name, block1);

                        titleText = new MText();
                        titleText.Write(tile.Name + "号 " + tileOffset.Count + "片");
                        // The label sits 300 to the left of the tile and below its centre by half
                        // of the row height plus 200. It shows the tile key and the number of
                        // "offsets" entries.
                        titleText.Position = new Vector3(xx1 - 300, yy - maxTileHeight / 2 - 200, 0);
                        titleText.Height = 100;
                        dxf.AddEntity(titleText);

                        Insert insert1 = new Insert(block) { Position = new Vector3(xx1, yy, 0) };
                        dxf.AddEntity(insert1);
                        j++;

                        // After every ninth drawn tile the row drops by the tile height plus 700;
                        // this is skipped after the last tile so the material gap below is not
                        // doubled.
                        if (j % 9 == 0 && j != drawnCount)
                        {
                            yy = yy - maxTileHeight - 700;
                        }
                    }

                }

                // Leaves a gap of 1400 before the next material's heading.
                yy = yy - 1400;
            }

            // startX always moves on by 20000 after drawing, so the caller's next sheet begins to
            // the right of the last frame used here.
            startX = startX + 20000;
        }
    }
}
