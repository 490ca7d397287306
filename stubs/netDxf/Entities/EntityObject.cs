// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System.Collections.Generic;
using System.Linq;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        public Layer Layer { get; set; } = new Layer("0");
        public AciColor Color { get; set; } = AciColor.ByLayer;
        public Vector3 Normal { get; set; } = new Vector3(0, 0, 1);

        /// <summary>Copies the entity's values; lists are copied, referenced blocks and styles are shared.</summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class Line : EntityObject
    {
        public Line(Vector2 startPoint, Vector2 endPoint)
            : this(new Vector3(startPoint.X, startPoint.Y, 0), new Vector3(endPoint.X, endPoint.Y, 0)) { }

        public Line(Vector3 startPoint, Vector3 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Vector3 StartPoint { get; set; }
        public Vector3 EndPoint { get; set; }
    }

    public class Insert : EntityObject
    {
        public Insert(Block block) { Block = block; }
        public Block Block { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Scale { get; set; } = new Vector3(1, 1, 1);
        /// <summary>Degrees.</summary>
        public double Rotation { get; set; }
    }

    public class MText : EntityObject
    {
        public string Value { get; set; } = "";
        public Vector3 Position { get; set; }
        public double Height { get; set; } = 1;

        public void Write(string text)
        {
            Value += text;
        }
    }

    public class Text : EntityObject
    {
        public string Value { get; set; } = "";
        public Vector3 Position { get; set; }
        public double Height { get; set; } = 1;
    }

    public class HatchPattern
    {
        public HatchPattern(string name) { Name = name; }
        public string Name { get; }
        public static HatchPattern Solid => new HatchPattern("SOLID");
    }

    public class HatchBoundaryPath
    {
        public HatchBoundaryPath(IEnumerable<EntityObject> edges) { Edges = edges.ToList(); }
        public List<EntityObject> Edges { get; }
    }

    public class Hatch : EntityObject
    {
        // No boundary objects are linked to the hatch, so it is written as not associative.
        public Hatch(HatchPattern pattern, List<HatchBoundaryPath> paths, bool associative)
        {
            Pattern = pattern;
            BoundaryPaths = paths;
        }

        public HatchPattern Pattern { get; }
        public List<HatchBoundaryPath> BoundaryPaths { get; private set; }

        public override object Clone()
        {
            Hatch copy = (Hatch)base.Clone();
            copy.BoundaryPaths = BoundaryPaths.Select(p => new HatchBoundaryPath(p.Edges.Select(e => (EntityObject)e.Clone()))).ToList();
            return copy;
        }
    }

    public class Leader : EntityObject
    {
        /// <summary>
        /// Any number of vertexes is kept here, while netDxf's Leader throws when given fewer than
        /// two.
        /// </summary>
        public Leader(IEnumerable<Vector2> vertexes) { Vertexes = vertexes.ToList(); }
        public List<Vector2> Vertexes { get; private set; }

        public override object Clone()
        {
            Leader copy = (Leader)base.Clone();
            copy.Vertexes = new List<Vector2>(Vertexes);
            return copy;
        }
    }

    public class ClippingBoundary
    {
        public List<Vector2> Vertexes { get; } = new List<Vector2>();
    }

    public class Wipeout : EntityObject
    {
        /// <summary>The boundary in drawing coordinates.</summary>
        public ClippingBoundary ClippingBoundary { get; private set; } = new ClippingBoundary();

        public override object Clone()
        {
            Wipeout copy = (Wipeout)base.Clone();
            copy.ClippingBoundary = new ClippingBoundary();
            copy.ClippingBoundary.Vertexes.AddRange(ClippingBoundary.Vertexes);
            return copy;
        }
    }
}
