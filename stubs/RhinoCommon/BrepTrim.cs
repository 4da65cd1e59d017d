// Part of the stand-in for Rhino's RhinoCommon: one segment of a face loop and its edge.
namespace Rhino.Geometry
{
    public class BrepTrim
    {
        internal readonly bool Reversed;
        internal BrepTrim(BrepLoop loop, BrepEdge edge, bool reversed) { Loop = loop; Edge = edge; Reversed = reversed; }
        public BrepEdge Edge { get; }
        public BrepLoop Loop { get; }
        public BrepFace Face => Loop.Face;
        /// <summary>True when the loop walks its edge from end to start.</summary>
        public bool IsReversed() => Reversed;
    }
}
