// Part of the stand-in for Rhino's RhinoCommon: point lists and polylines.
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>
    /// Built on List&lt;Point3d&gt; here; RhinoCommon's Point3dList derives from
    /// RhinoList&lt;Point3d&gt;.
    /// </summary>
    public class Point3dList : List<Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
    }
}

namespace Rhino.Geometry
{
    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new PolylineCurve(this));
    }
}
