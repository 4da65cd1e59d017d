// Part of the stand-in for Rhino's RhinoCommon: the lists of a Brep's faces, edges, vertices, loops, trims and surfaces.
using System.Collections;
using System.Collections.Generic;
namespace Rhino.Geometry
{
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        internal readonly List<BrepFace> L = new List<BrepFace>();
        internal Brep Owner;
        public int Count => L.Count;
        public BrepFace this[int index] => L[index];
        public IEnumerator<BrepFace> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
        /// <summary>Planar polygon faces have no kinks: nothing to split.</summary>
        public bool SplitKinkyFaces() => true;
    }
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        internal readonly List<BrepEdge> L = new List<BrepEdge>();
        public int Count => L.Count;
        public BrepEdge this[int index] => L[index];
        public IEnumerator<BrepEdge> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }
    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        internal readonly List<BrepVertex> L = new List<BrepVertex>();
        public int Count => L.Count;
        public BrepVertex this[int index] => L[index];
        public IEnumerator<BrepVertex> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }
    public class BrepLoopList : IEnumerable<BrepLoop>
    {
        internal readonly List<BrepLoop> L = new List<BrepLoop>();
        public int Count => L.Count;
        public BrepLoop this[int index] => L[index];
        public IEnumerator<BrepLoop> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }
    public class BrepTrimList : IEnumerable<BrepTrim>
    {
        internal readonly List<BrepTrim> L = new List<BrepTrim>();
        public int Count => L.Count;
        public BrepTrim this[int index] => L[index];
        public IEnumerator<BrepTrim> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }
    public class BrepSurfaceList : IEnumerable<Surface>
    {
        internal readonly List<Surface> L = new List<Surface>();
        public int Count => L.Count;
        public Surface this[int index] => L[index];
        public IEnumerator<Surface> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }
}
