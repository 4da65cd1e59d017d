/*
 * Bakes Grasshopper geometry into the active Rhino document and can first delete objects named in
 * a Delete list, reporting what it did in a text tree. Deletion runs before baking. If Bake is
 * true, each input item is converted by TryExtractGeometry and ConvertGooToTextEntity and added
 * either as plain objects or through the block helper. All baked objects share one attribute set
 * for layer, name, linetype and lineweight, and the new IDs can go into a named group. In the log
 * tree, branch {0} holds status and delete counts, {1} the baked count, {2} grouping and {3} one
 * ID per baked object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.DocObjects.Tables;

using BelbeVan.Helps; // Useful, LicensedGHComponent
using BelbeVan.Utils; // BlockUtils

using Point = Rhino.Geometry.Point;

namespace BelbeVan.GH
{
    /// <summary>
    /// Has fourteen inputs, of which only the geometry tree is required, and one text-tree output.
    /// </summary>
    public class Xbake : LicensedGHComponent
    {
        public Xbake() : base("xbake", "xb", "Description", "BelbeVan", "Outputs") { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // bắt buộc
            p.AddGeometryParameter("Geo Bake", "G", "Geometry cần bake (list/tree)", GH_ParamAccess.tree);

            // optional
            p.AddGenericParameter("Delete", "Del", "Geometry hoặc Guid cần xóa", GH_ParamAccess.list);
            p.AddBooleanParameter("Group", "grp", "Tạo Group", GH_ParamAccess.item, false);
            p.AddTextParameter("Layer Name", "l", "Tên Layer", GH_ParamAccess.item, "XBake");
            p.AddColourParameter("Layer Color", "c", "Màu Layer", GH_ParamAccess.item, Color.Purple);
            p.AddBooleanParameter("Bake", "b", "Thực hiện bake", GH_ParamAccess.item, false);

            // options mở rộng
            p.AddBooleanParameter("Block Mode", "blk", "Bake thành block instance", GH_ParamAccess.item, false);
            p.AddTextParameter("Block Name", "bn", "Tên block (auto nếu trống)", GH_ParamAccess.item, string.Empty);
            // This input has no default, so when it is unconnected basePt keeps Point3d.Unset and
            // the bounding-box fallback in BakeGoo applies.
            p.AddPointParameter("Basepoint", "bp", "Basepoint (auto = centroid)", GH_ParamAccess.item);
            p.AddBooleanParameter("Replace Block", "rpl", "Thay block definition nếu trùng tên", GH_ParamAccess.item, false);
            p.AddTextParameter("Group Name", "gn", "Tên group (default: XtoolBake)", GH_ParamAccess.item, "XtoolBake");
            p.AddTextParameter("Object Name", "on", "Tên đối tượng", GH_ParamAccess.item, "");
            p.AddTextParameter("Linetype", "lt", "Tên kiểu nét", GH_ParamAccess.item, "");
            // The value is in hundredths of a millimetre, and any negative value leaves the
            // layer's weight in place.
            p.AddIntegerParameter("Lineweight", "lw", "Lineweight (mm*100), -1=default", GH_ParamAccess.item, -1);

            // Starting at 1 keeps the geometry input required while every later input, with or
            // without a default, may be left unconnected.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Info", "i", "Thông tin log", GH_ParamAccess.tree);
        }

        /// <summary>
        /// The Rhino document is fetched once and used for deletion, layer lookup, baking and
        /// grouping. Every return after the geometry tree is read writes the log tree.
        /// </summary>
        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            var doc = RhinoDoc.ActiveDoc;
            var dbg = new GH_Structure<GH_String>();

            if (!da.GetDataTree(0, out GH_Structure<IGH_GeometricGoo> geoTree) || geoTree == null)
                return;

            // Delete and Bake act independently, so a run with Bake false still deletes whatever
            // this list names.
            var delList = new List<object>();
            da.GetDataList(1, delList);

            // Each optional read leaves the preset value when its input is empty, so these
            // initialisers are the effective defaults.
            bool group = false; da.GetData(2, ref group);
            string layerName = "XBake"; da.GetData(3, ref layerName);
            Color layerColor = Color.Purple; da.GetData(4, ref layerColor);
            bool bake = false; da.GetData(5, ref bake);

            bool blockMode = false; da.GetData(6, ref blockMode);
            string blockName = string.Empty; da.GetData(7, ref blockName);
            Point3d basePt = Point3d.Unset; da.GetData(8, ref basePt);
            bool replace = false; da.GetData(9, ref replace);
            string groupName = "XtoolBake"; da.GetData(10, ref groupName);
            string objectName = string.Empty; da.GetData(11, ref objectName);
            string linetype = string.Empty; da.GetData(12, ref linetype);
            int lineweight = -1; da.GetData(13, ref lineweight);

            // Keeps a null name from reaching the layer and group lookups.
            if (layerName == null)
                layerName = "XBake";
            if (groupName == null)
                groupName = "XtoolBake";

            // With Bake false and Del empty there is nothing to write to the document.
            if (!bake && delList.Count == 0)
            {
                dbg.Append(new GH_String("Không có hành động (bake=false, delete trống)."), new GH_Path(0));
                da.SetDataTree(0, dbg);
                return;
            }

            // DELETE
            if (delList.Count > 0)
            {
                // Items that yield no GUID and items that Useful.DeleteGeometry reports as not
                // deleted both count as Fail. Three items, one of them a non-GUID string, give
                // OK=2, Fail=1 if the other two delete.
                int deleted = 0, failed = 0;
                foreach (var gooDel in delList)
                {
                    if (TryGetGuid(gooDel, out Guid id) && Useful.DeleteGeometry(id, doc))
                        deleted++;
                    else
                        failed++;
                }
                if (delList.Count > 0)
                    dbg.Append(new GH_String($"Đã xóa: OK={deleted}, Fail={failed}"), new GH_Path(0));
            }

            // BAKE
            if (!bake)
            {
                da.SetDataTree(0, dbg);
                return;
            }

            // Every baked object shares this one attribute set, so the layer, object name,
            // linetype and lineweight are the same for all of them.
            Layer layer = Useful.GetOrCreateLayer(doc, layerName, layerColor);
            var attr = new ObjectAttributes
            {
                LayerIndex = layer.Index,
                Name = objectName ?? string.Empty
            };
            // An unknown linetype name leaves the layer's linetype; lineweight is mm*100.
            int ltIndex = string.IsNullOrEmpty(linetype) ? -1 : doc.Linetypes.Find(linetype);
            // Setting the source to object makes the found linetype win over the layer's.
            if (ltIndex >= 0) { attr.LinetypeIndex = ltIndex; attr.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject; }
            // Lineweight 50 becomes PlotWeight 0.5, and the source switch makes that weight win
            // over the layer's.
            if (lineweight >= 0) { attr.PlotWeight = lineweight / 100.0; attr.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromObject; }

            // Collects the IDs returned for every item, block output included; grouping and branch
            // {3} of the log both read it.
            var createdIds = new List<Guid>();
            // AllData(true) skips null items. The block helper is called once per item, and
            // blockName is passed by ref, so whatever value one call leaves is what the next item
            // receives.
            foreach (var goo in geoTree.AllData(true))
            {
                foreach (var id in BakeGoo((IGH_GeometricGoo)goo, doc, attr, blockMode, ref blockName, basePt, replace))
                    createdIds.Add(id);
            }

            dbg.Append(new GH_String($"Baked {createdIds.Count} đối tượng."), new GH_Path(1));

            // When nothing was baked, no group is looked up or created.
            if (group && createdIds.Count > 0)
            {
                int gi = EnsureGroup(doc, groupName);
                doc.Groups.AddToGroup(gi, createdIds);
                dbg.Append(new GH_String($"Grouped ({groupName}), {createdIds.Count} obj."), new GH_Path(2));
            }

            var pathIds = new GH_Path(3);
            foreach (var id in createdIds)
                dbg.Append(new GH_String(id.ToString()), pathIds);

            da.SetDataTree(0, dbg);
        }

        // ================= Helper =================

        private static bool TryGetGuid(object any, out Guid id)
        {
            // Accepts a raw Guid, a GH_Guid, geometry that carries a Rhino reference ID, or a
            // string that parses as a GUID; an empty GUID in any of these forms counts as no
            // match.
            id = Guid.Empty;
            switch (any)
            {
                case Guid g: id = g; return id != Guid.Empty;
                case GH_Guid gh: id = gh.Value; return id != Guid.Empty;
                // Geometry made inside Grasshopper has an empty reference ID and falls through to
                // false, so this case covers only geometry referenced from the document.
                case IGH_GeometricGoo goo when goo.ReferenceID != Guid.Empty:
                    id = goo.ReferenceID; return id != Guid.Empty;
                case string s when Guid.TryParse(s, out var gg): id = gg; return id != Guid.Empty;
            }
            return false;
        }

        /// <summary>
        /// Returns the IDs made for one item: up to two in plain mode (geometry and text) and
        /// whatever the block helper returns in block mode. A null or unconvertible item yields an
        /// empty list.
        /// </summary>
        private static IEnumerable<Guid> BakeGoo(IGH_GeometricGoo goo, RhinoDoc doc, ObjectAttributes attr,
                                                 bool blockMode, ref string blockName, Point3d basePt, bool replace)
        {
            var ids = new List<Guid>();
            if (goo == null) return ids;

            GeometryBase geo = TryExtractGeometry(goo);
            // One item can yield both geometry and a text entity, and both are kept.
            var text = Useful.ConvertGooToTextEntity(goo);

            if (geo == null && text == null) return ids;

            if (blockMode)
            {
                var list = new List<GeometryBase>();
                var attrs = new List<ObjectAttributes>();

                // Each member gets its own copy of the shared attributes, or a blank set if attr
                // is null, so the two lists stay aligned by index.
                if (geo != null) { list.Add(geo); attrs.Add(attr?.Duplicate() ?? new ObjectAttributes()); }
                if (text != null) { list.Add(text); attrs.Add(attr?.Duplicate() ?? new ObjectAttributes()); }
                if (list.Count == 0) return ids;

                // Without a valid basepoint, the bounding-box center of this item's members is
                // used.
                Point3d bp = basePt.IsValid ? basePt : GetCentroid(list);
                return BlockUtils.CreateAndInsertBlockFromGeometries(doc, list, attrs, bp, ref blockName, replace);
            }
            else
            {
                if (geo != null)
                {
                    Guid gid = AddGeometry(doc, geo, attr);
                    if (gid != Guid.Empty) ids.Add(gid);
                }
                if (text != null)
                {
                    Guid tid = doc.Objects.AddText(text, attr);
                    if (tid != Guid.Empty) ids.Add(tid);
                }
                return ids;
            }
        }

        /// <summary>
        /// Tries converters from Brep down to point and returns the first hit, so an item that
        /// converts to a Brep is never taken as a curve or box. Circles, arcs and lines come back
        /// as curve objects and a box as a Brep, so AddGeometry sees only general geometry classes.
        /// </summary>
        private static GeometryBase TryExtractGeometry(IGH_GeometricGoo goo)
        {
            GeometryBase geometry;
            Circle circle;
            Arc arc;
            Box box;
            Line line;
            Point3d pt;

            if ((geometry = Useful.ConvertGooToBrep(goo)) != null) return geometry;
            if ((geometry = Useful.ConvertGooToSurface(goo)) != null) return geometry;
            if ((geometry = Useful.ConvertGooToCurve(goo)) != null) return geometry;
            if ((geometry = Useful.ConvertGooToExtrusion(goo)) != null) return geometry;

            circle = Useful.ConvertGooToCircle(goo);
            if (circle.IsValid) return new ArcCurve(circle);

            arc = Useful.ConvertGooToArc(goo);
            if (arc != Arc.Unset) return new ArcCurve(arc);

            box = Useful.ConvertGooToBox(goo);
            if (box.IsValid) return box.ToBrep();

            line = Useful.ConvertGooToLine(goo);
            if (line != Line.Unset) return new LineCurve(line);

            pt = Useful.ConvertGooToPoint3d(goo);
            if (pt != Point3d.Unset) return new Point(pt);

            return null;
        }

        /// <summary>
        /// Uses the center of the union of accurate bounding boxes, not an area or volume centroid:
        /// a box from (0,0,0) to (10,4,2) gives (5,2,1). If no valid box results, the origin is
        /// returned.
        /// </summary>
        private static Point3d GetCentroid(IEnumerable<GeometryBase> geos)
        {
            var bb = BoundingBox.Empty;
            foreach (var g in geos) bb.Union(g.GetBoundingBox(true));
            return bb.IsValid ? bb.Center : Point3d.Origin;
        }

        /// <summary>
        /// Picks the typed Add method by runtime type and sends anything else to the generic Add.
        /// Rhino returns Guid.Empty when it rejects an object, and the callers drop that value.
        /// </summary>
        private static Guid AddGeometry(RhinoDoc doc, GeometryBase geo, ObjectAttributes attr)
        {
            switch (geo)
            {
                case Brep b: return doc.Objects.AddBrep(b, attr);
                case Curve c: return doc.Objects.AddCurve(c, attr);
                case Extrusion ex: return doc.Objects.AddExtrusion(ex, attr);
                case Point p: return doc.Objects.AddPoint(p.Location, attr);
                case Mesh m: return doc.Objects.AddMesh(m, attr);
                case TextEntity te: return doc.Objects.AddText(te, attr);
                default: return doc.Objects.Add(geo, attr);
            }
        }

        /// <summary>
        /// Matches group names without regard to case and returns the first match's index, so
        /// repeated bakes under one Group Name add to the same group; with no match a new group is
        /// created.
        /// </summary>
        private static int EnsureGroup(RhinoDoc doc, string name)
        {
            for (int i = 0; i < doc.Groups.Count; i++)
                if (string.Equals(doc.Groups[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            return doc.Groups.Add(name);
        }
        protected override System.Drawing.Bitmap Icon => Helps.Helpers.BitmapFromResource("bake");
        /// <summary>
        /// Grasshopper uses this fixed ID to identify the component in saved definitions, so it
        /// must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7577BCCB-752B-4391-97E9-D25E82A94289");
    }
}
