using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace BelbeVan.Utils
{
    /// <summary>
    /// Tạo block definition từ danh sách hình học quanh điểm gốc và chèn một instance.
    /// </summary>
    public static class BlockUtils
    {
        /// <summary>
        /// Tên trống được sinh tự động; tên đã có được định nghĩa lại khi replace, nếu không thì
        /// đổi sang tên mới chưa dùng. blockName trả về tên đã dùng.
        /// </summary>
        public static List<Guid> CreateAndInsertBlockFromGeometries(RhinoDoc doc, List<GeometryBase> geometries,
            List<ObjectAttributes> attributes, Point3d basePoint, ref string blockName, bool replace)
        {
            var ids = new List<Guid>();
            if (doc == null || geometries == null || geometries.Count == 0) return ids;

            var toOrigin = Transform.Translation(Point3d.Origin - basePoint);
            var local = geometries.Select(g =>
            {
                var copy = g.Duplicate();
                copy.Transform(toOrigin);
                return copy;
            }).ToList();

            if (string.IsNullOrWhiteSpace(blockName))
                blockName = UniqueName(doc, "XBlock");

            int index;
            var existing = doc.InstanceDefinitions.Find(blockName);
            if (existing != null && replace)
            {
                index = existing.Index;
                doc.InstanceDefinitions.ModifyGeometry(index, local, attributes);
            }
            else
            {
                if (existing != null)
                    blockName = UniqueName(doc, blockName);
                index = doc.InstanceDefinitions.Add(blockName, string.Empty, Point3d.Origin, local, attributes);
            }
            if (index < 0) return ids;

            var attr = attributes?.FirstOrDefault() ?? new ObjectAttributes();
            var id = doc.Objects.AddInstanceObject(index, Transform.Translation(basePoint - Point3d.Origin), attr);
            if (id != Guid.Empty) ids.Add(id);
            return ids;
        }

        private static string UniqueName(RhinoDoc doc, string baseName)
        {
            for (int i = 1; ; i++)
            {
                var name = baseName + "_" + i;
                if (doc.InstanceDefinitions.Find(name) == null) return name;
            }
        }
    }
}
