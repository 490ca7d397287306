/*
 * Sends one input file to a converter chosen by its extension and, for sketch files, builds a DXF
 * drawing from a template. convertFile runs convertFileThread synchronously, and a shared lock
 * lets only one conversion run at a time. convertJsToDxf parses the sketch, loads the template,
 * has exportRoomData draw walls, furniture, hatching and dimensions into one block, then has
 * exportTileData add per-room tile data, and saves a .dxf next to the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using log4net;

namespace Converter
{
    partial class Manager
    {
        public static bool convertFile(string inFile)
        {
            Task<bool> task = new Task<bool>(() => {
                
                return convertFileThread(inFile);
            });
            // RunSynchronously runs the task on the calling thread. A faulted task gives false.
            task.RunSynchronously();
            return task.Status == TaskStatus.RanToCompletion && task.Result;
        }

        /// <summary>
        /// The argument must be a path string, or the cast throws. Any existing file returns true,
        /// even one whose extension matches no branch, because no converter's result is checked.
        /// </summary>
        public static bool convertFileThread(Object arg)
        {
            // lockThis is held across the whole conversion, so a second caller waits until the
            // first has finished.
            lock (lockThis)
            {
                String file = (String)arg;
                if (!File.Exists(file))
                {
                    AppLog.Debug("文件：" + file + "不存在");
                    return false;
                }
                AppLog.Debug("转文件：" + file);
                // The extension is upper-cased before comparing, so "a.Js" and "a.JS" both take
                // this branch.
                if (Path.GetExtension(file).ToUpper() == ".JS")
                {
                    convertJsToDxf(file);
                }
                else if (Path.GetExtension(file).ToUpper() == ".DWG")
                {
                    convertDwgToJs(file);
                }
                else if (Path.GetExtension(file).ToUpper() == ".DXF")
                {
                    rebuildDxfBlock(file);
                }
                else if (Path.GetExtension(file).ToUpper() == ".JSON")
                {
                    convertJsonTodxf(file);
                }
                return true;
            }
        }

        /// <summary>
        /// Returns the saved .dxf path, or an empty string if any step throws.
        /// </summary>
        public static string convertJsToDxf(string file)
        {
            try
            {
                JObject sketchObject = null;
                using (StreamReader r = new StreamReader(file))
                {
                    string json = r.ReadToEnd();
                    StringBuilder stringBuilder = new StringBuilder();
                    // Only CRLF breaks are split, so a file using bare LF stays one line and only
                    // its outer whitespace is trimmed. Trimming also removes the spaces at each
                    // line break inside string values.
                    string[] strings = json.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    for (int i = 0; i < strings.Length; i++)
                    {
                        stringBuilder.Append(strings[i].Trim());
                    }
                    sketchObject = JObject.Parse(stringBuilder.ToString());
                }

                // The template must contain at least one insert, because exportRoomData rescales
                // Inserts[0].
                DxfDocument dxf = DxfDocument.Load(wholePaper);
                dxf.Viewport.ViewHeight = 100000;
                dxf.Viewport.ViewTarget = new netDxf.Vector3(20000, -20000, 0);

                // Room data is drawn before tile data. Tile data is placed at its own running
                // offsets and does not depend on the room block.
                exportRoomData(file, sketchObject, ref dxf);

                exportTileData(file, sketchObject,ref dxf);

                
                // For "d/plan.js" the output is "d/plan.dxf", overwriting any existing file.
                string cfile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".dxf");
                dxf.Save(cfile);
                return cfile;
            }
            catch (Exception ex)
            {
                AppLog.Debug(ex.StackTrace);
                AppLog.Debug(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine(ex.Message);
                return "";
            }
        }

        private static void exportRoomData(string file, JObject sketchObject, ref DxfDocument dxf)
        {
            // These collections are filled by the draw helpers and read later for hatching and
            // dimensions. lRooms holds only the outer walls, and only those set the extent and
            // placement.
            Dictionary<double, double[]> mArrangeLines = new Dictionary<double, double[]>();
            Dictionary<double, List<Line>> mColorLines = new Dictionary<double, List<Line>>();
            Dictionary<string, Line> mNameLines = new Dictionary<string, Line>();
            List<List<Line>> lRooms = new List<List<Line>>();
            List<List<Line>> lFurns = new List<List<Line>>();


            Block wallBlock = new Block("房间整体布置");

            JArray outJa = (JArray)sketchObject.GetValue("outLines");

            drawOutWallLine(wallBlock, outJa, mNameLines, lRooms);

            JArray inJa = (JArray)sketchObject.GetValue("inRoomData");
            // A room lacking "pointList", "middlePoints" or "furnList" skips that step. Furniture
            // without a "box" is ignored.
            foreach (JObject ia in inJa)
            {
                if (ia.TryGetValue("pointList", out JToken p))
                {
                    JArray inLinesJa = (JArray)ia.GetValue("pointList");
                    drawInnerWallLine(wallBlock, inLinesJa, mNameLines, mColorLines, mArrangeLines, lFurns);
                }

                if (ia.TryGetValue("middlePoints", out JToken m))
                {
                    JArray midJa = (JArray)ia.GetValue("middlePoints");
                    drawMiddleWallLine(wallBlock, midJa, mNameLines, mColorLines, mArrangeLines);
                }

                if (ia.TryGetValue("furnList", out JToken f))
                {
                    JArray JaFurns = (JArray)ia.GetValue("furnList");
                    foreach (JObject jaFurn in JaFurns)
                    {
                        if (jaFurn.GetValue("box") != null)
                        {
                            drawFurn(wallBlock, jaFurn, lFurns);
                        }
                    }
                }


            }

            List<double> xs = new List<double>();
            List<double> ys = new List<double>();
            foreach (List<Line> lline in lRooms)
            {
                foreach (Line line in lline)
                {
                    xs.Add(line.StartPoint.X);
                    xs.Add(line.EndPoint.X);

                    ys.Add(line.StartPoint.Y);
                    ys.Add(line.EndPoint.Y);
                }
            }
            // If no outer-wall lines were collected, Max throws, and convertJsToDxf logs the error
            // and returns "".
            double width = xs.Max() - xs.Min();
            double height = ys.Max() - ys.Min();
            drawWallHatch(wallBlock, lRooms, lFurns);
            // Explicit labels take priority. Without them, dimensions come from the colored and
            // arranged lines gathered above.
            if (sketchObject.TryGetValue("labels", out JToken label))
            {
                JArray labels = (JArray)sketchObject.GetValue("labels");
                drawDimension(wallBlock, labels);
            }
            else
            {
                drawDimension(wallBlock, mColorLines, mArrangeLines);

            }
            Insert insert = new Insert(wallBlock);

            // The larger side plus a 2000 margin, at least 8000. For positive values the
            // comparison picks scale/10000, so 12000 by 9000 gives 14000 and a factor of 1.4,
            // while 3000 by 2000 clamps to 8000 and gives 0.8.
            double scale = width > height ? width : height;
            scale += 2000;
            if (scale < 8000) { scale = 8000; }
            double scale_only = scale / 10000 < scale / 5000 ? scale / 10000 : scale / 6000;
            // The template's first insert is scaled by that factor on all three axes, keeping any
            // scale it already had.
            dxf.Inserts[0].Scale = new netDxf.Vector3(dxf.Inserts[0].Scale.X * (scale_only), dxf.Inserts[0].Scale.Y * scale_only, dxf.Inserts[0].Scale.Z * scale_only);

            // The block is shifted so that its bounding-box center lands at (-1000, -1000).
            insert.Position = new netDxf.Vector3(-(xs.Max() + xs.Min()) / 2 - 1000, -(ys.Max() + ys.Min()) / 2 - 1000, 0);
            dxf.AddEntity(insert);

            MText title = new MText();
            title.Write("整体平面图");
            // The title sits above the block. With a 9000 y-span, y = (9000 + 2000) / 2 + 1400 =
            // 6900.
            title.Position = new netDxf.Vector3(-1500, (ys.Max() - ys.Min() + 2000) / 2 + 1400, 0);
            title.Height = 300;
            dxf.AddEntity(title);
        }

        private static void exportTileData(string file, JObject sketchObject, ref DxfDocument dxf)
        {
            JArray inJa = (JArray)sketchObject.GetValue("inRoomData");
            int roomIndex = 0;
            // Each room's tiles are placed starting from these running offsets, which
            // exportSingleRoomTileData updates by reference.
            double lastX = 0;
            double lastY = -10000;
            foreach (JObject ia in inJa)
            {
                roomIndex++;
                Console.WriteLine(roomIndex);
                // Rooms are numbered from 1 in JSON order.
                exportSingleRoomTileData(new Object[] { file, roomIndex, ia }, ref dxf, ref lastX, ref lastY);
            }
        }


    }
}
