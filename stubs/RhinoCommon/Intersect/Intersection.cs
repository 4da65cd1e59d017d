// Part of the stand-in for Rhino's RhinoCommon: curve/curve and line/line intersections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    /// <summary>A point where two curves meet (overlaps are not reported).</summary>
    public class IntersectionEvent
    {
        /// <summary>
        /// Always true in this stub, because CurveCurve here adds no overlap events; in RhinoCommon
        /// an overlap event reports IsPoint as false and IsOverlap as true.
        /// </summary>
        public bool IsPoint => true;
        public Point3d PointA { get; internal set; }
        public Point3d PointB { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
    }

    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        internal readonly List<IntersectionEvent> Events = new List<IntersectionEvent>();
        public int Count => Events.Count;
        public IntersectionEvent this[int index] => Events[index];
        public IEnumerator<IntersectionEvent> GetEnumerator() => Events.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class Intersection
    {
        /// <summary>
        /// Closest approach of the two lines (of the segments when finiteSegments), as parameters
        /// on each; false when they are parallel or, for a positive tolerance, farther apart than it.
        /// </summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
        {
            a = b = 0;
            Vector3d d1 = lineA.Direction, d2 = lineB.Direction;
            if (!lineA.IsValid || !lineB.IsValid || Vector3d.CrossProduct(d1, d2).Length <= 1e-12 * d1.Length * d2.Length) return false;
            if (finiteSegments) (a, b) = SegmentSegment(lineA.From, lineA.To, lineB.From, lineB.To);
            else
            {
                Vector3d r = lineA.From - lineB.From;
                double aa = d1 * d1, bb = d1 * d2, e = d2 * d2, c = d1 * r, f = d2 * r, den = aa * e - bb * bb;
                a = (bb * f - c * e) / den;
                b = (aa * f - bb * c) / den;
            }
            return tolerance <= 0 || lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
        }

        /// <summary>
        /// Point events of two curves: chords between the curves' samples that come within the
        /// tolerance plus the chords' sag are refined on the curves themselves (Gauss-Newton),
        /// and kept when the curves meet within the tolerance. Straight parallel pieces that run
        /// along each other are overlaps and give no point.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            var result = new CurveIntersections();
            if (curveA == null || curveB == null || !curveA.IsValid || !curveB.IsValid) return result;
            // The overlapTolerance argument is ignored in this stub, while RhinoCommon uses it
            // when it reports overlaps.
            double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
            double[] sa = curveA.Samples(), sb = curveB.Samples();
            Point3d[] pa = sa.Select(curveA.At).ToArray(), pb = sb.Select(curveB.At).ToArray();
            double[] ga = Sag(curveA, sa, pa), gb = Sag(curveB, sb, pb);
            for (int i = 0; i + 1 < sa.Length; i++)
                for (int j = 0; j + 1 < sb.Length; j++)
                {
                    double reach = tol + ga[i] + gb[j];
                    if (!BoxesMeet(pa[i], pa[i + 1], pb[j], pb[j + 1], reach)) continue;
                    var (u, v) = SegmentSegment(pa[i], pa[i + 1], pb[j], pb[j + 1]);
                    Vector3d da = pa[i + 1] - pa[i], db = pb[j + 1] - pb[j];
                    if (new Line(pa[i], pa[i + 1]).PointAt(u).DistanceTo(new Line(pb[j], pb[j + 1]).PointAt(v)) > reach) continue;
                    // Straight parallel pieces that run along each other for more than tol are
                    // skipped, so no event comes from them; RhinoCommon would return them as an
                    // overlap event.
                    if (ga[i] == 0 && gb[j] == 0 && Vector3d.CrossProduct(da, db).Length <= 1e-12 * da.Length * db.Length)
                    {
                        double dd = da * da, u0 = (pb[j] - pa[i]) * da / dd, u1 = (pb[j + 1] - pa[i]) * da / dd;
                        if ((Math.Min(1, Math.Max(u0, u1)) - Math.Max(0, Math.Min(u0, u1))) * Math.Sqrt(dd) > tol) continue;
                    }
                    double s = sa[i] + u * (sa[i + 1] - sa[i]), t = sb[j] + v * (sb[j + 1] - sb[j]);
                    Refine(curveA, sa[i], sa[i + 1], curveB, sb[j], sb[j + 1], ref s, ref t);
                    Point3d A = curveA.At(s), B = curveB.At(t);
                    if (A.DistanceTo(B) > tol || result.Events.Any(x => x.PointA.DistanceTo(A) <= tol)) continue;
                    result.Events.Add(new IntersectionEvent { PointA = A, PointB = B, ParameterA = curveA.FromNat(s), ParameterB = curveB.FromNat(t) });
                }
            result.Events.Sort((x, y) => x.ParameterA.CompareTo(y.ParameterA));
            return result;
        }

        /// <summary>How far each piece of the curve strays from its chord (0 for straight pieces).</summary>
        static double[] Sag(Curve c, double[] s, Point3d[] p)
        {
            var g = new double[Math.Max(0, s.Length - 1)];
            for (int i = 0; i < g.Length; i++)
            {
                double d = c.At(0.5 * (s[i] + s[i + 1])).DistanceTo(0.5 * (p[i] + p[i + 1]));
                g[i] = d <= 1e-9 * p[i].DistanceTo(p[i + 1]) ? 0 : 1.5 * d;
            }
            return g;
        }

        static bool BoxesMeet(Point3d a0, Point3d a1, Point3d b0, Point3d b1, double reach)
        {
            for (int k = 0; k < 3; k++)
                if (Math.Min(a0[k], a1[k]) > Math.Max(b0[k], b1[k]) + reach || Math.Min(b0[k], b1[k]) > Math.Max(a0[k], a1[k]) + reach) return false;
            return true;
        }

        /// <summary>Parameters in [0, 1] of the closest points of two segments.</summary>
        static (double, double) SegmentSegment(Point3d p1, Point3d q1, Point3d p2, Point3d q2)
        {
            Vector3d d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            double a = d1 * d1, e = d2 * d2, f = d2 * r, s, t;
            if (a <= 0 && e <= 0) return (0, 0);
            if (a <= 0) return (0, Math.Clamp(f / e, 0, 1));
            double c = d1 * r;
            if (e <= 0) return (Math.Clamp(-c / a, 0, 1), 0);
            double b = d1 * d2, den = a * e - b * b;
            s = den > 1e-24 * a * e ? Math.Clamp((b * f - c * e) / den, 0, 1) : 0;
            t = (b * s + f) / e;
            if (t < 0) { t = 0; s = Math.Clamp(-c / a, 0, 1); }
            else if (t > 1) { t = 1; s = Math.Clamp((b - c) / a, 0, 1); }
            return (s, t);
        }

        /// <summary>Brings A(s) and B(t) together within the given pieces; stops when no step helps.</summary>
        static void Refine(Curve ca, double a0, double a1, Curve cb, double b0, double b1, ref double s, ref double t)
        {
            for (int k = 0; k < 60; k++)
            {
                var F = ca.At(s) - cb.At(t);
                double dist = F.Length;
                if (dist == 0) return;
                Vector3d da = Derivative(ca, s, a0, a1), db = Derivative(cb, t, b0, b1);
                double aa = da * da, bb = da * db, e = db * db, c = da * F, f = db * F, den = aa * e - bb * bb, ns, nt;
                if (den > 1e-14 * aa * e) { ns = s + (bb * f - c * e) / den; nt = t + (aa * f - bb * c) / den; }
                else { ns = ca.ClosestNat(cb.At(t)); nt = cb.ClosestNat(ca.At(ns)); }
                ns = Math.Clamp(ns, a0, a1); nt = Math.Clamp(nt, b0, b1);
                if (!(ca.At(ns).DistanceTo(cb.At(nt)) < dist)) return;
                s = ns; t = nt;
            }
        }

        static Vector3d Derivative(Curve c, double s, double lo, double hi)
        {
            double h = (hi - lo) * 1e-6, s0 = Math.Max(lo, s - h), s1 = Math.Min(hi, s + h);
            return (c.At(s1) - c.At(s0)) / (s1 - s0);
        }
    }
}
