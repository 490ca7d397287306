/*
 * Turns a JSON plan of an outer wall ring and inner rooms into DXF drawings plus a per-room JSON
 * of derived wall lines, and separately returns a width and height that readParquet fills in.
 * convertJsonTodxf draws the closed outer ring and every room wall into one plan document, and for
 * each room also builds a document of that room's walls alone. Each room wall becomes a line moved
 * half its thickness to one side, with its ends stretched or shortened by the neighbouring walls'
 * thicknesses. These lines then go through three passes in a fixed order: merging same-direction
 * runs, trimming pairs that point opposite ways, and adding lines across gaps. Results are saved
 * per room and as one JSON file whose path is returned; roomDxfPath supplies each room file's
 * path.
 */
using log4net;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Converter
{
    partial class Manager
    {
        /// <summary>
        /// 读取描述房间与墙体的json文件，生成dxf文件，并把每个房间的墙线信息写入json文件
        /// </summary>
        /// <param name="file">json文件路径</param>
        /// <returns>输出的json文件路径，出错时返回空串</returns>
        public static string convertJsonTodxf(String file)
        {
            // Any exception from reading, parsing, casts, the path check or saving ends in the
            // catch at the bottom, and files saved before the failure stay on disk.
            try
            {

                JObject json = null;
                //设置文件输出路径
                string nowFile = Path.ChangeExtension(file, "dxf");
                // The input is read whole and parsed once; nowFile is the same path with a .dxf
                // extension.
                using (StreamReader sr = new StreamReader(file))
                {
                    string js = sr.ReadToEnd();//总方案

                    StringBuilder sb = new StringBuilder();//去掉json中的换行符

                    // The text is split only on CRLF, and each piece is trimmed and joined with
                    // nothing between them. A file with LF-only endings stays one piece, and its
                    // inner newlines are left for the JSON parser to treat as whitespace.
                    string[] l = js.Split(new string[] { "\r\n"},StringSplitOptions.None);
                    for(int i=0;i<l.Length;++i )
                    {
                        sb.Append(l[i].Trim());
                    }

                    //总方案
                    json = JObject.Parse(sb.ToString());
                }

                // This plan document collects the outer ring, every room wall, every offset line
                // and each room's final lines.
                DxfDocument dxf = new DxfDocument(netDxf.Header.DxfVersion.AutoCad2018);

                //房间列表
                JArray rooms = (JArray)json.GetValue("InRooms");

                //外墙整体
                JArray walls = (JArray)((JObject)json.GetValue("OutWall")).GetValue("WallPoints");

                //整理整面墙线并添加在dxf文件中
                List<LineFormula> lineFormulas = new List<LineFormula>();
                // The outer wall points form a closed ring: the last point joins back to the first
                // through the modulo.
                for (int i = 0; i < walls.Count; ++i)
                {
                    // Each point is paired with the one after it, passing the following point
                    // first and the current point second; the room walls below use the same
                    // end-before-start order.
                    LineFormula lf = new LineFormula((Double)((JObject)walls[(i + 1) % walls.Count]).GetValue("X"),
                        (Double)((JObject)walls[(i + 1) % walls.Count]).GetValue("Y"),
                        (Double)((JObject)walls[i]).GetValue("X"),
                        (Double)((JObject)walls[i]).GetValue("Y"));
                    lineFormulas.Add(lf);
                }

                // Both offsets are zero, so every subtraction that uses them leaves the
                // coordinates as read.
                Double offsetX = 0;
                Double offsetY = 0;

                foreach (LineFormula lf in lineFormulas)
                {
                    // The outer ring is drawn as new Line objects built from the computed lines'
                    // points, with no layer set.
                    Line line = new Line(new netDxf.Vector3(lf.line.StartPoint.X - offsetX, lf.line.StartPoint.Y - offsetY, 0),
                        new netDxf.Vector3(lf.line.EndPoint.X - offsetX, lf.line.EndPoint.Y - offsetY, 0));
                    dxf.AddEntity(line);
                }

                //获取要素图层信息
                JArray roomArray = new JArray();








                // Each room is handled on its own data; its Index becomes both the layer name and
                // part of its DXF file name.
                foreach (JObject room in rooms)
                {

                    
                    

                    //单个房间
                    JObject singleFloor = new JObject();   // { index=, linesArray=}

                    //获取房间的编号
                    string index = (string)room.GetValue("Index");

                    singleFloor.Add("index", index);

                    //临时存储本房间的墙线和墙厚
                    List<LineFormula> _lineFormulas = new List<LineFormula>();
                    // A thickness is added only together with its wall, so _thichnesses[i] always
                    // belongs to _lineFormulas[i].
                    List<Double> _thichnesses = new List<Double>();
                    List<Double> _linexs = new List<Double>();
                    List<Double> _linexe = new List<Double>();
                    foreach (JObject wall in (JArray)room.GetValue("InWalls"))
                    {
                        JObject line_start = (JObject)wall.GetValue("StartPoint");
                        JObject line_end = (JObject)wall.GetValue("EndPoint");
                        Double thichness = (Double)wall.GetValue("Thickness");
                        // As with the outer ring, the end point is passed before the start point.
                        LineFormula lf = new LineFormula((Double)line_end.GetValue("X") - offsetX, (Double)line_end.GetValue("Y") - offsetY, (Double)line_start.GetValue("X") - offsetX, (Double)line_start.GetValue("Y") - offsetY);
                        // Zero-length walls are dropped together with their thickness, which keeps
                        // the two lists aligned and keeps the later division by length off zero.
                        if (lf.length != 0)
                        {
                            _lineFormulas.Add(lf);
                            _thichnesses.Add(thichness);
                        }

                    }

                    // Each room gets a separate document, created with the default DXF version
                    // rather than the plan's explicit one.
                    DxfDocument dxf_room = new DxfDocument();
                    // inverted carries from one wall to the next within the room. It is set when a
                    // short wall is skipped, and it changes how the following wall is handled.
                    Boolean inverted = false;

                    //进行分类
                    JArray lines = new JArray();

                    // Walls are handled in the order they were read, and neighbours are taken by
                    // position, so the input order decides which walls count as adjacent.
                    for (int i = 0; i < _lineFormulas.Count; ++i)
                    {


                        // Each room wall is drawn on a layer named after the room index.
                        _lineFormulas[i].line.Layer = new Layer(index);
                        dxf.AddEntity(_lineFormulas[i].line);

                        // The room document gets a clone, so the same Line object is not placed in
                        // two documents.
                        dxf_room.AddEntity((Line)_lineFormulas[i].line.Clone());




                        // Angles are normalized into 0..360, so -90 and 270 compare equal. The
                        // indices wrap, so wall 0's previous wall is the last one, treating the
                        // walls as a closed loop.
                        Double pre_rotation = (_lineFormulas[(i + _lineFormulas.Count - 1) % _lineFormulas.Count].rotation + 360) % 360;
                        Double rotation = (_lineFormulas[i].rotation + 360) % 360;
                        Double next_rotation = (_lineFormulas[(i + 1) % _lineFormulas.Count].rotation + 360) % 360;

                        // Neighbour thicknesses use the same wrapped indices; they are the amounts
                        // later used to move this line's two ends.
                        Double pre_thinkness = _thichnesses[(i + _lineFormulas.Count - 1) % _lineFormulas.Count];
                        Double thickness = _thichnesses[i];
                        Double next_thickness = _thichnesses[(i + 1) % _lineFormulas.Count];



                        // length grows to cover the straight run this wall belongs to. pre_length
                        // and next_length stay 0 unless the neighbour on that side turns, and then
                        // hold the length of the run on that side.
                        Double length = _lineFormulas[i].length;
                        Double pre_length = 0;
                        Double next_length = 0;
                        //真实线段朝向和后面的直线段是否同向
                        if (Math.Abs(pre_rotation - rotation) < 0.1)
                        {
                            //向靠近起点的方向
                            int pre_lineIndex = i - 1;
                            // Wrapping to the last wall lets the first wall look back across the
                            // end of the list.
                            if (pre_lineIndex < 0)
                            {
                                pre_lineIndex = _lineFormulas.Count - 1;
                            }
                            // The walk goes back from the previous wall for as long as the visited
                            // wall has the same raw rotation as the one before it (within 0.1),
                            // adding the visited wall's length and wrapping past index 0.
                            while (Math.Abs(_lineFormulas[pre_lineIndex].rotation - _lineFormulas[(pre_lineIndex + _lineFormulas.Count - 1) % _lineFormulas.Count].rotation) < 0.1)
                            {
                                length += _lineFormulas[pre_lineIndex].length;

                                pre_lineIndex--;
                                if (pre_lineIndex < 0)
                                {
                                    pre_lineIndex = _lineFormulas.Count - 1;
                                }
                            }
                        }
                        else
                        {
                            int pre_lineIndex = i - 1;
                            if (pre_lineIndex < 0)
                            {
                                pre_lineIndex = _lineFormulas.Count - 1;
                            }
                            // pre_length starts with the previous wall's length, and the same
                            // backward walk then adds the lengths of the run behind it.
                            pre_length = _lineFormulas[pre_lineIndex].length;
                            while (Math.Abs(_lineFormulas[pre_lineIndex].rotation - _lineFormulas[(pre_lineIndex + _lineFormulas.Count - 1) % _lineFormulas.Count].rotation) < 0.1)
                            {
                                pre_length += _lineFormulas[pre_lineIndex].length;

                                pre_lineIndex--;
                                if (pre_lineIndex < 0)
                                {
                                    pre_lineIndex = _lineFormulas.Count - 1;
                                }
                            }


                        }


                        if (Math.Abs(next_rotation - rotation) < 0.1)
                        {
                            //向后方向
                            int next_lineIndex = i + 1;
                            if (next_lineIndex == _lineFormulas.Count)
                            {
                                next_lineIndex = 0;
                            }
                            // This mirrors the backward walk, stepping forward and wrapping past
                            // the last wall to index 0.
                            while (Math.Abs(_lineFormulas[next_lineIndex].rotation - _lineFormulas[(next_lineIndex + 1) % _lineFormulas.Count].rotation) < 0.1)
                            {
                                length += _lineFormulas[next_lineIndex].length;
                                next_lineIndex++;
                                if (next_lineIndex == _lineFormulas.Count)
                                {
                                    next_lineIndex = 0;
                                }
                            }
                        }
                        else
                        {
                            int next_lineIndex = i + 1;
                            if (next_lineIndex == _lineFormulas.Count)
                            {
                                next_lineIndex = 0;
                            }
                            // next_length starts with the following wall's length and grows the
                            // same way going forward.
                            next_length = _lineFormulas[next_lineIndex].length;
                            while (Math.Abs(_lineFormulas[next_lineIndex].rotation - _lineFormulas[(next_lineIndex + 1) % _lineFormulas.Count].rotation) < 0.1)
                            {
                                next_length += _lineFormulas[next_lineIndex].length;
                                next_lineIndex++;
                                if (next_lineIndex == _lineFormulas.Count)
                                {
                                    next_lineIndex = 0;
                                }
                            }
                        }







                        if (_lineFormulas[i].length == 0)
                        {
                            continue;
                        }




                        //如果使用相同坐标获取到的长度均超过10，则说明在它的反方向有一条贯穿的直线，且这条没有必要在切换坐标，直接跳过处理即可。
                        if (((thickness - length > 0.1) && (pre_length - thickness > 0.1)) || ((thickness - length > 0.1) && (next_length - thickness > 0.1)))
                        {
                            // A wall shorter than its own thickness by more than 0.1, next to a
                            // run longer than that thickness, is left out and sets inverted.
                            // Example: thickness 24, length 10 and pre_length 300 give 14 > 0.1
                            // and 276 > 0.1, so the wall is skipped. If inverted is already set,
                            // the wall is not skipped and goes on to the checks below.
                            if (!inverted)
                            {
                                inverted = true;
                                continue;
                            }
                            
                        }

                        // Walls thicker than three times their length get no offset line and no
                        // JSON entry; for example, thickness 24 and length 6 give 4. This skip
                        // leaves inverted as it is.
                        if ((thickness / length) > 3)
                        {
                            continue;
                        }




                        //计算现在需要画的矩形的坐标

                        if(((thickness - pre_length > 0.1) || Math.Abs(pre_length - thickness) < 0.1) || inverted)
                        {
                            // The previous thickness moves the start only when the previous run is
                            // longer than this wall's thickness by more than 0.1. A shorter or
                            // equal run, or a set inverted flag, zeroes it. Example: thickness 24
                            // zeroes it with pre_length 20 and keeps it with pre_length 300.
                            pre_thinkness = 0;
                        }

                        // The end gets the same rule from the following run, without the inverted
                        // condition.
                        if((thickness - next_length > 0.1) || Math.Abs(next_length - thickness) < 0.1)
                        {
                            next_thickness = 0;
                        }

                        //如果反向边界存在直角，则将值置0
                        if (Math.Abs(pre_rotation - rotation) < .1 || inverted)
                        {
                            // A neighbour running in the same direction, within 0.1 after
                            // normalizing, is a straight continuation rather than a corner, so no
                            // end adjustment comes from it.
                            pre_thinkness = 0;
                        }
                        if (Math.Abs(next_rotation - rotation) < .1)
                        {
                            next_thickness = 0;
                        }

                        if(inverted)
                        {
                            // The flag is cleared by the first wall that gets this far after it
                            // was set, so it zeroes only that one wall's start adjustment.
                            inverted = false;
                        }







                        // A turn of +90 from the previous wall shows up as a difference near 90,
                        // or near -270 as in 270 to 0. That turn negates the start adjustment, so
                        // the start moves the opposite way along the wall; a -90 turn keeps it
                        // positive.
                        if (rotation - pre_rotation > -271 && rotation - pre_rotation < -269 || rotation - pre_rotation > 89 && rotation - pre_rotation < 91
                            )
                        {
                            pre_thinkness = -pre_thinkness;
                        }

                        // The same test between this wall and the next decides the sign of the end
                        // adjustment.
                        if (next_rotation - rotation > -271 && next_rotation - rotation < -269 || next_rotation - rotation > 89 && next_rotation - rotation < 91)
                        {
                            next_thickness = -next_thickness;
                        }



                        // A wall whose angle is not within 1 degree of an axis keeps its own
                        // endpoints, with no thickness applied.
                        netDxf.Vector3 startPoint = _lineFormulas[i].line.StartPoint;
                        netDxf.Vector3 endPoint = _lineFormulas[i].line.EndPoint;

                        // Each axis case moves both points sideways by half the thickness, always
                        // a quarter turn counterclockwise from the angle, and along the wall by
                        // half the neighbour thicknesses. Near 180 the shift is -y, the start
                        // moves +x by pre_thinkness/2 and the end -x by next_thickness/2. Example:
                        // start (500, 0), thickness 24 and pre_thinkness 24 give start (512, -12).
                        if (179 < Math.Abs(_lineFormulas[i].rotation) && Math.Abs(_lineFormulas[i].rotation) < 181)
                        {
                            startPoint = new netDxf.Vector3(_lineFormulas[i].line.StartPoint.X + pre_thinkness / 2,
                                _lineFormulas[i].line.StartPoint.Y - thickness / 2,
                                0);
                            endPoint = new netDxf.Vector3(_lineFormulas[i].line.EndPoint.X - next_thickness / 2, _lineFormulas[i].line.EndPoint.Y - thickness / 2, 0);


                        }
                        // Near 90 the shift is -x, the start moves -y by pre_thinkness/2 and the
                        // end +y by next_thickness/2.
                        if (89 < _lineFormulas[i].rotation && _lineFormulas[i].rotation < 91)
                        {
                            startPoint = new netDxf.Vector3(_lineFormulas[i].line.StartPoint.X - thickness / 2, _lineFormulas[i].line.StartPoint.Y - pre_thinkness / 2, 0);
                            endPoint = new netDxf.Vector3(_lineFormulas[i].line.EndPoint.X - thickness / 2,
                                _lineFormulas[i].line.EndPoint.Y + next_thickness / 2,
                                0);
                        }

                        // Near 0 or 360 the shift is +y, the start moves -x and the end +x.
                        if (-1 < _lineFormulas[i].rotation && _lineFormulas[i].rotation < 1
                            || 359 < _lineFormulas[i].rotation && _lineFormulas[i].rotation < 361)
                        {
                            startPoint = new netDxf.Vector3(_lineFormulas[i].line.StartPoint.X - pre_thinkness / 2,
                                _lineFormulas[i].line.StartPoint.Y + thickness / 2,
                                0);
                            endPoint = new netDxf.Vector3(_lineFormulas[i].line.EndPoint.X + next_thickness / 2, _lineFormulas[i].line.EndPoint.Y + thickness / 2, 0);
                        }

                        // Near 270 or -90 the shift is +x, the start moves +y and the end -y.
                        if (-91 < _lineFormulas[i].rotation && _lineFormulas[i].rotation < -89
                            || 269 < _lineFormulas[i].rotation && _lineFormulas[i].rotation < 271)
                        {
                            startPoint = new netDxf.Vector3(_lineFormulas[i].line.StartPoint.X + thickness / 2, _lineFormulas[i].line.StartPoint.Y + pre_thinkness / 2, 0);
                            endPoint = new netDxf.Vector3(_lineFormulas[i].line.EndPoint.X + thickness / 2,
                                _lineFormulas[i].line.EndPoint.Y - next_thickness / 2,
                                0);
                        }



                        // 计算完之后就可以通过修饰过的start和end来画矩形了
                        Line _line = new Line(startPoint, endPoint);
                        // The offset line goes on the room's layer in both documents, next to the
                        // wall it came from.
                        _line.Layer = new Layer(index);

                        dxf.AddEntity(_line);
                        dxf_room.AddEntity((Line)_line.Clone());




                        // Points and width are written divided by 100, so a start of (512, -12)
                        // becomes (5.12, -0.12) and thickness 24 becomes width 0.24. Entries
                        // follow wall order, which the later passes rely on when they look at
                        // neighbours.
                        JObject obj = new JObject();
                        JObject startD = new JObject();
                        startD.Add("x", startPoint.X / 100);
                        startD.Add("y", startPoint.Y / 100);
                        obj.Add("startPoint", startD);
                        JObject endD = new JObject();
                        endD.Add("x", endPoint.X / 100);
                        endD.Add("y", endPoint.Y / 100);
                        obj.Add("endPoint", endD);
                        obj.Add("width", thickness / 100);

                        lines.Add(obj);




                    }

                    // The three passes that follow each read the list produced by the pass before.
                    // singleLines collects the lines that the second pass takes out.
                    JArray resultLines = new JArray();
                    JArray singleLines = new JArray();
                    //将一些可以拼接在一起的线段拼在一起
                    JObject pendingLine = null;
                    // In the merge pass, pendingLine holds the line being grown. Each following
                    // line either extends it or, after pendingLine is written out, takes its
                    // place. The last line is not compared with the first.
                    for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
                    {
                        JObject currentLine = (JObject)lines[lineIndex];
                        // These LineFormulas are built start-first, and all the later passes use
                        // the same order, so their rotations compare with each other.
                        LineFormula cur = new LineFormula((Double)((JObject)currentLine["startPoint"])["x"], (Double)((JObject)currentLine["startPoint"])["y"],
                            (Double)((JObject)currentLine["endPoint"])["x"], (Double)((JObject)currentLine["endPoint"])["y"]);


                        // The first line only starts a run.
                        if (pendingLine == null)
                        {
                            pendingLine = currentLine;
                            continue;
                        }

                        // pending is rebuilt each time from pendingLine, so after a merge the next
                        // comparison uses the grown line.
                        LineFormula pending = new LineFormula((Double)((JObject)pendingLine["startPoint"])["x"], (Double)((JObject)pendingLine["startPoint"])["y"],
                            (Double)((JObject)pendingLine["endPoint"])["x"], (Double)((JObject)pendingLine["endPoint"])["y"]);

                        // Adjacent output lines are merged only when they point the same way
                        // within 0.001 degrees and have the same width within 0.001. The merged
                        // line keeps pendingLine's start and takes the current line's end.
                        if (Math.Abs((cur.rotation - pending.rotation + 360) % 360) < 1 || Math.Abs((cur.rotation - pending.rotation + 360) % 360) > 359)
                        {
                            if (Math.Abs(cur.rotation - pending.rotation) < 0.001)
                            {
                                if (Math.Abs(((Double)currentLine["width"] - (Double)pendingLine["width"])) < 0.001)
                                {
                                    // Only the end point is replaced and start and width stay, so
                                    // a matching chain A, B, C ends as one line from A's start to
                                    // C's end.
                                    pendingLine.Remove("endPoint");
                                    pendingLine.Add("endPoint", currentLine["endPoint"]);
                                    continue;
                                }
                            }
                        }
                        // A line that does not match closes the run: the run is written out and
                        // this line starts a new one.
                        resultLines.Add(pendingLine);
                        pendingLine = currentLine;

                    }
                    // The last pending line is flushed here. With no lines at all, resultLines stays
                    // empty.
                    if (pendingLine != null)
                    {
                        resultLines.Add(pendingLine);
                    }
                    // The merged list becomes the input of the opposite-pair pass, and resultLines
                    // starts empty for that pass's output.
                    lines = resultLines;
                    resultLines = new JArray();

                    // In the opposite-pair pass, each line is checked against the line right after
                    // it and then against the line two places after it. The modulo only keeps
                    // those reads in range, and the index checks prevent pairing across the end.
                    // With a single line, next and underlying are that same line.
                    for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
                    {
                        JObject currentLine = (JObject)lines[lineIndex];

                        LineFormula cur = new LineFormula((Double)((JObject)currentLine["startPoint"])["x"], (Double)((JObject)currentLine["startPoint"])["y"],
                            (Double)((JObject)currentLine["endPoint"])["x"], (Double)((JObject)currentLine["endPoint"])["y"]);


                        //如果currentLine存在下一根线且暂定为合理，则在下一次循环中必然可以修复currentLine
                        //只需要知道下一根线的位置即可修复currentLine.
                        JObject nextLine = (JObject)lines[(lineIndex + 1) % lines.Count];
                        LineFormula next = new LineFormula((Double)((JObject)nextLine["startPoint"])["x"], (Double)((JObject)nextLine["startPoint"])["y"],
                            (Double)((JObject)nextLine["endPoint"])["x"], (Double)((JObject)nextLine["endPoint"])["y"]);
                        JObject underlyingLine = (JObject)lines[(lineIndex + 2) % lines.Count];
                        LineFormula underlying = new LineFormula((Double)((JObject)underlyingLine["startPoint"])["x"], (Double)((JObject)underlyingLine["startPoint"])["y"],
                            (Double)((JObject)underlyingLine["endPoint"])["x"], (Double)((JObject)underlyingLine["endPoint"])["y"]);
                        // Next is a line pointing back the opposite way, 180 degrees give or take
                        // 1. The longer of the two is trimmed to where the shorter one ends. The
                        // shorter one goes to singleLines as a single line, and both indices are used
                        // up.
                        if (lineIndex + 1 < lines.Count && ((next.rotation - cur.rotation + 360) % 360) > 179 && ((next.rotation - cur.rotation + 360) % 360) < 181)
                        {
                            // When cur is longer, its end point is moved. Otherwise next's start
                            // point is moved, and next takes cur's place in the output.
                            if (cur.length > next.length)
                            {
                                // Horizontal lines (near 0 or 180 after normalizing) and vertical
                                // lines (near 90 or 270) are handled separately. Only the
                                // coordinate along the line comes from the other line; the cross
                                // coordinate stays.
                                if ((((cur.rotation + 360) % 360) < 181 && ((cur.rotation + 360) % 360) > 179) || (((cur.rotation + 360) % 360) < 1 && ((cur.rotation + 360) % 360) >= 0 || ((cur.rotation + 360) % 360) < 360 && ((cur.rotation + 360) % 360) > 359))
                                {
                                    // Example: cur ends at (5, 0.12) and next ends at (3, -0.12),
                                    // so cur now ends at (3, 0.12).
                                    JObject endPoint = new JObject();
                                    endPoint.Add("x", (Double)((JObject)nextLine["endPoint"])["x"]);
                                    endPoint.Add("y", (Double)((JObject)currentLine["endPoint"])["y"]);
                                    currentLine.Remove("endPoint");
                                    currentLine.Add("endPoint", endPoint);
                                }
                                else if ((((cur.rotation + 360) % 360) < 91 && ((cur.rotation + 360) % 360) > 89) || (((cur.rotation + 360) % 360) < 271 && ((cur.rotation + 360) % 360) >= 269))
                                {
                                    // In the vertical case x stays and y comes from next's end.
                                    JObject endPoint = new JObject();
                                    endPoint.Add("x", (Double)((JObject)currentLine["endPoint"])["x"]);
                                    endPoint.Add("y", (Double)((JObject)nextLine["endPoint"])["y"]);
                                    currentLine.Remove("endPoint");
                                    currentLine.Add("endPoint", endPoint);
                                }
                                //nextLine不能以任何方式修饰currentLine了，直接舍弃
                                singleLines.Add(nextLine);
                            }
                            else
                            {
                                // Here cur is the shorter or equal line and goes to singleLines
                                // unchanged.
                                singleLines.Add(currentLine);
                                if ((((cur.rotation + 360) % 360) < 181 && ((cur.rotation + 360) % 360) > 179) || (((cur.rotation + 360) % 360) < 1 && ((cur.rotation + 360) % 360) >= 0 || ((cur.rotation + 360) % 360) < 360 && ((cur.rotation + 360) % 360) > 359))
                                {
                                    // next's start takes cur's start x and keeps its own y.
                                    // Example: cur starting at (0, 0.12) and next starting at (4,
                                    // -0.12) give (0, -0.12).
                                    JObject startPoint = new JObject();
                                    startPoint.Add("x", (Double)((JObject)currentLine["startPoint"])["x"]);
                                    startPoint.Add("y", (Double)((JObject)nextLine["startPoint"])["y"]);
                                    nextLine.Remove("startPoint");
                                    nextLine.Add("startPoint", startPoint);

                                    // From here currentLine refers to the adjusted next line,
                                    // which is the one written below.
                                    currentLine = nextLine;

                                }
                                else if ((((cur.rotation + 360) % 360) < 91 && ((cur.rotation + 360) % 360) > 89) || (((cur.rotation + 360) % 360) < 271 && ((cur.rotation + 360) % 360) >= 269))
                                {
                                    // In the vertical case next keeps its own start x and takes
                                    // cur's start y.
                                    JObject startPoint = new JObject();
                                    startPoint.Add("x", (Double)((JObject)nextLine["startPoint"])["x"]);
                                    startPoint.Add("y", (Double)((JObject)currentLine["startPoint"])["y"]);
                                    nextLine.Remove("startPoint");
                                    nextLine.Add("startPoint", startPoint);
                                    currentLine = nextLine;
                                }


                            }
                            // Stepping past next here means next is not examined again as a
                            // current line.
                            lineIndex++;

                            resultLines.Add(currentLine);
                            continue;

                        }
                        else if (lineIndex + 2 < lines.Count && ((underlying.rotation - cur.rotation + 360) % 360) > 179 && ((underlying.rotation - cur.rotation + 360) % 360) < 181 && Math.Abs(underlying.c - cur.c) < 0.001)
                        {

                            // In the second case, the line two places ahead points the opposite
                            // way and its c agrees with cur's within 0.001, with one line between
                            // them. The same trimming is applied, using underlyingLine in place of
                            // nextLine.
                            if (cur.length > underlying.length)
                            {
                                if ((((cur.rotation + 360) % 360) < 181 && ((cur.rotation + 360) % 360) > 179) || (((cur.rotation + 360) % 360) < 1 && ((cur.rotation + 360) % 360) >= 0 || ((cur.rotation + 360) % 360) < 360 && ((cur.rotation + 360) % 360) > 359))
                                {
                                    JObject endPoint = new JObject();
                                    endPoint.Add("x", (Double)((JObject)underlyingLine["endPoint"])["x"]);
                                    endPoint.Add("y", (Double)((JObject)currentLine["endPoint"])["y"]);
                                    currentLine.Remove("endPoint");
                                    currentLine.Add("endPoint", endPoint);
                                }
                                else if ((((cur.rotation + 360) % 360) < 91 && ((cur.rotation + 360) % 360) > 89) || (((cur.rotation + 360) % 360) < 271 && ((cur.rotation + 360) % 360) >= 269))
                                {
                                    JObject endPoint = new JObject();
                                    endPoint.Add("x", (Double)((JObject)currentLine["endPoint"])["x"]);
                                    endPoint.Add("y", (Double)((JObject)underlyingLine["endPoint"])["y"]);
                                    currentLine.Remove("endPoint");
                                    currentLine.Add("endPoint", endPoint);
                                }
                                //把underlyingLine放入lines_2
                                singleLines.Add(underlyingLine);
                                // The middle line is kept unchanged and written after cur, so the
                                // output order stays cur, then next.
                                resultLines.Add(currentLine);
                                resultLines.Add(nextLine);

                            }
                            else
                            {
                                // The shorter or equal cur goes to singleLines, and underlyingLine
                                // is adjusted in its place.
                                singleLines.Add(currentLine);


                                if ((((cur.rotation + 360) % 360) < 181 && ((cur.rotation + 360) % 360) > 179) || (((cur.rotation + 360) % 360) < 1 && ((cur.rotation + 360) % 360) >= 0 || ((cur.rotation + 360) % 360) < 360 && ((cur.rotation + 360) % 360) > 359))
                                {
                                    JObject startPoint = new JObject();
                                    startPoint.Add("x", (Double)((JObject)currentLine["startPoint"])["x"]);
                                    startPoint.Add("y", (Double)((JObject)underlyingLine["startPoint"])["y"]);
                                    underlyingLine.Remove("startPoint");
                                    underlyingLine.Add("startPoint", startPoint);

                                    currentLine = underlyingLine;


                                }
                                else if ((((cur.rotation + 360) % 360) < 91 && ((cur.rotation + 360) % 360) > 89) || (((cur.rotation + 360) % 360) < 271 && ((cur.rotation + 360) % 360) >= 269))
                                {
                                    JObject startPoint = new JObject();
                                    startPoint.Add("x", (Double)((JObject)underlyingLine["startPoint"])["x"]);
                                    startPoint.Add("y", (Double)((JObject)currentLine["startPoint"])["y"]);
                                    underlyingLine.Remove("startPoint");
                                    underlyingLine.Add("startPoint", startPoint);
                                    currentLine = underlyingLine;
                                }

                                // Here the order is next, then the adjusted underlying line, as
                                // they stood in the list.
                                resultLines.Add(nextLine);
                                resultLines.Add(currentLine);

                            }
                            // This skips the next two lines because they have already been written
                            // or moved to singleLines. Partners are only taken before the list's end, so
                            // the first lines, already written, are not paired again.
                            lineIndex += 2;
                            continue;


                        }
                        else
                        {
                            // Lines with no opposite partner pass through unchanged.
                            resultLines.Add(currentLine);
                        }
                    }
                    // lines is emptied and refilled below, while resultLines is a separate array,
                    // so this pass still reads the pair-trimmed list.
                    lines.Clear();
                    // The gap pass writes each line, followed by a connecting line whenever its
                    // end is 0.001 or more from the next line's start.
                    for (int idx = 0; idx < resultLines.Count; ++idx)
                    {
                        JObject currentLine = (JObject)resultLines[idx];
                        LineFormula cur = new LineFormula((Double)((JObject)currentLine["startPoint"])["x"], (Double)((JObject)currentLine["startPoint"])["y"],
                            (Double)((JObject)currentLine["endPoint"])["x"], (Double)((JObject)currentLine["endPoint"])["y"]);
                        lines.Add(currentLine);
                        // The last line is compared with the first, which closes the ring.
                        JObject nextLine = (JObject)resultLines[(idx + 1) % resultLines.Count];
                        LineFormula next = new LineFormula((Double)((JObject)nextLine["startPoint"])["x"], (Double)((JObject)nextLine["startPoint"])["y"],
                            (Double)((JObject)nextLine["endPoint"])["x"], (Double)((JObject)nextLine["endPoint"])["y"]);

                        // This is the straight-line distance from this line's end to the next
                        // line's start; for example, (3, 0) and (3, 2.4) are 2.4 apart, so a gap
                        // line is added.
                        if (!(Math.Sqrt(((Double)((JObject)currentLine["endPoint"])["x"] - (Double)((JObject)nextLine["startPoint"])["x"]) *
                            ((Double)((JObject)currentLine["endPoint"])["x"] - (Double)((JObject)nextLine["startPoint"])["x"]) +
                            ((Double)((JObject)currentLine["endPoint"])["y"] - (Double)((JObject)nextLine["startPoint"])["y"]) *
                            ((Double)((JObject)currentLine["endPoint"])["y"] - (Double)((JObject)nextLine["startPoint"])["y"])
                            ) < 0.001))
                        {

                            // The gap line reuses those two points and is placed right after the
                            // current line, so the list keeps its walking order.
                            JObject gapLine = new JObject();
                            gapLine.Add("startPoint", currentLine["endPoint"]);
                            gapLine.Add("endPoint", nextLine["startPoint"]);
                            LineFormula newLine = new LineFormula((Double)((JObject)gapLine["startPoint"])["x"], (Double)((JObject)gapLine["startPoint"])["y"],
                                (Double)((JObject)gapLine["endPoint"])["x"], (Double)((JObject)gapLine["endPoint"])["y"]);

                            // The gap line takes the width of whichever neighbour it lines up
                            // with, within 1 degree, and the current line is checked first.
                            if (Math.Abs(newLine.rotation - cur.rotation + 360) % 360 < 1 || Math.Abs(newLine.rotation - cur.rotation + 360) % 360 > 359)
                            {
                                gapLine.Add("width", currentLine["width"]);
                            }
                            else if (Math.Abs(newLine.rotation - next.rotation + 360) % 360 < 1 || Math.Abs(newLine.rotation - next.rotation + 360) % 360 > 359)
                            {
                                gapLine.Add("width", nextLine["width"]);
                            }
                            else
                            {
                                // A gap that lines up with neither neighbour, such as a jump
                                // across from one horizontal line to another, gets width 0.
                                gapLine.Add("width", 0);
                            }




                            lines.Add(gapLine);
                        }

                    }






                    // The final lines and the single lines are scaled back up by 100 and drawn
                    // only into the plan document. The room file keeps just the walls and their
                    // offset lines.
                    foreach (JObject obj in lines)
                    {
                        LineFormula curL = new LineFormula((Double)((JObject)obj["startPoint"])["x"] * 100, (Double)((JObject)obj["startPoint"])["y"] * 100,
                        (Double)((JObject)obj["endPoint"])["x"] * 100, (Double)((JObject)obj["endPoint"])["y"] * 100);
                        dxf.AddEntity(curL.line);

                    }

                    foreach (JObject obj in singleLines)
                    {
                        LineFormula curL = new LineFormula((Double)((JObject)obj["startPoint"])["x"] * 100, (Double)((JObject)obj["startPoint"])["y"] * 100,
                        (Double)((JObject)obj["endPoint"])["x"] * 100, (Double)((JObject)obj["endPoint"])["y"] * 100);
                        dxf.AddEntity(curL.line);

                    }

                    // Each room file is saved as soon as its room is done, so rooms finished
                    // before a later failure keep their files.
                    dxf_room.Save(roomDxfPath(file, index));
                    // Each room entry ends up with index, wallLines and singleLines, with points
                    // and widths in the divided-by-100 scale.
                    singleFloor.Add("wallLines", lines);
                    singleFloor.Add("singleLines", singleLines);
                    roomArray.Add(singleFloor);
                }


     
                // The plan is saved after all rooms, so it holds the outer ring plus every room's
                // layers and lines.
                dxf.Save(nowFile);


                // Example: C:\plans\a.json gives C:\plans\a.dxf for the plan and
                // C:\plans\aout.json here, with nothing between the name and "out".
                string outFile = Path.Combine(Path.GetDirectoryName(nowFile), Path.GetFileNameWithoutExtension(nowFile) + "out.json");
                using (FileStream fs = File.Create(outFile))
                {
                    // The whole room array is written as compact JSON, and File.Create replaces
                    // any existing file of that name.
                    Byte[] result = new UTF8Encoding(true).GetBytes(roomArray.ToString(Formatting.None));
                    fs.Write(result, 0, result.Length);
                }

                return outFile;
            }
            catch (Exception e)
            {
                // Errors go to both the log and the console, and the caller gets an empty string
                // instead of a path.
                AppLog.Debug(e.StackTrace);
                AppLog.Debug(e.Message);
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Builds the room file path by appending out_&lt;index&gt;.dxf to the full input file
        /// name, extension included. Any result that lands outside the input file's folder is
        /// rejected.
        /// </summary>
        private static string roomDxfPath(string file, string index)
        {
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(file));
            // Example: C:\plans\a.json with index 3 gives C:\plans\a.jsonout_3.dxf. GetFullPath
            // resolves any ".." segments the index carries before the check.
            string path = Path.GetFullPath(file + String.Format("out_{0}.dxf", index));
            // The trailing separator makes the prefix test exact: C:\plans\ does not prefix
            // C:\plans2\x.dxf, while C:\plans alone would. A root folder already ends with a
            // separator, so none is added.
            string prefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseDir : baseDir + Path.DirectorySeparatorChar;
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                // The exception reaches the catch in convertJsonTodxf, which then returns an empty
                // string while earlier rooms' files remain.
                throw new ArgumentException("Room index does not name a file in the output folder: " + index);
            }
            return path;
        }

        /// <summary>
        /// Returns the two values filled in by readParquet joined as width:height, for example
        /// 1200:800, or an empty string after logging any exception.
        /// </summary>
        public static String convertDwgToJs(String file)
        {
            try
            {
                Double width = 0;
                Double height = 0;
                readParquet(file, ref width, ref height);
                // Converting the doubles to text follows the current culture, so the decimal
                // separator can differ between machines.
                return width + ":" + height;
            }
            catch (Exception e)
            {
                AppLog.Debug(e.StackTrace);
                AppLog.Debug(e.Message);
                return "";
            }
        }
    }
}
