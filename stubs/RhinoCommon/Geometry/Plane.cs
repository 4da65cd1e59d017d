// Part of the stand-in for Rhino's RhinoCommon: a plane with an orthonormal, right-handed frame.
using System;

namespace Rhino.Geometry
{
    public struct Plane : IEquatable<Plane>
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;

        public Plane(Plane other) { this = other; }

        /// <summary>A plane through origin with the given normal; X is horizontal unless the normal is vertical.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin; XAxis = YAxis = ZAxis = default;
            var z = normal;
            if (!z.Unitize()) return;
            var x = Math.Abs(z.Z) > 1 - 1e-12 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, z);
            var y = Vector3d.CrossProduct(z, x);
            y.Unitize();
            XAxis = Vector3d.CrossProduct(y, z); YAxis = y; ZAxis = z;
        }

        /// <summary>X along xDirection, Y in the plane of both directions; invalid when they are parallel.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin; XAxis = YAxis = ZAxis = default;
            var x = xDirection;
            if (!x.Unitize()) return;
            var z = Vector3d.CrossProduct(x, yDirection);
            if (!(z.Length > 1e-12 * yDirection.Length) || !z.Unitize()) return;
            XAxis = x; ZAxis = z; YAxis = Vector3d.CrossProduct(z, x);
        }

        /// <summary>Origin at the first point, X towards the second; invalid when the points are collinear.</summary>
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };

        public Vector3d Normal => ZAxis;
        public bool IsValid => Origin.IsValid && Unit(XAxis) && Unit(YAxis) && Unit(ZAxis)
            && Math.Abs(XAxis * YAxis) < 1e-9 && Math.Abs(YAxis * ZAxis) < 1e-9 && Math.Abs(ZAxis * XAxis) < 1e-9;
        static bool Unit(Vector3d v) => v.IsValid && Math.Abs(v.Length - 1) < 1e-9;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        /// <summary>Signed distance along the normal.</summary>
        public double DistanceTo(Point3d testPoint) => (testPoint - Origin) * ZAxis;

        public bool ClosestParameter(Point3d testPoint, out double s, out double t)
        {
            var v = testPoint - Origin;
            s = v * XAxis; t = v * YAxis;
            return IsValid && testPoint.IsValid;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            ClosestParameter(testPoint, out double s, out double t);
            return PointAt(s, t);
        }

        /// <summary>Turns the axes about an axis through the origin; the origin stays.</summary>
        public bool Rotate(double angle, Vector3d axis)
        {
            Vector3d x = XAxis, y = YAxis, z = ZAxis;
            if (!x.Rotate(angle, axis) || !y.Rotate(angle, axis) || !z.Rotate(angle, axis)) return false;
            XAxis = x; YAxis = y; ZAxis = z;
            return true;
        }

        public bool Transform(Transform xform)
        {
            var p = new Plane(xform * Origin, xform * XAxis, xform * YAxis);
            if (!p.IsValid) return false;
            this = p;
            return true;
        }

        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && Same(a.XAxis, b.XAxis) && Same(a.YAxis, b.YAxis) && Same(a.ZAxis, b.ZAxis);
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        static bool Same(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public bool Equals(Plane other) => this == other;
        public override bool Equals(object obj) => obj is Plane p && this == p;
        public override int GetHashCode() => HashCode.Combine(Origin, ZAxis.X, ZAxis.Y, ZAxis.Z);
    }
}
