// Part of the stand-in for Rhino's RhinoCommon: the ways to make a Brep (boxes, cylinders, pipes, planar regions, offsets, meshes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        internal const int CircleSides = 32;

        public static Brep CreateFromBox(Box box)
        {
            var c = box.GetCorners();
            if (!box.Plane.IsValid || c.Any(p => !p.IsValid)) return null;
            var b = new Brep();
            foreach (var q in new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } })
                b.AddFace(q.Select(i => c[i]).ToList());
            if (b.Faces.Count != 6) return null;
            if ((VolumeMassProperties.Compute(b)?.Volume ?? 0) < 0) b.FlipAll();
            return b;
        }

        static List<Point3d> Ring(Plane pl, double r, double h, int n = CircleSides) =>
            Enumerable.Range(0, n).Select(i => pl.PointAt(r * Math.Cos(2 * Math.PI * i / n), r * Math.Sin(2 * Math.PI * i / n), h)).ToList();

        /// <summary>A prism on a 32-sided polygon inscribed in the base circle.</summary>
        public static Brep CreateFromCylinder(Cylinder cylinder, bool capBottom, bool capTop)
        {
            // This builds a 32-sided prism from rings at Height1 and Height2, unlike RhinoCommon,
            // which gives an exact cylindrical surface.
            if (!cylinder.IsValid) return null;
            var lo = Ring(cylinder.BasePlane, cylinder.Radius, cylinder.Height1);
            var hi = Ring(cylinder.BasePlane, cylinder.Radius, cylinder.Height2);
            return Tube(new[] { lo, hi }, capBottom, capTop);
        }

        /// <summary>Quads between consecutive rings (same vertex count), optional flat caps; a closed result faces outward.</summary>
        static Brep Tube(IList<List<Point3d>> rings, bool capStart, bool capEnd)
        {
            var b = new Brep();
            int n = rings[0].Count;
            for (int k = 0; k + 1 < rings.Count; k++)
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    b.AddFace(new[] { rings[k][i], rings[k][j], rings[k + 1][j], rings[k + 1][i] });
                }
            if (capStart) b.AddFace(Enumerable.Reverse(rings[0]).ToList());
            if (capEnd) b.AddFace(rings[rings.Count - 1]);
            if (b.Faces.Count == 0) return null;
            b.UnifyOrientation();
            return b;
        }

        /// <summary>A faceted tube of the radius along the curve's polyline, mitred at its corners, with flat caps when asked.</summary>
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians)
        {
            // Unlike RhinoCommon, which sweeps a round section along the rail, this stub facets
            // the rail into a polyline and ignores localBlending, fitRail and both tolerances. Any
            // cap mode other than None gives flat caps, where Rhino's Round mode gives rounded
            // ones.
            if (rail == null || radius <= 0) return null;
            var p = Poly.Facet(rail);
            bool closed = rail.IsClosed && p.Count > 3;
            if (closed && p[0].DistanceTo(p[p.Count - 1]) < 1e-9) p.RemoveAt(p.Count - 1);
            if (p.Count < 2) return null;
            int m = p.Count;
            Vector3d Dir(int i) => Poly.Unit(p[(i + 1) % m] - p[i]);
            var d0 = Dir(closed ? m - 1 : 0);
            var rings = new List<List<Point3d>>();
            var first = Poly.PlaneOf(p[0], closed ? Poly.Unit(d0 + Dir(0)) : Dir(0), Math.Abs(Dir(0).Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);
            var ring = Ring(new Plane(p[0], first.XAxis, first.YAxis), radius, 0);
            if (closed)
            {
                // Start on a plane normal to the first segment, then carry the ring back to the start mitre.
                var s = Poly.PlaneOf(p[0], Dir(0), Math.Abs(Dir(0).Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis);
                ring = Ring(s, radius, 0);
                ring = Project(ring, Dir(0), p[0], Poly.Unit(d0 + Dir(0)));
            }
            rings.Add(ring);
            int last = closed ? m : m - 1;
            for (int i = 1; i <= last; i++)
            {
                var dIn = Dir(i - 1);
                var nrm = !closed && i == m - 1 ? dIn : Poly.Unit(dIn + Dir(i % m));
                if (nrm.Length < 0.5) nrm = dIn;
                ring = Project(ring, dIn, p[i % m], nrm);
                rings.Add(ring);
            }
            bool caps = cap != PipeCapMode.None && !closed;
            var b = Tube(rings, caps, caps);
            return b == null ? null : new[] { b };
        }

        /// <summary>Slides the ring's points along dir onto the plane through o with normal n.</summary>
        static List<Point3d> Project(List<Point3d> ring, Vector3d dir, Point3d o, Vector3d n) =>
            ring.Select(q => { double den = dir * n; return Math.Abs(den) < 1e-12 ? q : q + dir * (((o - q) * n) / den); }).ToList();

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        /// <summary>Closed planar curves become faces; a curve inside another of the same plane is a hole (nesting depth odd).</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            if (inputLoops == null) return null;
            tolerance = Math.Max(tolerance, 1e-6);
            var loops = new List<(List<Point3d> pts, Plane pl)>();
            foreach (var c in inputLoops)
            {
                if (c == null || !c.IsClosed) continue;
                var pts = Poly.Clean(Poly.Facet(c));
                if (pts.Count < 3) continue;
                var pl = Poly.PlaneOf(pts);
                if (!pl.IsValid || pts.Any(q => Math.Abs(pl.DistanceTo(q)) > tolerance)) continue;
                loops.Add((pts, pl));
            }
            bool Coplanar(Plane a, Plane b) => Math.Abs(a.ZAxis * b.ZAxis) > 1 - 1e-6 && Math.Abs(a.DistanceTo(b.Origin)) <= tolerance;
            bool In(int i, int j) => i != j && Coplanar(loops[i].pl, loops[j].pl) && Poly.Inside(loops[j].pl, new[] { loops[j].pts }, Poly.Centroid(loops[i].pts))
                && Math.Abs(Poly.Newell(loops[i].pts).Length) < Math.Abs(Poly.Newell(loops[j].pts).Length);
            var depth = loops.Select((l, i) => Enumerable.Range(0, loops.Count).Count(j => In(i, j))).ToList();
            var res = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (depth[i] % 2 == 1) continue;
                var holes = Enumerable.Range(0, loops.Count).Where(j => depth[j] == depth[i] + 1 && In(j, i)).Select(j => (IList<Point3d>)loops[j].pts);
                var b = new Brep();
                if (b.AddFace(loops[i].pl, new[] { (IList<Point3d>)loops[i].pts }.Concat(holes)) != null) res.Add(b);
            }
            return res.Count == 0 ? null : res.ToArray();
        }

        /// <summary>
        /// The face moved along its normal by the distance (both ways when bothSides); with createSolid
        /// the two faces are joined by side walls along every loop into a closed slab.
        /// </summary>
        public static Brep CreateFromOffsetFace(BrepFace face, double offsetDistance, double offsetTolerance, bool bothSides, bool createSolid)
        {
            // offsetTolerance is ignored in this stub.
            if (face == null) return null;
            var n = face.Pl.ZAxis;
            Vector3d up = n * offsetDistance, down = bothSides ? -up : Vector3d.Zero;
            var top = face.L.Select(l => l.Select(q => q + up).ToList()).ToList();
            var b = new Brep();
            var pt = face.Pl; pt.Origin = face.Pl.Origin + up;
            b.AddFace(pt, top.Cast<IList<Point3d>>());
            if (!createSolid) return b;
            var bot = face.L.Select(l => l.Select(q => q + down).ToList()).ToList();
            var pb = new Plane(face.Pl.Origin + down, face.Pl.YAxis, face.Pl.XAxis);
            b.AddFace(pb, bot.Cast<IList<Point3d>>());
            for (int k = 0; k < top.Count; k++)
                for (int i = 0; i < top[k].Count; i++)
                {
                    int j = (i + 1) % top[k].Count;
                    b.AddFace(new[] { bot[k][i], bot[k][j], top[k][j], top[k][i] });
                }
            b.UnifyOrientation();
            return b;
        }

        /// <summary>One planar face per mesh face (a non-planar quad as two triangles), joined.</summary>
        public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
        {
            // trimmedTriangles is ignored here, and every mesh face becomes a planar face, whereas
            // RhinoCommon uses it to choose how triangles are represented.
            if (mesh == null || mesh.Faces.Count == 0) return null;
            var b = new Brep();
            foreach (var f in mesh.F)
            {
                Point3d a = mesh.V[f.A], c = mesh.V[f.B], d = mesh.V[f.C], e = mesh.V[f.D];
                if (f.IsTriangle) { b.AddFace(new[] { a, c, d }); continue; }
                var pl = Poly.PlaneOf(new[] { a, c, d, e });
                if (pl.IsValid && Math.Abs(pl.DistanceTo(e)) < 1e-9 && Math.Abs(pl.DistanceTo(c)) < 1e-9) b.AddFace(new[] { a, c, d, e });
                else { b.AddFace(new[] { a, c, d }); b.AddFace(new[] { a, d, e }); }
            }
            if (b.Faces.Count == 0) return null;
            b.UnifyOrientation();
            return b;
        }
    }
}
