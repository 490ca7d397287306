/*
 * Lays one room's floor and wall tiling onto paired sheets in a DXF document, reading the room
 * from a JSON object passed in args. It sizes a drawing scale from the room's extent and
 * perimeter, adds sheet frames and titles, then builds floor tile blocks in plain and labelled
 * form, the wall outline with dimensions, doors, windows and a hatch, and places several copies on
 * the sheets. It then builds one elevation per wall tile entry, letters the wall faces and lays
 * the elevations out four per sheet. The ref offsets carry layout state: totalYOffset drops by
 * 100×scale on entry and 600×scale on exit, while xOffset and yOffset are shared by drawFloorTile
 * and drawWallTile.
 */
using log4net;
using Newtonsoft.Json.Linq;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Converter
{
    internal partial class Manager
    {
        /// <summary>
        /// args must be an object[] holding a work path string, the room index and the room JObject
        /// in that order; any other shape fails at the casts below. Plan coordinates come from JSON
        /// by multiplying by 100 and mapping (x, y) to (−y, −x), so the JSON x axis becomes the
        /// drawing's vertical axis.
        /// </summary>
        private static void exportSingleRoomTileData(object args, ref DxfDocument dxf, ref double totalXOffset, ref double totalYOffset)
        {
            //解析房间数据
            object[] arr = (object[])args;
            string workpath = (string)arr[0];
            int index = (int)arr[1];
            JObject roomObj = (JObject)arr[2];

            // jt only receives the out value of TryGetValue calls; the code re-reads each key with
            // GetValue after the check.
            JToken jt;
            // outPointList is the room polygon used for scaling, sheet placement and the block
            // outline further down; it is treated as closed, so its last point joins back to the
            // first.
            JArray pointList = (JArray)roomObj.GetValue("outPointList");//房间所有点
            //计算地面长度范围
            List<double> pointXs = new List<double>();
            List<double> pointYs = new List<double>();
            double len = 0;
            // Right after this loop, scale = max(roomW × 2 / 800, len / 1000) × 2.2, with roomW =
            // 5000 + spread of pointYs. Example: JSON x from 0 to 40 gives a spread of 4000 and
            // roomW 9000; 9000 × 2 / 800 = 22.5 beats 14000 / 1000 = 14, so scale = 22.5 × 2.2 =
            // 49.5, and totalYOffset then drops by 100 × scale = 4950.
            for (int i = 0; i < pointList.Count; i++)
            {
                // Adds the length of the edge from point i to the next, wrapping with the modulo,
                // in ×100 units. Example: a 40 by 30 rectangle gives edges 4000, 3000, 4000 and
                // 3000, so len = 14000.
                len += Math.Sqrt(
    (((double)pointList[i]["y"] * 100) - ((double)pointList[(i + 1) % pointList.Count]["y"] * 100)) * (((double)pointList[i]["y"] * 100) - ((double)pointList[(i + 1) % pointList.Count]["y"] * 100)) +
    (((double)pointList[i]["x"] * 100) - ((double)pointList[(i + 1) % pointList.Count]["x"] * 100)) * (((double)pointList[i]["x"] * 100) - ((double)pointList[(i + 1) % pointList.Count]["x"] * 100))
    );
                // The spread of pointYs (maximum minus minimum) drives the room width here and the
                // vertical placement of every drawing below.
                pointXs.Add(-(double)pointList[i]["y"] * 100);
                pointYs.Add(-(double)pointList[i]["x"] * 100);
            }

            //得到室内范围
            double roomW = 5000 + pointYs.Max() - pointYs.Min();
            //计算比例尺,地面铺贴纸比例
            double scale = (roomW * 2 / 800 > len / 1000 ? roomW * 2 / 800 : len / 1000) * 2.2;

            //铺贴纸下移
            totalYOffset = totalYOffset - 100 * scale;

            //判断是否有包不规则房间
            int pointCount = 0;
            // pointCount counts the nonzero entries of pointFlags; the same array later tags each
            // wall segment.
            foreach (int flag in (JArray)roomObj.GetValue("pointFlags"))
            {
                if (flag != 0)
                    pointCount++;
            }
            // Integer division truncates toward zero, so 0 to 4 flagged points give one sheet
            // pair, 5 to 8 give two, 9 to 12 give three.
            int paperCount = (pointCount - 1) / 4 + 1;
            string title = "房间" + index;
            if (roomObj.TryGetValue("roomType", out jt))
            {
                // A roomType that is a JObject replaces the default title with its name unless
                // that name is 无房间类型; a roomType of any other token type keeps the default 房间 plus
                // index.
                if (roomObj.GetValue("roomType").GetType() == typeof(JObject) && !((string)((JObject)roomObj.GetValue("roomType")).GetValue("name")).Equals("无房间类型"))
                    title = (string)((JObject)roomObj.GetValue("roomType")).GetValue("name");
            }
            //添加标签
            for (int i = 0; i < paperCount; i++)
            {
                // Each pass adds a pair of frames from the tilePaperSingle template at the current
                // scale: the laying-plan frame at x = −i×1600×scale and the processing-position
                // frame 800×scale to its right. Extra pairs go leftward, 1600×scale apart.
                Insert tileWithLabel = getInsert(tilePaperSingle);
                tileWithLabel.Scale = new Vector3(scale, scale, scale);
                tileWithLabel.Position = new Vector3(0 - i * 1600 * scale, totalYOffset, 0);
                dxf.AddEntity(tileWithLabel);
                MText tileLabel = new MText();
                tileLabel.Write(title + "地面,墙面铺砖图");
                // Titles are 300 high and sit 1500 left of and 300 below their frame's insertion
                // point.
                tileLabel.Position = new Vector3(0 - i * 1600 * scale - 1500, totalYOffset - 300, 0);
                tileLabel.Height = 300;
                dxf.AddEntity(tileLabel);
                Insert tileWithoutLabel = getInsert(tilePaperSingle);
                tileWithoutLabel.Scale = new Vector3(scale, scale, scale);
                tileWithoutLabel.Position = new Vector3(800 * scale - i * 1600 * scale, totalYOffset, 0);
                dxf.AddEntity(tileWithoutLabel);
                tileLabel = new MText();
                tileLabel.Write(title + "地面,墙面加工位置图");
                tileLabel.Position = new Vector3(800 * scale - i * 1600 * scale - 1500, totalYOffset - 300, 0);
                tileLabel.Height = 300;
                dxf.AddEntity(tileLabel);
            }
            //绘制地面
            //铺贴纸比例定标距
            double tileScale = 1;
            if (roomObj.TryGetValue("tileScale", out jt))
            {
                // tileScale defaults to 1 and multiplies tile and blank-area coordinates below,
                // but not the room outline, furniture or baseboards.
                tileScale = (double)roomObj.GetValue("tileScale");
            }
            //铺贴纸横坐标偏移量
            double xOffset = 1400 * scale + 1000;
            //铺贴纸纵坐标偏移量
            double yOffset = totalYOffset;
            //块字典
            Dictionary<string, Block> blockDic = new Dictionary<string, Block>();
            //地面贴砖总快
            Block floorBlock = new Block("房间" + index + "全部地板铺贴");
            //名称总块
            Block floorNameBlock = new Block("房间" + index + "全部地板铺贴带名称");

            // floorNameList collects one entry per labelled tile line: name, centroid x and y,
            // isBorder, and length and width when they could be measured; it feeds the leader
            // labels after the outline is built.
            List<JObject> floorNameList = new List<JObject>();
            if (roomObj.TryGetValue("floorTile", out jt))
            {
                //找到子对象
                var roomTile = (JObject)roomObj.GetValue("floorTile");
                // drawFloorTile receives blockDic and the shared xOffset and yOffset; afterwards
                // every curve and line pair is looked up in blockDic by the concatenated key
                // curve.Name + line.Name, and pairs with no block there are skipped.
                drawFloorTile(dxf, blockDic, roomTile, tileScale, ref xOffset, ref yOffset, index, title);


                // floorTile is two levels deep: curve name, then line name, then an object with
                // offsets and an optional isBorder; rawWall is skipped at this level.
                foreach (JProperty curve in roomTile.Properties())
                {
                    if (curve.Name == "rawWall")//rawWall单独解析
                        continue;
                    JObject curveObj = (JObject)roomTile.GetValue(curve.Name);

                    foreach (JProperty line in curveObj.Properties())
                    {
                        JObject lineObj = (JObject)curveObj.GetValue(line.Name);
                        JArray offsets = (JArray)lineObj.GetValue("offsets");
                        bool isBorder = false;
                        // Only the presence of the isBorder key matters; any value, false
                        // included, selects the border path.
                        if (lineObj.TryGetValue("isBorder", out jt))
                            isBorder = true;
                        if (blockDic.ContainsKey(curve.Name + line.Name))
                        {
                            Block greenBlock = blockDic[curve.Name + line.Name];

                            if (isBorder)
                            {
                                // Border path: the block's existing entities are discarded and
                                // rebuilt from offsets, where each entry is an array of points
                                // forming one closed polygon already in absolute plan coordinates,
                                // so the Inserts made below stay at the origin.
                                greenBlock.Entities.Clear();

                                // greenWithNameBlock receives a clone of every polygon plus a text
                                // of the line name, so the plain and named drawings share geometry
                                // but never the same entity objects.
                                Block greenWithNameBlock = new Block("房间" + index + greenBlock.Name + "带名字");
                                bool haveName = true;
                                foreach (JArray polyPoints in offsets)
                                {
                                    List<double> X = new List<double>();
                                    List<double> Y = new List<double>();
                                    LwPolyline rectangle = new LwPolyline();
                                    for (int i = 0; i < polyPoints.Count; i++)
                                    {
                                        JObject point = (JObject)polyPoints[i];
                                        X.Add(-(double)point["y"] * 100 * tileScale);
                                        Y.Add(-(double)point["x"] * 100 * tileScale);
                                        rectangle.Vertexes.Add(new LwPolylineVertex(-(double)point["y"] * 100 * tileScale, -(double)point["x"] * 100 * tileScale));
                                    }
                                    rectangle.IsClosed = true;
                                    rectangle.Color = AciColor.Green;
                                    greenBlock.Entities.Add(rectangle);
                                    greenWithNameBlock.Entities.Add((LwPolyline)rectangle.Clone());

                                    // Text height is one tenth of the polygon's vertical extent,
                                    // truncated to int, with a floor of 10. Example: an extent of
                                    // 600 gives 60; an extent of 80 gives 8 and becomes 10. The x
                                    // position moves left by half of name length × size so the
                                    // text roughly straddles the centroid.
                                    int size = (int)(Y.Max() - Y.Min()) / 10 > 10 ? (int)(Y.Max() - Y.Min()) / 10 : 10;

                                    Text text = new Text();
                                    text.Value = line.Name;
                                    text.Position = new Vector3(X.Sum() / X.Count - text.Value.Length * 0.5 * size, Y.Sum() / Y.Count, 0);
                                    // Only the first four-point polygon of a line whose name ends
                                    // in E is considered for a label, and haveName goes false
                                    // after it even when the side test fails. The entry is kept
                                    // only when opposite sides are exactly equal as doubles,
                                    // recording length from edge 0–1 and width from edge 1–2.
                                    if (haveName && line.Name.EndsWith("E") && polyPoints.Count == 4)
                                    {
                                        JObject obj = new JObject();
                                        var length = new LineFormula(rectangle.Vertexes[0].Position.X, rectangle.Vertexes[0].Position.Y, rectangle.Vertexes[1].Position.X, rectangle.Vertexes[1].Position.Y).length;
                                        var width = new LineFormula(rectangle.Vertexes[1].Position.X, rectangle.Vertexes[1].Position.Y, rectangle.Vertexes[2].Position.X, rectangle.Vertexes[2].Position.Y).length;
                                        var length2 = new LineFormula(rectangle.Vertexes[2].Position.X, rectangle.Vertexes[2].Position.Y, rectangle.Vertexes[3].Position.X, rectangle.Vertexes[3].Position.Y).length;
                                        var width2 = new LineFormula(rectangle.Vertexes[3].Position.X, rectangle.Vertexes[3].Position.Y, rectangle.Vertexes[0].Position.X, rectangle.Vertexes[0].Position.Y).length;
                                        if (length == length2 && width == width2)
                                        {
                                            obj.Add("name", curve.Name + line.Name);
                                            obj.Add("x", X.Sum() / X.Count);
                                            obj.Add("y", Y.Sum() / Y.Count);
                                            obj.Add("isBorder", true);
                                            obj.Add("length", length);
                                            obj.Add("width", width);
                                            floorNameList.Add(obj);
                                        }
                                        haveName = false;
                                    }
                                    text.Height = size;
                                    greenWithNameBlock.Entities.Add(text);
                                }

                                // Both blocks become single Inserts at the origin inside the
                                // room's plain floor block and named floor block.
                                Insert floor = new Insert(greenBlock);
                                floorBlock.Entities.Add(floor);

                                Insert floorName = new Insert(greenWithNameBlock);
                                floorNameBlock.Entities.Add(floorName);

                            }
                            else
                            {
                                // Non-border path: greenBlock keeps its geometry as one tile
                                // template. blankBlock copies its polylines, and X and Y gather
                                // every template vertex, whose averages give the label point for
                                // unrotated pieces.
                                Block blankBlock = new Block("房间" + index + greenBlock.Name + "带名字");
                                //遍历轮廓线，注册一些坐标
                                List<double> X = new List<double>();
                                List<double> Y = new List<double>();

                                foreach (LwPolyline lwLine in greenBlock.Entities)
                                {
                                    blankBlock.Entities.Add((LwPolyline)lwLine.Clone());
                                    foreach (LwPolylineVertex point in lwLine.Vertexes)
                                    {
                                        X.Add(point.Position.X);
                                        Y.Add(point.Position.Y);
                                    }
                                }
                                bool haveName = true;
                                // Each offsets entry here is an object with x and y; one that also
                                // carries rotation is baked into new rotated geometry, otherwise
                                // the template is instanced through an Insert.
                                foreach (JObject pos in offsets)
                                {
                                    if (pos.TryGetValue("rotation", out jt))
                                    {
                                        // The first entity of greenBlock is the template, so it
                                        // has to be an LwPolyline. New block names join the room
                                        // index, the block name, the current time to the
                                        // millisecond and the offset's y and x as strings.
                                        var template = (LwPolyline)greenBlock.Entities[0];//模板块
                                        Block pieceBlock = new Block("房间" + index + greenBlock.Name + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ((string)pos["y"]) + ((string)pos["x"]));
                                        Block pieceWithNameBlock = new Block("房间" + index + greenBlock.Name + "带名字" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ((string)pos["y"]) + ((string)pos["x"]));
                                        
                                        //旋转中心
                                        double rotationX = -(double)((JObject)((JObject)pos.GetValue("rotation")).GetValue("center")).GetValue("y") * 100 * tileScale;
                                        // The rotation centre uses the same (−y, −x)×100×tileScale
                                        // mapping as the offsets. The angle is negated next, so
                                        // the matrix below, [cos a, sin a; −sin a, cos a] with a =
                                        // −angle, turns points counterclockwise by the JSON angle
                                        // taken in radians.
                                        double rotationY = -(double)((JObject)((JObject)pos.GetValue("rotation")).GetValue("center")).GetValue("x") * 100 * tileScale;
                                        //旋转角
                                        double rotationAngle = -(double)((JObject)pos.GetValue("rotation")).GetValue("angle");
                                        //旋转后的多段线
                                        LwPolyline polyline = new LwPolyline();
                                        List<double> pieceX = new List<double>();
                                        List<double> pieceY = new List<double>();
                                        // Each template vertex is first moved by the mapped offset
                                        // and then turned about the centre. Example: angle π/2,
                                        // centre (0, 0) and a moved point (100, 0) give a = −π/2,
                                        // so rotatedX = 0 and rotatedY = 100.
                                        foreach (LwPolylineVertex point in template.Vertexes)
                                        {
                                            double x = point.Position.X - (double)pos["y"] * 100 * tileScale;
                                            double y = point.Position.Y - (double)pos["x"] * 100 * tileScale;
                                            double rotatedX = (x - rotationX) * Math.Cos(rotationAngle) + (y - rotationY) * Math.Sin(rotationAngle) + rotationX;
                                            double rotatedY = -(x - rotationX) * Math.Sin(rotationAngle) + (y - rotationY) * Math.Cos(rotationAngle) + rotationY;
                                            pieceX.Add(rotatedX);
                                            pieceY.Add(rotatedY);
                                            polyline.Vertexes.Add(new LwPolylineVertex(rotatedX, rotatedY));
                                        }

                                        // The label size follows the same one-tenth rule, using
                                        // the rotated piece's vertical extent.
                                        var size = (int)(pieceY.Max() - pieceY.Min()) / 10 > 10 ? (int)(pieceY.Max() - pieceY.Min()) / 10 : 10;
                                        polyline.IsClosed = true;
                                        polyline.Color = AciColor.LightGray;
                                        pieceBlock.Entities.Add(polyline);
                                        // Each rotated offset creates its own pair of blocks, one
                                        // with the outline only and one with a clone of it plus
                                        // the line name.
                                        pieceWithNameBlock.Entities.Add((LwPolyline)polyline.Clone());
                                        MText text = new MText();
                                        text.Value = line.Name;
                                        text.Position = new Vector3(pieceX.Sum() / pieceX.Count - text.Value.Length * 0.5 * size, pieceY.Sum() / pieceY.Count, 0);
                                        text.Height = size;
                                        pieceWithNameBlock.Entities.Add(text);

                                        // The rotated piece is already in absolute coordinates, so
                                        // its Inserts stay at the origin until the whole floor
                                        // block is shifted further down.
                                        Insert green = new Insert(pieceBlock);
                                        floorBlock.Entities.Add(green);

                                        Insert greenWithName = new Insert(pieceWithNameBlock);
                                        floorNameBlock.Entities.Add(greenWithName);

                                        // The label entry records the rotated piece's centroid,
                                        // while length and width come from the unrotated
                                        // template's first two edges, taken only when it has four
                                        // vertices.
                                        if (haveName && line.Name.EndsWith("E"))
                                        {
                                            JObject obj = new JObject();
                                            obj.Add("name", curve.Name + line.Name);
                                            obj.Add("x", pieceX.Sum() / pieceX.Count);
                                            obj.Add("y", pieceY.Sum() / pieceY.Count);
                                            obj.Add("isBorder", false);
                                            // No rectangle check is made on this path.
                                            if (template.Vertexes.Count == 4)
                                            {
                                                var length = new LineFormula(template.Vertexes[0].Position.X, template.Vertexes[0].Position.Y, template.Vertexes[1].Position.X, template.Vertexes[1].Position.Y).length;
                                                var width = new LineFormula(template.Vertexes[1].Position.X, template.Vertexes[1].Position.Y, template.Vertexes[2].Position.X, template.Vertexes[2].Position.Y).length;
                                                obj.Add("length", length);
                                                obj.Add("width", width);
                                            }
                                            floorNameList.Add(obj);
                                            haveName = false;
                                        }

                                    }
                                    else
                                    {
                                        // Unrotated placement: an Insert of greenBlock is
                                        // positioned at the mapped offset, so all unrotated pieces
                                        // of this line share the one block.
                                        Insert green = new Insert(greenBlock);
                                        green.Position = new Vector3(-(double)pos["y"] * 100 * tileScale, -(double)pos["x"] * 100 * tileScale, 0);
                                        floorBlock.Entities.Add(green);
                                        // A new named block per offset copies blankBlock's
                                        // entities; outline ends up as the last LwPolyline among
                                        // them and supplies the label's length and width.
                                        Block pieceWithNameBlock = new Block("房间" + index + greenBlock.Name + "带名字" + DateTime.Now.ToString("yyyyMMddHHmmssfff")+ ((string)pos["y"]) + ((string)pos["x"]));
                                        LwPolyline outline=null;
                                        foreach(EntityObject el in blankBlock.Entities)
                                        {
                                            if(el.GetType()== typeof(LwPolyline)){
                                                outline = (LwPolyline)el;
                                            }
                                            pieceWithNameBlock.Entities.Add((EntityObject)el.Clone());
                                        }

                                        // The text sits at the template centroid in block
                                        // coordinates, so positioning the Insert carries the label
                                        // along with the piece.
                                        var size = (int)(Y.Max() - Y.Min()) / 10 > 10 ? (int)(Y.Max() - Y.Min()) / 10 : 10;
                                        MText text = new MText();
                                        text.Value = line.Name;
                                        text.Position = new Vector3(X.Sum() / X.Count - text.Value.Length * 0.5 * size, Y.Sum() / Y.Count, 0);
                                        text.Height = size;
                                        pieceWithNameBlock.Entities.Add(text);
                                        Insert greenWithName = new Insert(pieceWithNameBlock);
                                        greenWithName.Position = new Vector3(-(double)pos["y"] * 100 * tileScale, -(double)pos["x"] * 100 * tileScale, 0);
                                        floorNameBlock.Entities.Add(greenWithName);
                                        if (haveName && line.Name.EndsWith("E"))
                                        {
                                            JObject obj = new JObject();
                                            obj.Add("name", curve.Name + line.Name);
                                            // The recorded point adds the Insert position to the
                                            // template centroid, giving an absolute plan point
                                            // comparable with the entries from the other paths.
                                            obj.Add("x", -(double)pos["y"] * 100 * tileScale + X.Sum() / X.Count);
                                            obj.Add("y", -(double)pos["x"] * 100 * tileScale + Y.Sum() / Y.Count);
                                            obj.Add("isBorder", false);
                                            if (outline.Vertexes.Count == 4)
                                            {
                                                var length = new LineFormula(outline.Vertexes[0].Position.X, outline.Vertexes[0].Position.Y, outline.Vertexes[1].Position.X, outline.Vertexes[1].Position.Y).length;
                                                var width = new LineFormula(outline.Vertexes[1].Position.X, outline.Vertexes[1].Position.Y, outline.Vertexes[2].Position.X, outline.Vertexes[2].Position.Y).length;
                                                obj.Add("length", length);
                                                obj.Add("width", width);
                                            }
                                            floorNameList.Add(obj);
                                            haveName = false;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            //block轮廓线总块
            Block outlineBlock = new Block("房间" + index + "墙轮廓" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            //下面是墙轮廓

            //房间轮廓
            List<Line> wall = new List<Line>();
            //块轮廓
            List<Line> block = new List<Line>();
            // wall is built from pointList and block from outPointList, both as closed loops with
            // zero-length segments dropped; without pointList both lists stay empty, and the face
            // lettering further down reads wallLine[0] from wall, so it needs at least one wall
            // segment.
            if (roomObj.TryGetValue("pointList", out jt))
            {
                JArray pointList1 = (JArray)roomObj.GetValue("pointList");
                for (int i = 0; i < pointList1.Count; i++)
                {
                    var i2 = (i + 1) % pointList1.Count;
                    var start = new Vector2(-(double)pointList1[i]["y"] * 100, -(double)pointList1[i]["x"] * 100);
                    var end = new Vector2(-(double)pointList1[i2]["y"] * 100, -(double)pointList1[i2]["x"] * 100);
                    // Exact coordinate comparison drops only segments whose ends coincide, such as
                    // a repeated point.
                    if (start.X != end.X || start.Y != end.Y)
                    {
                        var l = new Line(start, end);
                        wall.Add(l);
                    }
                }
                for (int i = 0; i < pointList.Count; i++)
                {
                    var i2 = (i + 1) % pointList.Count;
                    var start = new Vector2(-(double)pointList[i]["y"] * 100, -(double)pointList[i]["x"] * 100);
                    var end = new Vector2(-(double)pointList[i2]["y"] * 100, -(double)pointList[i2]["x"] * 100);
                    if (start.X != end.X || start.Y != end.Y)
                    {
                        var l = new Line(start, end);
                        block.Add(l);
                    }
                }
            }
            //创建偏移 用于调整名字和总块贴近
            var offsetsFix = wallOffsetFix(wall, block);

            // offsetsFix comes from wallOffsetFix(wall, block) and is read at indices 0 to 3: [0]
            // and [1] are subtracted from label points and later from floor Inserts, and ([2] +
            // 500, [3]) anchors the label column. The sort orders labels by the c value of the
            // LineFormula from each shifted point to that anchor, larger c first.
            floorNameList.Sort(delegate (JObject a, JObject b)//按指定规则给房间内部标注名字的顺序排列
            {
                LineFormula calA = new LineFormula((double)a["x"] - offsetsFix[0], (double)a["y"] - offsetsFix[1], offsetsFix[2] + 500 - offsetsFix[0], offsetsFix[3] - offsetsFix[1]);
                LineFormula calB = new LineFormula((double)b["x"] - offsetsFix[0], (double)b["y"] - offsetsFix[1], offsetsFix[2] + 500 - offsetsFix[0], offsetsFix[3] - offsetsFix[1]);
                if (calA.c <= calB.c)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            });


            for (int i = 0; i < floorNameList.Count; i++)
            {

                JObject item = floorNameList[i];
                // Label i gets a red leader from its point to a column 500 right of the anchor x
                // and 100×i below the anchor y, and an 80-high text 100 further right and 40
                // lower. Example: the third label (i = 2) ends 200 below the anchor.
                Leader leader = new Leader(new Vector2[] { new Vector2((double)item["x"] - offsetsFix[0], (double)item["y"] - offsetsFix[1]), new Vector2(offsetsFix[2] + 500 - offsetsFix[0], offsetsFix[3] - offsetsFix[1] - 100 * i) });
                leader.Color = AciColor.Red;
                MText label = new MText();
                // Entries that stored length and width show name(切LxW); the others show only the
                // name.
                if (item.GetValue("length") != null)
                {
                    label.Value = (string)item["name"] + "(" + "切" + ((double)item["length"]) + "X" + ((double)item["width"]) + ")";
                }
                else
                {
                    label.Value = (string)item["name"];
                }
                label.Position = new Vector3(offsetsFix[2] + 600 - offsetsFix[0], offsetsFix[3] - offsetsFix[1] - 100 * i - 40, 0);
                label.Height = 80;
                // Leaders and texts go straight into the named floor block with the offsetsFix
                // shift already applied, which is why the later shift loop moves only Inserts.
                floorNameBlock.Entities.Add(leader);
                floorNameBlock.Entities.Add(label);
            }

            foreach (var w in wall)
            {
                //创建墙线块
                outlineBlock.Entities.Add(w);
                //创建尺寸标注
                var dimensionCurrent = new LinearDimension(w, -400,  new LineFormula(w).rotation,dimStyle);
                dimensionCurrent.Layer = dimLayer;
                outlineBlock.Entities.Add(dimensionCurrent);
            }
            foreach (var b in block)
            {
                //创建墙线块
                outlineBlock.Entities.Add(b);
            }

            //创建障碍物块
            var obstacle = new List<List<Line>>();

            //遍历固定装置
            if (roomObj.TryGetValue("furnList", out jt))
            {
                // Fixture position maps JSON z and x to plan as (−z, −x)×100 minus offsetsFix[0]
                // and [1], keeping y×100 as the elevation.
                JArray furnList = (JArray)roomObj.GetValue("furnList");//读取固定装置
                foreach (JObject furn in furnList)
                {
                    // Fixtures without box are skipped. box[0] and box[1] are taken ×100 and then
                    // swapped, so s ends up as half of box[1]×100 and q as half of box[0]×100.
                    if (furn.GetValue("box") == null)
                        continue;//不知道为什么有的固定对象没有前端box,需要排除

                    //高度
                    var furnHeight = (double)furn.GetValue("box")[0] * 100;
                    //宽度
                    var width = (double)furn.GetValue("box")[1] * 100;
                    //中心点
                    Vector3 center = new Vector3(-(double)furn.GetValue("position")["z"] * 100 - offsetsFix[0], -(double)furn.GetValue("position")["x"] * 100 - offsetsFix[1], ((double)furn.GetValue("position")["y"] * 100));
                    Vector3 furnScale = new Vector3((double)furn.GetValue("scale")["z"], (double)furn.GetValue("scale")["x"], (double)furn.GetValue("scale")["y"]);

                    //长度宽度调换
                    var tmp = furnHeight;
                    furnHeight = width;
                    width = tmp;
                    //圆心点到矩形角距离
                    var s = furnHeight / 2;
                    var q = width / 2;
                    // r is the half-diagonal; corners lie at atan2(q, s), π − atan2(q, s), π +
                    // atan2(q, s) and 2π − atan2(q, s), all shifted by rotation.y in radians, so s
                    // is the half-size along the rotated x direction and q across it. Example: s =
                    // 100, q = 40 and rotation 0 give r ≈ 107.7, atan2 ≈ 0.381 and p1 = centre +
                    // (100, 40).
                    var r = Math.Sqrt(s * s + q * q);
                    //半径逆时针偏移
                    var degree = (double)furn["rotation"]["y"];
                    //矩形的四个角的弧度
                    var angle = Math.Atan2(q, s) + degree;
                    var angle2 = Math.PI - Math.Atan2(q, s) + degree;
                    var angle3 = Math.Atan2(q, s) + Math.PI + degree;
                    var angle4 = 2 * Math.PI - Math.Atan2(q, s) + degree;
                    //矩形的四个点
                    var p1 = new Vector2(center.X + r * Math.Cos(angle), center.Y + r * Math.Sin(angle));
                    var p2 = new Vector2(center.X + r * Math.Cos(angle2), center.Y + r * Math.Sin(angle2));
                    var p3 = new Vector2(center.X + r * Math.Cos(angle3), center.Y + r * Math.Sin(angle3));
                    var p4 = new Vector2(center.X + r * Math.Cos(angle4), center.Y + r * Math.Sin(angle4));
                    //四条线
                    var l1 = new Line(p1, p2);
                    var l2 = new Line(p2, p3);
                    var l3 = new Line(p3, p4);
                    var l4 = new Line(p4, p1);
                    // Only furnSet values window and door are drawn; every other fixture adds
                    // nothing to the plan. Both kinds put their rectangle on windowDoorLayer and
                    // keep clones of its four lines in obstacle as extra hatch boundaries.
                    if ((string)furn.GetValue("furnSet") == "window")
                    {
                        if ((string)furn.GetValue("feature") == "C")
                        {
                            // Feature C windows shift the whole rectangle by s along the rotation
                            // direction, half its rotated-x size, while the bay window symbol
                            // below stays at the unshifted centre.
                            var offset = s * Math.Cos((double)degree);
                            var offset2 = s * Math.Sin((double)degree);
                            l1.StartPoint = new Vector3(l1.StartPoint.X + offset, l1.StartPoint.Y + offset2, 0);
                            l1.EndPoint = new Vector3(l1.EndPoint.X + offset, l1.EndPoint.Y + offset2, 0);
                            l2.StartPoint = new Vector3(l2.StartPoint.X + offset, l2.StartPoint.Y + offset2, 0);
                            l2.EndPoint = new Vector3(l2.EndPoint.X + offset, l2.EndPoint.Y + offset2, 0);
                            l3.StartPoint = new Vector3(l3.StartPoint.X + offset, l3.StartPoint.Y + offset2, 0);
                            l3.EndPoint = new Vector3(l3.EndPoint.X + offset, l3.EndPoint.Y + offset2, 0);
                            l4.StartPoint = new Vector3(l4.StartPoint.X + offset, l4.StartPoint.Y + offset2, 0);
                            l4.EndPoint = new Vector3(l4.EndPoint.X + offset, l4.EndPoint.Y + offset2, 0);
                        }

                        // The original lines go into the outline block while the clones made below
                        // go to obstacle, so the hatch and the outline never hold the same Line
                        // objects.
                        l1.Layer = windowDoorLayer;
                        l2.Layer = windowDoorLayer;
                        l3.Layer = windowDoorLayer;
                        l4.Layer = windowDoorLayer;
                        outlineBlock.Entities.Add(l1);
                        outlineBlock.Entities.Add(l2);
                        outlineBlock.Entities.Add(l3);
                        outlineBlock.Entities.Add(l4);

                        if ((string)furn.GetValue("feature") == "C")
                        {
                            // Insert rotation is in degrees: the radian rotation is converted,
                            // then turned −90° for the bay window and +90° for plain windows. The
                            // bay window scales by width over bayWindowSize[0]; the plain window
                            // scales by a fixed factor times width over windowTopSize.
                            Insert win = getInsert(bayWindow);
                            win.Layer = windowDoorLayer;
                            win.Rotation = degree / Math.PI * 180 - 90;
                            win.Position = center;
                            win.Scale = new Vector3(width / bayWindowSize[0], width / bayWindowSize[0], 1);
                            outlineBlock.Entities.Add(win);
                        }
                        else
                        {
                            Insert win = getInsert(window);
                            win.Layer = windowDoorLayer;
                            win.Rotation = degree / Math.PI * 180 + 90;
                            win.Position = center;
                            win.Scale = new Vector3(0.03937 * width / windowTopSize, 0.03937 * width / windowTopSize, 1);
                            outlineBlock.Entities.Add(win);
                        }

                        var rectLine = new List<Line>() { (Line)l1.Clone(), (Line)l2.Clone(), (Line)l3.Clone(), (Line)l4.Clone() };
                        obstacle.Add(rectLine);
                    }
                    else if ((string)furn.GetValue("furnSet") == "door")
                    {
                        l1.Layer = windowDoorLayer;
                        l2.Layer = windowDoorLayer;
                        l3.Layer = windowDoorLayer;
                        l4.Layer = windowDoorLayer;
                        outlineBlock.Entities.Add(l1);
                        outlineBlock.Entities.Add(l2);
                        outlineBlock.Entities.Add(l3);
                        outlineBlock.Entities.Add(l4);

                        // Doors use the same +90° turn and width-based scaling as plain windows,
                        // against doorTopSize.
                        Insert door2 = getInsert(door);
                        door2.Layer = windowDoorLayer;
                        door2.Rotation = degree / Math.PI * 180 + 90;
                        door2.Position = center;
                        door2.Scale = new Vector3(0.03937 * width / doorTopSize, 0.03937 * width / doorTopSize, 1);
                        outlineBlock.Entities.Add(door2);
                        var rectLine = new List<Line>() { (Line)l1.Clone(), (Line)l2.Clone(), (Line)l3.Clone(), (Line)l4.Clone() };
                        obstacle.Add(rectLine);
                    }

                }
            }

            // The solid light-grey hatch takes the wall loop, the outPointList loop and every door
            // and window rectangle as boundary paths.
            List<HatchBoundaryPath> paths = new List<HatchBoundaryPath>() { new HatchBoundaryPath(wall), new HatchBoundaryPath(block) };
            foreach (List<Line> line in obstacle)
            {
                paths.Add(new HatchBoundaryPath(line));
            }

            Hatch rectHatch = new Hatch(HatchPattern.Solid, paths, true);
            rectHatch.Color = AciColor.LightGray;
            outlineBlock.Entities.Add(rectHatch);
            Insert engineeringDrawing = new Insert(outlineBlock);
            // The plan drawings go on the leftmost sheet: (pointCount − 1) / 4 × 1600×scale moves
            // them to the sheet pair added last. Example: pointCount 6 gives 5 / 4 = 1, one pair
            // to the left. Vertically they sit half the pointYs spread plus 2500 below
            // totalYOffset.
            engineeringDrawing.Position = new Vector3(100 * scale - ((pointCount - 1) / 4 * 1600 * scale), -(pointYs.Max() - pointYs.Min()) / 2 - 1500 - 1000 + totalYOffset, 0);
            dxf.AddEntity(engineeringDrawing);
            MText label2 = new MText();
            label2.Value = "地面";
            label2.Layer = dimLayer;
            label2.Height = 300;
            // The 地面 caption sits 300 left of the drawing's x and the full pointYs spread plus
            // 2800 below totalYOffset.
            label2.Position = new Vector3(100 * scale - ((pointCount - 1) / 4 * 1600 * scale) - 300, -(pointYs.Max() - pointYs.Min()) - 2800 + totalYOffset, 0);
            dxf.AddEntity(label2);
            // Besides the copy at 100×scale, which sits under the plain floor tiles, outline
            // copies go at −100×scale, under the face letters placed later, and at 800×scale,
            // under the named floor tiles.
            Insert engineeringDrawingLeft = (Insert)engineeringDrawing.Clone();
            engineeringDrawingLeft.Position = new Vector3(-100 * scale - ((pointCount - 1) / 4 * 1600 * scale), -(pointYs.Max() - pointYs.Min()) / 2 - 1500 - 1000 + totalYOffset, 0);
            dxf.AddEntity(engineeringDrawingLeft);
            Insert engineeringDrawing2 = (Insert)engineeringDrawing.Clone();
            engineeringDrawing2.Position = new Vector3(800 * scale - ((pointCount - 1) / 4 * 1600 * scale), -(pointYs.Max() - pointYs.Min()) / 2 - 1500 - 1000 + totalYOffset, 0);
            dxf.AddEntity(engineeringDrawing2);
            label2 = new MText();
            label2.Value = "地面";
            label2.Layer = dimLayer;
            label2.Height = 300;
            label2.Position = new Vector3(800 * scale - ((pointCount - 1) / 4 * 1600 * scale) - 300, -(pointYs.Max() - pointYs.Min()) - 2800 + totalYOffset, 0);
            dxf.AddEntity(label2);

            // floorBlock receives only Inserts, so the cast holds; each is shifted by
            // −offsetsFix[0] and [1], the same shift the labels already received.
            foreach (Insert ins in floorBlock.Entities)
            {
                ins.Position = new Vector3(ins.Position.X - offsetsFix[0], ins.Position.Y - offsetsFix[1], 0);
            }
            Insert decorateDrawing = new Insert(floorBlock);
            // The plain floor tiles share the position of the outline copy at 100×scale.
            decorateDrawing.Position = new Vector3(100 * scale - ((pointCount - 1) / 4 * 1600 * scale), -(pointYs.Max() - pointYs.Min()) / 2 - 1500 - 1000 + totalYOffset, 0);
            dxf.AddEntity(decorateDrawing);

            // The named block also holds leaders and texts built with the shift already applied,
            // so only its Inserts are moved.
            foreach (EntityObject ins in floorNameBlock.Entities)
            {
                if (ins.GetType() == typeof(Insert))
                {
                    Insert ins1 = (Insert)ins;
                    ins1.Position = new Vector3(ins1.Position.X - offsetsFix[0], ins1.Position.Y - offsetsFix[1], 0);
                }

            }
            Insert decorateDrawing2 = new Insert(floorNameBlock);
            // The named floor tiles share the position of the outline copy at 800×scale.
            decorateDrawing2.Position = new Vector3(800 * scale - ((pointCount - 1) / 4 * 1600 * scale), -(pointYs.Max() - pointYs.Min()) / 2 - 1500 - 1000 + totalYOffset, 0);
            dxf.AddEntity(decorateDrawing2);
            //绘制墙体
            //获取房间顶点状态
            JArray pointFlags = (JArray)roomObj.GetValue("pointFlags");

            //按墙体轮廓线存放墙体
            List<LineFormula> wallLine = new List<LineFormula>();

            //获取墙砖内容
            JArray wallTileList = (JArray)roomObj.GetValue("wallTile");

            //墙面索引方案集合
            Dictionary<int, Insert> wholeTileSchemeMap = new Dictionary<int, Insert>();
            // Both maps key the finished wall elevations by wallInfo.index; a repeated index makes
            // Dictionary.Add throw ArgumentException.
            Dictionary<int, Insert> wholeTileSchemeWithNameMap = new Dictionary<int, Insert>();
            // height keeps the last wall's wallInfo.height×100 after the loop and is passed to
            // drawWallInserts for all walls; inside the loop it shifts baseboards, the blank area
            // and fixtures down by −height.
            double height = 0;
            // Each wallTile entry is one wall elevation; blockDic2 starts empty for every wall,
            // while drawWallTile shares xOffset and yOffset with drawFloorTile.
            foreach (JObject wallTile in wallTileList)
            {
                //墙面贴砖块集合
                Dictionary<string, Block> blockDic2 = new Dictionary<string, Block>();
                //绘制墙砖
                drawWallTile(dxf, blockDic2, wallTile, tileScale, ref xOffset, ref yOffset, index, title);
                // wallInfo has to be present on every wall entry, since its height, index,
                // baseboard and furniture are all read without checks.
                height = (double)((JObject)wallTile.GetValue("wallInfo")).GetValue("height") * 100;
                var wallIndex = (int)((JObject)wallTile.GetValue("wallInfo")).GetValue("index");
                Block tileScheme = new Block("房间" + index + "墙面整体铺贴方案" + wallIndex);
                Block tileSchemeWithName = new Block("房间" + index + "墙面整体铺贴方案" + wallIndex + "带名字");

                //房间贴砖名字的集合
                List<JObject> curveNameList = new List<JObject>();

                // rawWall is optional; when present its #blank contour is drawn as an outline
                // after the tiles.
                JObject rawWall = null;
                //如果有未涂白
                if (wallTile.TryGetValue("rawWall", out jt))
                {
                    rawWall = (JObject)wallTile.GetValue("rawWall");
                }
                foreach (JProperty curve in wallTile.Properties())
                {
                    // Apart from wallInfo and rawWall, each property is a curve whose lines hold
                    // offsets and an optional isBorder, as on the floor.
                    if (curve.Name == "wallInfo" || curve.Name == "rawWall")//wallInfo和rawWall单独解析
                        continue;
                    foreach (JProperty line in ((JObject)wallTile.GetValue(curve.Name)).Properties())
                    {
                        //读取墙绿坐标
                        var offsets = (JArray)((JObject)((JObject)wallTile.GetValue(curve.Name)).GetValue(line.Name)).GetValue("offsets");
                        bool isBorder = false;
                        if (((JObject)((JObject)wallTile.GetValue(curve.Name)).GetValue(line.Name)).TryGetValue("isBorder", out jt))
                            isBorder = true;
                        //查找对应的贴砖块
                        if (blockDic2.ContainsKey(curve.Name + line.Name))
                        {
                            Block greenBlock = blockDic2[curve.Name + line.Name];

                            if (isBorder)
                            {
                                // Elevation coordinates map JSON (x, y) to (x, −y)×100×tileScale,
                                // unlike the plan's (−y, −x); border polygons here are light grey
                                // rather than green.
                                greenBlock.Entities.Clear();
                                Block greenWithNameBlock = new Block(greenBlock.Name + "带名字");
                                bool haveName = true;
                                foreach (JArray polyPoints in offsets)
                                {
                                    List<double> X = new List<double>();
                                    List<double> Y = new List<double>();
                                    LwPolyline rectangle = new LwPolyline();
                                    for (int i = 0; i < polyPoints.Count; i++)
                                    {
                                        //点
                                        JObject point = (JObject)polyPoints[i];
                                        X.Add((double)point["x"] * 100 * tileScale);
                                        Y.Add(-(double)point["y"] * 100 * tileScale);
                                        rectangle.Vertexes.Add(new LwPolylineVertex((double)point["x"] * 100 * tileScale, -(double)point["y"] * 100 * tileScale));
                                    }
                                    rectangle.IsClosed = true;
                                    rectangle.Color = AciColor.LightGray;
                                    greenBlock.Entities.Add(rectangle);
                                    greenWithNameBlock.Entities.Add((LwPolyline)rectangle.Clone());

                                    int size = (int)(Y.Max() - Y.Min()) / 10 > 10 ? (int)(Y.Max() - Y.Min()) / 10 : 10;
                                    Text text = new Text();
                                    text.Value = line.Name;
                                    text.Position = new Vector3(X.Sum() / X.Count - text.Value.Length * 0.5 * size, Y.Sum() / Y.Count, 0);
                                    // Same first E-polygon rule as the floor, but the wall entry
                                    // stores no length or width.
                                    if (haveName && line.Name.EndsWith("E") && polyPoints.Count == 4)
                                    {
                                        JObject obj = new JObject();
                                        var length = new LineFormula(rectangle.Vertexes[0].Position.X, rectangle.Vertexes[0].Position.Y, rectangle.Vertexes[1].Position.X, rectangle.Vertexes[1].Position.Y).length;
                                        var width = new LineFormula(rectangle.Vertexes[1].Position.X, rectangle.Vertexes[1].Position.Y, rectangle.Vertexes[2].Position.X, rectangle.Vertexes[2].Position.Y).length;
                                        var length2 = new LineFormula(rectangle.Vertexes[2].Position.X, rectangle.Vertexes[2].Position.Y, rectangle.Vertexes[3].Position.X, rectangle.Vertexes[3].Position.Y).length;
                                        var width2 = new LineFormula(rectangle.Vertexes[3].Position.X, rectangle.Vertexes[3].Position.Y, rectangle.Vertexes[0].Position.X, rectangle.Vertexes[0].Position.Y).length;
                                        if (length == length2 && width == width2)
                                        {
                                            obj.Add("name", curve.Name + line.Name);
                                            obj.Add("x", X.Sum() / X.Count);
                                            obj.Add("y", Y.Sum() / Y.Count);
                                            obj.Add("isBorder", true);
                                            curveNameList.Add(obj);
                                        }
                                        haveName = false;
                                    }
                                    text.Height = size;
                                    greenWithNameBlock.Entities.Add(text);
                                }

                                Insert tile = new Insert(greenBlock);
                                tileScheme.Entities.Add(tile);

                                Insert tileWithName = new Insert(greenWithNameBlock);
                                tileSchemeWithName.Entities.Add(tileWithName);

                            }
                            else
                            {
                                // Here blankBlock also receives one name text at the template
                                // centroid, sized once from the template's vertical extent and
                                // reused for the rotated pieces.
                                Block blankBlock = new Block("房间" + index + greenBlock.Name + "带名字");
                                //遍历轮廓线，注册一些坐标
                                List<double> X = new List<double>();
                                List<double> Y = new List<double>();
                                foreach (LwPolyline lwLine in greenBlock.Entities)
                                {
                                    blankBlock.Entities.Add((LwPolyline)lwLine.Clone());
                                    foreach (LwPolylineVertex point in lwLine.Vertexes)
                                    {
                                        X.Add(point.Position.X);
                                        Y.Add(point.Position.Y);
                                    }
                                }

                                int size = (int)(Y.Max() - Y.Min()) / 10 > 10 ? (int)(Y.Max() - Y.Min()) / 10 : 10;
                                MText text = new MText();
                                text.Value = line.Name;
                                text.Position = new Vector3(X.Sum() / X.Count - text.Value.Length * 0.5 * size, Y.Sum() / Y.Count, 0);
                                text.Height = size;
                                blankBlock.Entities.Add(text);
                                bool haveName = true;
                                foreach (JObject pos in offsets)
                                {
                                    //用坐标绿坐标块做模板
                                    if (pos.TryGetValue("rotation", out jt))
                                    {
                                        var template = (LwPolyline)greenBlock.Entities[0];//模板块
                                        Block pieceBlock = new Block("房间" + index + greenBlock.Name + DateTime.Now.ToString("yyyyMMddHHmmssfff") + (string)pos["y"] + (string)pos["x"]);
                                        Block pieceWithNameBlock = new Block("房间" + index + greenBlock.Name + "带名字" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + (string)pos["y"] + (string)pos["x"]);

                                        //旋转中心
                                        double rotationX = (double)((JObject)((JObject)pos.GetValue("rotation")).GetValue("center")).GetValue("x") * 100 * tileScale;
                                        // Wall rotation centres and offsets use the (x, −y)
                                        // mapping: each vertex moves by (+x, −y)×100×tileScale
                                        // before turning about the centre with the same matrix as
                                        // on the floor.
                                        double rotationY = -(double)((JObject)((JObject)pos.GetValue("rotation")).GetValue("center")).GetValue("y") * 100 * tileScale;
                                        //旋转角
                                        double rotationAngle = -(double)((JObject)pos.GetValue("rotation")).GetValue("angle");
                                        //旋转后的多段线
                                        LwPolyline polyline = new LwPolyline();
                                        List<double> pieceX = new List<double>();
                                        List<double> pieceY = new List<double>();
                                        foreach (LwPolylineVertex point in template.Vertexes)
                                        {
                                            double x = point.Position.X + (double)pos["x"] * 100 * tileScale;
                                            double y = point.Position.Y - (double)pos["y"] * 100 * tileScale;
                                            double rotatedX = (x - rotationX) * Math.Cos(rotationAngle) + (y - rotationY) * Math.Sin(rotationAngle) + rotationX;
                                            double rotatedY = -(x - rotationX) * Math.Sin(rotationAngle) + (y - rotationY) * Math.Cos(rotationAngle) + rotationY;
                                            pieceX.Add(rotatedX);
                                            pieceY.Add(rotatedY);
                                            polyline.Vertexes.Add(new LwPolylineVertex(rotatedX, rotatedY));
                                        }
                                        polyline.IsClosed = true;
                                        polyline.Color = AciColor.LightGray;
                                        pieceBlock.Entities.Add(polyline);
                                        pieceWithNameBlock.Entities.Add((LwPolyline)polyline.Clone());
                                        text = new MText();
                                        text.Value = line.Name;
                                        text.Position = new Vector3(pieceX.Sum() / pieceX.Count - text.Value.Length * 0.5 * size, pieceY.Sum() / pieceY.Count, 0);
                                        text.Height = size;
                                        pieceWithNameBlock.Entities.Add(text);

                                        Insert tile = new Insert(pieceBlock);
                                        tileScheme.Entities.Add(tile);

                                        Insert tileWithName = new Insert(pieceWithNameBlock);
                                        tileSchemeWithName.Entities.Add(tileWithName);

                                        // pos.Count counts the offset entry's JSON properties, so
                                        // a name is recorded only when that object has exactly
                                        // four.
                                        if (haveName && line.Name.EndsWith("E") && pos.Count == 4)
                                        {
                                            JObject obj1 = new JObject();
                                            obj1.Add("name", curve.Name + line.Name);
                                            obj1.Add("x", pieceX.Sum() / pieceX.Count);
                                            obj1.Add("y", pieceY.Sum() / pieceY.Count);
                                            obj1.Add("isBorder", true);
                                            curveNameList.Add(obj1);
                                            haveName = false;
                                        }
                                    }
                                    else
                                    {
                                        // Unrotated wall pieces instance greenBlock and the shared
                                        // blankBlock at the mapped offset, so every piece of a
                                        // line reuses both blocks.
                                        Insert tile = new Insert(greenBlock);
                                        tile.Position = new Vector3((double)pos["x"] * 100 * tileScale, -(double)pos["y"] * 100 * tileScale, 0);
                                        tileScheme.Entities.Add(tile);

                                        Insert tileWithName = new Insert(blankBlock);
                                        tileWithName.Position = new Vector3((double)pos["x"] * 100 * tileScale, -(double)pos["y"] * 100 * tileScale, 0);
                                        tileSchemeWithName.Entities.Add(tileWithName);
                                        if (haveName && line.Name.EndsWith("E")&&pos.Count == 4)
                                        {
                                            JObject obj1 = new JObject();
                                            obj1.Add("name", curve.Name + line.Name);
                                            // The recorded label point is the Insert position plus
                                            // the template centroid, as on the floor.
                                            obj1.Add("x", (double)pos["x"] * 100 * tileScale + X.Sum() / X.Count);
                                            obj1.Add("y", -(double)pos["y"] * 100 * tileScale + Y.Sum() / Y.Count);
                                            obj1.Add("isBorder", true);
                                            curveNameList.Add(obj1);
                                            haveName = false;
                                        }
                                    }

                                }
                            }

                        }
                    }
                }
                //踢脚线
                foreach (JArray baseboard in (JArray)((JObject)wallTile.GetValue("wallInfo")).GetValue("baseboard"))
                {
                    // Each baseboard entry is a point list drawn as a closed polyline at (x×100,
                    // y×100 − height), without tileScale, into both schemes.
                    LwPolyline baseboardLine = new LwPolyline();
                    foreach (JObject position in baseboard)
                    {
                        baseboardLine.Vertexes.Add(new LwPolylineVertex((double)position["x"] * 100, -height + (double)position["y"] * 100, 0));
                    }
                    baseboardLine.IsClosed = true;
                    tileScheme.Entities.Add(baseboardLine);
                    tileSchemeWithName.Entities.Add((LwPolyline)baseboardLine.Clone());
                }
                //补白
                if (rawWall != null)
                {
                    // The blank area is rawWall's #blank contour, scaled by tileScale and shifted
                    // by −height, added as a closed outline to both schemes.
                    LwPolyline blankLine = new LwPolyline();
                    JArray contour = (JArray)((JObject)rawWall.GetValue("#blank")).GetValue("contour");
                    foreach (JObject position in contour)
                    {
                        blankLine.Vertexes.Add(new LwPolylineVertex((double)position["x"] * 100 * tileScale, -height + (double)position["y"] * 100 * tileScale, 0));
                    }
                    blankLine.IsClosed = true;
                    tileScheme.Entities.Add(blankLine);
                    tileSchemeWithName.Entities.Add((LwPolyline)blankLine.Clone());
                }

                //排序
                curveNameList.Sort(delegate (JObject a, JObject b)
                {
                    // Wall labels sort by the c value of the LineFormula from each point to the
                    // fixed point (500, 0), larger first.
                    LineFormula calA = new LineFormula((double)a["x"], (double)a["y"], 500, 0);
                    LineFormula calB = new LineFormula((double)b["x"], (double)b["y"], 500, 0);
                    if (calA.c <= calB.c)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                });
                for (int i = 0; i < curveNameList.Count; i++)
                {
                    JObject item = curveNameList[i];
                    // The wall label column reuses the floor's offsetsFix[2] for x, plus 500 for
                    // the leader end and 600 for the text, and steps 100 down per label from y =
                    // 0; no length is shown.
                    Leader leader = new Leader(new Vector2[] { new Vector2((double)item["x"], (double)item["y"]), new Vector2(offsetsFix[2] + 500, -100 * i) });
                    leader.Color = AciColor.Red;
                    MText label = new MText();
                    label.Value = (string)item["name"];
                    label.Position = new Vector3(offsetsFix[2] + 600, -100 * i, 0);
                    label.Height = 80;
                    tileSchemeWithName.Entities.Add(leader);
                    tileSchemeWithName.Entities.Add(label);
                }


                //遍历固定装置
                foreach (JObject furn in (JArray)((JObject)wallTile.GetValue("wallInfo")).GetValue("furniture"))
                {
                    // Only fixtures with a non-empty furnSet go on; of those, window and door add
                    // geometry and any other type adds nothing.
                    string type = "";
                    if (furn.TryGetValue("furnSet", out jt))//读取固定对象类型
                    {
                        type = (string)furn["furnSet"];
                    }
                    if (type == "")
                        continue;//这个判定对象属性，只有门和窗到这一步了。

                    //得到二维尺寸
                    var measure2 = (JArray)furn["box"];
                    var scale2 = (JObject)furn["scale"];
                    var pos2 = (JObject)furn["pos2D"];

                    //家具比例块
                    Block furnBlock = new Block("房间" + index + "墙" + wallIndex + "家具" + (string)furn["id"] + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                    // furnInsert wraps an empty block but carries the fixture's position, scale and
                    // layer.
                    Insert furnInsert = new Insert(furnBlock);
                    // furnInsert wraps a new block named with room, wall, fixture id and time; it
                    // is placed at pos2D×100 shifted by −height, scaled by the fixture's scale,
                    // and added to both schemes only for windows and doors.
                    furnInsert.Position = new Vector3((double)pos2["x"] * 100, -height + (double)pos2["y"] * 100, 0);
                    furnInsert.Scale = new Vector3((double)scale2["x"], (double)scale2["y"], (double)scale2["z"]);
                    Insert frontInsert = null;
                    if (type == "window")
                    {
                        frontInsert = getInsert(windowFront);
                        frontInsert.Layer = windowDoorLayer;
                        furnInsert.Layer = windowDoorLayer;
                        // The window front symbol scales box[0]×100 against windowSize[0]
                        // horizontally and box[2]×100 against windowSize[1] vertically; its z
                        // scale stays 1.
                        frontInsert.Scale = new Vector3((double)measure2[0] * 100 / windowSize[0], (double)measure2[2] * 100 / windowSize[1], 1);
                        tileScheme.Entities.Add(furnInsert);
                        tileSchemeWithName.Entities.Add((Insert)furnInsert.Clone());
                    }
                    else if (type == "door")
                    {
                        frontInsert = getInsert(doorFront);
                        frontInsert.Layer = windowDoorLayer;
                        furnInsert.Layer = windowDoorLayer;
                        // Door fronts use the same rule against doorSize.
                        frontInsert.Scale = new Vector3((double)measure2[0] * 100 / doorSize[0], (double)measure2[2] * 100 / doorSize[1], 1);
                        tileScheme.Entities.Add(furnInsert);
                        tileSchemeWithName.Entities.Add((Insert)furnInsert.Clone());
                    }
                    if (frontInsert != null)
                    {
                        // The front symbol shares furnInsert's position; the named scheme gets
                        // clones, so each Insert object belongs to one block.
                        frontInsert.Position = new Vector3((double)pos2["x"] * 100, -height + (double)pos2["y"] * 100, 0);
                        tileScheme.Entities.Add(frontInsert);
                        tileSchemeWithName.Entities.Add((Insert)frontInsert.Clone());
                    }


                }

                //将tile放进去
                Insert tile1 = new Insert(tileScheme);

                // Each wall's two schemes become Inserts keyed by wallIndex, which drawWallInserts
                // receives together with the ordered plan walls.
                Insert tileWithName1 = new Insert(tileSchemeWithName);
                wholeTileSchemeMap.Add(wallIndex, tile1);
                wholeTileSchemeWithNameMap.Add(wallIndex, tileWithName1);

            }


            //填充数组
            for (int i = 0; i < wall.Count; i++)
            {
                // wallLine pairs each plan wall segment with the pointFlags entry at the same
                // position, so pointFlags needs at least wall.Count entries.
                var wallFormula = new LineFormula(wall[i]);
                wallFormula.index = i;
                wallFormula.pointFlag = (int)pointFlags[i];
                wallLine.Add(wallFormula);
            }
            //计算起始索引
            //边线起始索引
            int lineIndex = 0;
            // Rotates the list right until the first line has a nonzero flag, at most
            // wallLine.Count times; if every flag is 0 the order comes back to the start. Example:
            // flags [0, 0, 1, 0] take two turns to give L2, L3, L0, L1, and the Reverse below
            // makes it L1, L0, L3, L2.
            while (wallLine[0].pointFlag == 0 && lineIndex < wallLine.Count)
            {
                lineIndex++;
                wallLine.Insert(0, wallLine[wallLine.Count - 1]);
                wallLine.RemoveAt(wallLine.Count - 1);
            }
            //反方向排序
            wallLine.Reverse();
            //解析墙的方向标识，上一个线的终点，下一个线的起点，当前线相反
            Vector3 lastStart = wallLine[0].line.EndPoint;
            // lastStart is the end point of the line that opened the current face and lastStart2
            // the start point of the latest line in it; the face letter goes at their midpoint.
            Vector3 lastStart2 = wallLine[0].line.StartPoint;
            //方向标识块
            Block directionBlock = new Block("房间" + index + "墙面方向标识");
            // A face is a run of consecutive lines whose rotation stays within 0.01 of the run's
            // first line. Letters run A to Z, so more than 26 faces would index past the array.
            var lastRotation = wallLine[0].rotation;
            var letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToArray();
            //运用数组的索引访问
            int letterIndex = 0;
            foreach (LineFormula ll in wallLine)
            {
                //仅采用当角度有变化才换行
                if (ll.rotation > lastRotation+0.01 || ll.rotation < lastRotation - 0.01)
                {
                    //绘制墙面方向标识
                    MText text = new MText();
                    // On a change the finished face is lettered at its midpoint, pushed 400 back
                    // along the new line's direction, 200 high on dimLayer, and the new line opens
                    // the next face. Example: four rectangle walls give three changes here (A, B,
                    // C) and D after the loop.
                    text.Position = new Vector3((lastStart.X + lastStart2.X) / 2 - Math.Cos(ll.rotation) * 400, (lastStart.Y + lastStart2.Y) / 2 - Math.Sin(ll.rotation) * 400, 0);
                    text.Value = letters[letterIndex]  + "面";
                    text.Height = 200;
                    text.Layer = dimLayer;
                    directionBlock.Entities.Add(text);
                    lastStart = ll.line.EndPoint;
                    lastStart2 = ll.line.StartPoint;
                    lastRotation = ll.rotation;
                    letterIndex++;
                }
                // Advancing lastStart2 on every line keeps the face's far end at the latest line's
                // start.
                lastStart2= ll.line.StartPoint;
            }
            //绘制墙面方向标识
            MText text2 = new MText();
            // The last open face is lettered after the loop, using the last line's rotation for
            // its push-back.
            text2.Position = new Vector3((lastStart.X + lastStart2.X) / 2 - Math.Cos(wallLine[wallLine.Count - 1].rotation) * 400, (lastStart.Y + lastStart2.Y) / 2 - Math.Sin(wallLine[wallLine.Count - 1].rotation) * 400, 0);
            text2.Value = letters[letterIndex]  + "面";
            text2.Height = 200;
            text2.Layer = dimLayer;
            directionBlock.Entities.Add(text2);

            // The face letters go at −100×scale on the leftmost sheet, over the outline copy
            // placed there.
            Insert directionDrawing = new Insert(directionBlock);
            //图纸平移到墙立面绘制位置
            directionDrawing.Position = new Vector3(-100 * scale - (pointCount - 1) / 4 * 1600 * scale, -(pointYs.Max() - pointYs.Min()) / 2 - 1500 - 1000 + totalYOffset, 0);
            dxf.AddEntity(directionDrawing);

            //绘制偏移总块
            List<double> xOffsets = new List<double>();
            // drawWallInserts gets an elevation map, the ordered wallLine and the last height, and
            // returns Inserts in order, filling xOffsets with a matching width per Insert; the
            // second call builds the named set into xOffsets2.
            var wallBlock = drawWallInserts(wholeTileSchemeMap, wallLine, height, false, ref xOffsets, index);
            List<double> xOffsets2 = new List<double>();
            var wallWithNameBlock = drawWallInserts(wholeTileSchemeWithNameMap, wallLine, height, true, ref xOffsets2, index);

            //墙立面图绘制横向偏移量
            double xOffset1 = -250 * scale - ((pointCount - 1) / 4 * 1600 * scale);
            // Plain elevations start at −250×scale and named ones at 550×scale, both shifted to
            // the leftmost sheet.
            double xOffset2 = 550 * scale - ((pointCount - 1) / 4 * 1600 * scale);

            //绘制总块
            var jj = 0;
            for (int i = 0; i < wallBlock.Count; i++)
            {
                jj++;
                // Every fourth Insert starts a new sheet, its start x reset to the sheet given by
                // (pointCount − jj) / 4. Example: pointCount 8 puts Inserts 1–4 on sheet 1 (7 / 4)
                // and Inserts 5–8 on sheet 0 (3 / 4), moving right.
                if (((jj - 1) % 4) == 0)
                {
                    xOffset1 = -250 * scale - ((pointCount - jj) / 4 * 1600 * scale);
                }
                Insert item = wallBlock[i];
                double xOffsetCurrent = xOffsets[i];

				// Each elevation sits the full pointYs spread plus 7000 below totalYOffset; the
				// next moves right by 20×scale plus its xOffsets width plus 2000.
				item.Position = new Vector3(xOffset1, -(pointYs.Max() - pointYs.Min()) - 7000 + totalYOffset, 0);
                xOffset1 += 20 * scale + xOffsetCurrent + 2000;
                dxf.AddEntity(item);

  
            }
            var tt = 0;
            for (int i = 0; i < wallWithNameBlock.Count; i++)
            {
                // The named elevations repeat the same layout in the 550×scale column, using
                // xOffsets2.
                tt++;
                if (((tt - 1) % 4) == 0)
                {
                    xOffset2 = 550 * scale - ((pointCount - tt) / 4 * 1600 * scale);
                }
                Insert item = wallWithNameBlock[i];
                double xOffsetCurrent = xOffsets2[i];
                item.Position = new Vector3(xOffset2, -(pointYs.Max() - pointYs.Min()) - 7000 + totalYOffset, 0);
                xOffset2 += 20 * scale + xOffsetCurrent + 2000;
                dxf.AddEntity(item);
            }


            // totalYOffset ends 700×scale lower than on entry, 100×scale at the start plus
            // 600×scale here, so the caller's next use of it starts lower.
            totalYOffset = totalYOffset - 600 * scale;

        }
    }
}
