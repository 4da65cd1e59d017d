// Part of the stand-in for Rhino's RhinoCommon: Brep, a set of planar polygon faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Representation: a Brep is a list of planar faces. Each BrepFace holds a Plane (its ZAxis
    /// is the face normal, outward on solids) and loops of Point3d: loop 0 the outer boundary,
    /// counter-clockwise about the normal, the others holes, clockwise. Edges, vertices, loops and
    /// trims are derived when asked for: points closer than 1e-6 are one vertex, a point lying on
    /// another face's segment is inserted there, and a segment between the same two vertices is
    /// one edge, shared by the faces that use it (naked when only one does). Curved input (arcs,
    /// circles, cylinders, pipes) is faceted: arcs are sampled.
    /// </summary>
    public partial class Brep : GeometryBase
    {
        readonly BrepFaceList faces = new BrepFaceList();
        BrepEdgeList edges;
        BrepVertexList verts;
        BrepSurfaceList srfs;

        public Brep() { }

        public BrepFaceList Faces => faces;
        /// <summary>
        /// Reading Edges or Vertices runs Build, which can rewrite every face's point loops by
        /// inserting vertices that lie on other faces' segments; in RhinoCommon, reading these
        /// lists leaves the faces unchanged.
        /// </summary>
        public BrepEdgeList Edges { get { Build(); return edges; } }
        public BrepVertexList Vertices { get { Build(); return verts; } }
        public BrepSurfaceList Surfaces
        {
            get
            {
                if (srfs != null) return srfs;
                srfs = new BrepSurfaceList();
                foreach (var f in faces) srfs.L.Add(f.UnderlyingSurface());
                return srfs;
            }
        }

        /// <summary>Closed: every edge is shared by exactly two faces.</summary>
        public bool IsSolid => faces.Count > 0 && Edges.All(e => e.Uses == 2);
        /// <summary>
        /// Only the face list, each face plane and each outer loop's point count are checked; the
        /// edge, trim and loop topology that RhinoCommon's validity check also examines is not
        /// looked at here.
        /// </summary>
        public override bool IsValid => faces.Count > 0 && faces.All(f => f.Pl.IsValid && f.L.Count > 0 && f.L[0].Count >= 3);

        BoundingBox? box;
        BoundingBox Box3() => box ??= GetBoundingBox(true);
        internal void Touch() { edges = null; verts = null; srfs = null; box = null; }

        /// <summary>Adds a face on a plane; loops are reoriented (outer counter-clockwise about the plane normal, holes clockwise).</summary>
        internal BrepFace AddFace(Plane plane, IEnumerable<IList<Point3d>> loops)
        {
            var ls = new List<List<Point3d>>();
            foreach (var l in loops)
            {
                var c = Poly.Clean(l);
                if (c.Count < 3) { if (ls.Count == 0) return null; continue; }
                bool ccw = Poly.Newell(c) * plane.ZAxis > 0;
                if (ccw != (ls.Count == 0)) c.Reverse();
                ls.Add(c);
            }
            if (ls.Count == 0 || !plane.IsValid) return null;
            var f = new BrepFace(this, plane, ls);
            faces.L.Add(f);
            Touch();
            return f;
        }

        /// <summary>Adds a face whose normal turns its outer loop counter-clockwise.</summary>
        internal BrepFace AddFace(IList<Point3d> outer, IEnumerable<IList<Point3d>> holes = null)
        {
            var c = Poly.Clean(outer);
            if (c.Count < 3) return null;
            var pl = Poly.PlaneOf(c);
            if (!pl.IsValid) return null;
            return AddFace(pl, new[] { (IList<Point3d>)c }.Concat(holes ?? Enumerable.Empty<IList<Point3d>>()));
        }

        internal void AddFaceCopy(BrepFace f, bool flip = false)
        {
            var pl = f.Pl;
            if (flip) pl = new Plane(pl.Origin, pl.YAxis, pl.XAxis);
            AddFace(pl, f.L.Select(l => (IList<Point3d>)l.ToList()));
        }

        public override GeometryBase Duplicate() => DuplicateBrep();

        public Brep DuplicateBrep()
        {
            var b = new Brep();
            foreach (var f in faces) b.faces.L.Add(new BrepFace(b, f.Pl, f.L.Select(l => l.ToList()).ToList()));
            return b;
        }

        /// <summary>
        /// The accurate argument is ignored: the box always comes from the points of each face's
        /// outer loop, whereas RhinoCommon uses the flag to choose between a tight box and a
        /// faster, looser one.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(faces.SelectMany(f => f.L[0]));

        /// <summary>
        /// This always returns true and checks nothing about the mapped points, whereas RhinoCommon
        /// reports a transformation that fails with false.
        /// </summary>
        public override bool Transform(Transform xform)
        {
            foreach (var f in faces) f.MapPoints(p => xform * p, xform);
            Touch();
            return true;
        }

        internal void FlipAll() { foreach (var f in faces) f.Flip(); Touch(); }

        public double GetArea() => faces.Sum(f => f.Area);

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset; double d = double.MaxValue;
            foreach (var f in faces)
            {
                var q = f.ClosestPointOnFace(testPoint);
                double dq = q.DistanceTo(testPoint);
                if (dq < d) { d = dq; best = q; }
            }
            return best;
        }

        /// <summary>Ray casting against the faces (majority of three rays); points within tolerance of the boundary are on it.</summary>
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyInside)
        {
            if (!IsSolid || !point.IsValid) return false;
            var bb = Box3(); double e = Math.Max(tolerance, 1e-9);
            if (point.X < bb.Min.X - e || point.Y < bb.Min.Y - e || point.Z < bb.Min.Z - e ||
                point.X > bb.Max.X + e || point.Y > bb.Max.Y + e || point.Z > bb.Max.Z + e) return false;
            if (ClosestPoint(point).DistanceTo(point) <= Math.Max(tolerance, 1e-9)) return !strictlyInside;
            var dirs = new[] { new Vector3d(0.5773, 0.5779, 0.5769), new Vector3d(-0.3121, 0.8329, 0.4571), new Vector3d(0.7071, -0.1113, -0.6983) };
            int votes = 0;
            foreach (var dir in dirs)
            {
                int hits = 0;
                foreach (var f in faces)
                {
                    var n = f.Pl.ZAxis; double den = dir * n;
                    if (Math.Abs(den) < 1e-12) continue;
                    double t = ((f.Pl.Origin - point) * n) / den;
                    if (t <= 0) continue;
                    if (f.Contains(point + dir * t)) hits++;
                }
                if (hits % 2 == 1) votes++;
            }
            return votes >= 2;
        }

        public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false);
        public Curve[] DuplicateEdgeCurves(bool nakedOnly) =>
            Edges.Where(e => !nakedOnly || e.Uses == 1).Select(e => e.DuplicateCurve()).ToArray();

        /// <summary>Each closed planar chain of naked edges becomes a face; a closed result is turned outward.</summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            var b = DuplicateBrep();
            var chains = b.NakedLoops();
            int added = 0;
            foreach (var loop in chains)
            {
                var pl = Poly.PlaneOf(loop);
                if (!pl.IsValid || loop.Any(p => Math.Abs(pl.DistanceTo(p)) > Math.Max(tolerance, 1e-6))) continue;
                if (b.AddFace(pl, new[] { (IList<Point3d>)loop }) != null) added++;
            }
            if (b.IsSolid && (VolumeMassProperties.Compute(b)?.Volume ?? 0) < 0) b.FlipAll();
            return b;
        }

        /// <summary>Loops of naked edges, walked against their faces' direction (the way a cap must run).</summary>
        internal List<List<Point3d>> NakedLoops()
        {
            Build();
            var next = new Dictionary<int, List<int>>();
            foreach (var f in faces)
                foreach (var lp in f.Loops)
                    foreach (var t in lp.Trims)
                        if (t.Edge.Uses == 1)
                        {
                            int s = t.Reversed ? t.Edge.V1 : t.Edge.V0, e = t.Reversed ? t.Edge.V0 : t.Edge.V1;
                            if (!next.TryGetValue(e, out var l)) next[e] = l = new List<int>();
                            l.Add(s);
                        }
            var res = new List<List<Point3d>>();
            foreach (int start in next.Keys.ToList())
                while (next[start].Count > 0)
                {
                    var ring = new List<int> { start }; int cur = start; bool closed = false;
                    for (int g = 0; g < 1000000; g++)
                    {
                        if (!next.TryGetValue(cur, out var l) || l.Count == 0) break;
                        int nx = l[l.Count - 1]; l.RemoveAt(l.Count - 1);
                        if (nx == start) { closed = true; break; }
                        ring.Add(nx); cur = nx;
                    }
                    if (closed && ring.Count >= 3) res.Add(ring.Select(i => verts[i].Location).ToList());
                }
            return res;
        }

        public bool MergeCoplanarFaces(double tolerance) => MergeCoplanarFaces(tolerance, Math.PI / 180);

        /// <summary>Joins neighbouring faces (sharing an edge) that lie in one plane into one face.</summary>
        public bool MergeCoplanarFaces(double tolerance, double angleTolerance)
        {
            Build();
            int n = faces.Count;
            var root = Enumerable.Range(0, n).ToArray();
            int Find(int i) { while (root[i] != i) i = root[i] = root[root[i]]; return i; }
            tolerance = Math.Max(tolerance, 1e-6);
            foreach (var e in edges)
                for (int i = 0; i < e.FaceIdx.Count; i++)
                    for (int j = i + 1; j < e.FaceIdx.Count; j++)
                    {
                        BrepFace a = faces[e.FaceIdx[i]], c = faces[e.FaceIdx[j]];
                        if (Vector3d.VectorAngle(a.Pl.ZAxis, c.Pl.ZAxis) > angleTolerance + 1e-12) continue;
                        if (c.L.Any(l => l.Any(p => Math.Abs(a.Pl.DistanceTo(p)) > tolerance))) continue;
                        root[Find(e.FaceIdx[i])] = Find(e.FaceIdx[j]);
                    }
            var groups = Enumerable.Range(0, n).GroupBy(Find).ToList();
            if (groups.All(g => g.Count() == 1)) return false;
            var old = faces.L.ToList();
            faces.L.Clear(); Touch();
            foreach (var g in groups)
            {
                var first = old[g.First()];
                if (g.Count() == 1) { faces.L.Add(first); continue; }
                foreach (var loops in Poly.Merge(g.SelectMany(i => old[i].L.Cast<IList<Point3d>>()), first.Pl.ZAxis))
                    AddFace(first.Pl, loops.Cast<IList<Point3d>>());
            }
            Reindex();
            return true;
        }

        internal void Reindex() { for (int i = 0; i < faces.Count; i++) faces[i].Owner = this; Touch(); }

        /// <summary>Derives vertices, edges, loops and trims from the face loops.</summary>
        internal void Build()
        {
            if (edges != null) return;
            var weld = new PointWeld(Poly.Weld);
            var ids = faces.Select(f => f.L.Select(l => l.Select(weld.Add).ToList()).ToList()).ToList();
            var P = weld.Points;
            var byX = Enumerable.Range(0, P.Count).OrderBy(i => P[i].X).ToArray();
            var xs = byX.Select(i => P[i].X).ToArray();
            // A vertex lying inside another loop's segment is inserted into that segment.
            for (int fi = 0; fi < ids.Count; fi++)
                for (int li = 0; li < ids[fi].Count; li++)
                {
                    var loop = ids[fi][li];
                    for (int i = 0; i < loop.Count; i++)
                    {
                        int a = loop[i], b = loop[(i + 1) % loop.Count];
                        Point3d pa = P[a], pb = P[b]; var d = pb - pa; double l2 = d * d;
                        if (l2 <= 0) continue;
                        var onSeg = new List<(double t, int v)>();
                        double lo = Math.Min(pa.X, pb.X) - 1e-6;
                        int k0 = Array.BinarySearch(xs, lo);
                        k0 = k0 < 0 ? ~k0 : k0;
                        while (k0 > 0 && xs[k0 - 1] >= lo) k0--;
                        for (int k = k0; k < xs.Length && xs[k] <= Math.Max(pa.X, pb.X) + 1e-6; k++)
                        {
                            int v = byX[k];
                            if (v == a || v == b) continue;
                            var pv = P[v];
                            if (pv.Y < Math.Min(pa.Y, pb.Y) - 1e-6 || pv.Y > Math.Max(pa.Y, pb.Y) + 1e-6 ||
                                pv.Z < Math.Min(pa.Z, pb.Z) - 1e-6 || pv.Z > Math.Max(pa.Z, pb.Z) + 1e-6) continue;
                            double t = ((pv - pa) * d) / l2;
                            if (t <= 0 || t >= 1) continue;
                            if ((pa + d * t).DistanceTo(pv) <= Poly.Weld) onSeg.Add((t, v));
                        }
                        if (onSeg.Count == 0) continue;
                        loop.InsertRange(i + 1, onSeg.OrderBy(x => x.t).Select(x => x.v));
                        i += onSeg.Count;
                    }
                }
            verts = new BrepVertexList();
            for (int i = 0; i < P.Count; i++) verts.L.Add(new BrepVertex(P[i], i));
            edges = new BrepEdgeList();
            var map = new Dictionary<(int, int), BrepEdge>();
            for (int fi = 0; fi < faces.Count; fi++)
            {
                var f = faces[fi];
                f.Owner = this; f.Index = fi;
                f.L = ids[fi].Select(l => l.Select(i => P[i]).ToList()).ToList();
                var loops = new BrepLoopList();
                for (int li = 0; li < ids[fi].Count; li++)
                {
                    var loop = new BrepLoop(f, li == 0 ? BrepLoopType.Outer : BrepLoopType.Inner);
                    var l = ids[fi][li];
                    for (int i = 0; i < l.Count; i++)
                    {
                        int a = l[i], b = l[(i + 1) % l.Count];
                        if (a == b) continue;
                        var key = (Math.Min(a, b), Math.Max(a, b));
                        if (!map.TryGetValue(key, out var e))
                        {
                            map[key] = e = new BrepEdge(this, edges.Count, a, b, P[a], P[b]);
                            edges.L.Add(e);
                        }
                        if (!e.FaceIdx.Contains(fi)) e.FaceIdx.Add(fi);
                        e.Uses++;
                        loop.Trims.L.Add(new BrepTrim(loop, e, e.V0 != a));
                    }
                    loops.L.Add(loop);
                }
                f.LoopList = loops;
            }
        }

        /// <summary>Turns faces so that each shared edge is walked both ways; a closed part ends up facing outward.</summary>
        internal void UnifyOrientation()
        {
            Build();
            int n = faces.Count; var flip = new bool[n]; var seen = new bool[n];
            var trims = edges.Select(e => new List<BrepTrim>()).ToList();
            foreach (var f in faces) foreach (var l in f.Loops) foreach (var t in l.Trims) trims[t.Edge.EdgeIndex].Add(t);
            for (int s = 0; s < n; s++)
            {
                if (seen[s]) continue;
                var q = new Queue<int>(); q.Enqueue(s); seen[s] = true;
                while (q.Count > 0)
                {
                    int fi = q.Dequeue();
                    foreach (var l in faces[fi].Loops)
                        foreach (var t in l.Trims)
                        {
                            var ts = trims[t.Edge.EdgeIndex];
                            if (ts.Count != 2) continue;
                            var o = ts[0] == t ? ts[1] : ts[0];
                            int oi = o.Loop.Face.Index;
                            if (seen[oi]) continue;
                            seen[oi] = true;
                            flip[oi] = flip[fi] ^ (o.Reversed == t.Reversed);
                            q.Enqueue(oi);
                        }
                }
            }
            for (int i = 0; i < n; i++) if (flip[i]) faces[i].Flip();
            Touch();
            if (IsSolid && (VolumeMassProperties.Compute(this)?.Volume ?? 0) < 0) FlipAll();
        }

        /// <summary>Puts all faces together, welds points within tolerance and returns one Brep per connected part.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            if (brepsToJoin == null) return null;
            var all = new Brep();
            var weld = new PointWeld(Math.Max(tolerance, Poly.Weld));
            foreach (var b in brepsToJoin)
                if (b != null)
                    foreach (var f in b.faces)
                        all.faces.L.Add(new BrepFace(all, f.Pl, f.L.Select(l => l.Select(p => weld.Points[weld.Add(p)]).ToList()).ToList()));
            if (all.faces.Count == 0) return new Brep[0];
            return all.Components();
        }

        internal Brep[] Components()
        {
            Build();
            int n = faces.Count;
            var root = Enumerable.Range(0, n).ToArray();
            int Find(int i) { while (root[i] != i) i = root[i] = root[root[i]]; return i; }
            foreach (var e in edges) for (int i = 1; i < e.FaceIdx.Count; i++) root[Find(e.FaceIdx[i])] = Find(e.FaceIdx[0]);
            var res = new List<Brep>();
            foreach (var g in Enumerable.Range(0, n).GroupBy(Find))
            {
                var b = new Brep();
                foreach (int i in g) b.faces.L.Add(new BrepFace(b, faces[i].Pl, faces[i].L.Select(l => l.ToList()).ToList()));
                b.UnifyOrientation();
                res.Add(b);
            }
            return res.ToArray();
        }
    }
}
