/*
 * Holds the converter's shared drawing setup (static layers, dimension styles, resource DXF paths
 * and symbol sizes) and helpers that draw a room's wall-tile cutting summary, derive line
 * coefficients, load a resource insert and chain point lists into contours. drawWallTile reads a
 * JSON object of wall groups, each mapping shape names to a contour and an offsets list. It lays
 * the shapes out as dimensioned blocks in rows of nine on scaled sheet inserts, which getInsert
 * supplies. Whenever a column runs more than 7000 units below startY, it opens a new sheet 20000
 * units to the right. It returns each shape's unshifted outline through the blocks dictionary and
 * advances the caller's startX, while generateContour empties the two dictionaries it is given as
 * it walks them.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Vector2 = netDxf.Vector2;

namespace Converter
{
    partial class Manager
    {
        /// <summary>
        /// This is the folder of the running executable. Every resource path below is combined from
        /// it, so the resources folder must sit beside the executable.
        /// </summary>
        public static string ContentPath =
            Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        static string mode = "inner"; //内含装饰线
        static double baseOffset = 500; //原点偏移量

        /// <summary>
        /// Layers and dimension styles are static, so every drawing built through this class shares
        /// the same named instances.
        /// </summary>
        static Layer wallLayer = new Layer("wall");
        static Layer dimLayer = new Layer("tag") { Color = AciColor.Red };
        static Layer goodsLayer = new Layer("furniture") { Color = AciColor.Blue };
        static Layer windowDoorLayer = new Layer("hole") { Color = AciColor.Blue };
        static Layer textLayer = new Layer("text") { Color = AciColor.Yellow };
        static Layer paperLayer = new Layer("watermark") { Color = AciColor.Yellow };
        static DimensionStyle roomDimStyle = new DimensionStyle("RoomDimStyle") // 墙线及围合区域标注的标注样式
        {
            TextHeight = 100,
            ArrowSize = 50,
            TextOffset = 50,
            DimArrow1 = DimensionArrowhead.ArchitecturalTick,
            DimArrow2 = DimensionArrowhead.ArchitecturalTick,
            LengthPrecision = 0,
            ExtLineExtend = 200
        };
        static DimensionStyle dimStyle = new DimensionStyle("DimStyle") // 门洞、家具、物模墙线（内含墙面不需）标注的标注样式
        {
            TextHeight = 100,
            ArrowSize = 50,
            TextOffset = 50,
            DimArrow1 = DimensionArrowhead.ArchitecturalTick,
            DimArrow2 = DimensionArrowhead.ArchitecturalTick,
            LengthPrecision = 0,
            ExtLineOffset = 200
        };
        /// <summary>
        /// drawWallTile uses this style for tile edges longer than 20 drawing units, placing each
        /// dimension 200 units off its edge.
        /// </summary>
        static DimensionStyle tileDimStyle = new DimensionStyle("TileDimStyle") // 墙砖、墙刷中直线部分的标注样式
        {
            TextHeight = 100,
            DimArrow1 = DimensionArrowhead.ArchitecturalTick,
            DimArrow2 = DimensionArrowhead.ArchitecturalTick,
            LengthPrecision = 0,
            ExtLineOffset = 100
        };
        /// <summary>
        /// drawWallTile uses this style for the radial dimensions it adds on runs of short tile
        /// edges.
        /// </summary>
        static DimensionStyle arcTileDimStyle = new DimensionStyle("ArcTileDimStyle") // 墙砖、墙刷中弧线部分的标注样式
        {
            TextHeight = 100,
            DimArrow1 = DimensionArrowhead.ArchitecturalTick,
            DimArrow2 = DimensionArrowhead.ArchitecturalTick,
            LengthPrecision = 0,
        };

        /// <summary>
        /// Each of these files is read through getInsert, which takes the first insert in the file,
        /// so each file needs at least one block insert.
        /// </summary>
        static string window = Path.Combine(ContentPath, "resources", "window.dxf");
        static string bayWindow = Path.Combine(ContentPath, "resources", "bay_window.dxf");
        static string door = Path.Combine(ContentPath, "resources", "door.dxf");
        static string sofa = Path.Combine(ContentPath, "resources", "sofa.dxf");
        static string cabinet = Path.Combine(ContentPath, "resources", "cabinet.dxf");
        static string cabinetMiddle = Path.Combine(ContentPath, "resources", "cabinet_middle.dxf");
        static string table = Path.Combine(ContentPath, "resources", "table.dxf");
        static string windowFront = Path.Combine(ContentPath, "resources", "window_front.dxf");
        static string doorFront = Path.Combine(ContentPath, "resources", "door_front.dxf");
        static string sofaFront = Path.Combine(ContentPath, "resources", "sofa_front.dxf");
        static string cabinetFront = Path.Combine(ContentPath, "resources", "cabinet_front.dxf");
        static string cabinetMiddleFront = Path.Combine(ContentPath, "resources", "cabinet_middle_front.dxf");
        static string tableFront = Path.Combine(ContentPath, "resources", "table_front.dxf");
        static string wholePaper = Path.Combine(ContentPath, "resources", "whole_paper.dxf");
        static string tilePaper = Path.Combine(ContentPath, "resources", "tile_paper1.dxf");
        static string tilePaperSingle = Path.Combine(ContentPath, "resources", "tile_paper2.dxf");
        static string direction = Path.Combine(ContentPath, "resources", "direction.dxf");

        /// <summary>
        /// 物模图纸块
        /// </summary>
        static double windowTopSize = 47.24;
        static double doorTopSize = 28.74;
        static double[] windowSize = { 2.9733, 3.1033 }; //y,x,顶部z：45.27(窗户顶部高度161.958-窗户底部高度117.398-墙顶离楼面1900-304)
        static double[] bayWindowSize = { 40.51, 18.08 }; //y,x
        static double[] doorSize = { 2.4869, 4.917 }; //y,x,（门底部距离楼面80,门顶部距离楼面2080）
        static double[] sofaSize = { 5.62, 2.6467, 2.5533 }; //x,y,z 
        static double[] cabinetSize = { 6.8133, 1.5967, 2.2 }; //x,y,z
        static double[] cabinetSizeMiddleDS = { 4.8133, 3.8333 }; //x,y
        static double[] cabinetSizeMiddleQS = { 2.64, 2.7933 }; //x,y
        static double[] tableSize = { 6.82, 3.52, 2.2567 }; //x,y,z

        static object lockThis = new object();

        /// <summary>
        /// 绘制房间墙面瓷砖切割统计
        /// </summary>
        public static void drawWallTile(DxfDocument dxf, Dictionary<string, Block> blocks, JObject wallTiles,
            double tileScale, ref double startX, ref double startY, int roomCount, string roomName)
        {
            // Sums the shape entries of every wall group, skipping the two metadata keys. With a
            // total of zero the method returns before drawing anything and before startX is
            // advanced.
            int count = 0;
            double tempY;
            int tileCount;
            Insert tileInsert;
            Block wholeWallTileGraph;
            string type;
            MText mtext;

            foreach (var item in wallTiles.Properties())
            {
                if (item.Name == "wallInfo" || item.Name == "rawWall") continue;
                JObject wallTileGraph = (JObject)wallTiles.GetValue(item.Name);
                count += wallTileGraph.Properties().Count();
            }
            if (count == 0) return;
            // tempY is the downward-moving layout cursor. It starts 500 below the sheet's top
            // edge, where the title goes.
            tempY = startY - 500;

            //绘制墙砖底板
            tileInsert = getInsert(tilePaperSingle);
            // The background sheet is drawn at (startX, startY) at 26 times scale. The same
            // sheet-and-title steps repeat whenever a column fills.
            tileInsert.Position = new Vector3(startX, startY, 0);
            tileInsert.Scale = new Vector3(26, 26, 26);
            dxf.AddEntity(tileInsert);
            //绘制房间墙面切割
            wholeWallTileGraph = new Block(roomName + "所有墙面瓷砖");
            mtext = new MText();
            mtext.Write(roomName + "墙面瓷砖切割统计");
            mtext.Position = new Vector3(startX - 1200, tempY, 0);
            mtext.Height = 300;
            dxf.AddEntity(mtext);
            // Reserves 1000 units below the title before the first group label.
            tempY -= 1000;
            foreach (var item in wallTiles.Properties())
            {
                if (item.Name == "wallInfo" || item.Name == "rawWall") continue;
                // Tile columns start 6000 units left of the sheet origin.
                double startTileX = startX - 6000;
                JObject wallTileGraph = (JObject)wallTiles.GetValue(item.Name);
                // An empty group gets no label and takes no vertical space.
                if (wallTileGraph.Properties().Count() == 0) continue;
                tileCount = 0;
                int shapeCount = 0;
                double maxTileHeight = 0;
                type = "";
                // This first pass only measures the group: piece count, number of kept shapes and
                // row height. The label and the row spacing must be known before any tile is
                // drawn.
                foreach (var tiles in wallTileGraph.Properties())
                {
                    JObject tileShape = (JObject)wallTileGraph.GetValue(tiles.Name);
                    JArray tilesOffset = (JArray)tileShape.GetValue("offsets");
                    JArray tilesCountour = (JArray)tileShape.GetValue("contour");
                    //判断是否是异形瓷砖
                    JArray tilesCountourJudge = new JArray();
                    // Vertices whose edge to the next vertex is 15 drawing units or shorter are
                    // dropped. For example, with tileScale 1 an edge of 0.1 in the JSON becomes 10
                    // units and is dropped. Swapping and negating the axes leaves edge lengths
                    // unchanged, so only the scale matters here.
                    for (int i = 0; i < tilesCountour.Count; i++)
                    {
                        double x1 = -(double)((JObject)tilesCountour[i])["y"] * tileScale * 100;
                        double y1 = -(double)((JObject)tilesCountour[i])["x"] * tileScale * 100;
                        double x2 = -(double)((JObject)tilesCountour[(i + 1) % tilesCountour.Count])["y"] * tileScale * 100;
                        double y2 = -(double)((JObject)tilesCountour[(i + 1) % tilesCountour.Count])["x"] * tileScale * 100;
                        if (Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) <= 15) continue;
                        tilesCountourJudge.Add(tilesCountour[i]);
                    }
                    // A shape with fewer than three remaining vertices is treated as a sliver and
                    // left out of the count, the label and the drawing.
                    if (tilesCountourJudge.Count <= 2) continue;
                    tileCount += tilesOffset.Count;
                    shapeCount++;
                    // The first kept shape sets the material name. Later shapes replace it only
                    // while it is still an empty string.
                    if (type == "") type = (string)tileShape.GetValue("model");
                    List<double> tilesCountourY = new List<double>();
                    for (int i = 0; i < tilesCountour.Count; i++)
                    {
                        tilesCountourY.Add(-(double)((JObject)tilesCountour[i])["y"] * tileScale * 100);
                    }
                    // The row height is the largest y-span, the drawn height, among the kept
                    // shapes. The same value spaces every row of this group.
                    maxTileHeight = maxTileHeight < tilesCountourY.Max() - tilesCountourY.Min()
                        ? tilesCountourY.Max() - tilesCountourY.Min()
                        : maxTileHeight;
                }
                // When the cursor has gone more than 7000 units below startY, layout moves to a
                // fresh sheet 20000 units to the right and the cursor resets. The same check runs
                // before each tile.
                if (startY - tempY > 7000)
                {
                    startX += 20000;
                    startTileX = startX - 6000;
                    tempY = startY - 500;
                    //绘制墙砖底板
                    tileInsert = getInsert(tilePaperSingle);
                    tileInsert.Position = new Vector3(startX, startY, 0);
                    tileInsert.Scale = new Vector3(26, 26, 26);
                    dxf.AddEntity(tileInsert);
                    //绘制房间墙面切割
                    mtext = new MText();
                    mtext.Write(roomName + "墙面瓷砖切割统计");
                    mtext.Position = new Vector3(startX - 1200, tempY, 0);
                    mtext.Height = 300;
                    dxf.AddEntity(mtext);
                    tempY -= 1000;
                }
                mtext = new MText();
                // The label shows the model, or the group name when the model is null or empty,
                // followed by the total piece count summed over the group's offsets.
                mtext.Write("材料:" + (type != null && !type.Equals("") ? type : item.Name) + " " + tileCount + "片");
                mtext.Position = new Vector3(startTileX, tempY, 0);
                mtext.Height = 200;
                dxf.AddEntity(mtext);
                // Tiles are inserted at their centres, so dropping by a full row height plus 500
                // keeps the first row clear of the label.
                tempY -= maxTileHeight + 500;
                int tileIndex = 0;
                foreach (var tiles in wallTileGraph.Properties())
                {
                    JObject tileShape = (JObject)wallTileGraph.GetValue(tiles.Name);
                    JArray tilesCountour = (JArray)tileShape.GetValue("contour");
                    //再次判断是否是异形瓷砖
                    JArray tilesCountourJudge = new JArray();
                    // This repeats the first pass's filter so exactly the shapes counted in
                    // shapeCount are drawn. That keeps tileIndex in step with shapeCount for the
                    // row-break test below.
                    for (int i = 0; i < tilesCountour.Count; i++)
                    {
                        double x1 = -(double)((JObject)tilesCountour[i])["y"] * tileScale * 100;
                        double y1 = -(double)((JObject)tilesCountour[i])["x"] * tileScale * 100;
                        double x2 = -(double)((JObject)tilesCountour[(i + 1) % tilesCountour.Count])["y"] * tileScale * 100;
                        double y2 = -(double)((JObject)tilesCountour[(i + 1) % tilesCountour.Count])["x"] * tileScale * 100;
                        if (Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) <= 15) continue;
                        tilesCountourJudge.Add(tilesCountour[i]);
                    }
                    if (tilesCountourJudge.Count <= 2) continue;

                    if (startY - tempY > 7000)
                    {
                        startX += 20000;
                        startTileX = startX - 6000;
                        tempY = startY - 500;
                        //绘制墙砖底板
                        tileInsert = getInsert(tilePaperSingle);
                        tileInsert.Position = new Vector3(startX, startY, 0);
                        tileInsert.Scale = new Vector3(26, 26, 26);
                        dxf.AddEntity(tileInsert);
                        //绘制房间墙面切割
                        mtext = new MText();
                        mtext.Write(roomName + "墙面瓷砖切割统计");
                        mtext.Position = new Vector3(startX - 1200, tempY, 0);
                        mtext.Height = 300;
                        dxf.AddEntity(mtext);
                        tempY -= 1000;
                    }
                    // Nine tiles fit per row, 1500 units apart. For example, tileIndex 10 falls in
                    // column 1, so startTileX is startX minus 4500.
                    startTileX = startX - 6000 + tileIndex % 9 * 1500;
                    JArray tilesOffset = (JArray)tileShape.GetValue("offsets");
                    // The block name joins the group and shape names, while the outline block also
                    // carries roomName.
                    Block tileBlock = new Block(item.Name + tiles.Name);
                    LwPolyline tilePolyline = new LwPolyline();
                    LwPolyline graphPolyline = new LwPolyline(); //block轮廓
                    //tile拓扑
                    List<double> tilesCountourAllX = new List<double>();
                    List<double> tilesCountourAllY = new List<double>();
                    for (int i = 0; i < tilesCountour.Count; i++)
                    {
                        tilesCountourAllX.Add((double)((JObject)tilesCountour[i])["x"] * tileScale * 100);
                        tilesCountourAllY.Add(-(double)((JObject)tilesCountour[i])["y"] * tileScale * 100);
                    }
                    // The bounding-box midpoint becomes the block origin. The tile outline and its
                    // edges are shifted by it, but graphPolyline keeps the raw scaled coordinates.
                    double tilesPointX = (tilesCountourAllX.Max() + tilesCountourAllX.Min()) / 2;
                    double tilesPointY = (tilesCountourAllY.Max() + tilesCountourAllY.Min()) / 2;
                    List<LineFormula> lineList = new List<LineFormula>();
                    // The modulo closes the outline, so the last vertex's edge runs back to the
                    // first and lineList holds one edge per vertex.
                    for (int i = 0; i < tilesCountour.Count; i++)
                    {
                        JObject tilePoint1 = (JObject)tilesCountour[i];
                        JObject tilePoint2 = (JObject)tilesCountour[(i + 1) % tilesCountour.Count];
                        lineList.Add(new LineFormula((double)tilePoint1["x"] * tileScale * 100 - tilesPointX, -(double)tilePoint1["y"] * tileScale * 100 - tilesPointY, (double)tilePoint2["x"] * tileScale * 100 - tilesPointX, -(double)tilePoint2["y"] * tileScale * 100 - tilesPointY));
                        tilePolyline.Vertexes.Add(new LwPolylineVertex((double)tilePoint1["x"] * tileScale * 100 - tilesPointX, -(double)tilePoint1["y"] * tileScale * 100 - tilesPointY));
                        graphPolyline.Vertexes.Add(new LwPolylineVertex((double)tilePoint1["x"] * tileScale * 100, -(double)tilePoint1["y"] * tileScale * 100));
                    }
                    //标注
                    for (int i = 0; i < lineList.Count;)
                    {
                        // Edges longer than 20 units get a linear dimension. Shorter edges,
                        // including those between 15 and 20 that passed the filter, go to the
                        // radial check below.
                        if (lineList[i].length > 20)
                        {
                            LinearDimension dimension = new LinearDimension(lineList[i].line, 200, lineList[i].rotation,
                                tileDimStyle);
                            dimension.Layer = dimLayer;
                            tileBlock.Entities.Add(dimension);
                            i++;
                            continue;
                        }
                        // Each point is computed from a pair of consecutive edges. If the (i, i+1)
                        // and (i+1, i+2) pairs give the same point within 0.01, edge i lies inside
                        // a run that shares that point and is skipped.
                        Vector2 lastPoint = lineList[i].getNormalIntersection(lineList[(i + 1) % lineList.Count]);
                        Vector2 nextPoint = lineList[(i + 1) % lineList.Count].getNormalIntersection(lineList[(i + 2) % lineList.Count]);
                        if (Math.Abs(lastPoint.X - nextPoint.X) < 0.01 && Math.Abs(lastPoint.Y - nextPoint.Y) < 0.01)
                        {
                            i++;
                            continue;
                        }
                        // A radial dimension is added only when the (i−1, i) pair matches the (i,
                        // i+1) point but the next pair does not. This places one dimension per
                        // run, at the run's last edge, centred on the shared point and passing
                        // through edge i's start.
                        Vector2 poi = lineList[(lineList.Count - 1 + i) % lineList.Count].getNormalIntersection(lineList[i]);
                        if (Math.Abs(poi.X - lastPoint.X) >= 0.01 || Math.Abs(poi.Y - lastPoint.Y) >= 0.01)
                        {
                            i++;
                            continue;
                        }
                        RadialDimension radialDimension = new RadialDimension(poi, new Vector2(lineList[i].line.StartPoint.X, lineList[i].line.StartPoint.Y), 200, arcTileDimStyle);
                        radialDimension.Layer = dimLayer;
                        tileBlock.Entities.Add(radialDimension);
                        i++;
                    }
                    //序号、轮廓
                    tilePolyline.IsClosed = true;
                    tileBlock.Entities.Add(tilePolyline);
                    Block graphBlock = new Block(roomName + item.Name + tiles.Name + "contour");
                    graphPolyline.IsClosed = true;
                    graphBlock.Entities.Add(graphPolyline);
                    // Dictionary.Add throws ArgumentException if this group-and-shape name pair is
                    // already a key, since the key does not include roomName.
                    blocks.Add(tileBlock.Name, graphBlock);
                    mtext = new MText();
                    mtext.Write(tiles.Name + "号 " + tilesOffset.Count + "片");
                    // The count label sits 300 units left of the insert point and half a row
                    // height plus 200 units below it, under the tile.
                    mtext.Position = new Vector3(startTileX - 300, tempY - maxTileHeight / 2 - 200, 0);
                    mtext.Height = 100;
                    dxf.AddEntity(mtext);
                    Insert tileBlockInsert = new Insert(tileBlock)
                    { Position = new Vector3(startTileX, tempY, 0) };
                    dxf.AddEntity(tileBlockInsert);

                    tileIndex++;
                    // After every ninth tile the cursor drops a row, unless that tile was the
                    // group's last kept shape. For example, with shapeCount 9 no empty row is left
                    // before the 1400-unit group gap.
                    if (tileIndex % 9 == 0 && tileIndex != shapeCount)
                    {
                        tempY -= maxTileHeight + 700;
                    }
                }
                tempY -= 1400;
            }
            // Because startX is passed by ref, the caller's next room starts 20000 units further
            // right. startY is left unchanged.
            startX += 20000;
        }

        /// <summary>
        /// 一般式直线方程的系数a, b, c和点到直线的距离 Ax + By + C = 0;
        /// </summary>
        /// <param name="x1">第一个点的横坐标</param>
        /// <param name="y1">第一个点的纵坐标</param>
        /// <param name="x2">第二个点的横坐标</param>
        /// <param name="y2">第二个点的纵坐标</param>
        public static double[] lineFormula(double x1, double y1, double x2, double y2)
        {
            // The result is {a, b, c, r}, where r = |c|/√(a²+b²) is the distance from the origin
            // to the line. For example, the horizontal line (0,3)-(4,3) gives a=0, b=1, c=−3, r=3,
            // and the vertical line (2,0)-(2,5) gives a=1, b=0, c=−2, r=2. Both branches use exact
            // equality against zero.
            double a = 0, b = 0;
            if (x2 - x1 == 0)
            {
                a = 1;
                b = 0;
            }
            else if (y2 - y1 == 0)
            {
                a = 0;
                b = 1;
            }
            else
            {
                a = (y2 - y1) / (x2 - x1);
                b = 1;
            }
            double c = -(a * x1 + b * y1);
            double r = Math.Abs(c) / Math.Sqrt(a * a + b * b);
            return new double[] { a, b, c, r };
        }

        /// <summary>
        /// 打开dxf块并读取
        /// </summary>
        public static Insert getInsert(string filePath)
        {
            // The whole file is loaded on each call. First() throws InvalidOperationException when
            // the file has no inserts, and a clone is returned rather than the instance held by
            // the temporary document.
            DxfDocument temp = DxfDocument.Load(filePath);
            Insert insert = (Insert)temp.Inserts.First().Clone();
            return insert;
        }

        /// <summary>
        /// offsets墙面挂件轮廓顶点排序
        /// </summary>
        public static JArray generateContour(Dictionary<string, List<Vector2>> pointsDict, Dictionary<string, List<Vector2>> pointsDictReverse, JArray contours, Vector2 offset)
        {
            // Keys are "x,y" strings of a list's starting point, and the walk prefers pointsDict
            // over pointsDictReverse at each step. Matched entries are removed from the caller's
            // dictionaries as they are used.
            JArray pointCoordinates = new JArray();
            List<Vector2> pointsList = null;
            if (pointsDict.Count > 0) pointsList = pointsDict.First().Value;
            else if (pointsDictReverse.Count > 0) pointsList = pointsDictReverse.First().Value;
            // The chain starts from the first entry's first point. Each later lookup uses the
            // previous list's last point, so the junction point appears twice in a row in the
            // output.
            string key = pointsList.First().X + "," + pointsList.First().Y;
            do
            {
                for (int j = 0; j < pointsList.Count; j++)
                {
                    JObject pointCoordinate = new JObject();
                    pointCoordinate.Add("x", pointsList[j].X - offset.X);
                    pointCoordinate.Add("y", pointsList[j].Y - offset.Y);
                    pointCoordinates.Add(pointCoordinate);
                }
                if (pointsDict.ContainsKey(key)) pointsDict.Remove(key);
                else pointsDictReverse.Remove(key);
                key = pointsList.Last().X + "," + pointsList.Last().Y;
            } while (pointsDict.TryGetValue(key, out pointsList) || pointsDictReverse.TryGetValue(key, out pointsList));
            contours.Add(pointCoordinates);
            // Each call emits one contour and recurses while entries remain, so the recursion
            // depth equals the number of contours.
            if (pointsDict.Count > 0 || pointsDictReverse.Count > 0) generateContour(pointsDict, pointsDictReverse, contours, offset);
            return contours;
        }
    }
}
