/*
 * Pairs neighbouring branches of a point tree by their position in the path list (0 with 1, 2 with
 * 3, and so on) and builds one four-point polyline per pair from the first and last point of each
 * branch. The vertex order is first-of-odd, first-of-even, last-of-even, last-of-odd. Pairs that
 * cannot be formed are skipped, so the flat output list can be shorter than the number of pairs,
 * and its indices do not track pair numbers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class PolyFrom4PtsBranches : LicensedGHComponent
    {
        public PolyFrom4PtsBranches()
            : base("Poly4Pts",
                   "Poly4Pts",
                   "Từ tree Points:\n" +
                   "- Branch chẵn: lấy A = pt[0], B = pt[-1]\n" +
                   "- Branch lẻ kế tiếp: lấy C = pt[0], D = pt[-1]\n" +
                   "Tạo polyline C-A-B-D cho từng cặp branch.",
                   "BelbeVan", "Curves")
        { }

        public override Guid ComponentGuid
            => new Guid("AA6E6B0B-6D0E-4F2F-9C4B-8E3D0C5F1234");

        protected override Bitmap Icon => Helpers.BitmapFromResource("polyline");

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddPointParameter("Points", "P",
                "Tree các điểm. Mỗi 2 branch (chẵn, lẻ) ghép thành 1 polyline.",
                GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddCurveParameter("Polylines", "PL",
                "Các polyline tạo từ 4 điểm A,B,C,D.",
                GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Point> tree;
            if (!DA.GetDataTree(0, out tree))
                return;

            var polylines = new List<Polyline>();

            // duyệt theo cặp branch: (chẵn, lẻ)
            for (int i = 0; i < tree.PathCount; i += 2)
            {
                GH_Path pEven = tree.Paths[i];
                // With an odd branch count the last branch has no partner, so it gets null here
                // and is skipped below.
                GH_Path pOdd = i + 1 < tree.PathCount ? tree.Paths[i + 1] : null;

                var bEven = tree.get_Branch(pEven) as IList<GH_Point>;
                var bOdd = pOdd != null ? tree.get_Branch(pOdd) as IList<GH_Point> : null;

                // A null or empty branch on either side drops the whole pair and adds no
                // placeholder.
                if (bEven == null || bOdd == null || bEven.Count == 0 || bOdd.Count == 0)
                    continue;

                // A, B từ branch chẵn
                Point3d A = bEven[0].Value;
                // A one-point branch gives A equal to B, which puts a duplicate vertex in the
                // polyline.
                Point3d B = bEven[bEven.Count - 1].Value;

                // C, D từ branch lẻ
                Point3d C = bOdd[0].Value;
                Point3d D = bOdd[bOdd.Count - 1].Value;

                // Example: even branch (0,0,0)…(10,0,0) and odd branch (0,5,0)…(10,5,0) give
                // (0,5,0)→(0,0,0)→(10,0,0)→(10,5,0), an open U shape.
                var pl = new Polyline();
                pl.Add(C);
                pl.Add(A);
                pl.Add(B);
                pl.Add(D);

                polylines.Add(pl);
            }

            DA.SetDataList(0, polylines);
        }
    }
}
