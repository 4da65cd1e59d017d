// Part of the stand-in for Rhino's RhinoCommon: the base of all geometry.
namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        public virtual bool IsValid => true;
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase : Rhino.Runtime.CommonObject
    {
        public abstract GeometryBase Duplicate();
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public virtual bool Transform(Transform xform) => false;
    }
}
