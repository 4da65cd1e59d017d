using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace BelbeVan.Helps
{
    /// <summary>
    /// Chuyển goo sang hình học Rhino và các thao tác tài liệu dùng chung (layer, xóa, dày tấm).
    /// Mỗi hàm chuyển trả về null, Unset hoặc giá trị không hợp lệ khi goo không chuyển được.
    /// </summary>
    public static class Useful
    {
        private static T Cast<T>(IGH_Goo goo, T fallback) => goo != null && goo.CastTo(out T value) ? value : fallback;

        public static Point3d ConvertGooToPoint3d(IGH_Goo goo) => Cast(goo, Point3d.Unset);
        public static Line ConvertGooToLine(IGH_Goo goo) => Cast(goo, Line.Unset);
        public static Arc ConvertGooToArc(IGH_Goo goo) => Cast(goo, Arc.Unset);
        public static Circle ConvertGooToCircle(IGH_Goo goo) => Cast(goo, Circle.Unset);
        public static Box ConvertGooToBox(IGH_Goo goo) => Cast(goo, Box.Unset);
        public static Curve ConvertGooToCurve(IGH_Goo goo) => Cast<Curve>(goo, null);
        public static Brep ConvertGooToBrep(IGH_Goo goo) => Cast<Brep>(goo, null);
        public static Extrusion ConvertGooToExtrusion(IGH_Goo goo) => Cast<Extrusion>(goo, null);
        public static TextEntity ConvertGooToTextEntity(IGH_Goo goo) => Cast<TextEntity>(goo, null);
        public static LinearDimension ConvertGooToDim(IGH_Goo goo) => Cast<LinearDimension>(goo, null);

        /// <summary>Mặt (surface) đi trong GH_Surface dưới dạng Brep một mặt.</summary>
        public static Brep ConvertGooToSurface(IGH_Goo goo) => goo is GH_Surface s ? s.Value : null;

        /// <summary>Surface thuần (không phải Brep) được đổi thành Brep.</summary>
        public static Brep ConvertGooToSurfaceX(IGH_Goo goo) => Cast<Surface>(goo, null)?.ToBrep();

        public static bool DeleteGeometry(Guid id, RhinoDoc doc) => doc != null && doc.Objects.Delete(id, true);

        public static Layer GetOrCreateLayer(RhinoDoc doc, string name, Color color)
        {
            int index = doc.Layers.FindByFullPath(name, -1);
            if (index < 0)
                index = doc.Layers.Add(name, color);
            return doc.Layers[index];
        }

        /// <summary>
        /// Làm dày mỗi tấm thêm t, mỗi bên t/2, thành khối kín.
        /// </summary>
        public static List<Brep> OffsetBrepBothside(List<Brep> breps, double t)
        {
            var result = new List<Brep>();
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;
            foreach (var brep in breps)
            {
                if (brep == null) continue;
                foreach (var face in brep.Faces)
                {
                    var solid = Brep.CreateFromOffsetFace(face, t / 2.0, tol, true, true);
                    if (solid != null) result.Add(solid);
                }
            }
            return result;
        }
    }
}
