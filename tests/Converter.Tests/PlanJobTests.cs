using System;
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
        private static DxfDocument convert(string sketch)
        {
            ConverterRun.Run("-i", sketch);
            return DxfDocument.Load(Path.ChangeExtension(sketch, ".dxf"));
        }

        private static double[] planDimensions(DxfDocument dxf)
        {
            netDxf.Blocks.Block plan = dxf.Inserts.Single(i => i.Block.Name == "房间整体布置").Block;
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

        [Fact]
        public void SketchBecomesPlanWithEachRoomsSheets()
        {
            DxfDocument dxf = convert(ConverterRun.CopyExample("plan.js"));

            netDxf.Blocks.Block plan = dxf.Inserts.Single(i => i.Block.Name == "房间整体布置").Block;
            Func<double, double, double, double, bool> hasLine = (x1, y1, x2, y2) => plan.Entities.OfType<Line>().Any(l =>
                l.StartPoint.X == x1 && l.StartPoint.Y == y1 && l.EndPoint.X == x2 && l.EndPoint.Y == y2);
            // Sketch point (x, y) is drawn at (-y*100, -x*100): an outer wall and an inner wall of the first room.
            Assert.True(hasLine(200, 200, 200, -4200));
            Assert.True(hasLine(0, 0, 0, -4000));
            // The labels give the dimensions; the one shorter than 2 is left out.
            Assert.Equal(new double[] { 4400, 8400 }, planDimensions(dxf));
            Insert cabinet = plan.Entities.OfType<Insert>().Single(i => i.Block.Name == "cabinet_middle");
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
                Assert.Equal(new[] { "A面", "B面", "C面", "D面" }, faces.Entities.OfType<MText>().Select(t => t.Value).OrderBy(v => v));
            }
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
            string sketch = editedSketch("outLines");
            ConverterRun.Run("-i", sketch);
            Assert.False(File.Exists(Path.ChangeExtension(sketch, ".dxf")));
        }
    }
}
