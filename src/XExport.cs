/*
 * Writes Grasshopper geometry to a file through the active Rhino document. When Export is true and
 * the target folder exists, each item in the input tree goes through a fixed chain of converters
 * and is added to the document as the first type that matches. Breps and surfaces add only their
 * naked edge curves, and extrusions add themselves plus those edges. The new objects are then
 * selected, written with Rhino's scripted Export command and deleted again. A short text list
 * reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper;           // DataTree & utilities
using Grasshopper.Kernel;    // AddParameter, solver
using Grasshopper.Kernel.Data; // GH_Structure
using Grasshopper.Kernel.Types; // goo wrappers
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using BelbeVan.Helps;
using BelbeVan.Utils;

namespace BelbeVan.GH
{
    /// <summary>
    /// Takes three inputs (the geometry tree, the output path and an export flag) and has one
    /// text-list output that carries the log.
    /// </summary>
    public class XExport : LicensedGHComponent
    {
        public XExport()
          : base("XExport", "XE",
              "Xuất file DXF (phiên bản tối ưu)",
              "BelbeVan", "Outputs")
        {
        }
        // ────────────────────────────────────────────────────────────────────────────
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access accepts any branch layout; the solver flattens it with AllData, so
            // branches have no effect on what is exported.
            pManager.AddGeometryParameter("Geometry", "geo", "Chọn geometry cần xuất dxf", GH_ParamAccess.tree);
            // The value is used as a full file path, not a folder: its parent folder must exist
            // and the whole string is handed to the Export command.
            pManager.AddTextParameter("Directory", "DIR", "Đường dẫn xuất file", GH_ParamAccess.item);
            // While this is false nothing is added or written, and the output is an empty list.
            pManager.AddBooleanParameter("Export", "ex", "True xuất dxf", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Information", "info", "Thông tin xuất dxf", GH_ParamAccess.list);
        }
        /// <summary>
        /// A missing input stops the solve with no output, but every exit after the inputs are read
        /// sets the info list, empty or not; the document is only touched once every guard below
        /// has passed.
        /// </summary>
        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_GeometricGoo> geometries;
            if (!DA.GetDataTree(0, out geometries)) return;

            string path = null;
            bool export = false;
            if (!DA.GetData(1, ref path)) return;
            if (!DA.GetData(2, ref export)) return;

            List<string> info = new List<string>();
            if (!export)
            {
                DA.SetDataList(0, info);
                return;
            }

            // Rejects a blank path, a path containing a double quote and a path whose parent
            // folder does not exist. The path is later wrapped in quotes inside the script string,
            // so a quote in it would end the argument early. For C:\out\a.dxf only C:\out has to
            // exist.
            if (string.IsNullOrWhiteSpace(path) ||
                path.IndexOf('"') >= 0 ||
                !Directory.Exists(Path.GetDirectoryName(path)))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Đường dẫn xuất không hợp lệ.");
                DA.SetDataList(0, info);
                return;
            }

            // Holds the Rhino IDs of every temporary object added below; this list drives the
            // selection, the count in the log and the final cleanup.
            var ids = new List<System.Guid>();
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Không tìm thấy tài liệu Rhino đang hoạt động.");
                DA.SetDataList(0, info);
                return;
            }

            // AllData(false) yields every item of every branch with nulls included, which is why
            // null items are skipped at the top of the loop.
            var it = geometries.AllData(false);
            // skipped counts items that no converter matched, plus items whose conversion or
            // insertion threw.
            int exported = 0, skipped = 0;

            foreach (IGH_GeometricGoo goo in it)
            {
                if (goo == null) continue;
                // Converters are tried in a fixed order and the first usable result wins, so an
                // item that several converters would accept is added as the earliest matching
                // type.
                try
                {
                    // ---------- POINT ----------
                    var pt = Useful.ConvertGooToPoint3d(goo);
                    // Point3d.Unset marks a failed point conversion, and lines and arcs use the
                    // same Unset test. Circles and boxes are tested with IsValid, and the later
                    // converters with null.
                    if (pt != Point3d.Unset)
                    {
                        var id = doc.Objects.AddPoint(pt);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }
                    // ---------- LINE ----------
                    var ln = Useful.ConvertGooToLine(goo);
                    if (ln != Line.Unset)
                    {
                        var id = doc.Objects.AddLine(ln);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }
                    // ---------- ARC ----------
                    var arc = Useful.ConvertGooToArc(goo);
                    if (arc != Arc.Unset)
                    {

                        var id = doc.Objects.AddArc(arc);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }
                    // ---------- CIRCLE ----------
                    var circle = Useful.ConvertGooToCircle(goo);
                    if (circle.IsValid)
                    {
                        var id = doc.Objects.AddCircle(circle);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }
                    // ---------- BOX ----------
                    var box = Useful.ConvertGooToBox(goo);
                    if (box.IsValid)
                    {
                        var id = doc.Objects.AddBox(box);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }
                    // ---------- EXTRUSION ----------
                    var extru = Useful.ConvertGooToExtrusion(goo);
                    // The extrusion itself goes in, and its edges are added too. The true argument
                    // keeps only naked edges, so a capped extrusion adds no edge curves. Edge IDs
                    // raise the count in the log but not exported.
                    if (extru != null && extru.IsValid)
                    {
                        var id = doc.Objects.AddExtrusion(extru);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;

                        // Bóc tách các cạnh ra dưới dạng đường viền
                        var b = extru.ToBrep();
                        if (b != null)
                        {
                            foreach (Curve crv in b.DuplicateEdgeCurves(true))
                            {
                                var cId = doc.Objects.AddCurve(crv);
                                if (cId != System.Guid.Empty) ids.Add(cId);
                            }
                        }
                        continue;
                    }
                    // ---------- CURVE ----------
                    var crvi = Useful.ConvertGooToCurve(goo);
                    if (crvi != null)
                    {
                        var id = doc.Objects.AddCurve(crvi);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }

                    // ---------- DIM ----------
                    var dim = Useful.ConvertGooToDim(goo);
                    // Dimensions and text are reached only after every geometry converter has
                    // returned nothing.
                    if (dim != null)
                    {
                        var id = doc.Objects.AddLinearDimension(dim);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }

                    // ---------- TEXT ENTITY ----------
                    var te = Useful.ConvertGooToTextEntity(goo);
                    if (te != null)
                    {
                        var id = doc.Objects.AddText(te);
                        if (id != System.Guid.Empty) ids.Add(id);
                        exported++;
                        continue;
                    }

                    // ---------- BREP ----------
                    var brep = Useful.ConvertGooToBrep(goo);
                    // A brep is not added itself; only its naked edges go in, and exported grows
                    // by the edge count. A single rectangular face adds 4 curves, while a closed
                    // solid adds none yet still counts as handled.
                    if (brep != null)
                    {
                        var edges = brep.DuplicateEdgeCurves(true);
                        foreach (var c in edges)
                        {
                            var id = doc.Objects.AddCurve(c);
                            if (id != System.Guid.Empty) ids.Add(id);
                        }
                        exported += edges.Length;
                        continue;
                    }
                    // ---------- SURFACE ----------
                    var surf = Useful.ConvertGooToSurface(goo);
                    // Surfaces take the same edges-only route as breps, with the same naked-edge
                    // argument.
                    if (surf != null)
                    {
                        var edges = surf.DuplicateEdgeCurves(true);
                        foreach (var c in edges)
                        {
                            var id = doc.Objects.AddCurve(c);
                            if (id != System.Guid.Empty) ids.Add(id);
                        }
                        exported += edges.Length;
                        continue;
                    }
                    // ---------- SURFACE_X ----------
                    var surfx = Useful.ConvertGooToSurfaceX(goo);
                    // The second surface converter is the last match tried; after it the item
                    // counts as skipped.
                    if (surfx != null)
                    {
                        var edges = surfx.DuplicateEdgeCurves(true);
                        foreach (var c in edges)
                        {
                            var id = doc.Objects.AddCurve(c);
                            if (id != System.Guid.Empty) ids.Add(id);
                        }
                        exported += edges.Length;
                        continue;
                    }

                    // Nếu là Extrusion/Brep/Surface → đã xử lý ở trên
                    // Bỏ qua các kiểu khác
                    skipped++;
                }
                catch (Exception ex)
                {
                    // An exception from any converter or insert becomes a warning on the component
                    // and counts the item as skipped, so the loop carries on with the rest.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        "Không chuyển đổi được đối tượng: " + ex.Message);
                    skipped++;
                }
            }

            // Thêm đối tượng vào doc → chọn → xuất
            if (ids.Count == 0)
            {
                // No temporary objects exist in this case, so there is nothing to select, export
                // or delete, and the skipped count is not reported.
                info.Add("Không có đối tượng nào được xử lý để xuất.");
                DA.SetDataList(0, info);
                return;
            }

            // The Export command writes the current selection, so clearing it first keeps objects
            // the user had selected out of the file.
            doc.Objects.UnselectAll();
            doc.Objects.Select(ids);
            // The two Enter presses accept the export option prompts with their current values.
            // A failed export command is reported instead of the success line.
            if (RhinoApp.RunScript($"_-Export \"{path}\" _Enter _Enter", false))
                info.Add($"Đã xuất {ids.Count} đối tượng DXF ra: {path}");
            else
                info.Add($"Xuất DXF thất bại: {path}");
            // The skipped line is added whether the export succeeded or failed.
            if (skipped > 0)
                info.Add($"Bỏ qua {skipped} đối tượng do không hỗ trợ hoặc chuyển đổi lỗi.");

            // Xóa đối tượng khỏi doc sau khi export xong
            doc.Objects.Delete(ids, true);

            // By now the temporary objects have been deleted whatever the export result. The log
            // holds the success or failure line, followed by the skipped line if there is one.
            DA.SetDataList(0, info);
        }
        protected override System.Drawing.Bitmap Icon => BelbeVan.Helps.Helpers.BitmapFromResource("dxf");
        /// <summary>
        /// Grasshopper uses this fixed ID to recognise the component in saved definitions, so
        /// changing it breaks files that already contain it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("DE9404AD-12FF-4161-A21B-03947144028C");
    }
}
