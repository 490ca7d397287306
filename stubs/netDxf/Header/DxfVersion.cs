// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
namespace netDxf.Header
{
    public enum DxfVersion
    {
        AutoCad2010,
        AutoCad2018
    }
}
