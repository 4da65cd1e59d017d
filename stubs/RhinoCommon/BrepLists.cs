// Part of the stand-in for Rhino's RhinoCommon: the lists of a Brep's faces, edges, vertices, loops, trims and surfaces.
using System.Collections;
using System.Collections.Generic;
namespace Rhino.Geometry
{
    public class BrepFaceList : BrepList<BrepFace>
    {
        internal Brep Owner;
        /// <summary>Planar polygon faces have no kinks: nothing to split.</summary>
        public bool SplitKinkyFaces() => true;
    }
    /// <summary>A read-only list of one kind of a Brep's parts.</summary>
    public class BrepList<T> : IEnumerable<T>
    {
        internal readonly List<T> L = new List<T>();
        public int Count => L.Count;
        public T this[int index] => L[index];
        public IEnumerator<T> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }
    public class BrepEdgeList : BrepList<BrepEdge> { }
    public class BrepVertexList : BrepList<BrepVertex> { }
    public class BrepLoopList : BrepList<BrepLoop> { }
    public class BrepTrimList : BrepList<BrepTrim> { }
    public class BrepSurfaceList : BrepList<Surface> { }
}
