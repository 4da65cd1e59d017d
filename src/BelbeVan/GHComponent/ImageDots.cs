/*
 * Turns an image into a grid of circular holes on a W×L panel lying in the world XY plane with its
 * corner at the origin. The inputs are read and the size spec is parsed. The panel outline is
 * output first. Then, at each grid cell center, the image brightness is sampled and mapped to a
 * diameter: either continuously within a min~max range, or mapped to the span of a sorted list and
 * passed to ChooseNearest. Each circle that fits inside the panel is output and also written as a
 * CSV row. The bitmap is locked read-only for the sampling loop; the lock is released, and any
 * converted copy is disposed, in the finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using Grasshopper.Kernel;
using Rhino.Geometry;
using static BelbeVan.Helps.Helpers;
using BelbeVan.Helps;

namespace BelbeVan.GHComponent
{
    public class ImageDots : LicensedGHComponent
    {
        public ImageDots() : base("ImageDotsToCNC", "DotToCNC", "Description",
                                "BelbeVan", "Image")
        { }

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGenericParameter("Image", "Img", "Bitmap/Image, or file path (string)", GH_ParamAccess.item);
            p.AddNumberParameter("Width", "W", "Panel width", GH_ParamAccess.item, 200.0);
            p.AddNumberParameter("Length", "L", "Panel length", GH_ParamAccess.item, 200.0);
            p.AddNumberParameter("Pitch X", "dx", "Hole spacing X", GH_ParamAccess.item, 5.0);
            p.AddNumberParameter("Pitch Y", "dy", "Hole spacing Y", GH_ParamAccess.item, 5.0);
            p.AddBooleanParameter("Invert", "Inv", "Invert (bright→large)", GH_ParamAccess.item, false);

            // Either a range (min~max) or a list (d1,d2,d3,...)
            p.AddTextParameter("Size Spec", "Sizes", "Either a range \"min~max\" (e.g. 10~20) or a list \"d1,d2,d3\" (e.g. 2,3,5,7,10).", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddCurveParameter("Panel", "Panel", "Panel boundary", GH_ParamAccess.item);
            p.AddCircleParameter("Circles", "C", "Hole circles", GH_ParamAccess.list);
            p.AddTextParameter("CSV", "CSV", "X,Y,Diameter", GH_ParamAccess.item);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            if (!EnsureActivatedOrError())
            {
                return;
            }
            // --- Load image ---
            if (!TryGetBitmap(da, 0, out var img) || img == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Image is null/unsupported. Provide Bitmap/Image or a file path.");
                return;
            }

            // --- Read scalars ---
            double W = 0, L = 0, dx = 0, dy = 0;
            bool invert = false;
            string sizeSpec = null;

            if (!da.GetData(1, ref W) || !da.GetData(2, ref L) || W <= 0 || L <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid panel size.");
                return;
            }
            if (!da.GetData(3, ref dx) || dx <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid dx."); return; }
            if (!da.GetData(4, ref dy) || dy <= 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Invalid dy."); return; }
            // These two results are not checked: an unconnected Invert keeps false, and sizeSpec
            // can stay null when it is passed to ParseSizes.
            da.GetData(5, ref invert);
            da.GetData(6, ref sizeSpec);

            // --- Parse sizes: range vs list ---
            var parsed = ParseSizes(sizeSpec);
            if (parsed.Error != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Sizes parse error: " + parsed.Error);
                return;
            }
            bool isRange = parsed.IsRange;
            double dMinRange = parsed.Min, dMaxRange = parsed.Max;   // if range
            List<double> diamList = parsed.List;                       // if list

            // --- Panel boundary ---
            var rect = new Polyline(new[]{
                new Point3d(0,0,0), new Point3d(W,0,0), new Point3d(W,L,0), new Point3d(0,L,0), new Point3d(0,0,0)
            });
            // The boundary is output before any later early return, so the panel still appears
            // when the size list is rejected below.
            da.SetData(0, new PolylineCurve(rect));

            // --- Grid counts ---
            int nx = Math.Max(1, (int)Math.Floor(W / dx));
            int ny = Math.Max(1, (int)Math.Floor(L / dy));
            const double marginFactorPitch = 0.98; // keep a tiny spacing so circles never touch

            // This cap applies to both modes. For example, dx=5 and dy=4 give 0.98*4 = 3.92, which
            // is below the smaller pitch, so neighbouring holes stay apart.
            double dMaxByPitch = marginFactorPitch * Math.Min(dx, dy);

            var circles = new List<Circle>();
            var sb = new StringBuilder().AppendLine("X,Y,Diameter");

            // --- Prepare bitmap for fast sampling ---
            // Keep 24bpp RGB / 32bpp ARGB / 32bpp RGB, convert anything else to 24bpp RGB.
            var pfGood = img.PixelFormat switch
            {
                PixelFormat.Format24bppRgb => PixelFormat.Format24bppRgb,
                PixelFormat.Format32bppArgb => PixelFormat.Format32bppArgb,
                PixelFormat.Format32bppRgb => PixelFormat.Format32bppRgb,
                _ => PixelFormat.Format24bppRgb
            };

            var rect2D = new System.Drawing.Rectangle(0, 0, img.Width, img.Height);
            // Any other format is first copied into a new Bitmap. LockBits is then always
            // requested in pfGood, so the sampler sees one of the three layouts listed above.
            var bmp = img.PixelFormat == pfGood ? (Bitmap)img : new Bitmap(img);
            BitmapData bmpData = null;

            // If list-based: precompute a capped, sorted array for quick mapping
            List<double> sortedCapped = null;
            // Capping happens before Distinct, so oversized entries collapse into one. With pitch
            // 5, [2,3,5,7,10] becomes [2,3,4.9,4.9,4.9], and then [2,3,4.9].
            if (!isRange)
            {
                // Cap by pitch, drop invalid, remove duplicates, sort
                sortedCapped = diamList
                    .Where(v => v > 0)
                    .Select(v => Math.Min(v, dMaxByPitch))
                    .Distinct()
                    .OrderBy(v => v)
                    .ToList();

                // This returns before LockBits, so nothing is locked yet; only a converted copy is
                // disposed here.
                if (sortedCapped.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "All diameters in list are invalid or exceed pitch.");
                    if (!ReferenceEquals(bmp, img)) bmp.Dispose();
                    return;
                }
            }

            try
            {
                bmpData = bmp.LockBits(rect2D, ImageLockMode.ReadOnly, pfGood);

                for (int iy = 0; iy < ny; iy++)
                {
                    double yc = (iy + 0.5) * dy; // cell center
                    // This can only trigger when ny was forced to 1. For example, L=2 and dy=5
                    // give yc=2.5, which lies outside the panel, so the row is skipped.
                    if (yc <= 0 || yc >= L) continue;

                    for (int ix = 0; ix < nx; ix++)
                    {
                        double xc = (ix + 0.5) * dx; // cell center
                        if (xc <= 0 || xc >= W) continue;

                        // Map to image coord: v in [0..1], u in [0..1] (flip Y)
                        double uNorm = xc / W;
                        // Panel Y grows upward, so vNorm is flipped: the top edge (yc=L) gives v=0
                        // and the bottom edge gives v=1.
                        double vNorm = 1.0 - (yc / L);

                        // One-pixel gray (0..1) from bitmap
                        double gray = SampleGray(bmp, uNorm, vNorm, bmpData); // 0..1

                        double diameter;
                        if (isRange)
                        {
                            diameter = MapGrayToDiameter(gray, invert, dMinRange, dMaxRange, dMaxByPitch);
                        }
                        else
                        {
                            // Map brightness into list domain [min,max], but select nearest available item
                            double desiredMin = sortedCapped.First();
                            double desiredMax = sortedCapped.Last();

                            // Without Invert, a dark pixel (gray near 0) gives gVal near 1, which
                            // asks for the largest diameter.
                            double gVal = invert ? gray : 1.0 - gray;
                            // For example, with list [2,3,5,7,10] and gray 0.25 without Invert:
                            // gVal is 0.75, so desired = 2 + 0.75*8 = 8 before it is mapped to a
                            // list entry.
                            double desired = desiredMin + gVal * (desiredMax - desiredMin);

                            diameter = ChooseNearest(sortedCapped, desired, dMaxByPitch);
                        }

                        // Diameters at or below 0.05 produce neither a circle nor a CSV row.
                        if (diameter <= 0.05) continue;

                        double r = 0.5 * diameter;
                        var center = new Point3d(xc, yc, 0.0);
                        // Holes that would cross the panel edge are dropped, not shrunk. A circle
                        // that exactly touches an edge is kept.
                        if (center.X - r < 0 || center.X + r > W || center.Y - r < 0 || center.Y + r > L)
                            continue;

                        var circ = new Circle(Plane.WorldXY, center, r);
                        circles.Add(circ);
                        // Coordinates are panel units and are formatted with at most three
                        // decimals. Each row matches one circle added on the line above.
                        sb.AppendLine($"{xc:0.###},{yc:0.###},{diameter:0.###}");
                    }
                }
            }
            finally
            {
                // bmpData stays null if LockBits throws, so unlock is attempted only when a lock
                // was actually taken.
                if (bmpData != null) bmp.UnlockBits(bmpData);
                // The caller's image is never disposed here; only a converted copy created above
                // is released.
                if (!ReferenceEquals(bmp, img)) bmp.Dispose();
            }
            da.SetDataList(1, circles);
            da.SetData(2, sb.ToString());
        }

        protected override Bitmap Icon => BitmapFromResource("holepattern");
        public override Guid ComponentGuid => new Guid("6B2DFC7C-BE87-4CDD-97AD-3EBBC46E6644");

    }
}
