// Part of the stand-in for Rhino's RhinoCommon: a planar polygon face of a Brep.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A planar face: its plane (u, v are the plane's coordinates) and loops, outer first.</summary>
    public class BrepFace : Surface
    {
        internal Brep Owner;
        internal int Index;
        internal Plane Pl;
        internal List<List<Point3d>> L;
        internal BrepLoopList LoopList;

        internal BrepFace(Brep owner, Plane plane, List<List<Point3d>> loops) { Owner = owner; Pl = plane; L = loops; }

        public Brep Brep => Owner;
        public BrepLoopList Loops { get { Owner.Build(); return LoopList; } }

        internal double Area => L.Sum(l => Poly.Newell(l) * Pl.ZAxis);

        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 0);
        /// <summary>
        /// The tolerance is ignored, and every face reports a plane and planarity, unlike
        /// RhinoCommon, which tests the face's surface and returns false for a non-planar one.
        /// </summary>
        public bool TryGetPlane(out Plane plane, double tolerance) { plane = Pl; return true; }
        public bool IsPlanar() => true;
        public bool IsPlanar(double tolerance) => true;

        public Brep DuplicateFace(bool duplicateMeshes)
        {
            // duplicateMeshes is ignored in this stub.
            var b = new Brep();
            b.AddFaceCopy(this);
            return b;
        }

        public override Brep ToBrep() => DuplicateFace(false);
        public override GeometryBase Duplicate() => DuplicateFace(false);
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(L[0]);

        internal Interval DomainU => new Interval(L[0].Min(p => Poly.UV(Pl, p).u), L[0].Max(p => Poly.UV(Pl, p).u));
        internal Interval DomainV => new Interval(L[0].Min(p => Poly.UV(Pl, p).v), L[0].Max(p => Poly.UV(Pl, p).v));
        public override Interval Domain(int direction) => direction == 0 ? DomainU : DomainV;

        /// <summary>The face's plane, cut to the rectangle around its outer loop.</summary>
        internal PlaneSurface UnderlyingSurface() => new PlaneSurface(Pl, DomainU, DomainV);

        public override Point3d PointAt(double u, double v) => Pl.PointAt(u, v);
        public override Vector3d NormalAt(double u, double v) => Pl.ZAxis;

        /// <summary>Closest point of the underlying surface (the plane within the face's domain).</summary>
        public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            (u, v) = Poly.UV(Pl, testPoint);
            var du = DomainU; var dv = DomainV;
            u = Math.Max(du.T0, Math.Min(du.T1, u)); v = Math.Max(dv.T0, Math.Min(dv.T1, v));
            return true;
        }

        /// <summary>The face's underlying surface moved along its normal.</summary>
        public override Surface Offset(double distance, double tolerance) => UnderlyingSurface().Offset(distance, tolerance);

        internal bool Contains(Point3d p) => Poly.Inside(Pl, L, p);

        internal Point3d ClosestPointOnFace(Point3d p)
        {
            var q = Pl.ClosestPoint(p);
            if (Contains(q)) return q;
            Point3d best = q; double d = double.MaxValue;
            foreach (var l in L)
                for (int i = 0; i < l.Count; i++)
                {
                    var c = Poly.ClosestOnSegment(p, l[i], l[(i + 1) % l.Count]);
                    double dc = c.DistanceTo(p);
                    if (dc < d) { d = dc; best = c; }
                }
            return best;
        }

        internal void Flip()
        {
            foreach (var l in L) l.Reverse();
            Pl = new Plane(Pl.Origin, Pl.YAxis, Pl.XAxis);
        }

        /// <summary>Moves every point; the plane follows (refitted when the loop no longer agrees with it).</summary>
        internal void MapPoints(Func<Point3d, Point3d> map, Transform? xform = null)
        {
            L = L.Select(l => l.Select(map).ToList()).ToList();
            var n = Poly.Unit(Poly.Newell(L[0]));
            var pl = Pl;
            if (xform is Transform x) pl.Transform(x);
            if (xform == null || !pl.IsValid || pl.ZAxis * n < 0.999999 || Math.Abs(pl.DistanceTo(L[0][0])) > 1e-6 * (1 + L[0][0].DistanceTo(Point3d.Origin)))
                pl = n.Length > 0.5 ? Poly.PlaneOf(L[0][0], n, pl.IsValid ? pl.XAxis : L[0][1] - L[0][0]) : pl;
            Pl = pl;
        }
    }
}
