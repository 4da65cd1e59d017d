// Part of the stand-in for Rhino's RhinoCommon: a line segment From → To.
using System;

namespace Rhino.Geometry
{
    public struct Line : IEquatable<Line>
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) : this(start, start + span) { }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }

        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;

        /// <summary>t = 0 at From, 1 at To.</summary>
        public Point3d PointAt(double t) => new Point3d((1 - t) * From.X + t * To.X, (1 - t) * From.Y + t * To.Y, (1 - t) * From.Z + t * To.Z);

        /// <summary>Parameter of the closest point on the infinite line through the segment.</summary>
        public double ClosestParameter(Point3d testPoint)
        {
            var d = Direction;
            double dd = d * d;
            return dd > 0 ? (testPoint - From) * d / dd : 0;
        }

        /// <summary>Lengthens the line by the given distances beyond From and beyond To.</summary>
        public bool Extend(double startLength, double endLength)
        {
            var d = Direction;
            if (!d.Unitize()) return false;
            From -= d * startLength;
            To += d * endLength;
            return true;
        }

        public NurbsCurve ToNurbsCurve() => IsValid ? new NurbsCurve(new LineCurve(this)) : null;

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => HashCode.Combine(From, To);
    }
}
