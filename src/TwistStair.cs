using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    /// <summary>
    /// Splits a planar outline into strips whose widths match the lengths of the top-view curve
    /// segments, stands each strip up, and flows it onto the matching segment, labelling each with
    /// its top height.
    /// </summary>
    public class TwistStair : LicensedGHComponent
    {
        public TwistStair() : base("TwistStair", "ST", "Rolls a flat surface onto a top-view curve path based on segment lengths.", "BelbeVan", "Stairs") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("TopView Curve", "TopCrv", "The guide curve in Top View", GH_ParamAccess.item);
            pManager.AddPointParameter("Original Point Top", "PtTop", "Start point on the Top Curve", GH_ParamAccess.item);

            pManager.AddCurveParameter("Flatten View", "FlatCrv", "Curves defining the flat boundary", GH_ParamAccess.list);
            pManager.AddPointParameter("Original Point Flatten", "PtFlat", "Anchor point in the Flatten View", GH_ParamAccess.item);
            pManager.AddNumberParameter("tol", "t", "loai tam flatten co dien tich nho", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Breps", "B", "The resulting flowed surfaces", GH_ParamAccess.list);
            pManager.AddGenericParameter("TextDots", "D", "Height indicators", GH_ParamAccess.list);
            pManager.AddCurveParameter("Segments", "Db", "Debug: Sorted Top Segments", GH_ParamAccess.list);
            pManager.AddCurveParameter("SplitLines", "L", "Lines indicating where the split happens", GH_ParamAccess.list);
            pManager.AddCurveParameter("flatSegLines", "f", "Lines corresponding to segments on flat plane", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            Curve topCurve = null;
            Point3d ptTop = Point3d.Unset;

            List<Curve> flatCurves = new List<Curve>();
            Point3d ptFlat = Point3d.Unset;
            double tol = 1.0;

            // 1. Get Inputs
            if (!DA.GetData(0, ref topCurve)) return;
            if (!DA.GetData(1, ref ptTop)) return;
            if (!DA.GetDataList(2, flatCurves)) return;
            if (!DA.GetData(3, ref ptFlat)) return;
            if (!DA.GetData(4, ref tol)) return;

            // 2. Sort Segments of the Top Curve
            Curve[] rawSegments = topCurve.DuplicateSegments();
            // A curve that yields no segments is used whole as a single segment.
            if (rawSegments.Length == 0) rawSegments = new[] { topCurve.DuplicateCurve() };

            // Sort by proximity (Nearest Neighbor) to ensure correct order
            List<Curve> orderedTopSegments = SortAndAlignCurves(rawSegments, ptTop);

            // 3. Create Flatten Surface
            for (int i = 0; i < flatCurves.Count; i++)
            {
                // Open flatten curves are closed first because planar Breps can only be built from
                // closed boundaries; only the first resulting Brep is used.
                if (!flatCurves[i].IsClosed) flatCurves[i].MakeClosed(0.001);
            }
            Brep[] flatBreps = Brep.CreatePlanarBreps(flatCurves, 0.001);
            if (flatBreps == null || flatBreps.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Could not create planar surface.");
                return;
            }
            Brep flatSurface = flatBreps[0];

            // 4. Determine Flow Direction
            var bbox = flatSurface.GetBoundingBox(true);
            Vector3d flowDir = Vector3d.XAxis;

            // Determine if we are moving Right or Left based on position
            bool isMovingRight = bbox.Center.X > ptFlat.X;
            if (isMovingRight) flowDir = Vector3d.XAxis;
            else flowDir = -Vector3d.XAxis;

            // 5. Generate Split Cutters and Target Lines
            List<Brep> cutters = new List<Brep>();
            List<Curve> splitLines = new List<Curve>();
            List<Curve> flatSegments = new List<Curve>(); // For Output 'f'

            Point3d currentPosFlat = ptFlat;
            // Cutter size is tied to the outline diagonal so each wall fully crosses the outline;
            // the fixed −100 extent is in model units.
            double height = bbox.Diagonal.Length * 1.2;
            double width = bbox.Diagonal.Length * 1.2;

            foreach (var segment in orderedTopSegments)
            {
                double len = segment.GetLength();

                // Calculate Flat Segment (Output 'f')
                Point3d p1 = currentPosFlat;
                // Each flat segment starts where the previous one ended, so flat lengths
                // accumulate exactly like the top segment lengths, e.g. lengths 3 and 5 from x=0
                // give cuts at 3 and 8.
                Point3d p2 = currentPosFlat + (flowDir * len);
                LineCurve flatLine = new LineCurve(p1, p2);
                flatSegments.Add(flatLine);

                // Advance Position for next segment
                currentPosFlat = p2;

                // --- Create Split Cutter (Vertical Wall) ---
                // Centered at the cut point (p2)
                Surface wall = new PlaneSurface(
                    new Plane(p2, Vector3d.XAxis),
                    new Interval(-width, width),
                    new Interval(-100, height)
                );
                cutters.Add(wall.ToBrep());

                // --- Create Split Line Visualization ---
                Point3d lineStart = p2 - (Vector3d.YAxis * width * 0.2);
                Point3d lineEnd = p2 + (Vector3d.YAxis * width);
                splitLines.Add(new LineCurve(lineStart, lineEnd));
            }

            // We need n-1 cuts for n segments
            if (cutters.Count > 0)
            {
                // The last cut lies at the far end of the total length, so it is dropped to leave
                // n−1 interior cuts for n segments.
                cutters.RemoveAt(cutters.Count - 1);
                splitLines.RemoveAt(splitLines.Count - 1);
            }

            // 6. Split Flatten Surface
            // A single segment leaves no cutter, and Split with no cutters returns nothing, so the
            // whole flat surface is then the one piece.
            List<Brep> splitPieces = cutters.Count > 0 ? flatSurface.Split(cutters, 0.001).ToList() : new List<Brep> { flatSurface };
            // Slivers at or below the area tol are removed before sorting, which can leave fewer
            // pieces than segments; the pairing then relies only on sorted order.
            splitPieces.RemoveAll(b => b.GetArea() <= tol);

            // Sort pieces based on direction so they match the Top Segments order.
            // If Moving Right (+X), we want pieces from MIN X to MAX X.
            if (isMovingRight)
            {
                splitPieces.Sort((a, b) =>
                {
                    double centerA = a.GetBoundingBox(true).Center.X;
                    double centerB = b.GetBoundingBox(true).Center.X;
                    return centerA.CompareTo(centerB);
                });
            }
            else
            {
                // Moving Left (-X), we want pieces from MAX X to MIN X
                splitPieces.Sort((a, b) =>
                {
                    double centerA = a.GetBoundingBox(true).Center.X;
                    double centerB = b.GetBoundingBox(true).Center.X;
                    return centerB.CompareTo(centerA);
                });
            }

            // 7. Flow & Output
            List<Brep> output = new List<Brep>();
            List<TextDot> textDots = new List<TextDot>();

            // Only matching pairs are flowed; extra pieces or segments beyond the shorter list are
            // left out.
            int count = Math.Min(splitPieces.Count, orderedTopSegments.Count);

            // Transform: Rotate Flat (XY) -> Box Position (XZ)
            var rotation = Transform.Rotation(Math.PI / 2, Vector3d.XAxis, ptFlat);

            for (int i = 0; i < count; i++)
            {
                Brep piece = splitPieces[i];
                Curve target = orderedTopSegments[i]; // The sorted top segment
                Curve targetF = flatSegments[i];

                piece.Transform(rotation);

                var flow = new FlowSpaceMorph(targetF, target, false); // XYZ

                if (flow.Morph(piece))
                {
                    output.Add(piece);

                    // Create Text Dot
                    var pieceBB = piece.GetBoundingBox(true);
                    // The label shows the piece's highest Z, rounded to two decimals, placed at
                    // the end of its top segment.
                    double heightVal = Math.Round(pieceBB.Max.Z, 2);

                    // Position text at end of the target segment
                    Point3d textPos = target.PointAtEnd;
                    Point3d dotPos = new Point3d(textPos.X, textPos.Y, heightVal);

                    TextDot dot = new TextDot(heightVal.ToString(), dotPos);

                    textDots.Add(dot);
                }
            }

            DA.SetDataList(0, output);
            DA.SetDataList(1, textDots);
            DA.SetDataList(2, orderedTopSegments);
            DA.SetDataList(3, splitLines);
            DA.SetDataList(4, flatSegments);
        }

        // Improved Sorter: Returns segments in traversal order, oriented correctly.
        private List<Curve> SortAndAlignCurves(Curve[] segments, Point3d startPt)
        {
            List<Curve> pool = segments.ToList();
            List<Curve> sorted = new List<Curve>();
            Point3d currentSorterPos = startPt;

            while (pool.Count > 0)
            {
                double minDist = double.MaxValue;
                int bestIdx = -1;
                bool needsFlip = false;

                // Find nearest curve
                for (int i = 0; i < pool.Count; i++)
                {
                    Curve c = pool[i];

                    // Check Start
                    double dStart = c.PointAtStart.DistanceTo(currentSorterPos);
                    // Check End
                    double dEnd = c.PointAtEnd.DistanceTo(currentSorterPos);

                    if (dStart < minDist)
                    {
                        minDist = dStart;
                        bestIdx = i;
                        needsFlip = false;
                    }
                    // When start and end are equally close the start wins, since the end test
                    // requires strictly smaller distance.
                    if (dEnd < minDist)
                    {
                        minDist = dEnd;
                        bestIdx = i;
                        needsFlip = true;
                    }
                }

                if (bestIdx == -1) break;

                // Take the best curve
                Curve chosen = pool[bestIdx];

                // Flip if needed so it connects Start->End continuously
                if (needsFlip)
                {
                    chosen.Reverse();
                }

                sorted.Add(chosen);
                currentSorterPos = chosen.PointAtEnd; // Advance
                pool.RemoveAt(bestIdx);
            }

            return sorted;
        }

        protected override Bitmap Icon => Helpers.BitmapFromResource("TwistStair");
        public override Guid ComponentGuid => new Guid("473D4975-40F5-4078-B7BA-A7DE45EC672B");
    }
}
