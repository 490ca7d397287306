/*
 * Runs the Converter executable on fresh copies of the example sketch plan.js, some with one
 * top-level key removed by editedSketch, and inspects the DXF written beside each sketch. convert
 * runs the tool and loads its output. planDimensions reads lengths from the top-level block named
 * 房间整体布置. block searches every block reachable through nested inserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using netDxf;
using netDxf.Entities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Converter.Tests
{
    public class PlanJobTests
    {
        /// <summary>
        /// Output goes beside the sketch under the same name with a .dxf extension, so plan.js
        /// gives plan.dxf.
        /// </summary>
        private static DxfDocument convert(string sketch)
        {
            ConverterRun.Run("-i", sketch);
            return DxfDocument.Load(Path.ChangeExtension(sketch, ".dxf"));
        }

        private static double[] planDimensions(DxfDocument dxf)
        {
            netDxf.Blocks.Block plan = dxf.Inserts.Single(i => i.Block.Name == "房间整体布置").Block;
            // Lengths are rounded to whole units and sorted, so the expected arrays ignore drawing
            // order and floating-point noise; for example, 4399.9999 becomes 4400.
            return plan.Entities.OfType<LinearDimension>().Select(d => Math.Round(d.Measurement)).OrderBy(m => m).ToArray();
        }

        private static string editedSketch(string key)
        {
            string sketch = ConverterRun.CopyExample("plan.js");
            JObject json = JObject.Parse(File.ReadAllText(sketch));
            json.Remove(key);
            File.WriteAllText(sketch, json.ToString());
            return sketch;
        }

        /// <summary>A block that an insert of the drawing holds, at any depth.</summary>
        private static netDxf.Blocks.Block block(DxfDocument dxf, string name)
        {
            // This is a breadth-first search: the list grows while the loop walks it, because
            // blocks.Count is read again on each pass, so nested blocks are visited after the
            // blocks that insert them.
            List<netDxf.Blocks.Block> blocks = dxf.Inserts.Select(i => i.Block).ToList();
            for (int i = 0; i < blocks.Count; i++)
            {
                // A block already in the list is not queued again, so a block used by several
                // inserts is searched once and the loop reaches an end.
                blocks.AddRange(blocks[i].Entities.OfType<Insert>().Select(n => n.Block).Where(b => !blocks.Contains(b)));
            }
            return blocks.First(b => b.Name == name);
        }

        [Fact]
        public void SketchBecomesPlanWithEachRoomsSheets()
        {
            DxfDocument dxf = convert(ConverterRun.CopyExample("plan.js"));

            netDxf.Blocks.Block plan = dxf.Inserts.Single(i => i.Block.Name == "房间整体布置").Block;
            Func<double, double, double, double, bool> hasLine = (x1, y1, x2, y2) => plan.Entities.OfType<Line>().Any(l =>
                l.StartPoint.X == x1 && l.StartPoint.Y == y1 && l.EndPoint.X == x2 && l.EndPoint.Y == y2);
            // Sketch point (x, y) is drawn at (-y*100, -x*100): an outer wall and an inner wall of the first room.
            Assert.True(hasLine(200, 200, 200, -4200));
            // By that mapping, the drawn (0,0)-(0,-4000) is sketch (0,0)-(40,0), and
            // (200,200)-(200,-4200) is (-2,-2)-(42,-2).
            Assert.True(hasLine(0, 0, 0, -4000));
            // The labels give the dimensions; the one shorter than 2 is left out.
            Assert.Equal(new double[] { 4400, 8400 }, planDimensions(dxf));
            Insert cabinet = plan.Entities.OfType<Insert>().Single(i => i.Block.Name == "cabinet_middle");
            // With a precision of 3, both values are rounded to three decimals, so the x scale
            // must be about 1000 / 4.8133 ≈ 207.76.
            Assert.Equal(1000, cabinet.Scale.X * 4.8133, 3);

            string[] texts = dxf.MTexts.Select(t => t.Value).ToArray();
            Assert.Contains("整体平面图", texts);
            foreach (string room in new[] { "客厅", "卧室" })
            {
                Assert.Contains(room + "地面,墙面铺砖图", texts);
                Assert.Contains(room + "地面,墙面加工位置图", texts);
                Assert.Contains(room + "地面瓷砖切割统计", texts);
                Assert.Contains(room + "墙面瓷砖切割统计", texts);
            }
            Assert.Contains("材料:地砖600 5片", texts);
            Assert.Contains("材料:墙砖300 4片", texts);
            Assert.Contains("材料:木地板 5片", texts);
            Assert.Contains("材料:墙砖200 4片", texts);

            foreach (int room in new[] { 1, 2 })
            {
                netDxf.Blocks.Block faces = dxf.Inserts.Single(i => i.Block.Name == "房间" + room + "墙面方向标识").Block;
                // The labels are sorted before comparing, so only the set of four face labels
                // counts, not the order they were drawn in.
                Assert.Equal(new[] { "A面", "B面", "C面", "D面" }, faces.Entities.OfType<MText>().Select(t => t.Value).OrderBy(v => v));
            }
        }

        [Fact]
        public void TileNamesSitOnTheirPieces()
        {
            string sketch = ConverterRun.CopyExample("plan.js");
            JObject json = JObject.Parse(File.ReadAllText(sketch));
            JObject room = (JObject)json["inRoomData"][0];
            // A plain floor piece after a rotated one, and a wall piece that gets a callout.
            ((JArray)room["floorTile"]["F1"]["2E"]["offsets"]).Add(new JObject { ["x"] = 18, ["y"] = 0 });
            // This replaces the second of W1's 1E offsets with a piece at (3,0) of 3 x 6 sketch
            // units, drawn 300 x 600 at 100 per unit.
            room["wallTile"][0]["W1"]["1E"]["offsets"][1] = new JObject { ["x"] = 3, ["y"] = 0, ["w"] = 3, ["h"] = 6 };
            File.WriteAllText(sketch, json.ToString());
            DxfDocument dxf = convert(sketch);

            // Each floor piece's name is centred on the height of its own outline.
            foreach (Insert piece in block(dxf, "房间1全部地板铺贴带名称").Entities.OfType<Insert>().Where(i => i.Block.Entities.OfType<MText>().Any(t => t.Value == "2E")))
            {
                double[] ys = piece.Block.Entities.OfType<LwPolyline>().SelectMany(p => p.Vertexes).Select(v => v.Position.Y).ToArray();
                Assert.Equal(ys.Average(), piece.Block.Entities.OfType<MText>().Single().Position.Y, 6);
            }

            // The wall piece at (3, 0) is 300 x 600 and drawn at x 300..600, y -600..0; its label
            // sits 100 right of its leader's end.
            netDxf.Blocks.Block wall = block(dxf, "房间1墙面整体铺贴方案0带名字");
            // The point (450,-300) is the centre of the piece drawn at x 300..600, y -600..0, so
            // this picks the leader that starts on the edited wall piece.
            Leader leader = wall.Entities.OfType<Leader>().Single(l => l.Vertexes[0].X == 450 && l.Vertexes[0].Y == -300);
            MText label = wall.Entities.OfType<MText>().Single(t => t.Value == "W11E");
            Assert.Equal(new[] { leader.Vertexes.Last().X + 100, leader.Vertexes.Last().Y }, new[] { label.Position.X, label.Position.Y });

            // A wall shape's count sits under the shape, below half its drawn height of 600.
            Insert shape = dxf.Inserts.Single(i => i.Block.Name == "W11E");
            // Among count texts 300 left of the shape's insertion point, the one nearest it in y
            // is taken, so a matching count placed elsewhere is not picked.
            MText count = dxf.MTexts.Where(t => t.Value == "1E号 2片" && t.Position.X == shape.Position.X - 300).OrderBy(t => Math.Abs(t.Position.Y - shape.Position.Y)).First();
            // The expected y is the shape's y, less 300 (half its drawn height), less a further
            // 200.
            Assert.Equal(shape.Position.Y - 300 - 200, count.Position.Y, 6);
        }

        [Fact]
        public void WithoutLabelsTheInnerWallsAreDimensioned()
        {
            DxfDocument dxf = convert(editedSketch("labels"));
            Assert.Equal(new double[] { 2800, 2800, 4000, 4000, 4000, 4000, 5000, 5000 }, planDimensions(dxf));
        }

        [Fact]
        public void SketchWithoutOuterWallsWritesNoPlan()
        {
            // Only the absence of the .dxf is checked, not the tool's exit code or its output.
            string sketch = editedSketch("outLines");
            ConverterRun.Run("-i", sketch);
            Assert.False(File.Exists(Path.ChangeExtension(sketch, ".dxf")));
        }
    }
}
