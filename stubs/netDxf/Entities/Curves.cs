// Stand-in for the netDxf library, written for Converter from the calls in src/ (not netDxf's own source).
using System;
using System.Collections.Generic;
using System.Linq;

namespace netDxf.Entities
{
    public class LwPolylineVertex
    {
        public LwPolylineVertex(double x, double y, double bulge = 0)
        {
            Position = new Vector2(x, y);
            Bulge = bulge;
        }

        public Vector2 Position { get; set; }
        /// <summary>Tangent of a quarter of the arc's included angle, positive counterclockwise.</summary>
        public double Bulge { get; set; }
    }

    public class LwPolyline : EntityObject
    {
        public List<LwPolylineVertex> Vertexes { get; private set; } = new List<LwPolylineVertex>();
        public bool IsClosed { get; set; }

        public override object Clone()
        {
            LwPolyline copy = (LwPolyline)base.Clone();
            copy.Vertexes = Vertexes.Select(v => new LwPolylineVertex(v.Position.X, v.Position.Y, v.Bulge)).ToList();
            return copy;
        }

        /// <summary>One Line per straight segment and one Arc per bulged one.</summary>
        public List<EntityObject> Explode()
        {
            List<EntityObject> parts = new List<EntityObject>();
            int count = IsClosed ? Vertexes.Count : Vertexes.Count - 1;
            for (int i = 0; i < count; i++)
            {
                LwPolylineVertex from = Vertexes[i];
                Vector2 p1 = from.Position;
                Vector2 p2 = Vertexes[(i + 1) % Vertexes.Count].Position;
                EntityObject part;
                if (from.Bulge == 0)
                {
                    part = new Line(p1, p2);
                }
                else
                {
                    // A clockwise arc is the counterclockwise one from the end to the start.
                    if (from.Bulge < 0) (p1, p2) = (p2, p1);
                    double b = Math.Abs(from.Bulge);
                    double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
                    double chord = Math.Sqrt(dx * dx + dy * dy);
                    double d = (1 - b * b) / (4 * b);
                    Vector2 center = new Vector2((p1.X + p2.X) / 2 - dy * d, (p1.Y + p2.Y) / 2 + dx * d);
                    double radius = chord * (1 + b * b) / (4 * b);
                    part = new Arc(new Vector3(center.X, center.Y, 0), radius,
                        Arc.Degrees(Math.Atan2(p1.Y - center.Y, p1.X - center.X)), Arc.Degrees(Math.Atan2(p2.Y - center.Y, p2.X - center.X)));
                }
                part.Layer = Layer;
                part.Color = Color;
                part.Normal = Normal;
                parts.Add(part);
            }
            return parts;
        }
    }

    public class Polyline : EntityObject
    {
        public List<Vector3> Vertexes { get; private set; } = new List<Vector3>();
        public bool IsClosed { get; set; }

        public override object Clone()
        {
            Polyline copy = (Polyline)base.Clone();
            copy.Vertexes = new List<Vector3>(Vertexes);
            return copy;
        }

        public List<EntityObject> Explode()
        {
            List<EntityObject> parts = new List<EntityObject>();
            int count = IsClosed ? Vertexes.Count : Vertexes.Count - 1;
            for (int i = 0; i < count; i++)
            {
                parts.Add(new Line(Vertexes[i], Vertexes[(i + 1) % Vertexes.Count]) { Layer = Layer, Color = Color, Normal = Normal });
            }
            return parts;
        }
    }

    /// <summary>A curve drawn counterclockwise from StartAngle to EndAngle, both in degrees.</summary>
    public abstract class CenteredCurve : EntityObject
    {
        public Vector3 Center { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; } = 360;

        protected abstract Vector2 PointAt(double radians);

        /// <summary>Points along the curve, relative to its centre.</summary>
        public List<Vector2> PolygonalVertexes(int precision)
        {
            double start = StartAngle;
            double end = EndAngle <= StartAngle ? EndAngle + 360 : EndAngle;
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i < precision; i++)
            {
                // A precision of 1 gives just the start point here, and 0 gives an empty list,
                // whereas netDxf's PolygonalVertexes throws for a precision below two.
                double angle = precision == 1 ? start : start + (end - start) * i / (precision - 1);
                points.Add(PointAt(angle * Math.PI / 180));
            }
            return points;
        }

        public LwPolyline ToPolyline(int precision)
        {
            LwPolyline polyline = new LwPolyline { Layer = Layer, Color = Color, Normal = Normal };
            foreach (Vector2 v in PolygonalVertexes(precision))
            {
                polyline.Vertexes.Add(new LwPolylineVertex(v.X + Center.X, v.Y + Center.Y));
            }
            return polyline;
        }
    }

    public class Arc : CenteredCurve
    {
        public Arc(Vector3 center, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Radius = radius;
            // Angles are stored as given, while netDxf's Arc normalises them into 0 to 360
            // degrees.
            StartAngle = startAngle;
            EndAngle = endAngle;
        }

        /// <summary>
        /// There is no check here, while netDxf's Arc throws for a radius that is not greater than
        /// zero; Explode here can build such an arc from a bulged segment of zero length.
        /// </summary>
        public double Radius { get; set; }

        internal static double Degrees(double radians)
        {
            double degrees = radians * 180 / Math.PI;
            return degrees < 0 ? degrees + 360 : degrees;
        }

        protected override Vector2 PointAt(double radians)
        {
            return new Vector2(Radius * Math.Cos(radians), Radius * Math.Sin(radians));
        }
    }

    /// <summary>Its angles are the ellipse's parameters; Rotation turns the major axis from the x axis, in degrees.</summary>
    public class Ellipse : CenteredCurve
    {
        public double MajorAxis { get; set; }
        public double MinorAxis { get; set; }
        public double Rotation { get; set; }

        protected override Vector2 PointAt(double radians)
        {
            double a = MajorAxis / 2 * Math.Cos(radians), b = MinorAxis / 2 * Math.Sin(radians);
            double r = Rotation * Math.PI / 180;
            return new Vector2(a * Math.Cos(r) - b * Math.Sin(r), a * Math.Sin(r) + b * Math.Cos(r));
        }
    }
}
