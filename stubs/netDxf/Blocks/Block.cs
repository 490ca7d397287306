// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System.Collections.Generic;
using netDxf.Entities;

namespace netDxf.Blocks
{
    public class Block
    {
        public Block(string name) { Name = name; }
        public string Name { get; }
        public List<EntityObject> Entities { get; } = new List<EntityObject>();
    }
}
