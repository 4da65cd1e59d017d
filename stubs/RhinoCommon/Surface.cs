// Part of the stand-in for Rhino's RhinoCommon: Surface, the base of PlaneSurface, Extrusion and BrepFace.
using System;

namespace Rhino.Geometry
{
    /// <summary>A surface; turned into a Brep it becomes planar polygon faces.</summary>
    public abstract class Surface : GeometryBase
    {
        /// <summary>The profile swept along the direction (an Extrusion, without caps).</summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction) =>
            profile == null || direction.IsTiny() ? null : new Extrusion(profile, direction);

        public abstract Brep ToBrep();
        public virtual Interval Domain(int direction) => new Interval(0, 1);
        public virtual Point3d PointAt(double u, double v) => throw new NotSupportedException("PointAt of this surface");
        public virtual Vector3d NormalAt(double u, double v) => throw new NotSupportedException("NormalAt of this surface");
        public virtual bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw new NotSupportedException("ClosestPoint of this surface");
        public virtual Surface Offset(double distance, double tolerance) => throw new NotSupportedException("Offset of this surface");
    }
}
