// Part of the stand-in for Rhino's RhinoCommon: a rectangle of a plane.
namespace Rhino.Geometry
{
    /// <summary>The points plane.PointAt(u, v) for u in the x extents and v in the y extents.</summary>
    public class PlaneSurface : Surface
    {
        Plane plane;
        Interval x, y;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            this.plane = plane;
            x = new Interval(xExtents.Min, xExtents.Max);
            y = new Interval(yExtents.Min, yExtents.Max);
        }

        public override bool IsValid => plane.IsValid && x.Length > 0 && y.Length > 0;
        public override Interval Domain(int direction) => direction == 0 ? x : y;
        public bool TryGetPlane(out Plane plane) { plane = this.plane; return true; }
        Point3d[] Corners() => new[] { plane.PointAt(x.T0, y.T0), plane.PointAt(x.T1, y.T0), plane.PointAt(x.T1, y.T1), plane.PointAt(x.T0, y.T1) };

        public override Brep ToBrep()
        {
            var b = new Brep();
            return b.AddFace(plane, new[] { Corners() }) == null ? null : b;
        }

        public override GeometryBase Duplicate() => new PlaneSurface(plane, x, y);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Corners());

        public override bool Transform(Transform xform)
        {
            Point3d o = xform * plane.Origin, px = xform * plane.PointAt(1, 0), py = xform * plane.PointAt(0, 1);
            double sx = px.DistanceTo(o), sy = py.DistanceTo(o);
            if (sx <= 0 || sy <= 0) return false;
            plane = Poly.PlaneOf(o, Poly.Cross(px - o, py - o), px - o);
            x = new Interval(x.T0 * sx, x.T1 * sx); y = new Interval(y.T0 * sy, y.T1 * sy);
            return true;
        }

        public override Point3d PointAt(double u, double v) => plane.PointAt(u, v);
        public override Vector3d NormalAt(double u, double v) => plane.ZAxis;

        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            (u, v) = Poly.UV(plane, testPoint);
            u = System.Math.Max(x.T0, System.Math.Min(x.T1, u)); v = System.Math.Max(y.T0, System.Math.Min(y.T1, v));
            return true;
        }

        public override Surface Offset(double distance, double tolerance)
        {
            var p = plane; p.Origin = plane.Origin + plane.ZAxis * distance;
            return new PlaneSurface(p, x, y);
        }
    }
}
