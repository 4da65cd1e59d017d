// Part of the stand-in for Rhino's RhinoCommon: circles and circular arcs.
using System;

namespace Rhino.Geometry
{
    /// <summary>A circle in its plane: the point at angle t is Center + R(cos t X + sin t Y).</summary>
    public struct Circle
    {
        public Plane Plane;
        public double Radius;
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Plane plane, Point3d center, double radius) : this(plane, radius) { Plane.Origin = center; }

        public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);
        public Point3d Center => Plane.Origin;
        public bool IsValid => Plane.IsValid && RhinoMath.IsValidDouble(Radius) && Radius > 0;
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

        /// <summary>The angle, in [0, 2π), of the circle point closest to testPoint.</summary>
        public bool ClosestParameter(Point3d testPoint, out double t)
        {
            t = 0;
            if (!IsValid || !Plane.ClosestParameter(testPoint, out double u, out double v)) return false;
            t = Math.Atan2(v, u);
            if (t < 0) t += 2 * Math.PI;
            return true;
        }

        public NurbsCurve ToNurbsCurve() => IsValid ? new NurbsCurve(new ArcCurve(this)) : null;
    }

    /// <summary>An arc: the part of a circle between two angles of an AngleDomain, valid only when it increases.</summary>
    public struct Arc : IEquatable<Arc>
    {
        public Plane Plane;
        public double Radius;
        public Interval AngleDomain;

        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            Plane = circle.Plane; Radius = circle.Radius; AngleDomain = angleIntervalRadians;
        }

        /// <summary>The arc from start through mid to end; unset when the points are collinear.</summary>
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            this = Unset;
            Vector3d a = pointOnInterior - startPoint, b = endPoint - startPoint, n = Vector3d.CrossProduct(a, b);
            double nn = n * n;
            if (!(nn > 1e-24 * (a * a) * (b * b))) return;
            var c = startPoint + ((a * a) * Vector3d.CrossProduct(b, n) + (b * b) * Vector3d.CrossProduct(n, a)) / (2 * nn);
            var plane = new Plane(c, startPoint - c, Vector3d.CrossProduct(n, startPoint - c));
            var e = endPoint - c;
            double end = Math.Atan2(e * plane.YAxis, e * plane.XAxis);
            if (end <= 0) end += 2 * Math.PI;
            Plane = plane; Radius = startPoint.DistanceTo(c); AngleDomain = new Interval(0, end);
        }

        public static Arc Unset => new Arc { Plane = Plane.Unset, Radius = RhinoMath.UnsetValue, AngleDomain = new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue) };

        public bool IsValid => Plane.IsValid && RhinoMath.IsValidDouble(Radius) && Radius > 0 && AngleDomain.IsIncreasing
            && Angle > RhinoMath.ZeroTolerance && Angle <= 2 * Math.PI + RhinoMath.ZeroTolerance;
        public Point3d Center => Plane.Origin;
        public double Angle => AngleDomain.Length;
        public double Length => Radius * Angle;
        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d EndPoint => PointAt(AngleDomain.T1);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) => Plane.XAxis * -Math.Sin(t) + Plane.YAxis * Math.Cos(t);
        public NurbsCurve ToNurbsCurve() => IsValid ? new NurbsCurve(new ArcCurve(this)) : null;

        public static bool operator ==(Arc a, Arc b) => a.Plane == b.Plane && a.Radius == b.Radius && a.AngleDomain.T0 == b.AngleDomain.T0 && a.AngleDomain.T1 == b.AngleDomain.T1;
        public static bool operator !=(Arc a, Arc b) => !(a == b);
        public bool Equals(Arc other) => this == other;
        public override bool Equals(object obj) => obj is Arc a && this == a;
        public override int GetHashCode() => HashCode.Combine(Plane, Radius, AngleDomain.T0, AngleDomain.T1);
    }
}
