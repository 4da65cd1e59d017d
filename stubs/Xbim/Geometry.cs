// Part of the stand-in for xBIM: shape instances, placements and triangulations.
using System.Collections.Generic;
using System.Linq;

namespace Xbim.Common.Geometry
{
    public readonly struct XbimPoint3D
    {
        internal XbimPoint3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>A placement; the stand-in's placements are translations only.</summary>
    public readonly struct XbimMatrix3D
    {
        internal XbimMatrix3D(double x, double y, double z) { OffsetX = x; OffsetY = y; OffsetZ = z; }
        public double OffsetX { get; }
        public double OffsetY { get; }
        public double OffsetZ { get; }
        public bool IsIdentity => OffsetX == 0 && OffsetY == 0 && OffsetZ == 0;
        internal XbimPoint3D Transform(XbimPoint3D v) => new(v.X + OffsetX, v.Y + OffsetY, v.Z + OffsetZ);
    }

    /// <summary>One triangulated face set of one product, placed by the product's placement.</summary>
    public sealed class XbimShapeInstance
    {
        internal XbimShapeInstance(string ifcType, XbimMatrix3D transformation, XbimShapeTriangulation shape)
        { IfcTypeId = ifcType; Transformation = transformation; Shape = shape; }
        public XbimMatrix3D Transformation { get; }
        /// <summary>The product's IFC class, e.g. "IfcWall".</summary>
        public string IfcTypeId { get; }
        internal XbimShapeTriangulation Shape { get; }
    }

    /// <summary>ShapeData holds a triangulation in the layout ReadShapeTriangulation reads.</summary>
    public sealed class XbimShapeGeometry
    {
        internal XbimShapeGeometry(byte[] data) { ShapeData = data; }
        public byte[] ShapeData { get; }
    }

    public sealed class XbimFaceTriangulation
    {
        internal XbimFaceTriangulation(IList<int> indices) { Indices = indices; }
        /// <summary>0-based vertex indices, in consecutive triples.</summary>
        public IList<int> Indices { get; }
    }

    public sealed class XbimShapeTriangulation
    {
        internal XbimShapeTriangulation(IList<XbimPoint3D> vertices, IList<XbimFaceTriangulation> faces)
        { Vertices = vertices; Faces = faces; }
        public IList<XbimPoint3D> Vertices { get; }
        public IList<XbimFaceTriangulation> Faces { get; }
        public XbimShapeTriangulation Transform(XbimMatrix3D matrix) =>
            new(Vertices.Select(matrix.Transform).ToList(), Faces);
    }
}
