/*
 * Builds a planar construction grid in the XY plane, hanging down from Y=0, as a Grasshopper
 * component. SolveLicensedInstance turns cumulative offsets into vertical lines mirrored about X=0
 * and turns heights into horizontal rows. It then intersects every row with every vertical and
 * keeps the points of each row in a private Row record. The rows, minus the lowest, feed the
 * horizontal output and two point trees: the unshifted points place the dimension dots, and the
 * shifted points form the output tree and the KRT lines. Offset copies of the second vertical from
 * each end are built last, and the six outputs are set in registration order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class XGridColumns : LicensedGHComponent
    {
        /// <summary>
        /// Registers the component with nickname XGrid, category BelbeVan and subcategory Curves,
        /// and a Vietnamese description of the grid rules.
        /// </summary>
        public XGridColumns()
          : base("XGridColumns", "XGrid",
                 "Tạo lưới gồm cột đứng theo trục Y (tâm tại X=0, Z=0) và cột ngang theo cao độ tuyệt đối.\n" +
                 "Offsets = các khoảng cách giữa các cột đứng liên tiếp (đối xứng qua cột tâm).\n" +
                 "Toàn bộ lưới phát triển theo hướng -Y: đỉnh tại Y=0, kéo xuống dưới.\n" +
                 "Heights = CÁC CAO ĐỘ tuyệt đối (khoảng cách từ Y=0 kéo xuống từng hàng), danh sách từ trên xuống dưới, CHƯA trừ JH.\n" +
                 "Sinh thêm 1 bộ cột ngang dịch xuống Shift (theo -Y) và xuất danh sách đứng, ngang, giao điểm.\n" +
                 "Các điểm giao trên 2 cột đứng ngoài cùng được dịch về tâm một đoạn ShiftV.\n" +
                 "Thêm bộ line KRT: dùng các HÀNG CHẴN (0,2,4,...), mỗi hàng tạo 1 line theo RowShifts; tất cả sort theo Y giảm dần.",
                 "BelbeVan", "Curves")
        {
        }

        /// <summary>
        /// Input indices 0 to 5 follow this registration order and must match the DA.GetData
        /// indices in SolveLicensedInstance. JH defaults to 50, JV and OffsetLines default to 0,
        /// and Offsets, Heights and LightH are lists.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddNumberParameter("Offsets", "d",
                "Các khoảng cách a,b,c,... giữa các cột đứng liên tiếp (đối xứng qua cột tâm X=0).",
                GH_ParamAccess.list);
            p.AddNumberParameter("Heights", "h",
                "Danh sách CAO ĐỘ tuyệt đối từng hàng (khoảng cách từ Y=0 kéo xuống), dương, sắp xếp từ trên xuống dưới.\n" +
                "Ví dụ: h = 3000, 6200, 9000 → 3 cột ngang tại Y = -3000; -6200; -9000.\n" +
                "Các giá trị này CHƯA tính JH (JH chỉ dùng để dịch bộ ngang thứ 2).",
                GH_ParamAccess.list);
            p.AddNumberParameter("JH", "JH",
                "Khoảng dịch xuống (theo -Y) của bộ cột ngang thứ 2.",
                GH_ParamAccess.item, 50.0);
            p.AddNumberParameter("JV", "JV",
                "Khoảng dịch theo trục X của các điểm giao trên 2 cột đứng ngoài cùng, hướng về tâm (X=0).",
                GH_ParamAccess.item, 0.0);
            // The k-th LightH value pairs with intersection branch 2k, so it needs only as many
            // entries as there are even rows; any values beyond that are ignored.
            p.AddNumberParameter("LightH", "Rs",
                "Danh sách khoảng dịch cho các hàng chẵn (0,2,4,...) của KRT theo -Y.\n" +
                "Rs[0] → hàng 0, Rs[1] → hàng 2, Rs[2] → hàng 4, ...",
                GH_ParamAccess.list);
            p.AddNumberParameter("OffsetLines", "dL",
                "Khoảng offset các line phụ từ 2 cột đứng (thứ 2 và kế cuối) về phía tâm X=0.",
                GH_ParamAccess.item, 0.0);
        }

        /// <summary>
        /// Outputs 0 to 5 are filled by the DA.Set calls at the end of the solve in this same
        /// order; Intersections is a tree with one branch per kept row.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddCurveParameter("Verticals", "V",
                "Danh sách cột đứng (cột tâm X=0 và các cột đối xứng, đứng theo trục Y, kéo xuống -Y).");
            p.AddCurveParameter("Horizontals", "H",
                "Danh sách cột ngang (bộ trên + bộ dịch xuống), đã loại bỏ đường ngang trên cùng (bộ 1) và đường cuối cùng (bộ 2), sắp xếp theo Y giảm dần.");
            p.AddPointParameter("Intersections", "P",
                "DataTree điểm giao giữa cột đứng và ngang.\n" +
                "Branch {j} = các điểm trên đường ngang thứ j (từ trái sang phải, từ trên xuống dưới theo -Y).\n" +
                "Các điểm giao trên 2 cột đứng ngoài cùng được dịch về tâm một đoạn ShiftV.\n" +
                "Không bao gồm các điểm giao của 2 đường ngang đã bỏ.");
            p.AddGeometryParameter("Dims", "D",
                "Các TextDot thể hiện khoảng cách giữa các điểm giao trên hàng trên cùng và cột ngoài cùng bên trái,\n" +
                "và khoảng dịch LightH (RowShifts) của các line KRT.");
            p.AddCurveParameter("KRT Lines", "K",
                "Các line KRT: từ mỗi HÀNG CHẴN (0,2,4,...) tạo 1 line dịch RowShifts; tất cả sort theo Y từ trên xuống.");
            p.AddCurveParameter("Offset Verticals", "VL",
                "Các line offset từ 2 cột đứng (thứ 2 và kế cuối) về phía tâm X=0.");
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            List<double> offsets = new List<double>();
            List<double> heights = new List<double>();
            double jh = 0.0;
            double jv = 0.0;
            List<double> rowShifts = new List<double>();
            double offsetLines = 0.0;

            // Offsets, Heights and JH must supply data or the solve stops with no outputs set. The
            // results for JV, LightH and OffsetLines are not checked, so when they yield nothing
            // the variables keep 0 or an empty list.
            if (!DA.GetDataList(0, offsets)) return;
            if (!DA.GetDataList(1, heights)) return;
            if (!DA.GetData(2, ref jh)) return;
            DA.GetData(3, ref jv);
            DA.GetDataList(4, rowShifts);
            DA.GetData(5, ref offsetLines);

            // Loại bỏ giá trị <= 0 hoặc quá nhỏ khi tính heights
            const double tol0 = RhinoMath.ZeroTolerance;
            // Heights at or below tol0 are dropped, so zero or negative entries never add a row.
            heights = heights.Where(h => h > tol0).ToList();
            if (heights.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Heights phải là danh sách các KHOẢNG CÁCH > 0 (H0, H1, ...).");
                return;
            }

            // ================== 1. TẠO CÁC CỘT ĐỨNG ==================
            List<double> verticalXs = new List<double> { 0.0 };
            double acc = 0.0;
            // Offsets accumulate outward from the centre and each running sum adds a mirrored
            // pair. For example, offsets 1000 and 500 give X = -1500, -1000, 0, 1000, 1500.
            // Entries at or below tol0 are skipped, so they add no column and don't move later
            // ones.
            foreach (double d in offsets)
            {
                if (d <= tol0) continue;
                acc += d;
                verticalXs.Add(acc);
                verticalXs.Add(-acc);
            }
            // Distinct and ascending order make index 0 the leftmost vertical and the last index
            // the rightmost, which the JV shift and the offset-line step both rely on.
            verticalXs = verticalXs.Distinct().OrderBy(x => x).ToList();

            if (verticalXs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "Không tạo được cột đứng nào. Kiểm tra lại Offsets.");
                return;
            }

            double minVertX = verticalXs.Min();
            double maxVertX = verticalXs.Max();

            // ================== 2. TẠO BỘ CỘT NGANG TRÊN ==================
            // Mỗi hàng tại Y = -Heights[i]; sau mỗi hàng thêm 1 hàng dịch xuống JH
            List<double> rowYs = new List<double>();
            double accY = 0.0;
            rowYs.Add(accY);
            // Each height is an absolute level below Y=0. When jh is non-zero, an extra row follows
            // jh lower. For example, heights 3000 and 6200 with jh 50 give Y = 0, -3000, -3050,
            // -6200, -6250.
            for (int i = 0; i < heights.Count; i++)
            {
                accY = -heights[i];
                rowYs.Add(accY);
                if (Math.Abs(jh) > tol0)
                {
                    accY -= jh;
                    rowYs.Add(accY);
                }
            }
            // Distinct drops a row whose Y repeats, such as a height equal to an earlier height
            // plus jh; descending order puts the Y=0 row first.
            rowYs = rowYs.Distinct().OrderByDescending(v => v).ToList();

            double minOffset = heights.Min();
            // The verticals run past the lowest row by the smaller of the least height and |jh|.
            // With heights 3000 and 6200 and jh 50, deltaV is 50 and the verticals end at -6300.
            double deltaV = Math.Abs(jh) > tol0 ? Math.Min(minOffset, Math.Abs(jh)) : minOffset;
            double verticalTopY = 0.0;                       // đỉnh các cột đứng (Y=0)
            double lowestRowY = rowYs.Min() - deltaV;        // đáy cột đứng, thấp hơn hàng thấp nhất một chút

            // Tạo curve cho từng cột đứng (để giao điểm chính xác)
            List<Curve> verticalCurves = new List<Curve>();
            // Every vertical runs from Y=0 down to lowestRowY, which lies deltaV below the lowest
            // row, so each vertical crosses every row before its end.
            foreach (double x in verticalXs)
            {
                Point3d p0 = new Point3d(x, verticalTopY, 0);
                Point3d p1 = new Point3d(x, lowestRowY, 0);
                var line = new Line(p0, p1);
                verticalCurves.Add(line.ToNurbsCurve());
            }

            // Tạo curve cho từng hàng ngang
            List<Row> rows = new List<Row>();
            // Intersection tolerance comes from the active Rhino document, or 1e-6 when no
            // document is open.
            double tol = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 1e-6;
            // Each row spans exactly from the leftmost to the rightmost vertical, so its ends lie
            // on the two outer verticals.
            foreach (double y in rowYs)
            {
                Point3d p0 = new Point3d(minVertX, y, 0);
                Point3d p1 = new Point3d(maxVertX, y, 0);
                var line = new Line(p0, p1);
                Curve hCurve = line.ToNurbsCurve();

                Row row = new Row { Y = y, Horizontal = hCurve };
                // Tìm giao điểm với từng cột đứng
                for (int i = 0; i < verticalCurves.Count; i++)
                {
                    Curve vCurve = verticalCurves[i];
                    // Only the first intersection event per vertical is used, and its PointA lies
                    // on the horizontal. When a pair yields no event, neither list gets a point,
                    // so a point's index no longer matches its vertical's index.
                    var ces = Intersection.CurveCurve(hCurve, vCurve, tol, tol);
                    if (ces != null && ces.Count > 0)
                    {
                        Point3d pi = ces[0].PointA;
                        row.RawPts.Add(pi);

                        Point3d pi2 = pi;
                        // Only the two outer verticals move: the leftmost by +jv and the rightmost
                        // by -jv, so a positive jv pulls both toward X=0. With outer X at ±1500
                        // and jv 20, the points land at ±1480. This test uses the document
                        // tolerance, not tol0.
                        if (Math.Abs(jv) > tol)
                        {
                            if (i == 0)
                            {
                                pi2 = pi2 + new Vector3d(jv, 0, 0);
                            }
                            else if (i == verticalCurves.Count - 1)
                            {
                                pi2 = pi2 + new Vector3d(-jv, 0, 0);
                            }
                        }
                        // ShiftPts gets exactly one entry for each RawPts entry, so the two lists
                        // stay index-aligned.
                        row.ShiftPts.Add(pi2);
                    }
                }
                rows.Add(row);
            }

            // Sắp xếp rows theo Y giảm dần
            rows.Sort((a, b) => b.Y.CompareTo(a.Y));

            // ================== 3. GOM CỘT NGANG VÀ ĐIỂM GIAO (bỏ hàng cuối) ==================
            List<Curve> horizontals = new List<Curve>();
            DataTree<Point3d> shiftedIntersections = new DataTree<Point3d>();
            DataTree<Point3d> rawIntersections = new DataTree<Point3d>();

            // The last row, which is the lowest, is left out of the horizontals and both trees;
            // with a single row nothing is kept. Branch i then holds the points of row i.
            int numRowsWithLines = Math.Max(rows.Count - 1, 0);
            for (int i = 0; i < numRowsWithLines; i++)
            {
                Row row = rows[i];
                horizontals.Add(row.Horizontal);
                GH_Path path = new GH_Path(i);
                // rawIntersections holds the unshifted RawPts and is used only for the dimension
                // dots. shiftedIntersections holds the jv-shifted ShiftPts and is the tree that is
                // output and used for KRT.
                foreach (Point3d pt in row.RawPts)
                    rawIntersections.Add(pt, path);
                foreach (Point3d pt in row.ShiftPts)
                    shiftedIntersections.Add(pt, path);
            }

            // ================== 4. TẠO DIM TEXTDOTS =====================
            List<TextDot> dimDots = new List<TextDot>();
            // Dots sit a fixed 50 model units above the top row and 50 units left of the left
            // column.
            double dimOffsetYHorizontal = 50.0;
            double dimOffsetXVertical = 50.0;

            // 4.1 Khoảng cách giữa các điểm giao trên hàng trên cùng
            if (rawIntersections.BranchCount > 0)
            {
                // Branch 0 is the Y=0 row. For consecutive points at X -1500 and -1000 the dot
                // reads 500 at (-1250, 50); the 0.## format keeps at most two decimals.
                List<Point3d> topRaw = rawIntersections.Branch(0);
                if (topRaw != null && topRaw.Count >= 2)
                {
                    double topY = topRaw[0].Y;
                    for (int i = 0; i < topRaw.Count - 1; i++)
                    {
                        Point3d pA = topRaw[i];
                        Point3d pB = topRaw[i + 1];
                        double dist = pA.DistanceTo(pB);
                        double midX = 0.5 * (pA.X + pB.X);
                        double dotY = topY + dimOffsetYHorizontal;
                        Point3d dotPos = new Point3d(midX, dotY, 0);
                        string txt = dist.ToString("0.##");
                        dimDots.Add(new TextDot(txt, dotPos));
                    }
                }
            }

            // 4.2 Khoảng cách theo trục Y giữa các điểm trên cột ngoài cùng bên trái
            if (rawIntersections.BranchCount >= 2)
            {
                // The first point of each branch is taken as that row's left column point. Rows at
                // Y=0 and -3000 with the left column at X -1500 give a dot reading 3000 at (-1550,
                // -1500).
                List<Point3d> leftPoints = new List<Point3d>();
                for (int br = 0; br < rawIntersections.BranchCount; br++)
                {
                    List<Point3d> pts = rawIntersections.Branch(br);
                    if (pts != null && pts.Count > 0)
                        leftPoints.Add(pts[0]);
                }
                if (leftPoints.Count >= 2)
                {
                    for (int i = 0; i < leftPoints.Count - 1; i++)
                    {
                        Point3d pA = leftPoints[i];
                        Point3d pB = leftPoints[i + 1];
                        double dy = pA.DistanceTo(pB);
                        double midY = 0.5 * (pA.Y + pB.Y);
                        double dotX = pA.X - dimOffsetXVertical;
                        Point3d dotPos = new Point3d(dotX, midY, 0);
                        string txt = dy.ToString("0.##");
                        dimDots.Add(new TextDot(txt, dotPos));
                    }
                }
            }

            // ================== 5. TẠO BỘ LINE KRT ======================
            List<Curve> krt = new List<Curve>();
            int totalRows = shiftedIntersections.BranchCount;
            if (totalRows > 0 && rowShifts != null && rowShifts.Count > 0)
            {
                List<(double y, Line ln)> krtTemp = new List<(double, Line)>();
                // (totalRows + 1) / 2 counts the even branch indices. For example, 5 branches give
                // rows 0, 2 and 4, and with only two shift values just rows 0 and 2 get lines.
                int rowsToProcess = Math.Min((totalRows + 1) / 2, rowShifts.Count);

                for (int k = 0; k < rowsToProcess; k++)
                {
                    int rowIndex = 2 * k;
                    List<Point3d> shiftedRow = shiftedIntersections.Branch(rowIndex);
                    // A skipped row still uses up its shift value, so rowShifts[k] always belongs
                    // to branch 2k.
                    if (shiftedRow == null || shiftedRow.Count < 2) continue;

                    Point3d? pLeftSrc = null; double bestLeftDist = double.MaxValue;
                    Point3d? pRightSrc = null; double bestRightDist = double.MaxValue;

                    // The line ends are the shifted points with negative and positive X that lie
                    // nearest to X=0, and points exactly at X=0 are ignored. With verticals at X =
                    // -1500, -1000, 0, 1000, 1500 these are the points at ±1000.
                    foreach (var pt in shiftedRow)
                    {
                        if (pt.X < 0)
                        {
                            double dist = Math.Abs(pt.X);
                            if (dist < bestLeftDist) { bestLeftDist = dist; pLeftSrc = pt; }
                        }
                        else if (pt.X > 0)
                        {
                            double dist = Math.Abs(pt.X);
                            if (dist < bestRightDist) { bestRightDist = dist; pRightSrc = pt; }
                        }
                    }

                    if (pLeftSrc.HasValue && pRightSrc.HasValue)
                    {
                        Line baseLine = new Line(pLeftSrc.Value, pRightSrc.Value);
                        double dyShift = rowShifts[k];
                        // A positive shift moves the line toward -Y. For example, row Y=-3000 with
                        // shift 400 gives a line at Y=-3400 and a dot reading 400 at Y=-3200,
                        // halfway between the source line and the shifted line.
                        Vector3d shiftVec = new Vector3d(0, -dyShift, 0);

                        Point3d pStart = baseLine.From + shiftVec;
                        Point3d pEnd = baseLine.To + shiftVec;
                        Line krtLine = new Line(pStart, pEnd);
                        // y is the mid height of the line and serves only as the sort key.
                        double y = 0.5 * (pStart.Y + pEnd.Y);

                        krtTemp.Add((y, krtLine));

                        if (Math.Abs(dyShift) > tol0)
                        {
                            double midX_src = 0.5 * (baseLine.From.X + baseLine.To.X);
                            double midY_src = 0.5 * (baseLine.From.Y + baseLine.To.Y);
                            double midX_new = 0.5 * (pStart.X + pEnd.X);
                            double midY_new = 0.5 * (pStart.Y + pEnd.Y);
                            double textX = 0.5 * (midX_src + midX_new);
                            double textY = 0.5 * (midY_src + midY_new);
                            Point3d dotPos = new Point3d(textX, textY, 0);
                            string txt = Math.Abs(dyShift).ToString("0.##");
                            dimDots.Add(new TextDot(txt, dotPos));
                        }
                    }
                }

                // KRT lines are output top to bottom by that mid height, whatever order they were
                // built in.
                foreach (var t in krtTemp.OrderByDescending(t => t.y))
                    krt.Add(t.ln.ToNurbsCurve());
            }

            // ================== 6. TẠO BỘ OFFSET CỘT ĐỨNG ==================
            List<Curve> offsetVerticals = new List<Curve>();
            // Vertical counts are odd, the centre plus mirrored pairs, so this needs at least five
            // verticals. That keeps the second vertical from each end apart from the centre.
            if (Math.Abs(offsetLines) > tol0 && verticalCurves.Count >= 4)
            {
                // Lấy 2 cột thứ hai từ trái và thứ hai từ phải
                int leftOuterIdx = 1;
                int rightOuterIdx = verticalCurves.Count - 2;
                int[] offsetTargetIndices = { leftOuterIdx, rightOuterIdx };

                foreach (int targetIdx in offsetTargetIndices)
                {
                    double xPos = verticalXs[targetIdx];
                    // The shift goes against the sign of X, so a positive offsetLines moves both
                    // lines toward the centre X=0.
                    double signX = Math.Sign(xPos);
                    if (signX == 0) continue;   // Không thể offset nếu nằm ngay tại tâm
                    
                    double shiftX = -signX * offsetLines;

                    Curve srcCurve = verticalCurves[targetIdx];
                    // The offset lines keep the full Y span of their source verticals. With
                    // verticals at ±1000 and offsetLines 100 they land at X = -900 and 900.
                    Point3d from = srcCurve.PointAtStart + new Vector3d(shiftX, 0, 0);
                    Point3d to = srcCurve.PointAtEnd + new Vector3d(shiftX, 0, 0);
                    Line offLine = new Line(from, to);
                    offsetVerticals.Add(offLine.ToNurbsCurve());
                }
            }

            // ================== 7. XUẤT KẾT QUẢ ==================
            DA.SetDataList(0, verticalCurves);
            DA.SetDataList(1, horizontals);
            DA.SetDataTree(2, shiftedIntersections);
            DA.SetDataList(3, dimDots);
            DA.SetDataList(4, krt);
            DA.SetDataList(5, offsetVerticals);
        }

        /// <summary>
        /// Per-row record holding Y, the horizontal curve and two index-aligned point lists: RawPts
        /// as intersected, and ShiftPts after the jv move on the outer verticals.
        /// </summary>
        private class Row
        {
            public double Y;
            public Curve Horizontal;
            public List<Point3d> RawPts = new List<Point3d>();
            public List<Point3d> ShiftPts = new List<Point3d>();
        }

        protected override Bitmap Icon
        {
            get { return Helpers.BitmapFromResource("grid-on"); }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this GUID in saved definitions, so it must
            // stay fixed.
            get { return new Guid("E9B71E73-3162-4F88-BD98-5E6F9ADB85E1"); }
        }
    }
}
