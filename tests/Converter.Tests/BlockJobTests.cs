/*
 * Runs the Converter executable on a DXF and reads the same file back, so the tool is expected to
 * rewrite its input in place. A copy of examples/block.dxf must come back with one insert of block
 * TAG, whose wipeout has become a closed polyline. A drawing with no insert must keep its exact
 * text.
 */
using System.IO;
using System.Linq;
using netDxf;
using netDxf.Entities;
using Xunit;

namespace Converter.Tests
{
    public class BlockJobTests
    {
        [Fact]
        public void FirstBlockIsRebuiltWithWipeoutsAsPolylines()
        {
            string input = ConverterRun.CopyExample("block.dxf");
            ConverterRun.Run("-i", input);

            DxfDocument dxf = DxfDocument.Load(input);
            Insert insert = Assert.Single(dxf.Inserts);
            Assert.Equal("TAG", insert.Block.Name);
            Assert.Equal(new[] { "Line", "Line", "Text", "LwPolyline" }, insert.Block.Entities.Select(e => e.GetType().Name));
            Assert.All(insert.Block.Entities, e => Assert.Equal("0", e.Layer.Name));
            Assert.Equal("A1", insert.Block.Entities.OfType<Text>().Single().Value);
            // The wipeout's boundary, from its corner (20,5) and its 60 x 35 pixel.
            LwPolyline boundary = insert.Block.Entities.OfType<LwPolyline>().Single();
            // Five vertexes for four sides: the first corner is repeated at the end, even though
            // IsClosed is also set.
            Assert.Equal(new[] { 20.0, 5, 80, 5, 80, 40, 20, 40, 20, 5 }, boundary.Vertexes.SelectMany(v => new[] { v.Position.X, v.Position.Y }));
            Assert.True(boundary.IsClosed);
        }

        [Fact]
        public void DrawingWithoutInsertIsLeftAsItWas()
        {
            string input = Path.Combine(ConverterRun.TempDir(), "plain.dxf");
            // A DXF whose only ENTITIES section holds one LINE on layer 0, from (0,0) to (5,5).
            string text = "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n0\n20\n0\n11\n5\n21\n5\n0\nENDSEC\n0\nEOF\n";
            File.WriteAllText(input, text);
            ConverterRun.Run("-i", input);
            // The file is compared as raw text, so even an equivalent rewrite, such as one with
            // other line endings, fails the test.
            Assert.Equal(text, File.ReadAllText(input));
        }
    }
}
