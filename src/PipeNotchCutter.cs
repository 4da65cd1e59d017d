using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BelbeVan.Helps;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace BelbeVan.GH
{
    /// <summary>
    /// Grasshopper component that pipes each centre line, mitres pipes whose end points meet and
    /// trims free ends flush with the original curve ends.
    /// </summary>
    public class PipeNotchCutter : LicensedGHComponent
    {
        public PipeNotchCutter()
          : base("Pipe Miter (Smart Trim)",
                 "PipeNotchCutter",
                 "1. Extend -> 2. Pipe -> 3. Miter Cut (Intersections) + Trim Cut (Free Ends)",
                 "BelbeVan", "Geo")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Center Lines", "L", "List of center line curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("Radius", "R", "Pipe Radius", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("extend", "e", "extend center line", GH_ParamAccess.item, 10);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Final Pipes", "P", "Resulting Miter Pipes", GH_ParamAccess.tree);
            pManager.AddSurfaceParameter("Cutters", "C", "All Cutting Surfaces", GH_ParamAccess.list);

        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            if (!EnsureActivatedOrError()) return;

            List<Curve> centerCurves = new List<Curve>();
            double radius = 1.0;
            double extend = 0.0;

            if (!DA.GetDataList(0, centerCurves)) return;
            if (!DA.GetData(1, ref radius)) return;
            if (!DA.GetData(2, ref extend)) return;
            if (centerCurves.Count == 0) return;

            double tol = GH_Component.DocumentTolerance();

            // --- BƯỚC 1: CHUẨN BỊ DỮ LIỆU ---
            List<Curve> extendedCurves = new List<Curve>(); // Lưu curve sau khi Extend
            List<Brep> straightPipes = new List<Brep>();   // Lưu Pipe thẳng
            Dictionary<int, List<Brep>> pipeCutters = new Dictionary<int, List<Brep>>(); // Map: PipeIndex -> List các Cutters tác động vào nó
            List<Surface> allCutters = new List<Surface>(); // Tất cả mặt cắt để xuất ra

            // 1.1 Extend và tạo Pipe mẫu
            for (int i = 0; i < centerCurves.Count; i++)
            {
                // Every index gets a cutter list, even for null curves, so pipeCutters[i] lookups
                // in the output loop never miss.
                pipeCutters[i] = new List<Brep>();
                Curve c = centerCurves[i];
                if (c == null)
                {
                    // Null placeholders keep extendedCurves and straightPipes index-aligned with
                    // centerCurves.
                    extendedCurves.Add(null);
                    straightPipes.Add(null);
                    continue;
                }

                // Extend
                Curve extCrv = c.DuplicateCurve();
                // Extend can return null; the original curve is then kept unless the linear
                // fallback below applies.
                Curve extendedCrv = extCrv.Extend(CurveEnd.Both, extend, CurveExtensionStyle.Line);

                // Fallback cho Line
                if (extendedCrv != null) extCrv = extendedCrv;
                else if (c.IsLinear(tol))
                {
                    Line l = new Line(c.PointAtStart, c.PointAtEnd);
                    // Line.Extend lengthens both ends by the given distance, so the pipe
                    // overshoots each end by "extend".
                    l.Extend(extend, extend);
                    extCrv = l.ToNurbsCurve();
                }
                extendedCurves.Add(extCrv);

                // Tạo Pipe thẳng
                Brep[] b = Brep.CreatePipe(extCrv, radius, true, PipeCapMode.Flat, true, tol, 0.1);
                // The pipe is built on the extended curve so the later cutters at the original
                // ends always have material to cut through.
                straightPipes.Add(b != null && b.Length > 0 ? b[0] : null);
            }

            // --- BƯỚC 2: PHÁT HIỆN VA CHẠM (TIẾP ĐIỂM) ---
            // Sử dụng mảng bool cho mỗi pipe: [0] = Intersect Start, [1] = Intersect End
            bool[][] pipesIntersectStatus = new bool[centerCurves.Count][];
            for (int i = 0; i < centerCurves.Count; i++) pipesIntersectStatus[i] = new bool[2]; // false, false

            // Each unordered pair is tested once (j starts at i + 1), and both pipes of a touching
            // pair get the same cutter.
            for (int i = 0; i < centerCurves.Count; i++)
            {
                for (int j = i + 1; j < centerCurves.Count; j++)
                {
                    Curve c1 = centerCurves[i];
                    Curve c2 = centerCurves[j];

                    if (c1 == null || c2 == null) continue;

                    Point3d[] endsI = { c1.PointAtStart, c1.PointAtEnd };
                    Point3d[] endsJ = { c2.PointAtStart, c2.PointAtEnd };

                    for (int p1 = 0; p1 < 2; p1++)
                    {
                        for (int p2 = 0; p2 < 2; p2++)
                        {
                            double dist = endsI[p1].DistanceTo(endsJ[p2]);
                            // Ends count as joined only when they coincide within document
                            // tolerance; crossings away from the ends are not detected.
                            if (dist < tol)
                            {
                                // Mark is Intersecting
                                pipesIntersectStatus[i][p1] = true;
                                pipesIntersectStatus[j][p2] = true;

                                // --- CREATE MITER CUTTER ---
                                // Vector trượt: u (hướng ra xa giao điểm)
                                Vector3d vI = (p1 == 0)
                                    ? c1.PointAt(c1.Domain.Min + 0.1) - c1.PointAtStart
                                    : c1.PointAt(c1.Domain.Max - 0.1) - c1.PointAtEnd;
                                // Direction pointing from the shared end into curve j, sampled 0.1
                                // parameter units inward; this is a parameter step, not a length.
                                Vector3d vJ = (p2 == 0)
                                    ? c2.PointAt(c2.Domain.Min + 0.1) - c2.PointAtStart
                                    : c2.PointAt(c2.Domain.Max - 0.1) - c2.PointAtEnd;
                                vI.Unitize();
                                vJ.Unitize();

                                // Tạo mặt phẳng cắt ở giao điểm
                                Vector3d cutDir = vI - vJ;
                                // Unit vectors that are equal give a near-zero difference (the
                                // curves leave the joint in the same direction), so no plane can
                                // be formed; that end stays marked joined and gets neither a mitre
                                // nor a trim cutter.
                                if (cutDir.Length < 0.01) continue; // Collinear không cắt

                                // The plane normal vI - vJ makes the plane bisect the angle
                                // between the two pipes, giving a symmetric mitre.
                                Plane cutPlane = new Plane(endsI[p1], cutDir);

                                // Tạo Cutter lớn
                                Brep cutter = CreateBigCutter(cutPlane, radius);

                                // Lưu vào list cutters của chính 2 pipe này
                                pipeCutters[i].Add(cutter);
                                pipeCutters[j].Add(cutter);
                                allCutters.Add(cutter.Surfaces[0]);
                            }
                        }
                    }
                }
            }

            // --- BƯỚC 3: TẠO TRIM CUTTERS (CHO ĐẦU TỰ DO) ---
            for (int i = 0; i < centerCurves.Count; i++)
            {
                // Free ends are those not marked in the pairing loop above.
                if (centerCurves[i] == null) continue;

                // Check START
                if (!pipesIntersectStatus[i][0])
                {
                    Vector3d dir = centerCurves[i].TangentAtStart;
                    // Trimming perpendicular to the tangent at the original end removes the
                    // extension added earlier.
                    Plane trimPlane = new Plane(centerCurves[i].PointAtStart, dir);
                    Brep trimCutter = CreateBigCutter(trimPlane, radius);

                    pipeCutters[i].Add(trimCutter);
                    allCutters.Add(trimCutter.Surfaces[0]);
                }

                // Check END
                if (!pipesIntersectStatus[i][1])
                {
                    Vector3d dir = centerCurves[i].TangentAtEnd;
                    Plane trimPlane = new Plane(centerCurves[i].PointAtEnd, dir);
                    Brep trimCutter = CreateBigCutter(trimPlane, radius);

                    pipeCutters[i].Add(trimCutter);
                    allCutters.Add(trimCutter.Surfaces[0]);
                }
            }

            // --- BƯỚC 4: XỬ LÝ VÀ OUTPUT ---
            // Giờ đây mỗi Pipe tự giữ danh sách cutter của riêng nó.
            // Chỉ cần cắt tay riêng từng cái.

            var resultTree = new GH_Structure<GH_Brep>();

            // Output branch {i} matches input index i; null curves leave their branch empty.
            for (int i = 0; i < straightPipes.Count; i++)
            {
                Brep pipe = straightPipes[i];
                List<Brep> myCutters = pipeCutters[i];
                GH_Path path = new GH_Path(i);

                if (pipe != null)
                {
                    // Only reached when a pipe has no cutters, which the loop above avoids for any
                    // non-null curve, so normally unused.
                    if (myCutters.Count == 0)
                    {
                        // Trường hợp pipe lẻ loi (không có giao cắt gì), vẫn cho ra pipe tròn chuẩn có mũ
                        Brep[] standardPipe = Brep.CreatePipe(centerCurves[i], radius, true, PipeCapMode.Flat, true, tol, 0.1);
                        if (standardPipe != null && standardPipe.Length > 0)
                            resultTree.Append(new GH_Brep(standardPipe[0]), path);
                    }
                    else
                    {
                        // Cắt bằng danh sách cutters của RIÊNG pipe này
                        // Brep.Split nhận List<Brep> cuters.
                        // Trong pipe này: vừa có Miter Cutter (say Sau), vừa có Trim Cutter (say Trước).
                        // SDK sẽ cắt: Ra 3 mảnh (Trước, Giữa, Sau).

                        Brep[] splitResult = pipe.Split(myCutters, tol);

                        if (splitResult != null && splitResult.Length > 0)
                        {
                            // Lọc lấy mảnh giữa
                            Point3d mid = centerCurves[i].PointAtNormalizedLength(0.5);
                            // The kept piece is the one nearest the original curve's midpoint,
                            // meaning the segment between the cutters; the extension stubs lie
                            // farther away.
                            var piecesByDistance = splitResult.OrderBy(b => b.ClosestPoint(mid).DistanceTo(mid)).ToList();

                            resultTree.Append(new GH_Brep(piecesByDistance[0]), path);
                        }
                        else
                        {
                            // Fallback: Nếu split lỗi (mất vật thể), giữ nguyên pipe thẳng (chưa cắt)
                            resultTree.Append(new GH_Brep(pipe), path);
                        }
                    }
                }
            }

            DA.SetDataTree(0, resultTree);
            DA.SetDataList(1, allCutters);
        }

        // Helper: Tạo cutter khổng lồ
        private Brep CreateBigCutter(Plane p, double r)
        {
            // The cutter is a square 20r on a side, enough to cross a pipe of radius r even at a
            // steep mitre angle.
            double size = r * 10.0;
            Interval i = new Interval(-size, size);
            return new PlaneSurface(p, i, i).ToBrep();
        }

        protected override Bitmap Icon => Helpers.BitmapFromResource("pipe");
        public override Guid ComponentGuid => new Guid("44F1C707-0DC9-41BF-B706-8FFF6408F3EE");
    }
}
