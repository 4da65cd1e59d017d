/*
 * Cuts interlocking slots into two families of crossing plates so they can slot together as a
 * waffle. SolveLicensedInstance intersects every U brep with every V brep. For each straight
 * intersection curve it builds two capped cylinders whose diameter is thickness plus gap, starting
 * at the curve midpoint: one points toward one end and goes to the U plate, the other points
 * toward the opposite end and goes to the V plate. Each plate is split by its own cylinders,
 * pieces centred inside a cylinder are dropped, and the survivors are passed with t to
 * Useful.OffsetBrepBothside before output and optional baking. The cylinder axes are stored in two
 * fields that DrawViewportWires draws as arrows.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class Waffle : LicensedGHComponent
    {
        public Waffle()
          : base("Waffle", "Waffle", "Tạo ngàm cho rib", "BelbeVan", "Intersect")
        { }

        /// <summary>
        /// Axis segments of the U and V cutting cylinders from the latest solve, kept between
        /// solves for DrawViewportWires; they are cleared only after the required inputs are read,
        /// so an early return leaves the previous arrows on screen.
        /// </summary>
        private List<Line> debugLinesU = new List<Line>();
        private List<Line> debugLinesV = new List<Line>();

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface-U", "srf-U", "Chọn surfaces theo phương U", GH_ParamAccess.list);
            pManager.AddBrepParameter("Surface-V", "srf-V", "Chọn surfaces theo phương V", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "t", "Bề dầy tấm", GH_ParamAccess.item);
            pManager.AddNumberParameter("Gap", "g", "khe hở rãnh cắt", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Flip Cut", "fc", "Thay đổi hướng cắt rãnh", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Bake", "b", "Tạo geometry ra môi trường 3D", GH_ParamAccess.item, false);
            pManager.AddLineParameter("Cut Direction", "dir", "Đường thẳng chỉ hướng cắt", GH_ParamAccess.item);

            // Flip Cut, Bake and Cut Direction may stay unset; they then keep false, false and a
            // zero-length line, and the zero line turns off direction matching.
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 receives the thickened U plates and output 1 the thickened V plates.
            pManager.AddBrepParameter("Breps", "b", "Breps sau khi tạo rãnh cắt", GH_ParamAccess.list);
            pManager.AddBrepParameter("Breps", "b", "Breps sau khi tạo rãnh cắt", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            // Stops before reading inputs or writing outputs when the license check returns false.
            if (!EnsureActivatedOrError())
                return;

            List<Brep> surfU = new List<Brep>();
            List<Brep> surfV = new List<Brep>();

            Line cutLine = new Line();
            double t = 0;
            double g = 0;
            bool flip = false;
            bool bake = false;

            // Both brep lists, thickness and gap are required; a missing one ends the solve with
            // no output.
            if (!DA.GetDataList(0, surfU)) return;
            if (!DA.GetDataList(1, surfV)) return;
            if (!DA.GetData(2, ref t)) return;
            if (!DA.GetData(3, ref g)) return;

            DA.GetData(4, ref flip);
            DA.GetData(5, ref bake);
            DA.GetData(6, ref cutLine);

            // An unset or zero-length line gives a zero vector, which stays zero after Unitize, so
            // the matching step below is skipped.
            Vector3d cutDir = cutLine.Direction;
            cutDir.Unitize();

            // Radius is half of thickness plus gap, so the slot is wider than the plate by the
            // gap: t = 6, g = 0.5 gives radius 3.25 and a 6.5 wide slot.
            double radius = (t + g) / 2;
            double len = 0;

            debugLinesU.Clear();
            debugLinesV.Clear();

            // Khởi tạo 2 Dictionary map Brep -> List<cutters>
            if (surfU.Count == 0 || surfV.Count == 0) return;

            // Each plate gets its own cutter list, keyed by that brep instance, so a plate is
            // split only by cylinders made from its own crossings.
            Dictionary<Brep, List<Brep>> mapU = surfU.ToDictionary(b => b, b => new List<Brep>());
            Dictionary<Brep, List<Brep>> mapV = surfV.ToDictionary(b => b, b => new List<Brep>());

            foreach (var uBrep in surfU)
            {
                foreach (var vBrep in surfV)
                {
                    Intersection.BrepBrep(uBrep, vBrep, 0.01, out Curve[] intersections, out _);
                    if (intersections == null) continue;

                    foreach (var curve in intersections)
                    {
                        // Only straight crossings get slots; curved intersection curves are
                        // skipped.
                        if (!curve.IsLinear()) continue;

                        Point3d start = curve.PointAtStart;
                        Point3d end = curve.PointAtEnd;
                        Point3d mid = curve.PointAtNormalizedLength(0.5);
                        // Each cylinder is as long as the whole crossing but starts at its
                        // midpoint, so it runs half a crossing past the plate edge: a 100 long
                        // crossing gives a cylinder from the midpoint out to 100.
                        len = curve.GetLength();

                        // The two vectors point from the midpoint to opposite ends, so the U and V
                        // slots cover opposite halves of the crossing.
                        Vector3d dirU = start - mid;
                        Vector3d dirV = end - mid;

                        // Flip nếu cúa ngược chiều
                        if (!cutDir.IsZero)
                        {
                            // U slots are turned to run with the cut direction and V slots against
                            // it, so every crossing gets the same orientation however its curve
                            // was parameterised.
                            if (dirU * cutDir < 0) dirU = -dirU;
                            if (dirV * -cutDir < 0) dirV = -dirV;
                        }

                        // Geometry cho surfU chỉ loại trừ surfV
                        if (!dirU.IsZero)
                        {
                            dirU.Unitize();

                            // Flip Cut reverses each slot after matching, swapping which half of
                            // the crossing each family loses.
                            if (flip)
                            {
                                dirU = -dirU;
                            }

                            // The circle plane's normal is the slot direction, so the cylinder
                            // axis runs from mid along dirU; capping both ends makes a closed
                            // solid, which the inside test after splitting relies on.
                            Cylinder c = new Cylinder(new Circle(new Plane(mid, dirU), radius), len);
                            Brep cb = c.ToBrep(true, true);
                            if (cb != null) mapU[uBrep].Add(cb);

                            debugLinesU.Add(new Line(mid, mid + (dirU * len)));
                        }

                        // Geometry cho surfV chỉ loại trừ surfU
                        if (!dirV.IsZero)
                        {
                            dirV.Unitize();
                            if (flip)
                            {
                                dirV = -dirV;
                            }

                            Cylinder c = new Cylinder(new Circle(new Plane(mid, dirV), radius), len);
                            Brep cb = c.ToBrep(true, true);
                            if (cb != null)
                            {
                                mapV[vBrep].Add(cb);
                            }
                            debugLinesV.Add(new Line(mid, mid + (dirV * len)));
                        }
                    }
                }
            }

            // --- Bước 2: Tách và lọc surfU ---
            List<Brep> slottedU = new List<Brep>();
            foreach (var kvp in mapU)
            {
                // Splitting a duplicate leaves the input brep unchanged.
                Brep original = kvp.Key.DuplicateBrep();
                List<Brep> cutters = kvp.Value;

                Brep[] split = original.Split(cutters, 0.01);

                if (split != null && split.Length > 0)
                {
                    foreach (var part in split)
                    {
                        bool intersectsCutter = false;
                        foreach (var cut in cutters)
                        {
                            // A piece counts as slot material when the centre of its bounding box
                            // lies strictly inside any cylinder; only pieces centred outside every
                            // cylinder are kept.
                            if (cut.IsPointInside(part.GetBoundingBox(true).Center, 0.01, true))
                            {
                                intersectsCutter = true;
                                break;
                            }
                        }
                        if (!intersectsCutter) slottedU.Add(part);  // giữ lại phần không bị cắt
                    }
                }
                else
                {
                    // When Split returns null or no pieces, the plate passes through uncut.
                    slottedU.Add(original);
                }
            }

            // --- Bước 3: Tách và lọc surfV ---
            List<Brep> slottedV = new List<Brep>();
            // Same split-and-filter pass as for U, applied to the V plates and their
            // opposite-facing cylinders.
            foreach (var kvp in mapV)
            {
                Brep original = kvp.Key.DuplicateBrep();
                List<Brep> cutters = kvp.Value;

                Brep[] split = original.Split(cutters, 0.01);

                if (split != null && split.Length > 0)
                {
                    foreach (var part in split)
                    {
                        bool intersectsCutter = false;
                        foreach (var cut in cutters)
                        {
                            if (cut.IsPointInside(part.GetBoundingBox(true).Center, 0.01, true))
                            {
                                intersectsCutter = true;
                                break;
                            }
                        }
                        if (!intersectsCutter) slottedV.Add(part);
                    }
                }
                else
                {
                    slottedV.Add(original);
                }
            }

            // Slots are cut in the thin surfaces first, and the slotted pieces are then passed
            // with t to OffsetBrepBothside.
            var thickU = Useful.OffsetBrepBothside(slottedU, t);
            var thickV = Useful.OffsetBrepBothside(slottedV, t);

            // 5. Baking nếu bật
            if (bake)
            {
                // Baking writes into the active Rhino document on every solve while Bake is true,
                // so each recompute adds another copy.
                var doc = Rhino.RhinoDoc.ActiveDoc;

                // U and V results go to separate layers so the two families can be told apart in
                // Rhino.
                var layerU = Useful.GetOrCreateLayer(doc, "WaffleU", System.Drawing.Color.DarkOrange);
                var layerV = Useful.GetOrCreateLayer(doc, "WaffleV", System.Drawing.Color.DarkCyan);

                // Tạo ObjectAttributes tương ứng từng layer
                var attrU = new Rhino.DocObjects.ObjectAttributes { LayerIndex = layerU.Index };
                var attrV = new Rhino.DocObjects.ObjectAttributes { LayerIndex = layerV.Index };

                // Thêm U surfaces
                foreach (var b in thickU)
                {
                    doc.Objects.AddBrep(b, attrU);
                }

                // Thêm V surfaces
                foreach (var b in thickV)
                {
                    doc.Objects.AddBrep(b, attrV);
                }
            }

            DA.SetDataList(0, thickU);
            DA.SetDataList(1, thickV);
        }
        /// <summary>
        /// Draws U slot axes in aqua and V slot axes in coral on top of the normal preview.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            if (debugLinesU == null || debugLinesV == null) return;

            foreach (var l in debugLinesU)
                args.Display.DrawArrow(l, Color.Aqua); // Màu cho U

            foreach (var l in debugLinesV)
                args.Display.DrawArrow(l, Color.Coral); // Màu cho V
        }

        protected override Bitmap Icon => Helpers.BitmapFromResource("waffle");

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("29201DC6-BB89-4AEB-A06D-7579544BABE3");
    }
}
