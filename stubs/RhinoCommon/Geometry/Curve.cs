// Part of the stand-in for Rhino's RhinoCommon: the curve base class and the operations every curve shares.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveEnd { None, Start, End, Both }
    public enum CurveExtensionStyle { Line, Arc, Smooth }

    /// <summary>
    /// Each curve evaluates exactly in its own natural parameter s over Nat (also its default
    /// Domain); a Domain that was set maps linearly onto Nat. Samples() lists natural parameters
    /// between which the curve is smooth (a line or part of an arc), finely enough for arcs.
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        Interval? dom;

        internal abstract Interval Nat { get; }
        internal abstract Point3d At(double s);
        internal abstract Vector3d TanAt(double s);
        internal abstract double LenTo(double s);
        internal abstract double ClosestNat(Point3d p);
        internal abstract Curve TrimNat(double s0, double s1);
        internal abstract double[] Samples();
        internal virtual bool SetEndPoint(Point3d point) => false;
        public abstract bool Reverse();

        public Interval Domain { get => dom ?? Nat; set { if (value.IsIncreasing) dom = value; } }
        internal double ToNat(double t) => dom is Interval d ? Nat.ParameterAt(d.NormalizedParameterAt(t)) : t;
        internal double FromNat(double s) => dom is Interval d ? d.ParameterAt(Nat.NormalizedParameterAt(s)) : s;
        /// <summary>Keeps the public domain when the shape (and so Nat) changes.</summary>
        internal void Freeze() => dom ??= Nat;
        internal T Keep<T>(T copy) where T : Curve { copy.dom = dom; return copy; }

        public Point3d PointAt(double t) => At(ToNat(t));
        public Vector3d TangentAt(double t) => TanAt(ToNat(t));
        public Point3d PointAtStart => At(Nat.T0);
        public Point3d PointAtEnd => At(Nat.T1);
        public Vector3d TangentAtStart => TanAt(Nat.T0);
        public Vector3d TangentAtEnd => TanAt(Nat.T1);
        public double GetLength() => LenTo(Nat.T1);
        public bool IsClosed => GetLength() > 0 && PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance;
        public Curve DuplicateCurve() => (Curve)Duplicate();
        public NurbsCurve ToNurbsCurve() => this is NurbsCurve n ? (NurbsCurve)n.Duplicate() : new NurbsCurve(DuplicateCurve());
        public virtual Curve[] DuplicateSegments() => new[] { DuplicateCurve() };

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = Domain.T0;
            if (!testPoint.IsValid || !IsValid) return false;
            t = FromNat(ClosestNat(testPoint));
            return true;
        }

        internal double NatAtLength(double length)
        {
            double lo = Nat.T0, hi = Nat.T1;
            for (int i = 0; i < 200 && hi > lo; i++)
            {
                double mid = 0.5 * (lo + hi);
                if (mid <= lo || mid >= hi) break;
                if (LenTo(mid) < length) lo = mid; else hi = mid;
            }
            return length <= 0 ? Nat.T0 : 0.5 * (lo + hi);
        }

        public Point3d PointAtNormalizedLength(double length) => At(NatAtLength(length * GetLength()));

        /// <summary>Parameters of points at equal lengths: count+1 with the ends, count-1 without; a closed curve's end is its start.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || !IsValid) return null;
            double length = GetLength();
            bool closed = IsClosed;
            var r = new List<double>();
            for (int i = 0; i <= segmentCount; i++)
            {
                bool end = i == 0 || i == segmentCount;
                if ((end && !includeEnds) || (i == segmentCount && closed)) continue;
                r.Add(i == 0 ? Domain.T0 : i == segmentCount ? Domain.T1 : FromNat(NatAtLength(length * i / segmentCount)));
            }
            return r.ToArray();
        }

        /// <summary>The part between two parameters (clamped to the domain), keeping them as its domain; on a closed curve t0 > t1 gives the part across the seam.</summary>
        public Curve Trim(double t0, double t1)
        {
            var d = Domain;
            t0 = Math.Max(t0, d.T0); t1 = Math.Min(t1, d.T1);
            if (t0 > t1 && IsClosed)
            {
                var pc = new PolyCurve();
                pc.Append(Trim(t0, d.T1)); pc.Append(Trim(d.T0, t1));
                return pc.IsValid ? pc : null;
            }
            if (!(t1 > t0)) return null;
            var c = TrimNat(ToNat(t0), ToNat(t1));
            if (c == null || !c.IsValid) return null;
            c.dom = new Interval(t0, t1);
            return c;
        }

        /// <summary>Extends by straight lines along the end tangents (every style is taken as Line).</summary>
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (!(length >= 0) || !IsValid) return null;
            bool atStart = side == CurveEnd.Start || side == CurveEnd.Both, atEnd = side == CurveEnd.End || side == CurveEnd.Both;
            Point3d a = PointAtStart - TangentAtStart * (atStart ? length : 0), b = PointAtEnd + TangentAtEnd * (atEnd ? length : 0);
            if (IsLinear()) return new LineCurve(a, b);
            var pc = new PolyCurve();
            if (a != PointAtStart) pc.Append(new LineCurve(a, PointAtStart));
            pc.Append(this);
            if (b != PointAtEnd) pc.Append(new LineCurve(PointAtEnd, b));
            return pc;
        }

        /// <summary>Moves the end onto the start when they are within tolerance (always when tolerance ≤ 0).</summary>
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed) return true;
            if (tolerance > 0 && PointAtStart.DistanceTo(PointAtEnd) > tolerance) return false;
            return SetEndPoint(PointAtStart);
        }

        /// <summary>The sample points and the midpoints between them.</summary>
        internal IEnumerable<Point3d> Probe()
        {
            var s = Samples();
            for (int i = 0; i < s.Length; i++)
            {
                yield return At(s[i]);
                if (i + 1 < s.Length) yield return At(0.5 * (s[i] + s[i + 1]));
            }
        }

        public bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);
        public bool IsLinear(double tolerance)
        {
            var line = new Line(PointAtStart, PointAtEnd);
            return IsValid && line.IsValid && Probe().All(p => line.PointAt(line.ClosestParameter(p)).DistanceTo(p) <= tolerance);
        }

        public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
        public bool IsPlanar(double tolerance)
        {
            var pts = Probe().ToList();
            var a = pts[0];
            var b = pts.OrderByDescending(p => p.DistanceTo(a)).First();
            var ab = new Line(a, b);
            if (!ab.IsValid) return true;
            var c = pts.OrderByDescending(p => ab.PointAt(ab.ClosestParameter(p)).DistanceTo(p)).First();
            var plane = new Plane(a, b, c);
            return !plane.IsValid || pts.All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        public bool TryGetArc(out Arc arc) => TryGetArc(out arc, RhinoMath.ZeroTolerance);

        /// <summary>Fits the arc through start, middle and end (three thirds when closed) and checks the curve lies on it.</summary>
        public virtual bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = Arc.Unset;
            if (!IsValid || IsLinear(tolerance)) return false;
            var n = Nat;
            Arc a;
            if (IsClosed)
            {
                var c = new Arc(At(n.T0), At(n.ParameterAt(1 / 3.0)), At(n.ParameterAt(2 / 3.0)));
                a = c.IsValid ? new Arc(new Circle(c.Plane, c.Radius), new Interval(0, 2 * Math.PI)) : Arc.Unset;
            }
            else a = new Arc(PointAtStart, At(n.Mid), PointAtEnd);
            if (!a.IsValid || Probe().Any(p => OffArc(a, p) > tolerance)) return false;
            arc = a;
            return true;
        }

        static double OffArc(Arc a, Point3d p)
        {
            var v = p - a.Center;
            double h = v * a.Plane.ZAxis, r = Math.Sqrt(Math.Max(0, v * v - h * h)) - a.Radius;
            return Math.Sqrt(h * h + r * r);
        }

        /// <summary>Chains curves whose ends meet within the tolerance; each chain of several becomes a PolyCurve.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance = 0.0, bool preserveDirection = false)
        {
            double tol = Math.Max(joinTolerance, RhinoMath.ZeroTolerance);
            var pool = inputCurves.Where(c => c != null && c.IsValid).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                for (bool grown = true; grown;)
                {
                    grown = false;
                    Point3d s = chain[0].PointAtStart, e = chain[^1].PointAtEnd;
                    if (s.DistanceTo(e) <= tol && (chain.Count > 1 || chain[0].IsClosed)) break;
                    for (int i = 0; i < pool.Count && !grown; i++)
                    {
                        var c = pool[i];
                        if (c.PointAtStart.DistanceTo(e) <= tol) chain.Add(c);
                        else if (!preserveDirection && c.PointAtEnd.DistanceTo(e) <= tol) { c.Reverse(); chain.Add(c); }
                        else if (c.PointAtEnd.DistanceTo(s) <= tol) chain.Insert(0, c);
                        else if (!preserveDirection && c.PointAtStart.DistanceTo(s) <= tol) { c.Reverse(); chain.Insert(0, c); }
                        else continue;
                        pool.RemoveAt(i);
                        grown = true;
                    }
                }
                if (chain.Count == 1) result.Add(chain[0]);
                else
                {
                    var pc = new PolyCurve();
                    foreach (var c in chain) pc.Append(c);
                    result.Add(pc);
                }
            }
            return result.ToArray();
        }
    }
}
