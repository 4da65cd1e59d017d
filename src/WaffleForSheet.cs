/*
 * Cuts box-shaped half-slots into two families of crossing sheet plates. SolveLicensedInstance
 * intersects each U brep with each V brep. For every straight crossing it builds a frame on each
 * plate's first face and sizes the slot width from where the plates' offset skins meet. It then
 * adds one box to the U plate's cutter list covering one half of the crossing and one box to the V
 * plate's list covering the other half. CutWithBoxes splits every plate by its boxes and keeps
 * pieces centred outside all of them; those are passed with t to Useful.OffsetBrepBothside. Arrows
 * along each crossing go into fields drawn by DrawViewportWires.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;
using BelbeVan.Helps;
using Rhino.Geometry.Intersect;

namespace BelbeVan.GH
{
    public class WaffleforSheet : LicensedGHComponent
    {
        /// <summary>
        /// Arrows from each crossing midpoint for the U and V halves, rebuilt on each solve once
        /// the required inputs are read.
        /// </summary>
        private List<Line> debugLinesU = new List<Line>();
        private List<Line> debugLinesV = new List<Line>();

        public WaffleforSheet()
            : base("WaffleforSheet", "WaffleforSheet",
                   "Tạo rãnh hình thoi vuông góc sheet metal",
                   "BelbeVan", "Intersect")
        { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddBrepParameter("Surface-U", "srfU", "Các tấm theo phương U", GH_ParamAccess.list);
            p.AddBrepParameter("Surface-V", "srfV", "Các tấm theo phương V", GH_ParamAccess.list);
            p.AddNumberParameter("Thickness", "t", "Bề dày tấm", GH_ParamAccess.item);
            p.AddNumberParameter("Gap", "g", "Khe hở rãnh cắt", GH_ParamAccess.item);
            p.AddBooleanParameter("FlipCut", "flip", "Đảo hướng cắt", GH_ParamAccess.item, false);
            p.AddNumberParameter("CutLen", "CutLen", "CutLen", GH_ParamAccess.item, 5.0);
            p.AddLineParameter("Cut Direction", "dir", "Hướng chuẩn để flip nếu cần", GH_ParamAccess.item);

            // CutLen falls back to 5 and Cut Direction to a zero-length line when left empty.
            p[5].Optional = true;
            p[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddBrepParameter("U Result", "U", "Tấm U đã tạo rãnh", GH_ParamAccess.list);
            p.AddBrepParameter("V Result", "V", "Tấm V đã tạo rãnh", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            if (!EnsureActivatedOrError())
                return;

            List<Brep> U = new List<Brep>();
            List<Brep> V = new List<Brep>();
            double t = 0;
            double g = 0;
            bool flip = false;
            // The 10 here is overwritten by the CutLen input, whose own default is 5.
            double cutLen = 10;
            Line cutLine = new Line();

            if (!DA.GetDataList(0, U)) return;
            if (!DA.GetDataList(1, V)) return;
            if (!DA.GetData(2, ref t)) return;
            if (!DA.GetData(3, ref g)) return;
            DA.GetData(4, ref flip);
            DA.GetData(5, ref cutLen);
            DA.GetData(6, ref cutLine);

            // A zero-length line leaves cutDir zero, so the dot product below is 0 and the halves
            // are never swapped.
            Vector3d cutDir = cutLine.Direction;
            cutDir.Unitize();

            // Half thickness of the V box through the V plate: t = 6 gives ±12.
            double vBoxHalfThickness = t * 2;
            debugLinesU.Clear();
            debugLinesV.Clear();

            // Dictionary chứa khối cắt cho từng surface
            var boxesChoU = U.ToDictionary(b => b, b => new List<Brep>());
            var boxesChoV = V.ToDictionary(b => b, b => new List<Brep>());

            double half = t / 2;

            foreach (var uBrep in U)
            {
                // Only the first face of each U brep is offset, by t/2, and this skin is built
                // once per U plate and reused for every V plate.
                Brep offsetBrepU = uBrep.Faces[0].Offset(half, 0.01).ToBrep();

                foreach (var vBrep in V)
                {
                    Rhino.Geometry.Intersect.Intersection.BrepBrep(uBrep, vBrep, 0.01,
                                    out Curve[] crv, out var _);
                    if (crv != null)
                    {
                        foreach (var curve in crv)
                        {
                            if (!curve.IsLinear()) continue;

                            Point3d start = curve.PointAtStart;
                            Point3d end = curve.PointAtEnd;
                            Point3d mid = curve.PointAtNormalizedLength(0.5);

                            // 1. Lấy hướng chính diện của box U (Z local)
                            Vector3d normalU = uBrep.Faces[0].NormalAt(0.5, 0.5);
                            normalU.Unitize();

                            // 2. Hướng cắt từ start→end trên curve
                            Vector3d cutDir1 = end - start;
                            cutDir1.Unitize();

                            // 3. Chuẩn hóa dir2 cho vuông góc với normalU
                            Vector3d dir2 = cutDir1;
                            dir2.Unitize();

                            // chéo của normalU và dir2
                            Vector3d dir1 = Vector3d.CrossProduct(normalU, dir2);
                            dir1.Unitize();

                            // 4. Vector vuông góc với cả hai (dọc đường giao, dùng cho chiều dài của box)
                            dir2 = Vector3d.CrossProduct(dir1, normalU);
                            dir2.Unitize();

                            // 5. Kích thước
                            double length = curve.GetLength() + cutLen;

                            Interval spanU = new(0, length / 2);
                            Interval spanV = new(-length / 2, 0);

                            Vector3d alongCut = cutDir1;

                            bool reversed = false;

                            // When the curve runs against the cut direction, the halves swap, so
                            // the U box always lies on the cut-direction side of the midpoint and
                            // the V box on the other side.
                            if (cutDir1 * cutDir < 0)
                            {
                                reversed = true;
                                alongCut = -cutDir1;
                            }

                            if(reversed)
                            {
                                spanU = new(-length / 2, 0);
                                spanV = new(0, length / 2);
                            }
                            else
                            {
                                spanU = new(0, length / 2);
                                spanV = new(-length / 2, 0);
                            }

                            // Arrows start at the midpoint and span the full slot length, one with
                            // alongCut and one against it.
                            Line backArrow = new(mid, -alongCut * length);
                            Line alongArrow = new(mid, alongCut * length);


                            // Flip mirrors both spans through the midpoint, e.g. [0, 42.5] becomes
                            // [-42.5, 0], and swaps which arrow each family shows.
                            if (flip)
                            {
                                spanU = new(-spanU.T1, -spanU.T0);
                                spanV = new(-spanV.T1, -spanV.T0);
                                debugLinesU.Add(alongArrow);
                                debugLinesV.Add(backArrow);
                            }
                            else
                            {
                                debugLinesU.Add(backArrow);
                                debugLinesV.Add(alongArrow);
                            }

                            // Frame cho U
                            Plane planeU = new Plane(mid, dir2, dir1);
                            Plane planeUU = new Plane(planeU);
                            planeUU.Rotate(Math.PI * 0.5, cutDir1);

                            // distA and distB locate where V's skins at +t/2 and -t/2 meet U's
                            // skin; the larger magnitude plus the gap is the half-width of both
                            // boxes. Example: 3, -1.5 and g 0.5 give depth 3.5, a 7 wide slot.
                            double distA = DistanceToOffsetCrossing(half, offsetBrepU, vBrep, planeUU, out _);
                            double distB = DistanceToOffsetCrossing(-half, offsetBrepU, vBrep, planeUU, out _);
                            double depth = Math.Max(Math.Abs(distA), Math.Abs(distB)) + g;

                            // === Tạo brep cắt cho U (box) ===
                            Box cutBoxU = new Box(planeU, spanU, new Interval(-depth, depth), new Interval(-t, t));
                            Brep brepU = cutBoxU.ToBrep();
                            if (brepU != null)
                                boxesChoU[uBrep].Add(brepU);

                            // === Frame cho V ===
                            Vector3d normalV = vBrep.Faces[0].NormalAt(0.5, 0.5);
                            normalV.Unitize();

                            Vector3d dirV = cutDir1;
                            dirV.Unitize();

                            Vector3d dir1V = Vector3d.CrossProduct(normalV, dirV);
                            dir1V.Unitize();

                            dirV = Vector3d.CrossProduct(dir1V, normalV);
                            dirV.Unitize();

                            Plane planeV = new Plane(mid, dirV, dir1V);

                            // === Tạo brep cắt cho V (box) ===
                            Box cutBoxV = new Box(planeV, spanV, new Interval(-depth, depth), new Interval(-vBoxHalfThickness, vBoxHalfThickness));
                            Brep brepV = cutBoxV.ToBrep();
                            if (brepV != null)
                                boxesChoV[vBrep].Add(brepV);
                        }
                    }
                }
            }

            // Each plate is split only by the boxes built from its own crossings.
            List<Brep> resultU = CutWithBoxes(U, boxesChoU);
            List<Brep> resultV = CutWithBoxes(V, boxesChoV);

            var thickU = Useful.OffsetBrepBothside(resultU, t);
            var thickV = Useful.OffsetBrepBothside(resultV, t);

            // --- Output chỉ chứa các mảnh còn lại ---
            DA.SetDataList(0, thickU);
            DA.SetDataList(1, thickV);
        }

        /// <summary>
        /// Offsets V's first face by the signed half thickness, intersects it with the given U skin
        /// at tolerance 0.01, and returns the signed distance of the first curve's midpoint from
        /// plane, or 0 when no curve is found; the offset V skin is returned through the out
        /// parameter.
        /// </summary>
        private double DistanceToOffsetCrossing(double half, Brep offsetBrepU, Brep surfV, Plane plane, out Brep offsetBrepV)
        {
            offsetBrepV = surfV.Faces[0].Offset(half, 0.01).ToBrep();
            Rhino.Geometry.Intersect.Intersection.BrepBrep(offsetBrepU, offsetBrepV, 0.01, out var crv, out _);
            if (crv == null || crv.Length == 0) return 0;

            Point3d inter = crv[0].PointAtNormalizedLength(0.5);
            return plane.DistanceTo(inter);
        }

        /// <summary>
        /// Returns the kept pieces of every key brep in cutterMap: each key is duplicated and split
        /// by its boxes. Pieces whose bounding-box centre lies strictly inside any box are dropped,
        /// and a brep for which Split returns null or no pieces is kept whole.
        /// </summary>
        private List<Brep> CutWithBoxes(List<Brep> sources, Dictionary<Brep, List<Brep>> cutterMap)
        {
            var result = new List<Brep>();

            foreach (var kvp in cutterMap)
            {
                Brep orig = kvp.Key.DuplicateBrep();
                var cutters = kvp.Value;

                // Split bằng các box cắt
                var pieces = orig.Split(cutters, 0.01);

                if (pieces != null && pieces.Length > 0)
                {
                    foreach (var p in pieces)
                    {
                        // Nếu tâm của mảnh p BÊN TRONG bất kỳ cutter nào, thì bỏ qua (loại khu vực cắt)
                        bool insideCut = cutters.Any(cut =>
                            cut.IsPointInside(p.GetBoundingBox(true).Center, 0.01, strictlyInside: true));

                        if (!insideCut)
                            result.Add(p);
                    }
                }
                else
                {
                    // Nếu không cắt được, giữ nguyên brep gốc
                    result.Add(orig);
                }
            }

            return result;
        }

        /// <summary>
        /// Draws the U arrows in aqua and the V arrows in coral over the standard preview.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            foreach (var l in debugLinesU)
                args.Display.DrawArrow(l, Color.Aqua); // Màu cho U

            foreach (var l in debugLinesV)
                args.Display.DrawArrow(l, Color.Coral); // Màu cho V
        }
        protected override Bitmap Icon => Helpers.BitmapFromResource("waffleSheet");

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1DC3AFA-9133-43EA-80C2-8C38133D81AC");
    }
}
