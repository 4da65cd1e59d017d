using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino;
using System.Drawing;

namespace BelbeVan.GH
{
    /// <summary>
    /// Component BelbeVan - IntersectPolyWithHLines
    ///
    /// Với mỗi cặp (HLine[i], Poly[i]):
    ///   - Tính toạ độ X trung bình của VLines[1] và VLines[-2] → xacb1, xacb2
    ///   - Kiểm tra điểm giao giữa Poly[i] và HLine[i] xem có nằm trong
    ///     khoảng X giữa hai line đó không.
    ///         + Nếu CÓ điểm nằm trong (X ∈ [min(xacb1,xacb2), max(...)]):
    ///               dùng TẤT CẢ điểm nằm trong khoảng đó làm điểm giao.
    ///         + Nếu KHÔNG điểm nào trong khoảng đó:
    ///               tính giao Poly[i] với từng VLines biên (VLines[1], VLines[-2]),
    ///               gom lại tất cả các điểm đó làm điểm giao.
    ///   - Dùng bộ điểm giao trên để CẮT Poly[i]:
    ///         + Sắp xếp theo tham số curve → tách thành nhiều đoạn Curve nhỏ.
    ///         + Chỉ giữ lại những đoạn nào nằm giữa hai đường VLines biên
    ///           (kiểm tra bằng điểm giữa của đoạn).
    ///
    /// Kết quả:
    ///   - Points: tất cả điểm giao đã dùng (đúng theo rule trên)
    ///   - Cutouts: các đoạn Curve con từ Poly, nằm giữa 2 VLines biên.
    /// </summary>
    public class IntersectPolyWithHLines : Helps.LicensedGHComponent
    {
        public IntersectPolyWithHLines()
            : base(
                "IntersectPolyWithHLines",
                "PolyHInt",
                "Intersect từng cặp (HLine, Poly[i]).\n" +
                "- Nếu điểm giao nằm giữa VLines[1] và VLines[-2] → dùng điểm đó.\n" +
                "- Nếu KHÔNG có điểm nào trong khoảng → dùng giao giữa Poly[i] với VLines[1] và VLines[-2].\n" +
                "- Sau đó dùng các điểm này để cắt Poly[i] và lấy các đoạn nằm phía trong hai VLines biên.",
                "BelbeVan", "Curves")
        { }

        public override Guid ComponentGuid =>
            new Guid("B8C2B1F2-9B1E-4A13-9F51-7C0C1E4F1234");

        protected override System.Drawing.Bitmap Icon =>
            Helps.Helpers.BitmapFromResource("IntersectPolyWithHLines");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddLineParameter(
                "Verticals", "V",
                "Các line đứng (VLines). Cần ít nhất 3 line.",
                GH_ParamAccess.list);

            p.AddLineParameter(
                "Horizontals", "H",
                "Các line ngang (HLines).",
                GH_ParamAccess.list);

            p.AddCurveParameter(
                "Polys", "P",
                "Danh sách PolyCurve/Curve, mỗi phần tử tương ứng với 1 HLine.",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddPointParameter(
                "Points", "Pts",
                "Các điểm giao đã xử lý theo rule.",
                GH_ParamAccess.list);

            p.AddCurveParameter(
                "Cutouts", "C",
                "Các đoạn Poly được cắt từ Polys và nằm phía trong hai VLines biên.",
                GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            var vlines = new List<Line>();
            var hlines = new List<Line>();
            var polys = new List<Curve>();

            if (!da.GetDataList(0, vlines)) return;
            if (!da.GetDataList(1, hlines)) return;
            if (!da.GetDataList(2, polys)) return;

            // Boundaries are the second and second-to-last verticals, so at least three lines are
            // required; with exactly three both indices point to the same line and the X interval
            // collapses to one value.
            if (vlines == null || vlines.Count < 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Cần ít nhất 3 vertical lines trong VLines (để dùng VLines[1] và VLines[-2]).");
                return;
            }

            if (hlines.Count == 0 || polys.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "HLines hoặc Polys rỗng.");
                return;
            }

            // Unmatched extra HLines or Polys are ignored; only index-aligned pairs are processed.
            if (hlines.Count != polys.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,
                    $"Số HLines ({hlines.Count}) ≠ số Polys ({polys.Count}). " +
                    $"Chỉ xử lý {Math.Min(hlines.Count, polys.Count)} cặp đầu tiên.");
            }

            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-6;

            // Hai VLines biên
            Line leftLine = vlines[1];
            Line rightLine = vlines[vlines.Count - 2];

            // X trung bình của từng line
            double xLeft = 0.5 * (leftLine.From.X + leftLine.To.X);
            double xRight = 0.5 * (rightLine.From.X + rightLine.To.X);

            // khoảng X giữa 2 vline biên
            double minX_lines = Math.Min(xLeft, xRight);
            double maxX_lines = Math.Max(xLeft, xRight);

            // Chuyển các line biên thành Curve để tính intersection
            Curve leftCurve = leftLine.ToNurbsCurve();
            Curve rightCurve = rightLine.ToNurbsCurve();

            var allCutPoints = new List<Point3d>();
            var allOutCurves = new List<Curve>();
            int count = Math.Min(hlines.Count, polys.Count);

            for (int i = 0; i < count; i++)
            {
                Line H = hlines[i];
                Curve C = polys[i];      // Poly[i]
                if (C == null) continue;

                // Curve từ HLine[i]
                Curve hCurve = H.ToNurbsCurve();

                var cutPointsForThis = new List<Point3d>();

                // ===== 1) giao Poly[i] với HLine[i] nhưng chỉ lấy điểm nằm trong khoảng X của VLines =====
                var events1 = Intersection.CurveCurve(C, hCurve, tol, tol);
                // Points from the horizontal take precedence; the boundary fallback runs only if
                // none fall inside the X interval.
                bool usedFromHLineInterval = false;

                if (events1 != null)
                {
                    foreach (var ev in events1)
                    {
                        if (!ev.IsPoint) continue;

                        Point3d p = ev.PointA;
                        double x = p.X;

                        if (x < minX_lines - tol || x > maxX_lines + tol)
                            continue;

                        // Points go into both the global output and the per-curve list, each
                        // deduplicated within tolerance, so a shared point appears once in Points.
                        AddUnique(allCutPoints, p, tol);
                        AddUnique(cutPointsForThis, p, tol);
                        usedFromHLineInterval = true;
                    }
                }

                // ===== 2) Nếu KHÔNG có điểm nào trong khoảng → dùng giao với VLines biên =====
                if (!usedFromHLineInterval)
                {
                    // giao với leftCurve
                    var eventsLeft = Intersection.CurveCurve(C, leftCurve, tol, tol);
                    if (eventsLeft != null)
                    {
                        foreach (var ev in eventsLeft)
                        {
                            if (!ev.IsPoint) continue;
                            Point3d p = ev.PointA;
                            AddUnique(allCutPoints, p, tol);
                            AddUnique(cutPointsForThis, p, tol);
                        }
                    }

                    // giao với rightCurve
                    var eventsRight = Intersection.CurveCurve(C, rightCurve, tol, tol);
                    if (eventsRight != null)
                    {
                        foreach (var ev in eventsRight)
                        {
                            if (!ev.IsPoint) continue;
                            Point3d p = ev.PointA;
                            AddUnique(allCutPoints, p, tol);
                            AddUnique(cutPointsForThis, p, tol);
                        }
                    }
                }

                // ===== 3) Nếu có ít nhất 2 điểm giao để cắt Poly[i] =====
                if (cutPointsForThis.Count >= 2)
                {
                    // tham số
                    var tList = new List<double>();
                    foreach (var p in cutPointsForThis)
                    {
                        // Points are mapped back to curve parameters, so segments are ordered
                        // along the curve rather than by X.
                        if (C.ClosestPoint(p, out double t))
                            tList.Add(t);
                    }

                    if (tList.Count >= 2)
                    {
                        tList.Sort();

                        // A closed curve also keeps the wrap-around piece from the last to the
                        // first parameter, across the seam.
                        int segCount = C.IsClosed ? tList.Count : tList.Count - 1;
                        for (int j = 0; j < segCount; j++)
                        {
                            double t0 = tList[j];
                            double t1 = tList[(j + 1) % tList.Count];

                            // Compares a parameter gap to a length tolerance; near-coincident
                            // parameters are skipped to avoid degenerate trims.
                            if (Math.Abs(t1 - t0) < tol) continue;

                            double tm = 0.5 * (t0 + t1);
                            // The wrap-around piece's midpoint lies half a domain further, across the seam.
                            if (t1 < t0) { tm += 0.5 * C.Domain.Length; if (tm > C.Domain.T1) tm -= C.Domain.Length; }
                            // Only the midpoint is tested, so a segment that exits and re-enters
                            // the interval is kept or dropped as a whole.
                            Point3d mid = C.PointAt(tm);

                            // Điểm giữa đoạn của Poly[i] có nằm giữa xacb1 & xacb2
                            if (mid.X < minX_lines - tol || mid.X > maxX_lines + tol)
                                continue; // đây là đoạn nằm ngoài vùng → không giữ

                            // Nếu nằm giữa → lấy phần cong này
                            Curve sub = C.Trim(t0, t1);
                            if (sub != null && sub.GetLength() > tol)
                                allOutCurves.Add(sub);
                        }
                    }
                }
            }

            da.SetDataList(0, allCutPoints);
            da.SetDataList(1, allOutCurves);
        }

        /// <summary>
        /// Linear scan per insert, so building a list of n points costs O(n²) distance checks.
        /// </summary>
        private void AddUnique(List<Point3d> list, Point3d p, double tol)
        {
            foreach (var q in list)
            {
                if (p.DistanceTo(q) < tol) return;
            }
            list.Add(p);
        }
    }
}
