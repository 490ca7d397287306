// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class Dimension : EntityObject
    {
        public Vector2 FirstReferencePoint { get; set; }
        public Vector2 SecondReferencePoint { get; set; }
        public double Offset { get; set; }
        public DimensionStyle Style { get; set; }
        public abstract double Measurement { get; }
    }

    /// <summary>Measures its two points along Rotation (degrees); the dimension line lies Offset to the left of that direction.</summary>
    public class LinearDimension : Dimension
    {
        public LinearDimension(Line referenceLine, double offset, double rotation, DimensionStyle style)
            : this(new Vector2(referenceLine.StartPoint.X, referenceLine.StartPoint.Y), new Vector2(referenceLine.EndPoint.X, referenceLine.EndPoint.Y), offset, rotation, style) { }

        public LinearDimension(Vector2 firstPoint, Vector2 secondPoint, double offset, double rotation, DimensionStyle style)
        {
            FirstReferencePoint = firstPoint;
            SecondReferencePoint = secondPoint;
            Offset = offset;
            Rotation = rotation;
            Style = style;
        }

        public double Rotation { get; set; }

        public override double Measurement
        {
            get
            {
                double r = Rotation * Math.PI / 180;
                return Math.Abs((SecondReferencePoint.X - FirstReferencePoint.X) * Math.Cos(r) + (SecondReferencePoint.Y - FirstReferencePoint.Y) * Math.Sin(r));
            }
        }

        /// <summary>A reference point moved onto the dimension line.</summary>
        public Vector2 OnDimensionLine(Vector2 point)
        {
            double r = Rotation * Math.PI / 180;
            double nx = -Math.Sin(r), ny = Math.Cos(r);
            double midX = (FirstReferencePoint.X + SecondReferencePoint.X) / 2, midY = (FirstReferencePoint.Y + SecondReferencePoint.Y) / 2;
            double shift = (midX - point.X) * nx + (midY - point.Y) * ny + Offset;
            return new Vector2(point.X + nx * shift, point.Y + ny * shift);
        }
    }

    /// <summary>Measures the distance between a point on a curve and the curve's centre.</summary>
    public class RadialDimension : Dimension
    {
        public RadialDimension(Vector2 centerPoint, Vector2 referencePoint, double offset, DimensionStyle style)
        {
            FirstReferencePoint = referencePoint;
            SecondReferencePoint = centerPoint;
            Offset = offset;
            Style = style;
        }

        public override double Measurement
        {
            get
            {
                double dx = SecondReferencePoint.X - FirstReferencePoint.X, dy = SecondReferencePoint.Y - FirstReferencePoint.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }
    }
}
