/*
 * Takes the first and last point of every odd-positioned branch of a point tree and matches them
 * by order with a list of lines. For each match it builds two pairs of parallel lines along that
 * line's unit direction. Set 1 pairs a line from the first point with a line from the line's
 * start, running the opposite way. Set 2 mirrors this with the last point and the line's end. Span
 * lengths come only from the X difference between the points. The four outputs are filled in step,
 * so they stay index-aligned with each other. They can drift from the input lines when a line is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class RectParallelEdges : LicensedGHComponent
    {
        public RectParallelEdges()
            : base("RectParallelEdges",
                   "Rect2Ln",
                   "Từ tree điểm và list line:\n" +
                   "- Với mỗi nhánh LẺ: dùng point đầu tiên (P0) và point CUỐI CÙNG (Px).\n" +
                   "- Lấy Start của line tương ứng trong list.\n" +
                   "Hai điểm này là 2 góc tương ứng của các hình chữ nhật.\n" +
                   "Kết quả: 2 bộ line song song (trên/dưới) như 2 cặp cạnh hình chữ nhật.",
                   "BelbeVan", "Curves")
        { }

        public override Guid ComponentGuid
            => new Guid("F6D3C2C5-0C1C-4A4B-9DB7-4C5C3A5D8A77");

        protected override Bitmap Icon => Helpers.BitmapFromResource("Lineparallel");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddPointParameter("Points", "P",
                "Danh sách điểm dạng Tree. Mỗi nhánh lẻ: dùng point đầu tiên và point cuối cùng.",
                GH_ParamAccess.tree);

            p.AddLineParameter("Lines", "L",
                "Danh sách line tương ứng với từng nhánh point (chỉ dùng cho nhánh lẻ).",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddLineParameter("Bottom Lines", "Btm",
                "Các cạnh dưới của hình chữ nhật (bộ 1, theo point đầu tiên mỗi nhánh lẻ).",
                GH_ParamAccess.list);
            p.AddLineParameter("Top Lines", "Top",
                "Các cạnh trên của hình chữ nhật (bộ 1, đi qua point đầu tiên mỗi nhánh lẻ).",
                GH_ParamAccess.list);

            p.AddLineParameter("Bottom Lines (Last)", "BtmL",
                "Các cạnh dưới của hình chữ nhật (bộ 2, theo point cuối mỗi nhánh lẻ).",
                GH_ParamAccess.list);
            p.AddLineParameter("Top Lines (Last)", "TopL",
                "Các cạnh trên của hình chữ nhật (bộ 2, đi qua point cuối mỗi nhánh lẻ).",
                GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Point> pTree;
            if (!DA.GetDataTree(0, out pTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Không lấy được tree Points.");
                return;
            }

            var lines = new List<Line>();
            if (!DA.GetDataList(1, lines))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Không lấy được danh sách Lines.");
                return;
            }

            // An empty tree or line list only gives a warning and leaves all four outputs unset.
            if (pTree.PathCount == 0 || lines.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Tree Points hoặc Lines đang rỗng.");
                return;
            }

            var startBottomLines = new List<Line>();
            var startTopLines = new List<Line>();
            var endBottomLines = new List<Line>();
            var endTopLines = new List<Line>();

            var paths = pTree.Paths;   // read-only
            var firstPoints = new List<Point3d>();
            var lastPoints = new List<Point3d>();

            // Chỉ lấy các nhánh lẻ (1,3,5,7,...)
            for (int bi = 0; bi < paths.Count; bi++)
            {
                // bi is the position in the path list, not the path's own number, so positions 1,
                // 3, 5… are used whatever the paths are called.
                if (bi % 2 == 0) continue; // bỏ nhánh chẵn

                GH_Path path = paths[bi];
                // The items are cast one by one, so a branch whose first or last item is not a
                // GH_Point is dropped entirely.
                var branch = pTree.get_Branch(path) as System.Collections.IList;
                if (branch == null || branch.Count == 0) continue;

                var ghFirst = branch[0] as GH_Point;
                var ghLast = branch[branch.Count - 1] as GH_Point;
                if (ghFirst == null || ghLast == null) continue;

                firstPoints.Add(ghFirst.Value);
                lastPoints.Add(ghLast.Value);
            }

            // Example: 6 branches give 3 odd ones; with 5 lines only 3 iterations run and the last
            // 2 lines are ignored. With 2 lines, only 2 iterations run.
            int count = Math.Min(Math.Min(firstPoints.Count, lastPoints.Count), lines.Count);

            // Dùng chung hướng của line cho cả 2 cặp
            for (int i = 0; i < count; i++)
            {
                Point3d pStart = firstPoints[i];
                Point3d pEnd = lastPoints[i];
                Line ln = lines[i];
                // An invalid or zero-length line is skipped, but i still advances, so later
                // outputs no longer line up with input line indices.
                if (!ln.IsValid) continue;

                Point3d A = ln.From;
                Point3d B = ln.To;

                Vector3d dir = ln.Direction;
                if (!dir.Unitize()) continue;

                // === Bộ 1: theo pStart (dùng để "nhân" + "trừ") ===
                {
                    // Only the X difference is used, not 3D distance. Example: A.X = 10 and
                    // pStart.X = 4 give a span of 6. Equal X values fall back to the full line
                    // length.
                    double baseSpan1 = Math.Abs(A.X - pStart.X);
                    if (baseSpan1 <= RhinoMath.ZeroTolerance)
                        baseSpan1 = ln.Length;

                    // The two lines are parallel but opposite: from pStart forward along dir, and
                    // from A backward against it.
                    Line lineAtP1 = new Line(pStart, pStart + dir * baseSpan1);
                    Line lineAtA = new Line(A, A - dir * baseSpan1);

                    startBottomLines.Add(lineAtP1); // pStart ở dưới
                    startTopLines.Add(lineAtA); // A ở trên
                }

                // === Bộ 2: theo pEnd (dùng để "nhân" + "trừ") ===
                {
                    // Mirrors set 1 using the line end B and the last point: pEnd's line runs
                    // backward and B's line runs forward.
                    double baseSpan2 = Math.Abs(B.X - pEnd.X);
                    if (baseSpan2 <= RhinoMath.ZeroTolerance)
                        baseSpan2 = ln.Length;

                    Line lineAtP2 = new Line(pEnd, pEnd - dir * baseSpan2);
                    Line lineAtB = new Line(B, B + dir * baseSpan2);

                    endBottomLines.Add(lineAtP2); // pEnd ở dưới
                    endTopLines.Add(lineAtB); // B ở trên
                }
            }

            DA.SetDataList(0, startBottomLines);
            DA.SetDataList(1, startTopLines);
            DA.SetDataList(2, endBottomLines);
            DA.SetDataList(3, endTopLines);
        }
    }
}
