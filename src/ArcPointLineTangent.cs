using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    /// <summary>
    /// Component dựng cung tròn theo phương pháp Point–Line tangent:
    /// - Input: P (điểm A), L (line tham chiếu).
    /// - Lấy endpoint của L gần A hơn làm P (start).
    /// - Dựng cung tròn qua A, P, tiếp tuyến với L tại P.
    /// - Nếu A nằm trên đường thẳng chứa L → trả về Line.
    /// - Output: R = Arc hoặc Line.
    /// </summary>
    public class ArcPointLineTangent : LicensedGHComponent
    {
        public ArcPointLineTangent()
          : base("ArcPointLineTangent", "ArcPL",
                 "Tạo cung tròn qua A,B và tiếp tuyến với line tại B.\nNếu A nằm trên line → trả về Line qua A,B kéo dài.",
                 "BelbeVan", "Curves")
        { }

        // Component ID
        public override Guid ComponentGuid => new Guid("A2E3F4B1-9C23-4E5A-8F10-1C2D3E4F5678");

        protected override Bitmap Icon => Helpers.BitmapFromResource("arcPLTang");

        #region Inputs/Outputs

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddPointParameter("Points", "P", "Các điểm A", GH_ParamAccess.list);
            p.AddLineParameter("Lines", "L", "Các line tương ứng", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddCurveParameter("Results", "R", "Arc nếu tạo được, còn không thì trả về Line.", GH_ParamAccess.list);
        }

        #endregion

        #region Solver

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            var pts = new List<Point3d>();
            var lines = new List<Line>();

            if (!da.GetDataList(0, pts)) return;
            if (!da.GetDataList(1, lines)) return;

            int count = Math.Min(pts.Count, lines.Count);
            var results = new List<Curve>();

            for (int i = 0; i < count; i++)
            {
                Curve outCurve = null;

                var A = pts[i];
                var L = lines[i];

                // Every skipped pair still adds a null, so output index i always matches input
                // index i.
                if (!L.IsValid || L.Length <= 1e-6)
                {
                    results.Add(null);
                    continue;
                }

                // endpoints của line
                var ep0 = L.From;
                var ep1 = L.To;

                // chọn điểm gần A hơn → gọi là P
                var P = (A.DistanceTo(ep0) <= A.DistanceTo(ep1)) ? ep0 : ep1;

                // hướng của line
                var lineDir = L.Direction;
                if (!lineDir.Unitize()) { results.Add(null); continue; }

                // vector từ P tới A
                var PA = A - P;

                // tách PA thành thành phần dọc line và thành phần vuông góc
                double along = PA * lineDir;
                // PA is split along the line direction. h is A's distance from the infinite line
                // through L, not from the segment.
                Vector3d perp = PA - along * lineDir;
                double h = perp.Length;

                // When A is collinear with L, no finite circle is tangent at P, so the straight
                // segment A to P is returned.
                if (h < 1e-6) // A nằm trên đường thẳng chứa line → trả về Line
                {
                    outCurve = new Line(A, P).ToNurbsCurve();
                    results.Add(outCurve);
                    continue;
                }

                perp.Unitize();
                // X points along the line toward A's side, so the arc leaves P heading toward A.
                var xAxis = along < 0 ? -lineDir : lineDir;
                var yAxis = perp;

                // tâm nằm trên pháp tuyến tại P: |center - P| = |center - A|
                // => radius = (along^2 + h^2) / (2h)
                double radius = (along * along + h * h) / (2.0 * h);
                if (radius < 1e-6 || double.IsNaN(radius) || double.IsInfinity(radius)) { results.Add(null); continue; }

                // The center is always on A's side of the line, because perp points toward A.
                var center = P + yAxis * radius;

                // xây mặt phẳng arc
                var plane = new Plane(center, xAxis, yAxis);
                if (!plane.IsValid) { results.Add(null); continue; }

                // tạo circle
                var circle = new Circle(plane, radius);
                if (!circle.IsValid) { results.Add(null); continue; }

                // xác định góc bắt đầu/kết thúc
                if (!circle.ClosestParameter(P, out double p0) ||
                    !circle.ClosestParameter(A, out double p1) ||
                    Math.Abs(p1 - p0) < 1e-6)
                {
                    results.Add(null);
                    continue;
                }

                // The arc runs counter-clockwise from P's parameter (3π/2) to A's; an A angle below
                // P's is taken one turn on. A zero-length interval was rejected above.
                if (p1 < p0) p1 += 2.0 * Math.PI;
                var arc = new Arc(circle, new Interval(p0, p1));
                if (!arc.IsValid) { results.Add(null); continue; }

                outCurve = arc.ToNurbsCurve();
                results.Add(outCurve);
            }

            da.SetDataList(0, results);
        }

        #endregion
    }

}
