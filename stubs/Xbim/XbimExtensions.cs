// Part of the stand-in for xBIM: the binary layout of ShapeGeometry's ShapeData.
using System.Collections.Generic;
using System.IO;
using Xbim.Common.Geometry;

namespace Xbim.Common.XbimExtensions
{
    /// <summary>
    /// Layout: int32 vertex count, then X, Y, Z as doubles per vertex; int32 face count, then per
    /// face an int32 index count and that many int32 0-based vertex indices (consecutive triples).
    /// </summary>
    public static class BinaryReaderExtensions
    {
        public static XbimShapeTriangulation ReadShapeTriangulation(this BinaryReader br)
        {
            var vertices = new List<XbimPoint3D>();
            for (int i = Count(br); i > 0; i--)
                vertices.Add(new XbimPoint3D(br.ReadDouble(), br.ReadDouble(), br.ReadDouble()));
            var faces = new List<XbimFaceTriangulation>();
            for (int f = Count(br); f > 0; f--)
            {
                var idx = new List<int>();
                for (int i = Count(br); i > 0; i--) idx.Add(br.ReadInt32());
                faces.Add(new XbimFaceTriangulation(idx));
            }
            return new XbimShapeTriangulation(vertices, faces);
        }

        internal static void WriteShapeTriangulation(this BinaryWriter bw, XbimShapeTriangulation t)
        {
            bw.Write(t.Vertices.Count);
            foreach (var v in t.Vertices) { bw.Write(v.X); bw.Write(v.Y); bw.Write(v.Z); }
            bw.Write(t.Faces.Count);
            foreach (var f in t.Faces)
            {
                bw.Write(f.Indices.Count);
                foreach (var i in f.Indices) bw.Write(i);
            }
        }

        private static int Count(BinaryReader br)
        {
            int n = br.ReadInt32();
            return n >= 0 ? n : throw new InvalidDataException("Shape data has a negative count.");
        }
    }
}
