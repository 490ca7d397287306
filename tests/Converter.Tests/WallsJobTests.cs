/*
 * Runs the converter on a copy of the walls.json example and reads back what it writes:
 * wallsout.json with each room's wallLines and singleLines, one DXF per room, and a whole-plan
 * DXF. The JSON gives the expected coordinates, and the DXF files are checked against them at a
 * scale of 100. Two further cases edit the copied JSON before the run. One rotates a room's wall
 * list, and the other gives a room an Index that climbs out of the folder.
 */
using System;
using System.IO;
using System.Linq;
using netDxf;
using netDxf.Entities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Converter.Tests
{
    public class WallsJobTests
    {
        /// <summary>
        /// Formats a JSON line as "(x1,y1)-(x2,y2) width", so a whole list of lines can be compared
        /// as strings in one assertion.
        /// </summary>
        private static string line(JToken l)
        {
            return string.Format("({0},{1})-({2},{3}) {4}", l["startPoint"]["x"], l["startPoint"]["y"], l["endPoint"]["x"], l["endPoint"]["y"], l["width"]);
        }

        [Fact]
        public void WallDescriptionBecomesDrawingsAndWallLines()
        {
            string input = ConverterRun.CopyExample("walls.json");
            ConverterRun.Run("-i", input);
            string dir = Path.GetDirectoryName(input);

            JArray rooms = JArray.Parse(File.ReadAllText(Path.Combine(dir, "wallsout.json")));
            // Room 1 is 400 x 300 inside, with walls 24 thick: its wall lines run along the walls' middles.
            Assert.Equal(new[] { "(-0.12,-0.12)-(-0.12,3.12) 0.24", "(-0.12,3.12)-(4.12,3.12) 0.24", "(4.12,3.12)-(4.12,-0.12) 0.24", "(4.12,-0.12)-(-0.12,-0.12) 0.24" },
                rooms[0]["wallLines"].Select(line));
            // Room 1 stands alone, so none of its walls collapse to a single line.
            Assert.Empty(rooms[0]["singleLines"]);
            // Room 2's wall that runs back along its neighbour is a single line.
            Assert.Equal("2", (string)rooms[1]["index"]);
            // The single line is 0.12 wide, which is half of the 0.24 walls.
            Assert.Equal(new[] { "(5.8,3.12)-(5.8,1.44) 0.12" }, rooms[1]["singleLines"].Select(line));

            // The per-room file name appends "out_" and the room number to the full input name,
            // extension included.
            DxfDocument room = DxfDocument.Load(Path.Combine(dir, "walls.jsonout_1.dxf"));
            Assert.Equal(8, room.Lines.Count);
            // The layer name matches the room number used in the file name.
            Assert.All(room.Lines, l => Assert.Equal("1", l.Layer.Name));
            // This is the first wall line scaled by 100: (-0.12,-0.12)-(-0.12,3.12) becomes
            // (-12,-12)-(-12,312).
            Assert.Contains(room.Lines, l => l.StartPoint.X == -12 && l.StartPoint.Y == -12 && l.EndPoint.X == -12 && l.EndPoint.Y == 312);
            // The whole plan draws every output line at the drawing's scale, 100 to each JSON unit.
            DxfDocument plan = DxfDocument.Load(Path.Combine(dir, "walls.dxf"));
            foreach (JToken l in rooms.SelectMany(r => r["wallLines"].Concat(r["singleLines"])))
            {
                // The tolerance allows for products such as 3.12 * 100 not landing exactly on 312
                // in double arithmetic.
                Assert.Contains(plan.Lines, p => Math.Abs(p.StartPoint.X - (double)l["startPoint"]["x"] * 100) < 1e-6 && Math.Abs(p.StartPoint.Y - (double)l["startPoint"]["y"] * 100) < 1e-6
                    && Math.Abs(p.EndPoint.X - (double)l["endPoint"]["x"] * 100) < 1e-6 && Math.Abs(p.EndPoint.Y - (double)l["endPoint"]["y"] * 100) < 1e-6);
            }
        }

        [Fact]
        public void WallListStartingInsideAStubGivesEachWallLineOnce()
        {
            // Room 2's list starts with the stub's way back, so the stub's way out comes last.
            string input = ConverterRun.CopyExample("walls.json");
            JObject json = JObject.Parse(File.ReadAllText(input));
            JArray walls = (JArray)json["InRooms"][1]["InWalls"];
            // Rotates the list so the fourth wall comes first: w0..w5 becomes w3,w4,w5,w0,w1,w2.
            json["InRooms"][1]["InWalls"] = new JArray(walls.Skip(3).Concat(walls.Take(3)));
            File.WriteAllText(input, json.ToString());
            ConverterRun.Run("-i", input);

            JArray rooms = JArray.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(input), "wallsout.json")));
            // Each key sorts its two endpoints, so a line and its reverse give the same key, and
            // Distinct catches a wall emitted twice in either direction.
            string[] segments = rooms[1]["wallLines"].Select(l => string.Join(" ", new[] { l["startPoint"], l["endPoint"] }
                .Select(p => p["x"] + "," + p["y"]).OrderBy(p => p))).ToArray();
            Assert.Equal(segments.Length, segments.Distinct().Count());
        }

        [Fact]
        public void IndexLeavingTheInputsFolderIsRefused()
        {
            string input = ConverterRun.CopyExample("walls.json");
            JObject json = JObject.Parse(File.ReadAllText(input));
            json["InRooms"][0]["Index"] = "/../../x";
            File.WriteAllText(input, json.ToString());
            ConverterRun.Run("-i", input);
            string dir = Path.GetDirectoryName(input);
            // Only the input is left, so the refused run writes no output at all, not even
            // wallsout.json.
            Assert.Equal(new[] { input }, Directory.GetFiles(dir));
            // Joined naively, "/../../x" would put x.dxf one folder above the input's folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dir), "x.dxf")));
        }
    }
}
