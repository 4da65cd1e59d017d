/*
 * Splits each input horizontal line at the points where its segment crosses two boundary segments,
 * A and B, and keeps only the pieces outside the span between those crossings. For each
 * horizontal, intersection parameters along the line are collected, and a line that crosses fewer
 * than both boundaries passes through whole. Otherwise the two parameters are sorted and clamped,
 * the crossing points go to Cut Points, and the start-side and end-side remainders go to Result.
 * Both outputs are filled in input order, with a left piece before a right piece.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino;
using System.Drawing;
using Rhino.DocObjects;

namespace BelbeVan.GH
{
    public class CutHorizontalsOutsideLines : Helps.LicensedGHComponent
    {
        public CutHorizontalsOutsideLines()
          : base(
                "CutHorizontalsOutsideLines",
                "HOutCut",
                "Cắt các line ngang (Horizontals) bằng 2 line biên và chỉ giữ phần NẰM NGOÀI khoảng giữa 2 line.\n" +
                "Đồng thời xuất ra các điểm được dùng để cắt.",
                "BelbeVan", "Curves")
        { }

        public override Guid ComponentGuid =>
            new Guid("A63F1D5A-3C4B-4C5F-9F77-73C2B6C1A123");

        protected override System.Drawing.Bitmap Icon =>
            Helps.Helpers.BitmapFromResource("CutLineWithVehLine");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddLineParameter(
                "Horizontals", "H",
                "Các line ngang cần cắt.",
                GH_ParamAccess.list);

            p.AddLineParameter(
                "Line A", "A",
                "Line biên thứ nhất.",
                GH_ParamAccess.item);

            p.AddLineParameter(
                "Line B", "B",
                "Line biên thứ hai.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddLineParameter(
                "Result", "R",
                "Các đoạn line nằm NGOÀI khoảng giữa hai line biên.",
                GH_ParamAccess.list);
            p.AddPointParameter(
                "Cut Points", "P",
                "Các điểm được dùng để cắt các line ngang.",
                GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            var horizontals = new List<Line>();
            Line lineA = Line.Unset;
            Line lineB = Line.Unset;

            if (!da.GetDataList(0, horizontals)) return;
            if (!da.GetData(1, ref lineA)) return;
            if (!da.GetData(2, ref lineB)) return;

            // The model absolute tolerance is used when a Rhino document is open, otherwise 1e-6;
            // every length and distance test below uses it.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-6;

            var outLines = new List<Line>();
            var cutPoints = new List<Point3d>();

            foreach (Line h in horizontals)
            {
                // Dropping lines shorter than tol also keeps the division by h.Length below away
                // from zero.
                if (!h.IsValid || h.Length < tol)
                    continue;

                // Tìm điểm giao với hai line biên
                var stops = new List<double>();
                // The line parameters are normalized, so the model tolerance is divided by each
                // line's length before it is compared with them.
                double hTol = tol / h.Length, aTol = tol / lineA.Length, bTol = tol / lineB.Length;

                // With finite set to false the lines are treated as infinite, so aH and aA may
                // fall outside 0..1; the check beneath restricts the hit to both segments.
                // Parallel lines give no hit, so that boundary adds no stop.
                if (Intersection.LineLine(h, lineA, out double aH, out double aA, tol, false))
                {
                    if (aH >= -hTol && aH <= 1.0 + hTol && aA >= -aTol && aA <= 1.0 + aTol)
                        stops.Add(aH);
                }

                if (Intersection.LineLine(h, lineB, out double bH, out double bB, tol, false))
                {
                    if (bH >= -hTol && bH <= 1.0 + hTol && bB >= -bTol && bB <= 1.0 + bTol)
                        stops.Add(bH);
                }

                // Không có 2 điểm cắt → giữ nguyên
                if (stops.Count < 2)
                {
                    // stops holds at most two values, one per boundary, so this branch covers a
                    // line that misses A, B or both, for example one that ends before reaching B.
                    outLines.Add(h);
                    continue;
                }

                stops.Sort();
                // The tolerance band lets a parameter fall just outside the segment, e.g. 1.00002,
                // which clamps to 1. Example: h from (0,0,0) to (10,0,0), with A at x=7 and B at
                // x=3, gives stops 0.7 and 0.3, sorted to t1=0.3 and t2=0.7.
                double t1 = Math.Max(0.0, Math.Min(1.0, stops[0]));
                double t2 = Math.Max(0.0, Math.Min(1.0, stops[1]));
                if (t1 > t2)
                {
                    var tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }

                Point3d p1 = h.PointAt(t1);
                Point3d p2 = h.PointAt(t2);

                // Ghi lại các điểm dùng để cắt
                cutPoints.Add(p1);
                // Both points are recorded even when an outer piece turns out too short to be
                // output.
                cutPoints.Add(p2);

                // Phần ngoài trái
                if (t1 > hTol)
                {
                    Point3d from = h.From;
                    if (from.DistanceTo(p1) > tol)
                        outLines.Add(new Line(from, p1));
                }

                // Phần ngoài phải
                if (t2 < 1.0 - hTol)
                {
                    Point3d to = h.To;
                    if (p2.DistanceTo(to) > tol)
                        outLines.Add(new Line(p2, to));
                }
            }

            da.SetDataList(0, outLines);
            da.SetDataList(1, cutPoints);
        }
    }
}
