// Part of the stand-in for Rhino's RhinoCommon: a straight edge between two Brep vertices.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class BrepEdge
    {
        internal readonly Brep Owner;
        internal readonly int V0, V1;
        internal readonly List<int> FaceIdx = new List<int>();
        internal int Uses;

        internal BrepEdge(Brep owner, int index, int v0, int v1, Point3d a, Point3d b) { Owner = owner; EdgeIndex = index; V0 = v0; V1 = v1; PointAtStart = a; PointAtEnd = b; }

        public int EdgeIndex { get; }
        public Point3d PointAtStart { get; }
        public Point3d PointAtEnd { get; }
        public Curve DuplicateCurve() => new LineCurve(PointAtStart, PointAtEnd);
    }
}
