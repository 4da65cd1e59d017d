// Part of the stand-in for Rhino's RhinoCommon: a boundary loop of a Brep face.
namespace Rhino.Geometry
{
    public class BrepLoop
    {
        internal BrepLoop(BrepFace face, BrepLoopType type) { Face = face; LoopType = type; }
        public BrepLoopType LoopType { get; }
        public BrepFace Face { get; }
        public BrepTrimList Trims { get; } = new BrepTrimList();
    }
}
