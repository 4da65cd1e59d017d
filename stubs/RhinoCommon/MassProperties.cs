// Part of the stand-in for Rhino's RhinoCommon: area and volume mass properties of polygons, polyhedra and meshes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>Area, centroid and second moments of a set of planar polygons (exact; curves faceted).</summary>
    public class AreaMassProperties
    {
        readonly double[,] m2 = new double[3, 3];
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        /// <summary>Sums signed fan triangles of each loop; loops are counter-clockwise about n (holes clockwise).</summary>
        static AreaMassProperties FromLoops(IEnumerable<(IList<Point3d> loop, Vector3d n)> loops)
        {
            var r = new AreaMassProperties(); double a = 0; var s = Vector3d.Zero;
            var list = loops.ToList();
            var refp = Poly.Centroid(list.SelectMany(x => x.loop).ToList());
            foreach (var (loop, n) in list)
                for (int i = 1; i + 1 < loop.Count; i++)
                {
                    Vector3d p = loop[0] - refp, q = loop[i] - refp, w = loop[i + 1] - refp;
                    double ta = Vector3d.CrossProduct(q - p, w - p) * n / 2;
                    a += ta; s = s + (p + q + w) * (ta / 3);
                    var sum = p + q + w;
                    for (int j = 0; j < 3; j++)
                        for (int k = 0; k < 3; k++)
                            r.m2[j, k] += ta / 12 * (p[j] * p[k] + q[j] * q[k] + w[j] * w[k] + sum[j] * sum[k]);
                }
            if (Math.Abs(a) < 1e-300) return null;
            var c = s / a;
            for (int j = 0; j < 3; j++) for (int k = 0; k < 3; k++) r.m2[j, k] -= a * c[j] * c[k];
            r.Area = a; r.Centroid = refp + c;
            return r;
        }

        public static AreaMassProperties Compute(Brep brep) =>
            brep == null ? null : FromLoops(brep.Faces.SelectMany(f => f.L.Select(l => ((IList<Point3d>)l, f.Pl.ZAxis))));

        public static AreaMassProperties Compute(Mesh mesh) =>
            mesh == null ? null : FromLoops(mesh.F.Select(f => { var p = Mesh.Corners(f).Select(i => mesh.V[i]).ToList(); return ((IList<Point3d>)p, Poly.Unit(Poly.Newell(p))); }));

        public static AreaMassProperties Compute(Surface surface) => surface == null ? null : Compute(surface.ToBrep());

        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            // Only closedness is checked here; RhinoCommon also returns null for a closed curve
            // that is not planar, while this stub facets such a curve and measures it against its
            // Newell normal.
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
            var p = Poly.Clean(Poly.Facet(closedPlanarCurve));
            if (p.Count < 3) return null;
            return FromLoops(new[] { ((IList<Point3d>)p, Poly.Unit(Poly.Newell(p))) });
        }

        /// <summary>Principal moments of inertia about the centroid and their axes (smallest first).</summary>
        public bool CentroidCoordinatesPrincipalMomentsOfInertia(out double x, out Vector3d xaxis, out double y, out Vector3d yaxis, out double z, out Vector3d zaxis)
        {
            // The result is always true here, whereas RhinoCommon's method returns false when the
            // calculation fails.
            var ev = Eigen.Principal(m2);
            x = ev[0].val; xaxis = ev[0].vec; y = ev[1].val; yaxis = ev[1].vec; z = ev[2].val; zaxis = ev[2].vec;
            return true;
        }
    }

    /// <summary>Volume and centroid of a closed polyhedron or mesh (signed tetrahedra on its faces).</summary>
    public class VolumeMassProperties
    {
        public double Volume { get; private set; }
        public Point3d Centroid { get; private set; }

        static VolumeMassProperties FromLoops(List<IList<Point3d>> loops)
        {
            if (loops.Count == 0) return null;
            var refp = Poly.Centroid(loops.SelectMany(l => l).ToList());
            double v = 0; var s = Vector3d.Zero;
            foreach (var l in loops)
                for (int i = 1; i + 1 < l.Count; i++)
                {
                    Vector3d a = l[0] - refp, b = l[i] - refp, c = l[i + 1] - refp;
                    double tv = a * Vector3d.CrossProduct(b, c) / 6;
                    v += tv; s = s + (a + b + c) * (tv / 4);
                }
            return new VolumeMassProperties { Volume = v, Centroid = Math.Abs(v) > 1e-300 ? refp + s / v : refp };
        }

        public static VolumeMassProperties Compute(Brep brep) => brep == null ? null : FromLoops(brep.Faces.SelectMany(f => f.L.Cast<IList<Point3d>>()).ToList());
        public static VolumeMassProperties Compute(Mesh mesh) => mesh == null ? null : FromLoops(mesh.F.Select(f => (IList<Point3d>)Mesh.Corners(f).Select(i => mesh.V[i]).ToList()).ToList());
    }

    /// <summary>Principal moments of a second-moment matrix (Jacobi rotations on the inertia tensor).</summary>
    internal static class Eigen
    {
        internal static (double val, Vector3d vec)[] Principal(double[,] c)
        {
            double tr = c[0, 0] + c[1, 1] + c[2, 2];
            var a = new double[3, 3]; var v = new double[3, 3];
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) { a[i, j] = (i == j ? tr : 0) - c[i, j]; v[i, j] = i == j ? 1 : 0; }
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-15 * (Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2]) + 1e-300)) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0) continue;
                        double th = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(th == 0 ? 1 : th) / (Math.Abs(th) + Math.Sqrt(th * th + 1));
                        double cs = 1 / Math.Sqrt(t * t + 1), sn = t * cs;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = cs * akp - sn * akq; a[k, q] = sn * akp + cs * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = cs * apk - sn * aqk; a[q, k] = sn * apk + cs * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cs * vkp - sn * vkq; v[k, q] = sn * vkp + cs * vkq;
                        }
                    }
            }
            return Enumerable.Range(0, 3).Select(i => (a[i, i], new Vector3d(v[0, i], v[1, i], v[2, i]))).OrderBy(e => e.Item1).ToArray();
        }
    }
}
