// Part of the stand-in for Rhino's RhinoCommon: point objects, text dots, text and linear dimensions.
using System.Linq;

namespace Rhino.Geometry
{
    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override bool IsValid => Location.IsValid;
        public override GeometryBase Duplicate() => new Point(Location);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }
        public string Text { get; set; }
        public Point3d Point { get; set; }
        public override GeometryBase Duplicate() => new TextDot(Text, Point);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
        public override bool Transform(Transform xform) { Point = xform * Point; return true; }
    }

    public class TextEntity : GeometryBase
    {
        public Plane Plane { get; set; } = Plane.WorldXY;
        public override GeometryBase Duplicate() => (TextEntity)MemberwiseClone();
        /// <summary>
        /// Only the plane origin goes into this box, whatever the text says. RhinoCommon's box for
        /// a text entity spans the drawn text.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Plane.Origin, Plane.Origin);
        public override bool Transform(Transform xform) { var p = Plane; bool ok = p.Transform(xform); Plane = p; return ok; }
    }

    /// <summary>Measures the distance between two points, drawn through a third.</summary>
    public class LinearDimension : GeometryBase
    {
        Point3d[] pts;
        LinearDimension(Point3d[] points) { pts = points; }
        public static LinearDimension FromPoints(Point3d extensionLine1End, Point3d extensionLine2End, Point3d pointOnDimensionLine) =>
            new LinearDimension(new[] { extensionLine1End, extensionLine2End, pointOnDimensionLine });
        public override GeometryBase Duplicate() => new LinearDimension((Point3d[])pts.Clone());
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(pts);
        public override bool Transform(Transform xform) { pts = pts.Select(p => xform * p).ToArray(); return true; }
    }
}
