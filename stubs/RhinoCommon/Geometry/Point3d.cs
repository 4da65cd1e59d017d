// Part of the stand-in for Rhino's RhinoCommon: points and vectors.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        /// <summary>
        /// Read-only here, and any index other than 0 or 1 returns Z (index 7 gives Z), whereas
        /// RhinoCommon's Point3d indexer also has a setter and throws IndexOutOfRangeException
        /// outside 0–2.
        /// </summary>
        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;
        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
        public static Point3d operator *(double s, Point3d p) => p * s;
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);

        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Point3f
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>
        /// As with Point3d, this is read-only and gives Z for any index but 0 or 1, where
        /// RhinoCommon's Vector3d indexer is settable and throws for indices outside 0–2.
        /// </summary>
        public double this[int index] => index == 0 ? X : index == 1 ? Y : Z;
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny() => IsTiny(RhinoMath.ZeroTolerance);
        public bool IsTiny(double tolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;

        /// <summary>Scales to length 1; false (and unchanged) for a zero or unset vector.</summary>
        public bool Unitize()
        {
            double l = Length;
            if (!IsValid || !(l > 0)) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        /// <summary>Rotates about an axis through the origin (right-hand rule).</summary>
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (!rotationAxis.Unitize()) return false;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            var v = this;
            this = v * c + CrossProduct(rotationAxis, v) * s + rotationAxis * (rotationAxis * v * (1 - c));
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double Multiply(Vector3d a, Vector3d b) => a * b;

        /// <summary>Angle in radians between 0 and π; unset when either vector is zero.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            return Math.Atan2(CrossProduct(a, b).Length, a * b);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;
        public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.X / s, v.Y / s, v.Z / s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
