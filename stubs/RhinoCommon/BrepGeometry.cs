// Part of the stand-in for Rhino's RhinoCommon: the polygon arithmetic behind Breps, meshes and mass properties.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>Welds points closer than a tolerance into one index.</summary>
    internal sealed class PointWeld
    {
        readonly double tol;
        readonly Dictionary<(long, long, long), List<int>> cells = new Dictionary<(long, long, long), List<int>>();
        public readonly List<Point3d> Points = new List<Point3d>();
        public PointWeld(double tolerance) { tol = Math.Max(tolerance, 1e-9); }
        (long, long, long) Cell(Point3d p, double dx = 0, double dy = 0, double dz = 0) =>
            ((long)Math.Floor(p.X / tol + dx), (long)Math.Floor(p.Y / tol + dy), (long)Math.Floor(p.Z / tol + dz));
        public int Find(Point3d p)
        {
            var c = Cell(p);
            for (long i = -1; i <= 1; i++)
                for (long j = -1; j <= 1; j++)
                    for (long k = -1; k <= 1; k++)
                        if (cells.TryGetValue((c.Item1 + i, c.Item2 + j, c.Item3 + k), out var l))
                            foreach (int id in l) if (Points[id].DistanceTo(p) <= tol) return id;
            return -1;
        }
        public int Add(Point3d p)
        {
            int id = Find(p);
            if (id >= 0) return id;
            Points.Add(p);
            var c = Cell(p);
            if (!cells.TryGetValue(c, out var list)) cells[c] = list = new List<int>();
            list.Add(Points.Count - 1);
            return Points.Count - 1;
        }
    }

    /// <summary>Planar polygon helpers: loops are lists of points without the closing repeat.</summary>
    internal static class Poly
    {
        internal const double Eps = 1e-8;
        internal const double Weld = 1e-6;

        /// <summary>Area vector of a loop (its length is the area, its direction the normal of a counter-clockwise turn).</summary>
        internal static Vector3d Newell(IList<Point3d> p)
        {
            double x = 0, y = 0, z = 0; int n = p.Count;
            for (int i = 0; i < n; i++)
            {
                Point3d a = p[i], b = p[(i + 1) % n];
                x += (a.Y - b.Y) * (a.Z + b.Z); y += (a.Z - b.Z) * (a.X + b.X); z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3d(x, y, z) * 0.5;
        }

        internal static Vector3d Unit(Vector3d v) { double l = v.Length; return l > 0 ? v / l : v; }
        internal static Vector3d Cross(Vector3d a, Vector3d b) => Vector3d.CrossProduct(a, b);

        /// <summary>A plane whose normal turns the loop counter-clockwise, origin at the first point.</summary>
        internal static Plane PlaneOf(IList<Point3d> loop)
        {
            var n = Unit(Newell(loop));
            if (loop.Count < 3 || n.Length < 0.5) return Plane.Unset;
            return PlaneOf(loop[0], n, loop[1] - loop[0]);
        }

        internal static Plane PlaneOf(Point3d origin, Vector3d normal, Vector3d xHint)
        {
            normal = Unit(normal);
            var x = xHint - normal * (xHint * normal);
            if (x.Length < 1e-9 * (1 + xHint.Length)) x = Math.Abs(normal.X) < 0.9 ? Cross(Vector3d.XAxis, normal) : Cross(Vector3d.YAxis, normal);
            x = Unit(x);
            return new Plane(origin, x, Cross(normal, x));
        }

        internal static (double u, double v) UV(Plane pl, Point3d p) { var d = p - pl.Origin; return (d * pl.XAxis, d * pl.YAxis); }

        internal static Point3d Centroid(IList<Point3d> pts)
        {
            double x = 0, y = 0, z = 0;
            foreach (var p in pts) { x += p.X; y += p.Y; z += p.Z; }
            int n = Math.Max(1, pts.Count);
            return new Point3d(x / n, y / n, z / n);
        }

        internal static Point3d ClosestOnSegment(Point3d p, Point3d a, Point3d b)
        {
            var d = b - a; double l2 = d * d;
            if (l2 <= 0) return a;
            double t = Math.Max(0, Math.Min(1, ((p - a) * d) / l2));
            return a + d * t;
        }

        /// <summary>Removes repeated points, the closing repeat and points on the segment between their neighbours.</summary>
        internal static List<Point3d> Clean(IEnumerable<Point3d> pts, double tol = Weld)
        {
            var r = new List<Point3d>();
            foreach (var p in pts) if (r.Count == 0 || r[r.Count - 1].DistanceTo(p) > tol) r.Add(p);
            while (r.Count > 1 && r[0].DistanceTo(r[r.Count - 1]) <= tol) r.RemoveAt(r.Count - 1);
            for (int guard = 0; r.Count > 2 && guard < 100000; guard++)
            {
                int k = -1;
                for (int i = 0; i < r.Count; i++)
                {
                    Point3d a = r[(i + r.Count - 1) % r.Count], c = r[(i + 1) % r.Count];
                    if (ClosestOnSegment(r[i], a, c).DistanceTo(r[i]) <= tol * 0.1) { k = i; break; }
                }
                if (k < 0) break;
                r.RemoveAt(k);
            }
            return r;
        }

        /// <summary>The points of a curve: exact corners, arcs sampled (the curve's own smooth-piece samples).</summary>
        internal static List<Point3d> Facet(Curve c)
        {
            var r = new List<Point3d>();
            if (c == null) return r;
            foreach (var s in c.Samples())
            {
                var p = c.At(s);
                if (r.Count == 0 || r[r.Count - 1].DistanceTo(p) > 1e-12) r.Add(p);
            }
            return r;
        }

        internal static bool InLoop2(List<(double u, double v)> l, double u, double v)
        {
            bool inside = false;
            for (int i = 0, j = l.Count - 1; i < l.Count; j = i++)
            {
                var a = l[i]; var b = l[j];
                if ((a.v > v) != (b.v > v) && u < (b.u - a.u) * (v - a.v) / (b.v - a.v) + a.u) inside = !inside;
            }
            return inside;
        }

        /// <summary>Even-odd test of a point of the plane against loops.</summary>
        internal static bool Inside(Plane pl, IEnumerable<IList<Point3d>> loops, Point3d p)
        {
            var q = UV(pl, p); bool inside = false;
            foreach (var l in loops) if (InLoop2(l.Select(x => UV(pl, x)).ToList(), q.u, q.v)) inside = !inside;
            return inside;
        }

        static double Cross2((double u, double v) o, (double u, double v) a, (double u, double v) b) =>
            (a.u - o.u) * (b.v - o.v) - (a.v - o.v) * (b.u - o.u);

        static bool SegsCross((double u, double v) a, (double u, double v) b, (double u, double v) c, (double u, double v) d)
        {
            double d1 = Cross2(c, d, a), d2 = Cross2(c, d, b), d3 = Cross2(a, b, c), d4 = Cross2(a, b, d);
            return ((d1 > 1e-12 && d2 < -1e-12) || (d1 < -1e-12 && d2 > 1e-12)) && ((d3 > 1e-12 && d4 < -1e-12) || (d3 < -1e-12 && d4 > 1e-12));
        }

        /// <summary>
        /// Triangulates a planar polygon with holes (loops[0] outer) by joining each hole to the
        /// outer ring through a visible vertex and clipping ears. Returns triangles of indices into pts,
        /// counter-clockwise about the normal.
        /// </summary>
        internal static List<int[]> Triangulate(IList<List<Point3d>> loops, Vector3d normal, out List<Point3d> pts)
        {
            pts = new List<Point3d>();
            var tris = new List<int[]>();
            if (loops.Count == 0 || loops[0].Count < 3) return tris;
            var pl = PlaneOf(loops[0][0], normal, loops[0][1] - loops[0][0]);
            var uv = new List<(double u, double v)>();
            var rings = new List<List<int>>();
            for (int k = 0; k < loops.Count; k++)
            {
                var ring = new List<int>();
                foreach (var p in loops[k]) { ring.Add(pts.Count); pts.Add(p); uv.Add(UV(pl, p)); }
                double a = 0;
                for (int i = 0; i < ring.Count; i++) { var p = uv[ring[i]]; var q = uv[ring[(i + 1) % ring.Count]]; a += p.u * q.v - q.u * p.v; }
                if ((k == 0) != (a > 0)) ring.Reverse();
                if (ring.Count >= 3) rings.Add(ring);
                else if (k == 0) return tris;
            }
            var outer = rings[0];
            var holes = rings.Skip(1).OrderByDescending(h => h.Max(i => uv[i].u)).ToList();
            while (holes.Count > 0)
            {
                var h = holes[0]; holes.RemoveAt(0);
                int mi = 0;
                for (int i = 1; i < h.Count; i++) if (uv[h[i]].u > uv[h[mi]].u) mi = i;
                var m = uv[h[mi]];
                int best = -1;
                foreach (int ci in Enumerable.Range(0, outer.Count).OrderBy(i => Dist2(uv[outer[i]], m)))
                {
                    var c = uv[outer[ci]];
                    bool ok = true;
                    foreach (var ring in new[] { outer }.Concat(holes).Append(h))
                        for (int i = 0; i < ring.Count && ok; i++)
                            if (SegsCross(m, c, uv[ring[i]], uv[ring[(i + 1) % ring.Count]])) ok = false;
                    if (ok) { best = ci; break; }
                }
                if (best < 0) best = 0;
                var spliced = new List<int>();
                spliced.AddRange(outer.Take(best + 1));
                for (int i = 0; i <= h.Count; i++) spliced.Add(h[(mi + i) % h.Count]);
                spliced.AddRange(outer.Skip(best));
                outer = spliced;
            }
            var r = outer;
            int guard = 0;
            while (r.Count > 3 && guard++ < 100000)
            {
                int n = r.Count, ear = -1, flat = -1;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    var a = uv[r[(i + n - 1) % n]]; var b = uv[r[i]]; var c = uv[r[(i + 1) % n]];
                    double cr = Cross2(a, b, c);
                    double scale = Dist2(a, b) + Dist2(b, c) + 1e-300;
                    if (Math.Abs(cr) <= 1e-12 * scale) { if (flat < 0) flat = i; continue; }
                    if (cr < 0) continue;
                    bool blocked = false;
                    for (int j = 0; j < n && !blocked; j++)
                    {
                        var p = uv[r[j]];
                        if (Same(p, a) || Same(p, b) || Same(p, c)) continue;
                        if (Cross2(a, b, p) >= -1e-12 && Cross2(b, c, p) >= -1e-12 && Cross2(c, a, p) >= -1e-12) blocked = true;
                    }
                    if (!blocked) ear = i;
                }
                if (ear < 0 && flat >= 0) { r.RemoveAt(flat); continue; }
                if (ear < 0) ear = 0;
                tris.Add(new[] { r[(ear + n - 1) % n], r[ear], r[(ear + 1) % n] });
                r.RemoveAt(ear);
            }
            if (r.Count == 3 && Cross2(uv[r[0]], uv[r[1]], uv[r[2]]) > 0) tris.Add(r.ToArray());
            return tris;
        }

        static double Dist2((double u, double v) a, (double u, double v) b) => (a.u - b.u) * (a.u - b.u) + (a.v - b.v) * (a.v - b.v);
        static bool Same((double u, double v) a, (double u, double v) b) => Dist2(a, b) <= 1e-24;

        /// <summary>Cuts a convex polygon by a plane; a side is null when nothing lies there.</summary>
        internal static void Cut(List<Point3d> poly, Point3d o, Vector3d n, out List<Point3d> neg, out List<Point3d> pos)
        {
            int c = poly.Count;
            var d = new double[c]; bool hasNeg = false, hasPos = false;
            for (int i = 0; i < c; i++)
            {
                d[i] = (poly[i] - o) * n;
                if (Math.Abs(d[i]) < Eps) d[i] = 0;
                if (d[i] < 0) hasNeg = true; else if (d[i] > 0) hasPos = true;
            }
            if (!hasNeg || !hasPos) { neg = hasNeg ? poly : null; pos = hasNeg ? null : poly; return; }
            neg = new List<Point3d>(); pos = new List<Point3d>();
            for (int i = 0; i < c; i++)
            {
                int j = (i + 1) % c;
                if (d[i] <= 0) neg.Add(poly[i]);
                if (d[i] >= 0) pos.Add(poly[i]);
                if ((d[i] < 0 && d[j] > 0) || (d[i] > 0 && d[j] < 0))
                {
                    bool swap = Less(poly[j], poly[i]);
                    Point3d a = swap ? poly[j] : poly[i], b = swap ? poly[i] : poly[j];
                    double da = swap ? d[j] : d[i], db = swap ? d[i] : d[j];
                    var x = a + (b - a) * (da / (da - db));
                    neg.Add(x); pos.Add(x);
                }
            }
        }

        static bool Less(Point3d a, Point3d b) => a.X != b.X ? a.X < b.X : a.Y != b.Y ? a.Y < b.Y : a.Z < b.Z;

        /// <summary>
        /// Joins loops of one plane (outer loops counter-clockwise about the normal, holes clockwise)
        /// by cancelling segments walked both ways; returns faces as loop lists, outer loop first.
        /// </summary>
        internal static List<List<List<Point3d>>> Merge(IEnumerable<IList<Point3d>> loops, Vector3d normal)
        {
            var weld = new PointWeld(Weld);
            var count = new Dictionary<(int, int), int>();
            foreach (var l in loops)
            {
                var ids = l.Select(weld.Add).ToList();
                for (int i = 0; i < ids.Count; i++)
                {
                    int a = ids[i], b = ids[(i + 1) % ids.Count];
                    if (a == b) continue;
                    if (count.TryGetValue((b, a), out int k) && k > 0) count[(b, a)] = k - 1;
                    else count[(a, b)] = count.TryGetValue((a, b), out int m) ? m + 1 : 1;
                }
            }
            var next = new Dictionary<int, List<int>>();
            foreach (var kv in count)
                for (int i = 0; i < kv.Value; i++)
                {
                    if (!next.TryGetValue(kv.Key.Item1, out var l)) next[kv.Key.Item1] = l = new List<int>();
                    l.Add(kv.Key.Item2);
                }
            var outers = new List<List<Point3d>>(); var holes = new List<List<Point3d>>();
            foreach (int start in next.Keys.ToList())
                while (next[start].Count > 0)
                {
                    var ring = new List<int> { start };
                    int cur = start;
                    for (int guard = 0; guard < 1000000; guard++)
                    {
                        var l = next[cur];
                        if (l.Count == 0) break;
                        int nx = l[l.Count - 1]; l.RemoveAt(l.Count - 1);
                        if (nx == start) break;
                        ring.Add(nx); cur = nx;
                    }
                    var pts = Clean(ring.Select(i => weld.Points[i]));
                    if (pts.Count < 3) continue;
                    double a = Newell(pts) * normal;
                    if (Math.Abs(a) < 1e-12) continue;
                    (a > 0 ? outers : holes).Add(pts);
                }
            var faces = outers.OrderByDescending(o => Math.Abs(Newell(o) * normal))
                .Select(o => new List<List<Point3d>> { o }).ToList();
            foreach (var h in holes)
            {
                var c = Centroid(h);
                List<List<Point3d>> home = null; double best = double.MaxValue;
                foreach (var f in faces)
                {
                    var pl = PlaneOf(f[0][0], normal, f[0][1] - f[0][0]);
                    double ar = Math.Abs(Newell(f[0]) * normal);
                    if (ar < best && Inside(pl, new[] { f[0] }, c)) { best = ar; home = f; }
                }
                (home ?? faces.FirstOrDefault())?.Add(h);
            }
            return faces;
        }
    }
}
