// Part of the stand-in for Rhino's RhinoCommon: splitting Breps by cutters, and the boolean union and difference.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        /// <summary>The distinct planes of a Brep's faces.</summary>
        internal List<(Point3d o, Vector3d n)> FacePlanes()
        {
            var r = new List<(Point3d o, Vector3d n)>();
            foreach (var f in faces)
            {
                var n = f.Pl.ZAxis; var o = f.Pl.Origin;
                if (!r.Any(q => Math.Abs(q.n * n) > 1 - 1e-12 && Math.Abs((o - q.o) * q.n) < Poly.Eps)) r.Add((o, n));
            }
            return r;
        }

        /// <summary>
        /// The face cut by the planes into convex pieces (outer loop counter-clockwise about the
        /// face normal); planes that miss the face, or hold it, are skipped.
        /// </summary>
        internal static List<List<Point3d>> Pieces(BrepFace f, IEnumerable<(Point3d o, Vector3d n)> planes)
        {
            var tris = Poly.Triangulate(f.L, f.Pl.ZAxis, out var pts);
            var pieces = tris.Select(t => t.Select(i => pts[i]).ToList()).ToList();
            var all = f.L.SelectMany(l => l).ToList();
            foreach (var (o, n) in planes)
            {
                bool neg = false, pos = false;
                foreach (var p in all) { double d = (p - o) * n; if (d < -Poly.Eps) neg = true; else if (d > Poly.Eps) pos = true; }
                if (!neg || !pos) continue;
                var next = new List<List<Point3d>>();
                foreach (var pc in pieces)
                {
                    Poly.Cut(pc, o, n, out var a, out var b);
                    if (a != null && a.Count >= 3) next.Add(a);
                    if (b != null && b.Count >= 3) next.Add(b);
                }
                pieces = next;
            }
            return pieces;
        }

        /// <summary>Side of a point against an open cutter: the plane of its face nearest the point.</summary>
        char OpenSide(Point3d p)
        {
            BrepFace best = null; double d = double.MaxValue;
            foreach (var f in faces) { double df = f.ClosestPointOnFace(p).DistanceTo(p); if (df < d) { d = df; best = f; } }
            double s = best == null ? 0 : best.Pl.DistanceTo(p);
            return s > Poly.Eps ? '+' : s < -Poly.Eps ? '-' : '0';
        }

        public Brep[] Split(Brep cutter, double intersectionTolerance) => Split(new[] { cutter }, intersectionTolerance);

        /// <summary>
        /// Cuts every face along the planes of the cutters' faces and groups the pieces by region: the
        /// side of each open cutter, inside or outside each closed one. One Brep per region, the pieces
        /// of each face joined again; no Breps when everything stays in one region.
        /// </summary>
        public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance)
        {
            var cs = (cutters ?? Enumerable.Empty<Brep>()).Where(c => c != null && c.faces.Count > 0).ToList();
            if (cs.Count == 0 || faces.Count == 0) return new Brep[0];
            var solid = cs.Select(c => c.IsSolid).ToList();
            var planes = cs.SelectMany(c => c.FacePlanes()).ToList();
            var regions = new Dictionary<string, Dictionary<int, List<List<Point3d>>>>();
            var order = new List<string>();
            for (int fi = 0; fi < faces.Count; fi++)
                foreach (var pc in Pieces(faces[fi], planes))
                {
                    var c = Poly.Centroid(pc);
                    var key = new string(cs.Select((k, i) => solid[i] ? (k.IsPointInside(c, 1e-6, true) ? 'i' : 'o') : k.OpenSide(c)).ToArray());
                    if (!regions.TryGetValue(key, out var byFace)) { regions[key] = byFace = new Dictionary<int, List<List<Point3d>>>(); order.Add(key); }
                    if (!byFace.TryGetValue(fi, out var l)) byFace[fi] = l = new List<List<Point3d>>();
                    l.Add(pc);
                }
            if (regions.Count <= 1) return new Brep[0];
            var res = new List<Brep>();
            foreach (var key in order)
            {
                var b = new Brep();
                foreach (var kv in regions[key]) b.AddMerged(faces[kv.Key], kv.Value, false);
                if (b.faces.Count > 0) res.Add(b);
            }
            return res.ToArray();
        }

        /// <summary>Adds the pieces of a face joined into as few faces as possible (turned over when asked).</summary>
        internal void AddMerged(BrepFace f, List<List<Point3d>> pieces, bool flip)
        {
            var pl = f.Pl;
            foreach (var loops in Poly.Merge(pieces.Cast<IList<Point3d>>(), pl.ZAxis))
            {
                var nf = AddFace(pl, loops.Cast<IList<Point3d>>());
                if (flip) nf?.Flip();
            }
        }

        /// <summary>The pieces of the face (cut by the planes) kept by the test on their centroid.</summary>
        static List<List<Point3d>> Keep(BrepFace f, List<(Point3d o, Vector3d n)> planes, Func<Point3d, bool> keep) =>
            Pieces(f, planes).Where(pc => keep(Poly.Centroid(pc))).ToList();

        /// <summary>Each operand's pieces that lie outside every other closed operand, in one Brep.</summary>
        public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance)
        {
            var ops = (breps ?? Enumerable.Empty<Brep>()).Where(b => b != null && b.faces.Count > 0).ToList();
            if (ops.Count == 0) return null;
            var solid = ops.Select(b => b.IsSolid).ToList();
            var res = new Brep();
            for (int k = 0; k < ops.Count; k++)
            {
                var others = Enumerable.Range(0, ops.Count).Where(j => j != k && solid[j]).Select(j => ops[j]).ToList();
                var planes = others.SelectMany(o => o.FacePlanes()).ToList();
                foreach (var f in ops[k].faces)
                {
                    var kept = Keep(f, planes, c => !others.Any(o => o.IsPointInside(c, 1e-6, true)));
                    if (kept.Count > 0) res.AddMerged(f, kept, false);
                }
            }
            return res.faces.Count == 0 ? null : new[] { res };
        }

        /// <summary>
        /// For each Brep of the first set: its pieces outside every closed cutter and, when it is
        /// closed, the cutters' pieces inside it (outside the other cutters), turned over.
        /// </summary>
        public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance)
        {
            if (firstSet == null || secondSet == null) return null;
            var cut = secondSet.Where(b => b != null && b.faces.Count > 0 && b.IsSolid).ToList();
            var res = new List<Brep>();
            foreach (var a in firstSet)
            {
                if (a == null || a.faces.Count == 0) continue;
                var r = new Brep();
                var planes = cut.SelectMany(c => c.FacePlanes()).ToList();
                foreach (var f in a.faces)
                {
                    var kept = Keep(f, planes, c => !cut.Any(o => o.IsPointInside(c, 1e-6, true)));
                    if (kept.Count > 0) r.AddMerged(f, kept, false);
                }
                if (a.IsSolid)
                    foreach (var c in cut)
                    {
                        var others = cut.Where(o => o != c).ToList();
                        var pl = a.FacePlanes().Concat(others.SelectMany(o => o.FacePlanes())).ToList();
                        foreach (var f in c.faces)
                        {
                            var kept = Keep(f, pl, p => a.IsPointInside(p, 1e-6, true) && !others.Any(o => o.IsPointInside(p, 1e-6, true)));
                            if (kept.Count > 0) r.AddMerged(f, kept, true);
                        }
                    }
                if (r.faces.Count > 0) res.Add(r);
            }
            return res.ToArray();
        }
    }
}
