// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
namespace netDxf
{
    /// <summary>An AutoCAD colour index; 256 means the entity takes its layer's colour.</summary>
    public class AciColor
    {
        public AciColor(short index) { Index = index; }
        public short Index { get; }

        public static AciColor ByLayer => new AciColor(256);
        public static AciColor Default => new AciColor(7);
        public static AciColor Red => new AciColor(1);
        public static AciColor Yellow => new AciColor(2);
        public static AciColor Green => new AciColor(3);
        public static AciColor Blue => new AciColor(5);
        public static AciColor DarkGray => new AciColor(8);
        public static AciColor LightGray => new AciColor(9);
    }
}
