using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    /// <summary>
    /// Grasshopper component: tạo 2 cung tròn dạng chữ "~" nối giữa 2 đường thẳng A và B.
    /// - Arc 1: từ Start(A) tới điểm C, tiếp tuyến với A tại Start(A).
    /// - Arc 2: từ End(B) tới điểm C, tiếp tuyến với B tại End(B).
    /// - C: trung điểm của A–B, và cả 2 cung đều đi qua C.
    /// </summary>
    public class BiArcBetweenLines : LicensedGHComponent
    {
        public BiArcBetweenLines()
          : base("BiArcBetweenLines", "BiArcLn",
                 "Tạo 2 cung tròn dạng dấu \"~\" nối giữa 2 line.\n" +
                 "Cung 1: tiếp tuyến với Start của Line A, đi qua Start(Line A) và C.\n" +
                 "Cung 2: tiếp tuyến với End của Line B, đi qua End(Line B) và C.", "BelbeVan", "Curves")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddLineParameter("Line A", "A", "Danh sách đường thẳng A", GH_ParamAccess.list);
            pManager.AddLineParameter("Line B", "B", "Danh sách đường thẳng B", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddArcParameter("Arc 1", "A1", "Cung tròn nối từ Start(Line A) tới C", GH_ParamAccess.list);
            pManager.AddArcParameter("Arc 2", "A2", "Cung tròn nối từ End(Line B) tới C", GH_ParamAccess.list);
            pManager.AddPointParameter("Mid C", "C", "Trung điểm C (trung điểm của A–B)", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            var lineAList = new List<Line>();
            var lineBList = new List<Line>();

            if (!DA.GetDataList(0, lineAList)) return;
            if (!DA.GetDataList(1, lineBList)) return;

            if (lineAList.Count == 0 || lineBList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Danh sách Line A hoặc Line B đang rỗng.");
                return;
            }

            // Pairs are matched by index, and any extra lines in the longer list are ignored.
            int n = Math.Min(lineAList.Count, lineBList.Count);
            if (lineAList.Count != lineBList.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Số lượng A ({lineAList.Count}) và B ({lineBList.Count}) khác nhau. Chỉ xử lý {n} cặp đầu tiên.");
            }

            var arcs1 = new List<Arc>();
            var arcs2 = new List<Arc>();
            var midPoints = new List<Point3d>();

            for (int i = 0; i < n; i++)
            {
                var A = lineAList[i];
                var B = lineBList[i];

                // A failing pair is skipped without adding a placeholder, so output index i can
                // differ from input index i once any pair fails.
                if (!A.IsValid || !B.IsValid || A.Length < 1e-6 || B.Length < 1e-6)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Cặp {i}: Line quá ngắn hoặc không hợp lệ. Bỏ qua cặp này.");
                    continue;
                }

                // Trung điểm đỉnh của tam giác (theo yêu cầu: C_i = trung điểm A–B)
                var A_mid = A.PointAt(0.5);
                var B_mid = B.PointAt(0.5);
                // C is the average of both line midpoints, and both arcs must end there.
                var C = 0.5 * (A_mid + B_mid);

                // Arc 1 : từ Start(A) → C, tiếp tuyến tại Start(A)
                var P0_1 = A.From;
                var T0_1 = A.Direction; // tiếp tuyến tại điểm đầu A (Start → End)

                // Both arcs must succeed before either is added. That keeps arcs1, arcs2 and
                // midPoints the same length and aligned with each other.
                if (!TryCreateTangentArc(P0_1, T0_1, C, out var arc1))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Cặp {i}: Không dựng được cung 1 (Start line A → C). Bỏ qua cặp này.");
                    continue;
                }

                // Arc 2 : từ End(B) → C, tiếp tuyến tại End(B)
                var P0_2 = B.To;
                // Arc 2 leaves End(B) heading back toward B's start, so the two arcs bend in
                // opposite senses and form the S shape.
                var T0_2 = -B.Direction; // End → Start
                if (!TryCreateTangentArc(P0_2, T0_2, C, out var arc2))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Cặp {i}: Không dựng được cung 2 (End line B → C). Bỏ qua cặp này.");
                    continue;
                }

                arcs1.Add(arc1);
                arcs2.Add(arc2);
                midPoints.Add(C);
            }

            DA.SetDataList(0, arcs1);
            DA.SetDataList(1, arcs2);
            DA.SetDataList(2, midPoints);
        }

        /// <summary>
        /// Tạo cung tròn từ điểm p0 với tiếp tuyến tangent, đi qua điểm pointThrough.
        /// Thuật toán:
        ///  - Tạo mặt phẳng chứa p0, tangent và pointThrough.
        ///  - Trong mặt phẳng đó, tìm tâm circle nằm trên đường normal của tangent tại p0,
        ///    và cũng cách pointThrough một khoảng radius.
        ///  - Dựng Circle → lấy Arc đi từ p0 tới pointThrough theo hướng tangent.
        /// </summary>
        private bool TryCreateTangentArc(Point3d p0, Vector3d tangent, Point3d pointThrough, out Arc arc)
        {
            arc = Arc.Unset;

            var t = tangent;
            if (!t.Unitize() || t.IsTiny())
                return false;

            var v = pointThrough - p0;
            if (v.IsTiny()) // điểm trùng p0
                return false;

            // normal chung chứa cả p0, t, v
            var n = Vector3d.CrossProduct(t, v);
            // A zero cross product means C lies on the tangent line, and no finite tangent circle
            // passes through it.
            if (n.IsTiny())
                return false; // p0, t, pointThrough thẳng hàng

            n.Unitize();

            // normal của tiếp tuyến: pointThrough phải nằm theo hướng normal của tangent
            // w lies in the plane of t and v and is perpendicular to t, so the center must sit on
            // the line p0 + s*w.
            var w = Vector3d.CrossProduct(n, t);
            if (!w.Unitize() || w.IsTiny())
                return false;

            double vx = v * t;   // thành phần theo tangent
            double vy = v * w;   // thành phần theo normal

            if (Math.Abs(vy) < 1e-9)
                return false; // degenerate: không thể chơi tiếp tuyến ở p0

            // Tâm nằm trên đường: center = p0 + s * w, với s = (vx^2 + vy^2) / (2 * vy)
            double s = (vx * vx + vy * vy) / (2.0 * vy);

            var center = p0 + w * s;
            double radius = Math.Abs(s);

            if (radius < 1e-9)
                return false; // coi như degenerate

            var plane = new Plane(center, t, w); // mặt phẳng arc: trục X = t, trục Y = normal
            var circle = new Circle(plane, radius);

            // Xác định góc bắt đầu / kết thúc (so với tâm)
            var r0 = p0 - center;
            var r1 = pointThrough - center;
            // Angles are measured in the plane whose X axis is t, so the arc starts at angle a0 at
            // p0.
            double a0 = Math.Atan2(r0 * w, r0 * t); // so với trục X (tangent)
            double sweep = Math.Atan2(r1 * w, r1 * t) - a0;

            // Chuẩn hoá đưa sweep về [0, 2pi): the arc always leaves p0 along the tangent
            if (sweep < 0)
                sweep += 2.0 * Math.PI;

            var interval = new Interval(a0, a0 + sweep);
            arc = new Arc(circle, interval);

            return arc.IsValid;
        }

        protected override Bitmap Icon => Helpers.BitmapFromResource("BiArc");
        public override Guid ComponentGuid => new Guid("C7247B33-48FC-4B52-BCA3-5DBBF5BB5851");
    }
}
