using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Converter.Tests
{
    public class ParquetJobTests
    {
        [Fact]
        public void DrawingBecomesCentredContours()
        {
            string input = ConverterRun.CopyExample("parquet.dwg");
            ConverterRun.Run("-i", input);

            JArray contours = (JArray)JObject.Parse(File.ReadAllText(Path.ChangeExtension(input, "json")))["contours"];
            // The line, not the zero-length one; 3 lines and a 180° arc of 92 points from the lwpolyline;
            // 2 polyline lines; a 90° arc of 47 points; an ellipse from angle 0, so of 180 points.
            // An open arc of n points gives n - 1 segments; the closed ellipse gives n.
            Assert.Equal(1 + 3 + 91 + 2 + 46 + 180, contours.Count);
            double[] xs = contours.SelectMany(c => c).Select(p => (double)p["x"]).ToArray();
            double[] ys = contours.SelectMany(c => c).Select(p => (double)p["y"]).ToArray();
            Assert.Equal(-xs.Max(), xs.Min(), 6);
            Assert.Equal(-ys.Max(), ys.Min(), 6);
            // The line (0,0)-(100,0), moved by the centre of x -25..600 and y 0..250.
            Assert.Equal(new[] { -287.5, -125, -187.5, -125 }, contours[0].SelectMany(p => new[] { (double)p["x"], (double)p["y"] }));
        }

        [Fact]
        public void DrawingWithoutSegmentsWritesNoJson()
        {
            string input = Path.Combine(ConverterRun.TempDir(), "empty.dwg");
            File.WriteAllText(input, "0\nSECTION\n2\nENTITIES\n0\nLINE\n8\n0\n10\n5\n20\n5\n11\n5\n21\n5\n0\nENDSEC\n0\nEOF\n");
            ConverterRun.Run("-i", input);
            Assert.False(File.Exists(Path.ChangeExtension(input, "json")));
        }
    }
}
