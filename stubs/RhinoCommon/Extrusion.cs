// Part of the stand-in for Rhino's RhinoCommon: a profile curve swept along a vector.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A profile curve swept along a vector; as a Brep one planar face per profile segment (arcs faceted).</summary>
    public class Extrusion : Surface
    {
        Curve profile;
        Vector3d dir;

        internal Extrusion(Curve profile, Vector3d direction) { this.profile = profile.DuplicateCurve(); dir = direction; }

        public override bool IsValid => profile != null && profile.IsValid && !dir.IsTiny();

        public override Brep ToBrep()
        {
            var p = Poly.Facet(profile);
            if (p.Count < 2) return null;
            var b = new Brep();
            for (int i = 0; i + 1 < p.Count; i++)
                b.AddFace(new[] { p[i], p[i + 1], p[i + 1] + dir, p[i] + dir });
            return b.Faces.Count == 0 ? null : b;
        }

        public override GeometryBase Duplicate() => new Extrusion(profile, dir);

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var p = new List<Point3d>(Poly.Facet(profile));
            int n = p.Count;
            for (int i = 0; i < n; i++) p.Add(p[i] + dir);
            return new BoundingBox(p);
        }

        public override bool Transform(Transform xform)
        {
            if (!profile.Transform(xform)) return false;
            dir = xform * dir;
            return true;
        }
    }
}
