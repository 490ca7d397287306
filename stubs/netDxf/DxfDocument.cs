// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System.Collections.Generic;
using System.Linq;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public class Viewport
    {
        public double ViewHeight { get; set; } = 1000;
        public Vector3 ViewTarget { get; set; }
    }

    public partial class DxfDocument
    {
        private readonly List<EntityObject> entities = new List<EntityObject>();

        public DxfDocument() : this(DxfVersion.AutoCad2010) { }

        public DxfDocument(DxfVersion version)
        {
            Version = version;
        }

        public DxfVersion Version { get; }
        public Viewport Viewport { get; } = new Viewport();
        public List<Layer> Layers { get; } = new List<Layer> { new Layer("0") };

        public List<Line> Lines => entities.OfType<Line>().ToList();
        public List<LwPolyline> LwPolylines => entities.OfType<LwPolyline>().ToList();
        public List<Polyline> Polylines => entities.OfType<Polyline>().ToList();
        public List<Arc> Arcs => entities.OfType<Arc>().ToList();
        public List<Ellipse> Ellipses => entities.OfType<Ellipse>().ToList();
        public List<Insert> Inserts => entities.OfType<Insert>().ToList();
        public List<MText> MTexts => entities.OfType<MText>().ToList();
        public List<Text> Texts => entities.OfType<Text>().ToList();

        public void AddEntity(EntityObject entity)
        {
            // Appends only: the entity's layer is not added to Layers, whereas netDxf's AddEntity
            // registers an entity's layer in the document's layer table.
            entities.Add(entity);
        }
    }
}
