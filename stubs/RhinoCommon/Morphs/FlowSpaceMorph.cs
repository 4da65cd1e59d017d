// Part of the stand-in for Rhino's RhinoCommon: flows geometry from one curve onto another.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Morphs
{
    /// <summary>
    /// A point is carried from the base curve to the target curve by its normalized length (the
    /// length itself when stretching is prevented) and its offsets in the curve's frame: tangent,
    /// side = up x tangent, up = world Z made square to the tangent (world X for vertical tangents).
    /// Curves are followed as their polylines (arcs sampled); beyond the ends the end segments go on.
    /// </summary>
    public class FlowSpaceMorph
    {
        readonly List<Point3d> p0, p1;
        readonly double[] s0, s1;
        readonly bool keepLength;

        public FlowSpaceMorph(Curve curve0, Curve curve1, bool preventStretching)
        {
            p0 = Poly.Facet(curve0); p1 = Poly.Facet(curve1);
            s0 = Lengths(p0); s1 = Lengths(p1);
            keepLength = preventStretching;
        }

        static double[] Lengths(List<Point3d> p)
        {
            var s = new double[p.Count];
            for (int i = 1; i < p.Count; i++) s[i] = s[i - 1] + p[i].DistanceTo(p[i - 1]);
            return s;
        }

        static (Vector3d t, Vector3d side, Vector3d up) Frame(Vector3d t)
        {
            t = Poly.Unit(t);
            var refUp = Math.Abs(t.Z) < 0.999 ? Vector3d.ZAxis : Vector3d.XAxis;
            var up = Poly.Unit(refUp - t * (refUp * t));
            return (t, Vector3d.CrossProduct(up, t), up);
        }

        public Point3d MorphPoint(Point3d point)
        {
            if (p0.Count < 2 || p1.Count < 2 || s0[s0.Length - 1] <= 0 || s1[s1.Length - 1] <= 0) return point;
            // Closest segment of the base polyline; the end segments extend beyond the ends.
            int best = 0; double bestD = double.MaxValue, along = 0;
            for (int i = 0; i + 1 < p0.Count; i++)
            {
                var d = p0[i + 1] - p0[i]; double len = d.Length;
                if (len <= 0) continue;
                double t = ((point - p0[i]) * d) / len;
                double tc = Math.Max(i == 0 ? double.MinValue : 0, Math.Min(i + 2 == p0.Count ? double.MaxValue : len, t));
                double dist = (p0[i] + d * (tc / len)).DistanceTo(point);
                if (dist < bestD - 1e-12) { bestD = dist; best = i; along = tc; }
            }
            var f0 = Frame(p0[best + 1] - p0[best]);
            var foot = p0[best] + f0.t * along;
            var off = point - foot;
            double sx = off * f0.side, sz = off * f0.up, st = off * f0.t;
            double s = s0[best] + along;
            double target = keepLength ? s : s / s0[s0.Length - 1] * s1[s1.Length - 1];
            int j = 0;
            while (j + 2 < p1.Count && s1[j + 1] < target) j++;
            var f1 = Frame(p1[j + 1] - p1[j]);
            var q = p1[j] + f1.t * (target - s1[j]);
            return q + f1.t * st + f1.side * sx + f1.up * sz;
        }

        /// <summary>Moves the points of a Brep, mesh or point object; other geometry is left as it is (false).</summary>
        public bool Morph(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Brep b:
                    foreach (var f in b.Faces) f.MapPoints(MorphPoint);
                    b.Touch();
                    return true;
                case Mesh m:
                    m.V = m.V.Select(MorphPoint).ToList();
                    if (m.N.Count > 0) m.Normals.ComputeNormals();
                    return true;
                case Point pt:
                    pt.Location = MorphPoint(pt.Location);
                    return true;
                default:
                    return false;
            }
        }
    }
}
