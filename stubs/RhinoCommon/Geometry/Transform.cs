// Part of the stand-in for Rhino's RhinoCommon: 4x4 transformation matrices.
using System;

namespace Rhino.Geometry
{
    /// <summary>A 4x4 matrix acting on column vectors: p' = M p. Immutable here.</summary>
    public struct Transform
    {
        readonly double[] m;
        Transform(double[] values) { m = values; }
        /// <summary>
        /// Puts the value in all four diagonal cells, the bottom-right one included, which is why
        /// Scale resets it to 1; RhinoCommon's constructor sets only the first three to the value
        /// and the last to 1.
        /// </summary>
        public Transform(double diagonalValue) : this(new double[16]) { m[0] = m[5] = m[10] = m[15] = diagonalValue; }

        /// <summary>
        /// Read-only and unchecked here: row 0, column 5 reads cell 5 (row 1, column 1).
        /// RhinoCommon's indexer also has a setter and throws for a row or column outside 0–3.
        /// </summary>
        public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];
        public static Transform Identity => new Transform(1.0);

        public bool IsIdentity
        {
            get { for (int i = 0; i < 16; i++) if (this[i / 4, i % 4] != (i % 5 == 0 ? 1 : 0)) return false; return true; }
        }

        public static Transform Translation(Vector3d motion)
        {
            var t = new Transform(1.0);
            t.m[3] = motion.X; t.m[7] = motion.Y; t.m[11] = motion.Z;
            return t;
        }

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var s = new Transform(scaleFactor);
            s.m[15] = 1;
            var v = anchor - Point3d.Origin;
            return Translation(v) * s * Translation(-v);
        }

        /// <summary>Right-hand rotation about the axis through the center.</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = rotationAxis;
            if (!a.Unitize()) return Identity;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            var r = new Transform(1.0);
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    double k = i == j ? 0 : ((j - i + 3) % 3 == 1 ? -1 : 1) * a[3 - i - j];
                    r.m[i * 4 + j] = (i == j ? c : 0) + s * k + (1 - c) * a[i] * a[j];
                }
            var v = rotationCenter - Point3d.Origin;
            return Translation(v) * r * Translation(-v);
        }

        /// <summary>Carries plane0's frame onto plane1's: origin to origin, axis to axis.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            var t = new Transform(1.0);
            for (int i = 0; i < 3; i++)
            {
                double shift = plane1.Origin[i];
                for (int j = 0; j < 3; j++)
                {
                    t.m[i * 4 + j] = plane1.XAxis[i] * plane0.XAxis[j] + plane1.YAxis[i] * plane0.YAxis[j] + plane1.ZAxis[i] * plane0.ZAxis[j];
                    shift -= t.m[i * 4 + j] * plane0.Origin[j];
                }
                t.m[i * 4 + 3] = shift;
            }
            return t;
        }

        /// <summary>Reflection through the plane: p' = p − 2((p − O)·n)n, with n the plane's unit normal.</summary>
        public static Transform Mirror(Plane mirrorPlane)
        {
            var n = mirrorPlane.ZAxis;
            if (!n.Unitize()) return Identity;
            var t = new Transform(1.0);
            double d = (mirrorPlane.Origin - Point3d.Origin) * n;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) t.m[i * 4 + j] -= 2 * n[i] * n[j];
                t.m[i * 4 + 3] = 2 * d * n[i];
            }
            return t;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Transform(r);
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
            if (w == 0) w = 1;
            return new Point3d(Row(t, 0, p.X, p.Y, p.Z, 1) / w, Row(t, 1, p.X, p.Y, p.Z, 1) / w, Row(t, 2, p.X, p.Y, p.Z, 1) / w);
        }

        public static Vector3d operator *(Transform t, Vector3d v) =>
            new Vector3d(Row(t, 0, v.X, v.Y, v.Z, 0), Row(t, 1, v.X, v.Y, v.Z, 0), Row(t, 2, v.X, v.Y, v.Z, 0));

        static double Row(Transform t, int i, double x, double y, double z, double w) => t[i, 0] * x + t[i, 1] * y + t[i, 2] * z + t[i, 3] * w;
    }
}
