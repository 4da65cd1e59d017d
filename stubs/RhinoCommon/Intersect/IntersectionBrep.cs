// Part of the stand-in for Rhino's RhinoCommon: where two Breps' faces cross.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        /// <summary>
        /// The segments where faces of A cross faces of B (the line of their two planes, clipped to
        /// both polygons), joined end to end: a straight chain is a LineCurve, others PolylineCurves.
        /// Parallel faces give nothing; no points are reported.
        /// </summary>
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (brepA == null || brepB == null) return false;
            tolerance = Math.Max(tolerance, 1e-6);
            var segs = new List<(Point3d a, Point3d b)>();
            foreach (var fa in brepA.Faces)
                foreach (var fb in brepB.Faces)
                {
                    Vector3d na = fa.Pl.ZAxis, nb = fb.Pl.ZAxis, d = Vector3d.CrossProduct(na, nb);
                    if (d.Length < 1e-9) continue;
                    d = d / d.Length;
                    // Point on both planes: o = (ha (nb x d) + hb (d x na)) / |d|^2 with unit d scaled back.
                    double ha = na * (fa.Pl.Origin - Point3d.Origin), hb = nb * (fb.Pl.Origin - Point3d.Origin);
                    var c = Vector3d.CrossProduct(na, nb); double c2 = c * c;
                    var o = Point3d.Origin + (Vector3d.CrossProduct(nb, c) * ha + Vector3d.CrossProduct(c, na) * hb) / c2;
                    var ia = Spans(fa, fb.Pl, o, d);
                    if (ia.Count == 0) continue;
                    var ib = Spans(fb, fa.Pl, o, d);
                    foreach (var (a0, a1) in ia)
                        foreach (var (b0, b1) in ib)
                        {
                            double t0 = Math.Max(a0, b0), t1 = Math.Min(a1, b1);
                            if (t1 - t0 > tolerance * 0.01) segs.Add((o + d * t0, o + d * t1));
                        }
                }
            intersectionCurves = Chain(segs, tolerance).ToArray();
            return true;
        }

        /// <summary>Parameter spans along the line o + t d (which lies in the face's plane) inside the face.</summary>
        static List<(double, double)> Spans(BrepFace f, Plane cut, Point3d o, Vector3d d)
        {
            var ts = new List<double>();
            foreach (var l in f.L)
                for (int i = 0; i < l.Count; i++)
                {
                    Point3d p = l[i], q = l[(i + 1) % l.Count];
                    double dp = cut.DistanceTo(p), dq = cut.DistanceTo(q);
                    if (Math.Abs(dp) < 1e-10) dp = 0;
                    if (Math.Abs(dq) < 1e-10) dq = 0;
                    if ((dp >= 0) == (dq >= 0)) continue;
                    var x = p + (q - p) * (dp / (dp - dq));
                    ts.Add((x - o) * d);
                }
            ts.Sort();
            var r = new List<(double, double)>();
            for (int i = 0; i + 1 < ts.Count; i += 2) if (ts[i + 1] > ts[i]) r.Add((ts[i], ts[i + 1]));
            return r;
        }

        static List<Curve> Chain(List<(Point3d a, Point3d b)> segs, double tol)
        {
            var uniq = new List<(Point3d a, Point3d b)>();
            foreach (var s in segs)
                if (!uniq.Any(u => (u.a.DistanceTo(s.a) <= tol && u.b.DistanceTo(s.b) <= tol) || (u.a.DistanceTo(s.b) <= tol && u.b.DistanceTo(s.a) <= tol)))
                    uniq.Add(s);
            var res = new List<Curve>();
            foreach (var joined in Curve.JoinCurves(uniq.Select(u => new LineCurve(u.a, u.b)), tol))
            {
                var pts = joined.DuplicateSegments().Select(c => c.PointAtStart).Append(joined.PointAtEnd).ToList();
                bool closed = pts.Count > 3 && pts[0].DistanceTo(pts[^1]) <= tol;
                var clean = new List<Point3d>();
                foreach (var p in pts) if (clean.Count == 0 || clean[clean.Count - 1].DistanceTo(p) > tol * 0.01) clean.Add(p);
                for (int i = 1; i + 1 < clean.Count;)
                {
                    if (Poly.ClosestOnSegment(clean[i], clean[i - 1], clean[i + 1]).DistanceTo(clean[i]) <= tol * 0.01) clean.RemoveAt(i); else i++;
                }
                if (closed) clean[clean.Count - 1] = clean[0];
                if (clean.Count == 2) res.Add(new LineCurve(clean[0], clean[1]));
                else if (clean.Count > 2) res.Add(new PolylineCurve(clean));
            }
            return res;
        }
    }
}
