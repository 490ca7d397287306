/*
 * Lays out a room's wall segments as flat elevation drawings in netDxf blocks, and computes the
 * offsets and scale used to place wall outlines. drawWallInserts unrolls the segments along the X
 * axis and starts a new block, labelled A, B, C and so on, whenever the rotation turns.
 * drawWallInsert draws every segment into one outlined block with a dimension on each edge. Both
 * reposition the tile Inserts taken from the caller's dictionary in place, so the latest call
 * decides where a shared tile sits. wallOffsetFix recentres line sets on the inner walls' bounding
 * box, and getWallContourScale fits a block's lines into a 3000-unit square.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace Converter
{
    partial class Manager
    {
        /// <summary>
        /// 生成房间全部通用块
        /// </summary>
        private static List<Insert> drawWallInserts(Dictionary<int, Insert> wallTileDictionary, List<LineFormula> lineFormulaList, double wallHeight, bool withName, ref List<double> wallLength, int roomCount)
        {
            // lineFormulaList must be non-empty: its first entry names the first block and seeds
            // lastAngle, so the first segment never starts a new face.
            var wallInserts = new List<Insert>();
            Block roomblock;
            if (!withName)
            {
                roomblock = new Block("房间" + roomCount + "墙面" + lineFormulaList[0].index + "铺贴");
            }
            else
            {
                roomblock = new Block("房间" + roomCount + "墙面" + lineFormulaList[0].index + "铺贴带名字");
            }
            // lastLengthCount is the running X along the current face; it resets to zero at each
            // face so every block starts at its own origin.
            double lastLengthCount = 0;
            double lastAngle = lineFormulaList[0].rotation;

            Insert roomInsert;
            MText tagText;
            int wallTag = 0;
            LinearDimension linearDim;
            char[] charList = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
            foreach (LineFormula lineFormula in lineFormulaList)
            {
                // A change of more than 0.1 in rotation from the face's first segment closes the
                // current face. Example: rotations 0, 0, 90, 90 with lengths 1000, 500, 800, 600
                // give face A of 1500, tagged at X 750, and face B of 1400.
                if (lineFormula.rotation < lastAngle - 0.1 || (lineFormula.rotation > lastAngle + 0.1))
                {
                    tagText = new MText();
                    tagText.Position = new Vector3((0 + lastLengthCount) / 2, -800, 0);
                    // wallTag indexes the 26 letters, so a room can produce faces A through Z.
                    tagText.Value = charList[wallTag] + "面";
                    tagText.Height = 400;
                    tagText.Layer = dimLayer;

                    //标尺
                    linearDim = new LinearDimension(new Vector2(lastLengthCount, 0), new Vector2(lastLengthCount, wallHeight), -400, 90, dimStyle);
                    linearDim.Layer = dimLayer;

                    roomblock.Entities.Add(linearDim);
                    roomblock.Entities.Add(tagText);
                    wallTag++;
                    // wallLength is the caller's list; each closed face appends its total length
                    // in face order.
                    wallLength.Add(lastLengthCount);
                    lastLengthCount = 0;
                    lastAngle = lineFormula.rotation;
                    roomInsert = new Insert(roomblock);
                    wallInserts.Add(roomInsert);
                    if (!withName)
                    {
                        roomblock = new Block("房间" + roomCount + "墙面" + lineFormula.index + "铺贴");
                    }
                    else
                    {
                        roomblock = new Block("房间" + roomCount + "墙面" + lineFormula.index + "铺贴带名字");
                    }
                }


                //在房间图中绘制墙面
                LwPolyline wall = new LwPolyline();
                // Each segment is a closed rectangle from its start X to start plus length,
                // wallHeight tall, with a horizontal dimension 400 below it.
                wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount, 0));

                //标尺
                linearDim = new LinearDimension(new Vector2(lastLengthCount, 0), new Vector2(lastLengthCount + lineFormula.length, 0), -400, 0, dimStyle);
                linearDim.Layer = dimLayer;

                roomblock.Entities.Add(linearDim);
                wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount + lineFormula.length, 0));
                wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount + lineFormula.length, wallHeight));
                wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount, wallHeight));
                wall.IsClosed = true;
                roomblock.Entities.Add(wall);
                if (wallTileDictionary.ContainsKey(lineFormula.index))
                {
                    Insert wallTileInsert = wallTileDictionary[lineFormula.index];
                    // The tile Insert comes from the shared dictionary and is moved in place to X
                    // 0, the top edge and Z -1, so the caller's object changes as well.
                    wallTileInsert.Position = new Vector3(0, wallHeight, -1);
                    roomblock.Entities.Add(wallTileInsert);
                }
                lastLengthCount += lineFormula.length;
            }
            //房间最后一段
            var lastTagText = new MText();
            lastTagText.Position = new Vector3((0 + lastLengthCount) / 2, -800, 0);
            lastTagText.Value = charList[wallTag] + "面";
            lastTagText.Height = 400;
            lastTagText.Layer = dimLayer;
            //标尺
            linearDim = new LinearDimension(new Vector2(lastLengthCount, 0), new Vector2(lastLengthCount, wallHeight), -400, 90, dimStyle);
            linearDim.Layer = dimLayer;
            roomblock.Entities.Add(linearDim);
            roomblock.Entities.Add(lastTagText);
            wallLength.Add(lastLengthCount);
            roomInsert = new Insert(roomblock);
            wallInserts.Add(roomInsert);
            return wallInserts;
        }


        /// <summary>
        /// 绘制一个铺贴块
        /// </summary>
        /// <param name="blockName">块名</param>
        /// <param name="wallTileDictionary">铺贴集合</param>
        /// <param name="lineFormulaList">从起始点开始的墙体集合</param>
        /// <param name="wallHeight">墙高</param>
        private static Insert drawWallInsert(string blockName, Dictionary<int, Insert> wallTileDictionary, List<LineFormula> lineFormulaList, double wallHeight)
        {
            Block wallblock = new Block(blockName);
            //绘制
            LwPolyline wall = new LwPolyline();
            wall.Vertexes.Add(new LwPolylineVertex(0, 0));

            double lastLengthCount = 0;
            double joinedLength = 0;
            // Maps the index of each segment with a nonzero pointFlag to its length plus the
            // lengths of the pointFlag 0 segments just before it. Example: 300 and 500 with flag
            // 0, then 1200 with flag 1, store 2000 for the third.
            Dictionary<int, double> joinedLengthDict = new Dictionary<int, double>();

            foreach (LineFormula lineFormula in lineFormulaList)
            {
                if (lineFormula.pointFlag == 0)
                {
                    //强制性墙体，后续有拼接
                    joinedLength += lineFormula.length;
                }
                else
                {
                    //铺贴拼接
                    joinedLengthDict.Add(lineFormula.index, lineFormula.length + joinedLength);
                    joinedLength = 0;
                }
            }

            foreach (LineFormula lineFormula in lineFormulaList)
            {
                lastLengthCount += lineFormula.length;
                wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount, 0));

                if (wallTileDictionary.ContainsKey(lineFormula.index))
                {
                    Insert wallTileInsert = wallTileDictionary[lineFormula.index];
                    // lastLengthCount is this segment's right end, so subtracting the joined
                    // length puts the tile at the start of its joined run: 2000 - 2000 gives X 0
                    // in the example above. A tile keyed by a pointFlag 0 segment has no entry,
                    // and the lookup throws.
                    wallTileInsert.Position = new Vector3(lastLengthCount - joinedLengthDict[lineFormula.index], wallHeight, 0);
                    wallblock.Entities.Add(wallTileInsert);
                }
            }
            // The outline runs along the bottom through every segment end, up the right side, then
            // back along the top through the same X positions, ending at (0, wallHeight) before
            // closing.
            wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount, wallHeight));
            //倒过来画
            lineFormulaList.Reverse();
            foreach (LineFormula lineFormula in lineFormulaList)
            {
                lastLengthCount -= lineFormula.length;
                wall.Vertexes.Add(new LwPolylineVertex(lastLengthCount, wallHeight));
            }

            wall.IsClosed = true;

            //绘制标尺
            for (int i = 0; i < wall.Vertexes.Count; i++)
            {
                // There is one dimension per outline edge, including the closing edge back to the
                // first vertex. The angle is atan2 of start minus end in degrees, so a bottom edge
                // gets 180, a top edge 0 and the right edge -90.
                LinearDimension dimension = new LinearDimension(wall.Vertexes[i].Position, wall.Vertexes[(i + 1) % wall.Vertexes.Count].Position, 400, Math.Atan2(
                    wall.Vertexes[i].Position.Y - wall.Vertexes[(i + 1) % wall.Vertexes.Count].Position.Y,
                    wall.Vertexes[i].Position.X - wall.Vertexes[(i + 1) % wall.Vertexes.Count].Position.X) / Math.PI * 180.0, dimStyle);
                wallblock.Entities.Add(dimension);
            }
            wallblock.Entities.Add(wall);

            lineFormulaList.Reverse();

            // Dividers are drawn at each segment end except the last, which coincides with the
            // right edge; an empty list makes GetRange throw.
            foreach (LineFormula lineFormula in lineFormulaList.GetRange(0, lineFormulaList.Count - 1))
            {
                //绘制墙体分割墙
                lastLengthCount += lineFormula.length;
                Line adWallLine = new Line(new Vector2(lastLengthCount, 0), new Vector2(lastLengthCount, wallHeight));
                wallblock.Entities.Add(adWallLine);
            }
            return new Insert(wallblock);
        }


        private static double[] wallOffsetFix(List<Line> inWallLines, List<Line> outWallLines)
        {
            List<double> tempX = new List<double>(),
                tempY = new List<double>();
            foreach (Line inWallLine in inWallLines)
            {
                tempX.Add(inWallLine.StartPoint.X);
                tempX.Add(inWallLine.EndPoint.X);
                tempY.Add(inWallLine.StartPoint.Y);
                tempY.Add(inWallLine.EndPoint.Y);
            }
            // The offsets are the centre of the inner lines' bounding box. Example: inner X from
            // 1000 to 5000 gives xOffset 3000 and shifts those lines to span -2000 to 2000.
            double xOffset = (tempX.Max() + tempX.Min()) / 2;
            double yOffset = (tempY.Max() + tempY.Min()) / 2;
            foreach (Line inWallLine in inWallLines)
            {
                inWallLine.StartPoint = new Vector3(inWallLine.StartPoint.X - xOffset, inWallLine.StartPoint.Y - yOffset, 0);
                inWallLine.EndPoint = new Vector3(inWallLine.EndPoint.X - xOffset, inWallLine.EndPoint.Y - yOffset, 0);
            }
            // Outer lines get the same shift so both sets stay aligned; all lines are changed in
            // place.
            foreach (Line outWallLine in outWallLines)
            {
                outWallLine.StartPoint = new Vector3(outWallLine.StartPoint.X - xOffset, outWallLine.StartPoint.Y - yOffset, 0);
                outWallLine.EndPoint = new Vector3(outWallLine.EndPoint.X - xOffset, outWallLine.EndPoint.Y - yOffset, 0);
            }
            // tempX and tempY still hold the unshifted coordinates, so the returned maxima are the
            // original extents, 5000 in the example. An empty inWallLines makes Max throw.
            double[] refData = { xOffset, yOffset, tempX.Max(), tempY.Max() };
            return refData;
        }

        private static Vector3 getWallContourScale(Block wallBlock)
        {
            List<double> tempX = new List<double>(),
                tempY = new List<double>();
            foreach (EntityObject entity in wallBlock.Entities)
            {
                // The exact type check counts only plain Line entities; a block without any of
                // them makes Max throw.
                if (entity.GetType() == typeof(Line))
                {
                    Line line = (Line)entity;
                    tempX.Add(line.StartPoint.X);
                    tempX.Add(line.EndPoint.X);
                    tempY.Add(line.StartPoint.Y);
                    tempY.Add(line.EndPoint.Y);
                }
            }
            double dX = tempX.Max() - tempX.Min();
            double dY = tempY.Max() - tempY.Min();
            // Taking the smaller ratio makes the larger extent 3000 units. Example: 6000 by 1500
            // gives ratios 0.5 and 2, so the scale is 0.5. A zero extent yields an infinite ratio,
            // so the other one wins.
            double scale = 3000.0 / dX < 3000.0 / dY ? 3000.0 / dX : 3000.0 / dY;
            return new Vector3(scale, scale, scale);
        }
    }
}
