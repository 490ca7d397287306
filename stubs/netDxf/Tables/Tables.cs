// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name) { Name = name; }
        public string Name { get; }
        public AciColor Color { get; set; } = AciColor.Default;
    }

    public enum DimensionArrowhead
    {
        ClosedFilled,
        ArchitecturalTick
    }

    /// <summary>Dimension settings; the defaults are those of the DXF Standard style.</summary>
    public class DimensionStyle
    {
        public DimensionStyle(string name) { Name = name; }
        public string Name { get; }
        public double TextHeight { get; set; } = 0.18;
        public double ArrowSize { get; set; } = 0.18;
        public double TextOffset { get; set; } = 0.09;
        public DimensionArrowhead DimArrow1 { get; set; }
        public DimensionArrowhead DimArrow2 { get; set; }
        public short LengthPrecision { get; set; } = 4;
        public double ExtLineExtend { get; set; } = 0.18;
        public double ExtLineOffset { get; set; } = 0.0625;
    }
}
