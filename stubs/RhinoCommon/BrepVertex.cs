// Part of the stand-in for Rhino's RhinoCommon: a vertex of a Brep.
namespace Rhino.Geometry
{
    public class BrepVertex
    {
        internal BrepVertex(Point3d location, int index) { Location = location; VertexIndex = index; }
        public Point3d Location { get; }
        public int VertexIndex { get; }
    }
}
