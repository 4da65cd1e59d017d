/*
 * For each input line, finds the input points lying within tolerance of the segment and uses their
 * parameters to cut the line into consecutive pieces, then outputs only the longest piece. Invalid
 * lines and lines with no point on them pass through unchanged, so the output has one line per
 * input line. Parameters closer than 1e-6 are merged before the pieces are measured.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class SplitLinesKeepLonger : LicensedGHComponent
    {
        public SplitLinesKeepLonger()
          : base("SplitLinesKeepLonger", "SplitLn",
                  "Cắt các line bởi điểm và chỉ giữ đoạn line dài nhất.\n" +
                  "Mỗi line được cắt bởi các Points nằm trên nó (trong Tolerance).",
                  "BelbeVan", "Curves")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("8F1C6B6C-89B9-4F5F-A9B5-4B7E4A6E1234"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Helpers.BitmapFromResource("SplitCurve"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddLineParameter("Lines", "L", "Các đường thẳng cần cắt.", GH_ParamAccess.list);
            p.AddPointParameter("Points", "P", "Các điểm dùng để cắt line. Chỉ những điểm nằm trên line (trong Tolerance) mới được dùng.", GH_ParamAccess.list);
            p.AddNumberParameter("Tolerance", "Tol", "Khoảng cách tối đa để coi điểm nằm trên line.", GH_ParamAccess.item, 0.01);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddLineParameter("Longer Segments", "Lout", "Đoạn line dài nhất sau khi cắt bởi các điểm.", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            List<Line> lines = new List<Line>();
            List<Point3d> pts = new List<Point3d>();
            double tol = 0.01;

            if (!da.GetDataList(0, lines)) return;
            if (!da.GetDataList(1, pts)) return;
            // Unlike the first two reads, the result of this one is ignored.
            da.GetData(2, ref tol);

            List<Line> outputs = new List<Line>();

            foreach (Line ln in lines)
            {
                if (!ln.IsValid)
                {
                    outputs.Add(ln);
                    continue;
                }

                // 1) Lấy các điểm nằm trên line (trong tolerance)
                List<double> ts = new List<double>();
                foreach (Point3d p in pts)
                {
                    // The parameter is taken on the infinite line, and values outside 0 to 1 mean
                    // the closest point lies beyond an endpoint, so those points are skipped. For
                    // a line from (0,0,0) to (10,0,0), point (5,0.005,0) gives t 0.5 at distance
                    // 0.005, which is kept with Tol 0.01.
                    double t = ln.ClosestParameter(p);
                    if (t < 0.0 || t > 1.0) continue; // chỉ tính nằm trên đoạn
                    Point3d onLine = ln.PointAt(t);
                    if (onLine.DistanceTo(p) <= tol)
                        ts.Add(t);
                }

                // Nếu không có điểm nào nằm trên line → giữ nguyên line này
                if (ts.Count == 0)
                {
                    outputs.Add(ln);
                    continue;
                }

                // 2) Sắp xếp t
                ts.Sort();

                // 3) Loại bỏ các t quá gần nhau
                List<double> filtered = new List<double>();
                double? last = null;
                double minParamSpacing = 1e-6;

                foreach (double t in ts)
                {
                    // Because ts is sorted, comparing each value only with the last kept one is
                    // enough; 0.3, 0.3000005 and 0.7 become 0.3 and 0.7.
                    if (last == null || Math.Abs(t - last.Value) > minParamSpacing)
                    {
                        filtered.Add(t);
                        last = t;
                    }
                }

                // 4) Chuỗi t đầy đủ: [0, t1, t2, ..., 1]
                List<double> sequence = new List<double>();
                sequence.Add(0.0);
                sequence.AddRange(filtered);
                // Adding 0 and 1 makes the first and last pieces count; a point at t 0 creates an
                // empty first interval, which the spacing check skips.
                sequence.Add(1.0);

                // 5) Tìm đoạn dài nhất giữa các cặp t liên tiếp
                double bestLen = -1.0;
                // The whole line remains the result only if every interval is skipped.
                Line bestLine = ln;

                for (int i = 0; i < sequence.Count - 1; i++)
                {
                    double t0 = sequence[i];
                    double t1 = sequence[i + 1];

                    if (t1 <= t0 + minParamSpacing)
                        continue; // đoạn quá ngắn, bỏ

                    Point3d p0 = ln.PointAt(t0);
                    Point3d p1 = ln.PointAt(t1);
                    double len = p0.DistanceTo(p1);

                    // The strict comparison means that on a tie the piece nearer the start wins.
                    // For a line of length 10 with cuts at 0.3 and 0.7, the pieces are 3, 4 and 3,
                    // so the middle piece is output.
                    if (len > bestLen)
                    {
                        bestLen = len;
                        bestLine = new Line(p0, p1);
                    }
                }

                outputs.Add(bestLine);
            }

            da.SetDataList(0, outputs);
        }
    }
}
