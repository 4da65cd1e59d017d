// Part of the stand-in for Rhino's RhinoCommon: line, arc, polyline, poly- and NURBS curves, each evaluated exactly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A line; natural parameter: length from the start.</summary>
    public class LineCurve : Curve
    {
        Line line;
        public LineCurve(Line line) { this.line = line; }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public Line Line => line;

        double N => line.Length > 0 ? line.Length : 1;
        internal override Interval Nat => new Interval(0, N);
        internal override Point3d At(double s) => line.PointAt(s / N);
        internal override Vector3d TanAt(double s) { var d = line.Direction; d.Unitize(); return d; }
        internal override double LenTo(double s) => s / N * line.Length;
        internal override double ClosestNat(Point3d p) => Math.Clamp(line.ClosestParameter(p), 0, 1) * N;
        internal override Curve TrimNat(double s0, double s1) => new LineCurve(At(s0), At(s1));
        internal override double[] Samples() => new[] { 0, N };
        internal override bool SetEndPoint(Point3d point) { Freeze(); line.To = point; return true; }
        public override bool Reverse() { line = new Line(line.To, line.From); return true; }
        public override bool IsValid => line.IsValid;
        public override GeometryBase Duplicate() => Keep(new LineCurve(line));
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { line.From, line.To });
        public override bool Transform(Transform xform) { Freeze(); line = new Line(xform * line.From, xform * line.To); return true; }
    }

    /// <summary>An arc or circle; natural parameter: length from the start.</summary>
    public class ArcCurve : Curve
    {
        Arc arc;
        public ArcCurve(Arc arc) { this.arc = arc; }
        public ArcCurve(Circle circle) : this(new Arc(circle, new Interval(0, 2 * Math.PI))) { }
        public Arc Arc => arc;

        double N => arc.Length > 0 ? arc.Length : 1;
        double Angle(double s) => arc.AngleDomain.ParameterAt(s / N);
        /// <summary>The angle of a direction, brought into [T0, T0 + 2π).</summary>
        double Wrap(double angle) { double t0 = arc.AngleDomain.T0, tau = 2 * Math.PI; return t0 + ((angle - t0) % tau + tau) % tau; }
        internal override Interval Nat => new Interval(0, N);
        internal override Point3d At(double s) => arc.PointAt(Angle(s));
        internal override Vector3d TanAt(double s) => arc.TangentAt(Angle(s));
        internal override double LenTo(double s) => s / N * arc.Length;
        internal override double ClosestNat(Point3d p)
        {
            arc.Plane.ClosestParameter(p, out double u, out double v);
            double a = Wrap(Math.Atan2(v, u));
            if (a > arc.AngleDomain.T1) a = p.DistanceTo(arc.StartPoint) <= p.DistanceTo(arc.EndPoint) ? arc.AngleDomain.T0 : arc.AngleDomain.T1;
            return arc.AngleDomain.NormalizedParameterAt(a) * N;
        }
        internal override Curve TrimNat(double s0, double s1) => new ArcCurve(new Arc(new Circle(arc.Plane, arc.Radius), new Interval(Angle(s0), Angle(s1))));
        internal override double[] Samples()
        {
            int n = Math.Max(2, (int)Math.Ceiling(arc.Angle / (Math.PI / 16)));
            return Enumerable.Range(0, n + 1).Select(i => Nat.ParameterAt((double)i / n)).ToArray();
        }
        /// <summary>The same arc run the other way: the plane turned over (Y and normal reversed) and the angles negated.</summary>
        public override bool Reverse()
        {
            var p = arc.Plane; p.YAxis = -p.YAxis; p.ZAxis = -p.ZAxis;
            arc = new Arc(new Circle(p, arc.Radius), new Interval(-arc.AngleDomain.T1, -arc.AngleDomain.T0));
            return true;
        }
        public override bool TryGetArc(out Arc arc, double tolerance) { arc = this.arc; return arc.IsValid; }
        public override bool IsValid => arc.IsValid;
        public override GeometryBase Duplicate() => Keep(new ArcCurve(arc));

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = new BoundingBox(new[] { arc.StartPoint, arc.EndPoint });
            for (int k = 0; k < 3; k++)
            {
                double x = arc.Plane.XAxis[k], y = arc.Plane.YAxis[k];
                if (x == 0 && y == 0) continue;
                for (int j = 0; j < 2; j++)
                {
                    double a = Wrap(Math.Atan2(y, x) + j * Math.PI);
                    if (a <= arc.AngleDomain.T1) box.Union(arc.PointAt(a));
                }
            }
            return box;
        }

        public override bool Transform(Transform xform)
        {
            var p = arc.Plane;
            var plane = new Plane(xform * p.Origin, xform * p.XAxis, xform * p.YAxis);
            if (!plane.IsValid) return false;
            Freeze();
            arc = new Arc(new Circle(plane, (xform * (p.XAxis * arc.Radius)).Length), arc.AngleDomain);
            return true;
        }
    }

    /// <summary>A polyline; natural parameter: i at vertex i (kept through trims).</summary>
    public class PolylineCurve : Curve
    {
        Point3d[] pts;
        double[] ts;
        public PolylineCurve(IEnumerable<Point3d> points) : this(points.ToArray(), null) { }
        PolylineCurve(Point3d[] points, double[] parameters)
        {
            pts = points;
            ts = parameters ?? Enumerable.Range(0, points.Length).Select(i => (double)i).ToArray();
        }

        int Seg(double s)
        {
            int i = Array.BinarySearch(ts, s);
            return Math.Clamp(i < 0 ? ~i - 1 : i, 0, pts.Length - 2);
        }
        double Frac(int i, double s) => (s - ts[i]) / (ts[i + 1] - ts[i]);
        internal override Interval Nat => pts.Length > 1 ? new Interval(ts[0], ts[^1]) : new Interval(0, 1);
        internal override Point3d At(double s)
        {
            if (pts.Length < 2) return pts.Length == 1 ? pts[0] : Point3d.Unset;
            int i = Seg(s);
            return new Line(pts[i], pts[i + 1]).PointAt(Frac(i, s));
        }
        internal override Vector3d TanAt(double s)
        {
            if (pts.Length < 2) return Vector3d.Zero;
            int i = Seg(s);
            var d = pts[i + 1] - pts[i];
            d.Unitize();
            return d;
        }
        internal override double LenTo(double s)
        {
            if (pts.Length < 2) return 0;
            int i = Seg(s);
            double l = 0;
            for (int k = 0; k < i; k++) l += pts[k].DistanceTo(pts[k + 1]);
            return l + pts[i].DistanceTo(pts[i + 1]) * Frac(i, s);
        }
        internal override double ClosestNat(Point3d p)
        {
            double best = double.MaxValue, r = Nat.T0;
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                var seg = new Line(pts[i], pts[i + 1]);
                double u = Math.Clamp(seg.ClosestParameter(p), 0, 1), d = seg.PointAt(u).DistanceTo(p);
                if (d < best) { best = d; r = ts[i] + u * (ts[i + 1] - ts[i]); }
            }
            return r;
        }
        internal override Curve TrimNat(double s0, double s1)
        {
            var p = new List<Point3d> { At(s0) };
            var t = new List<double> { s0 };
            for (int i = 0; i < pts.Length; i++)
                if (ts[i] > s0 && ts[i] < s1) { p.Add(pts[i]); t.Add(ts[i]); }
            p.Add(At(s1)); t.Add(s1);
            return new PolylineCurve(p.ToArray(), t.ToArray());
        }
        internal override double[] Samples() => pts.Length < 2 ? new[] { 0.0, 1.0 } : (double[])ts.Clone();
        internal override bool SetEndPoint(Point3d point) { if (pts.Length < 2) return false; pts[^1] = point; return true; }
        public override bool Reverse()
        {
            if (pts.Length == 0) return false;
            Array.Reverse(pts);
            double sum = ts[0] + ts[^1];
            ts = ts.Select(t => sum - t).Reverse().ToArray();
            return true;
        }
        public override bool IsValid => pts.Length >= 2 && GetLength() > 0;
        public override GeometryBase Duplicate() => Keep(new PolylineCurve((Point3d[])pts.Clone(), (double[])ts.Clone()));
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(pts);
        public override bool Transform(Transform xform) { for (int i = 0; i < pts.Length; i++) pts[i] = xform * pts[i]; return true; }
        public override Curve[] DuplicateSegments() => Enumerable.Range(0, Math.Max(0, pts.Length - 1)).Select(i => (Curve)new LineCurve(pts[i], pts[i + 1])).ToArray();
    }

    /// <summary>Curves end to end; natural parameter: the segments' domains laid one after another from 0.</summary>
    public class PolyCurve : Curve
    {
        readonly List<Curve> segs = new List<Curve>();
        public PolyCurve() { }

        /// <summary>Appends a copy of the curve.</summary>
        public bool Append(Curve curve)
        {
            // Any valid curve is accepted and copied as it is, wherever it starts. RhinoCommon's
            // Append moves the new curve's start onto the polycurve's end. It also fails when the
            // polycurve is closed, or when a closed curve is added to a polycurve that already has
            // segments.
            if (curve == null || !curve.IsValid) return false;
            segs.Add(curve.DuplicateCurve());
            return true;
        }

        (int i, double t) Loc(double s)
        {
            double a = 0;
            for (int i = 0; ; i++)
            {
                var d = segs[i].Domain;
                if (s <= a + d.Length || i == segs.Count - 1) return (i, Math.Clamp(d.T0 + (s - a), d.T0, d.T1));
                a += d.Length;
            }
        }
        double Start(int i) => segs.Take(i).Sum(c => c.Domain.Length);
        internal override Interval Nat => new Interval(0, segs.Count == 0 ? 1 : Start(segs.Count));
        internal override Point3d At(double s) { if (segs.Count == 0) return Point3d.Unset; var (i, t) = Loc(s); return segs[i].PointAt(t); }
        internal override Vector3d TanAt(double s) { if (segs.Count == 0) return Vector3d.Zero; var (i, t) = Loc(s); return segs[i].TangentAt(t); }
        internal override double LenTo(double s)
        {
            if (segs.Count == 0) return 0;
            var (i, t) = Loc(s);
            return segs.Take(i).Sum(c => c.GetLength()) + segs[i].LenTo(segs[i].ToNat(t));
        }
        internal override double ClosestNat(Point3d p)
        {
            double best = double.MaxValue, r = 0;
            for (int i = 0; i < segs.Count; i++)
            {
                segs[i].ClosestPoint(p, out double t);
                double d = segs[i].PointAt(t).DistanceTo(p);
                if (d < best) { best = d; r = Start(i) + t - segs[i].Domain.T0; }
            }
            return r;
        }
        internal override Curve TrimNat(double s0, double s1)
        {
            var pc = new PolyCurve();
            double a = 0;
            foreach (var c in segs)
            {
                var d = c.Domain;
                double lo = Math.Max(s0, a), hi = Math.Min(s1, a + d.Length);
                if (hi > lo)
                {
                    var part = lo <= a && hi >= a + d.Length ? c.DuplicateCurve() : c.Trim(d.T0 + lo - a, d.T0 + hi - a);
                    if (part != null) pc.segs.Add(part);
                }
                a += d.Length;
            }
            return pc;
        }
        internal override double[] Samples()
        {
            var r = new List<double>();
            double a = 0;
            foreach (var c in segs)
            {
                foreach (var s in c.Samples())
                {
                    double v = a + c.FromNat(s) - c.Domain.T0;
                    if (r.Count == 0 || v > r[^1]) r.Add(v);
                }
                a += c.Domain.Length;
            }
            return r.Count > 1 ? r.ToArray() : new[] { 0.0, 1.0 };
        }
        internal override bool SetEndPoint(Point3d point) => segs.Count > 0 && segs[^1].SetEndPoint(point);
        public override bool Reverse() { segs.Reverse(); foreach (var c in segs) c.Reverse(); return true; }
        public override bool TryGetArc(out Arc arc, double tolerance) => segs.Count == 1 ? segs[0].TryGetArc(out arc, tolerance) : base.TryGetArc(out arc, tolerance);
        public override bool IsValid => segs.Count > 0 && segs.All(c => c.IsValid);
        public override GeometryBase Duplicate()
        {
            var pc = new PolyCurve();
            pc.segs.AddRange(segs.Select(c => c.DuplicateCurve()));
            return Keep(pc);
        }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (var c in segs) box.Union(c.GetBoundingBox(accurate));
            return box;
        }
        public override bool Transform(Transform xform)
        {
            bool ok = true;
            foreach (var c in segs) ok &= c.Transform(xform);
            return ok;
        }
        public override Curve[] DuplicateSegments() => segs.SelectMany(c => c.DuplicateSegments()).ToArray();
    }

    /// <summary>
    /// A NURBS curve as made here: degree 1 from lines and polylines, rational degree 2 from arcs
    /// and circles. It keeps the shape it was made from and evaluates that exactly.
    /// </summary>
    public class NurbsCurve : Curve
    {
        readonly Curve shape;
        internal NurbsCurve(Curve source) { shape = source; }

        internal override Interval Nat => shape.Domain;
        internal override Point3d At(double s) => shape.PointAt(s);
        internal override Vector3d TanAt(double s) => shape.TangentAt(s);
        internal override double LenTo(double s) => shape.LenTo(shape.ToNat(s));
        internal override double ClosestNat(Point3d p) { shape.ClosestPoint(p, out double t); return t; }
        internal override Curve TrimNat(double s0, double s1) { var c = shape.Trim(s0, s1); return c == null ? null : new NurbsCurve(c); }
        internal override double[] Samples() => shape.Samples().Select(shape.FromNat).ToArray();
        internal override bool SetEndPoint(Point3d point) => shape.SetEndPoint(point);
        public override bool Reverse() => shape.Reverse();
        public override bool TryGetArc(out Arc arc, double tolerance) => shape.TryGetArc(out arc, tolerance);
        public override bool IsValid => shape.IsValid;
        public override GeometryBase Duplicate() => Keep(new NurbsCurve(shape.DuplicateCurve()));
        /// <summary>
        /// This gives the exact box of the kept shape, whether accurate is true or false. In
        /// RhinoCommon, the estimate for a NURBS curve (accurate false) is the box of its control
        /// points, which for an arc can be larger.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => shape.GetBoundingBox(accurate);
        public override bool Transform(Transform xform) => shape.Transform(xform);
        public override Curve[] DuplicateSegments() => shape.DuplicateSegments();
    }
}
