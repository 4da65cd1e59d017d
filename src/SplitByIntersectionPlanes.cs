/*
 * Intersects each pair of input breps, turns each intersection curve into a plane through its
 * start point, end point and midpoint, and records that plane for both breps of the pair. Each
 * brep is then split by a large square on each of its planes in turn, with the pieces from one cut
 * fed into the next. Only pieces whose area reaches MinArea are output. Breps with no planes skip
 * splitting and face only the area test, and null entries are skipped at every stage.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class SplitByIntersectionPlanes : LicensedGHComponent
    {
        public SplitByIntersectionPlanes()
          : base("SplitByIntersectionPlanes", "SFxPlane",
                 "Tìm curve giao giữa các surface, tạo mặt phẳng qua Start-End-Mid của curve đó, rồi dùng các plane này để cắt surface và lọc mảnh nhỏ.",
                 "BelbeVan", "Surfaces")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("5A0E0B7D-2AD3-4F5B-8F31-2C0F98A4C321"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddBrepParameter("Surfaces", "S",
                "Danh sách Surface/Brep cần xử lý.",
                GH_ParamAccess.list);

            p.AddNumberParameter("MinArea", "Amin",
                "Diện tích nhỏ nhất được giữ lại.",
                GH_ParamAccess.item, 1.0);

            p.AddNumberParameter("Tolerance", "Tol",
                "Sai số hình học.",
                GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddBrepParameter("Result", "S",
                "Các mảnh Brep sau khi cắt bằng plane và lọc diện tích.",
                GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            List<Brep> srfs = new List<Brep>();
            double minArea = 0.0;
            double tol = 0.01;

            // If any input read fails, the solve ends without setting Result.
            if (!da.GetDataList(0, srfs)) return;
            if (!da.GetData(1, ref minArea)) return;
            if (!da.GetData(2, ref tol)) return;

            int n = srfs.Count;
            if (n == 0) return;

            // 1) Tạo list plane cắt cho từng surface
            List<List<Plane>> cutPlanes = new List<List<Plane>>();
            // One plane list per input index keeps cutPlanes[i] aligned with srfs[i], even when
            // srfs[i] is null.
            for (int i = 0; i < n; i++)
                cutPlanes.Add(new List<Plane>());

            // 2) Tính các curve giao giữa các cặp surface
            for (int i = 0; i < n; i++)
            {
                Brep A = srfs[i];
                if (A == null) continue;

                // j starts at i + 1, so each unordered pair is intersected once, and the plane is
                // then stored for both breps.
                for (int j = i + 1; j < n; j++)
                {
                    Brep B = srfs[j];
                    if (B == null) continue;

                    // Only the intersection curves are used and the point output is discarded, so
                    // breps that touch only at points give no planes.
                    if (!Intersection.BrepBrep(A, B, tol, out Curve[] xCrvs, out _))
                        continue;

                    if (xCrvs == null || xCrvs.Length == 0)
                        continue;

                    foreach (Curve crv in xCrvs)
                    {
                        if (crv == null) continue;
                        // Curves shorter than five times the tolerance are ignored; with Tol 0.01,
                        // anything under 0.05 long yields no plane.
                        if (crv.GetLength() < tol * 5)
                            continue;

                        // Start–End–Mid của curve giao
                        Point3d p0 = crv.PointAtStart;
                        Point3d p1 = crv.PointAtEnd;
                        Point3d pm = crv.PointAtNormalizedLength(0.5);

                        Plane cutPl = new Plane(p0, p1, pm);
                        // A plane that the three points fail to define validly is dropped.
                        if (!cutPl.IsValid) continue;

                        // Cả surface i và j có thể dùng plane này để cắt
                        cutPlanes[i].Add(cutPl);
                        // A brep meeting several others collects one plane per intersection curve,
                        // and nothing removes repeated planes.
                        cutPlanes[j].Add(cutPl);
                    }
                }
            }

            // 3) Với mỗi surface: dùng plane cắt + lọc AreaMin
            var result = new List<Brep>();

            for (int i = 0; i < n; i++)
            {
                Brep src = srfs[i];
                if (src == null) continue;

                var planes = cutPlanes[i];
                if (planes.Count == 0)
                {
                    // Không cắt → chỉ lọc theo diện tích
                    if (AreaOK(src, minArea))
                        result.Add(src);
                    continue;
                }

                // Bắt đầu với 1 mảnh
                var current = new List<Brep> { src };

                // Cắt surface bằng các plane (dùng infinite plane hợp lệ)
                foreach (Plane pl in planes)
                {
                    // Every plane splits every current piece, so the piece count can grow with
                    // each plane.
                    var next = new List<Brep>();

                    foreach (Brep piece in current)
                    {
                        if (piece == null) continue;

                        // Infinite cutting plane theo đúng plane curve giao
                        PlaneSurface ps = new PlaneSurface(
                            pl,
                            new Interval(-9999, 9999),
                            new Interval(-9999, 9999)
                        );

                        // The cutter is a square of side 19998 centred on the plane origin (the
                        // curve's start point), so geometry outside that square is not cut.
                        Brep cutter = ps.ToBrep();

                        Brep[] splits = piece.Split(cutter, tol);

                        if (splits == null || splits.Length == 0)
                        {
                            // When the split returns nothing, the piece is carried forward
                            // unchanged, so a plane that misses a piece does not drop it.
                            next.Add(piece);
                        }
                        else
                        {
                            next.AddRange(splits);
                        }
                    }

                    current = next;
                }

                // 4) Sau khi cắt xong tất cả plane → lọc theo diện tích
                foreach (Brep part in current)
                {
                    if (AreaOK(part, minArea))
                        result.Add(part);
                }
            }

            // Result lists the kept breps and pieces grouped by input index, in input order.
            da.SetDataList(0, result);
        }

        // Hàm lọc theo diện tích
        private bool AreaOK(Brep b, double minArea)
        {
            // A null result means no area could be computed and the brep is rejected; otherwise
            // the test is inclusive, so with MinArea 1.0 an area of exactly 1.0 is kept.
            AreaMassProperties amp = AreaMassProperties.Compute(b);
            if (amp == null) return false;
            return amp.Area >= minArea;
        }
    }
}
