/*
 * Cuts tenon-and-mortise joints between rib and panel solids as a Grasshopper component. For each
 * rib and panel pair, SolveLicensedInstance intersects the two Breps, trims each intersection
 * curve by the side offset and places Count joint points along it. At each point it orients a box
 * on the nearest panel face's normal and the curve tangent. It stores a tenon box for the rib and
 * a slightly larger mortise box for the panel. After all pairs are done, each rib is unioned with
 * its tenons and each panel has its mortises subtracted, with the outputs kept in input order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class XGrooveCurved : LicensedGHComponent
    {
        /// <summary>
        /// Registers the component with nickname GJ_Curved under category XTool and subcategory
        /// Joints.
        /// </summary>
        public XGrooveCurved()
            : base("XGroove Joints Curved", "GJ_Curved", "Tạo mộng ngàm (Tenon/Mortise) cho cả mặt cong và mặt phẳng (Curved Surface Compatible)", "XTool", "Joints")
        {
        }

        /// <summary>
        /// Input indices 0 to 6 follow this registration order and match the DA.GetData calls;
        /// every input must supply data for the solve to run.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Ribs", "R", "Các tấm Ribs (Có thể cong)", GH_ParamAccess.list);
            pManager.AddBrepParameter("Panels", "P", "Các tấm Panels (Có thể cong)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Side Offset", "S", "Khoảng cách thụt vào từ 2 đầu đường giao", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Length", "L", "Chiều dài mỗi mộng", GH_ParamAccess.item, 20.0);
            pManager.AddNumberParameter("Gap", "G", "Khe hở (Tolerance) để lắp ráp", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("Height", "H", "Độ sâu của mộng (ăn vào Rib)", GH_ParamAccess.item, 5.0);
            pManager.AddIntegerParameter("Count", "C", "Số lượng mộng trên mỗi đường giao", GH_ParamAccess.item, 3);
        }

        /// <summary>
        /// Outputs 0 to 2 are set at the end of the solve in this order; the debug list holds every
        /// intersection curve long enough to receive joints.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Ribs", "R_Out", "Ribs đã được thêm mộng (Union)", GH_ParamAccess.list);
            pManager.AddBrepParameter("Panels", "P_Out", "Panels đã được cắt lỗ (Difference)", GH_ParamAccess.list);
            
            // Debug Output
            pManager.AddCurveParameter("DebugIntersections", "D", "Đường giao (để kiểm tra)", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            List<Brep> ribs = new List<Brep>();
            List<Brep> panels = new List<Brep>();
            double sideOffset = 0.0;
            double length = 0.0;
            double gap = 0.0;
            double height = 0.0;
            int count = 0;

            if (!DA.GetDataList(0, ribs)) return;
            if (!DA.GetDataList(1, panels)) return;
            if (!DA.GetData(2, ref sideOffset)) return;
            if (!DA.GetData(3, ref length)) return;
            if (!DA.GetData(4, ref gap)) return;
            if (!DA.GetData(5, ref height)) return;
            if (!DA.GetData(6, ref count)) return;

            // If either list is empty, the solve ends with no outputs set.
            if (ribs.Count == 0 || panels.Count == 0) return;
            // Any count below 1 is treated as 1, which places one joint at the curve's middle.
            if (count < 1) count = 1;

            // 1. Lists to store all tenons/mortises for each object
            Dictionary<int, List<Brep>> panelMortises = new Dictionary<int, List<Brep>>();
            Dictionary<int, List<Brep>> ribTenons = new Dictionary<int, List<Brep>>();
            
            // panelMortises is keyed by panel index and ribTenons by rib index. Their lookups
            // below use j and i to match.
            for (int i = 0; i < panels.Count; i++) panelMortises[i] = new List<Brep>();
            for (int i = 0; i < ribs.Count; i++) ribTenons[i] = new List<Brep>();

            List<Curve> debugCurves = new List<Curve>();
            // The document's absolute tolerance is shared by the intersection step and both
            // Boolean steps.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // 2. Loop through all intersections
            for (int i = 0; i < ribs.Count; i++)
            {
                Brep rib = ribs[i];
                if (rib == null) continue;

                for (int j = 0; j < panels.Count; j++)
                {
                    Brep panel = panels[j];
                    if (panel == null) continue;

                    Curve[] overlapCurves;
                    Point3d[] interPoints;

                    // Every rib is tested against every panel, so the work grows with ribs times
                    // panels. A rib touching several panels collects tenons from all of them
                    // before its single union.
                    if (Intersection.BrepBrep(rib, panel, tol, out overlapCurves, out interPoints))
                    {
                        if (overlapCurves == null || overlapCurves.Length == 0) continue;

                        foreach (Curve crv in overlapCurves)
                        {
                            // A curve must fit both side offsets plus one joint length; with S=10
                            // and L=20, anything shorter than 40 is skipped.
                            if (crv.GetLength() < sideOffset * 2 + length) continue; // Too short

                            debugCurves.Add(crv);

                            double totalLen = crv.GetLength();
                            double trimStart = sideOffset;
                            double trimEnd = totalLen - sideOffset;

                            if (trimEnd <= trimStart) continue;

                            // Only the duplicate is changed, so the curve put in the debug list
                            // keeps its own domain. Rescaling the domain to 0..totalLen lets
                            // sideOffset and totalLen - sideOffset serve as trim parameters; on a
                            // uniformly parametrised curve such as a line they equal distances
                            // from each end.
                            Curve editCrv = crv.DuplicateCurve();
                            editCrv.Domain = new Interval(0, totalLen);
                            editCrv = editCrv.Trim(trimStart, trimEnd);

                            if (editCrv == null) continue;

                            // count-1 divisions with both ends give count points; C=1 takes the
                            // middle of 2 divisions. So C=3 places joints at both ends and the middle.
                            double[] t_vals = count == 1 ? editCrv.DivideByCount(2, true)?[1..2] : editCrv.DivideByCount(count - 1, true);
                            // A null division result skips the curve; with count 2 the joints sit
                            // at the two trimmed ends.
                            if (t_vals == null) continue;
                            foreach (double t in t_vals)
                            {
                                Point3d pt = editCrv.PointAt(t);
                                Vector3d tan = editCrv.TangentAt(t);
                                
                                // Compute surface normal
                                double u, v;
                                
                                Vector3d normal = Vector3d.Unset;
                                
                                // Find the closest face of the panel
                                BrepFace closestFace = null;
                                double minDist = double.MaxValue;
                                // The panel face nearest the point supplies the normal, so joints
                                // on a curved or multi-face panel follow the local face; the Z
                                // axis is used only when the panel has no faces.
                                foreach (BrepFace face in panel.Faces)
                                {
                                    face.ClosestPoint(pt, out u, out v);
                                    double d = face.PointAt(u, v).DistanceTo(pt);
                                    if (d < minDist)
                                    {
                                        minDist = d;
                                        closestFace = face;
                                    }
                                }

                                if (closestFace != null)
                                {
                                    double fu, fv;
                                    closestFace.ClosestPoint(pt, out fu, out fv);
                                    normal = closestFace.NormalAt(fu, fv);
                                }
                                else
                                {
                                    normal = Vector3d.ZAxis;
                                }

                                // extrudeDir is perpendicular to both the tangent and the normal.
                                // The plane's X axis is the normal, its Y axis lies along
                                // extrudeDir and its Z axis ends up along the curve, so each box
                                // is sized across the panel, then sideways, then along the curve.
                                Vector3d extrudeDir = Vector3d.CrossProduct(tan, normal);
                                Plane sectionPlane = new Plane(pt, normal, extrudeDir);

                                // Tenon
                                double tenonNormalExtent = 50.0;     // Extent along the panel normal
                                double tenonLength = length;         // Joint Length
                                // With H=5 and L=20 the tenon box measures 50 by 10 by 20 and is
                                // centred on the joint point.
                                double tenonHeight = height * 2.0;   // Tenon height on both sides

                                Box boxTenon = new Box(sectionPlane,
                                       new Interval(-tenonNormalExtent / 2.0, tenonNormalExtent / 2.0),
                                       new Interval(-tenonHeight / 2.0, tenonHeight / 2.0),
                                       new Interval(-tenonLength / 2.0, tenonLength / 2.0));

                                // Mortise
                                double mortiseLength = length + gap;               // Joint length plus gap
                                // Gap is added once to each of the two widths, so G=0.2 turns the
                                // 10 by 20 tenon section into a 10.2 by 20.2 mortise, which is 0.1
                                // of clearance per side; the extent along the normal stays at 50.
                                double mortiseHeight = (height * 2.0) + gap;       // Tenon height plus gap
                                double mortiseNormalExtent = tenonNormalExtent;    // Same extent along the normal as the tenon

                                Box boxMortise = new Box(sectionPlane,
                                       new Interval(-mortiseNormalExtent / 2.0, mortiseNormalExtent / 2.0),
                                       new Interval(-mortiseHeight / 2.0, mortiseHeight / 2.0),
                                       new Interval(-mortiseLength / 2.0, mortiseLength / 2.0));

                                // Mortise boxes go into panelMortises[j], which is subtracted
                                // from panel j. Tenon boxes go into ribTenons[i], which is
                                // unioned with rib i.
                                panelMortises[j].Add(boxMortise.ToBrep());
                                ribTenons[i].Add(boxTenon.ToBrep());
                            }
                        }
                    }
                }
            }

            // 3. Apply Boolean Unions & Differences
            List<Brep> modifiedPanels = new List<Brep>();
            List<Brep> modifiedRibs = new List<Brep>();

            // Boolean Union Ribs
            for (int i = 0; i < ribs.Count; i++)
            {
                // A null rib keeps a null slot, so output index i still matches input rib i.
                if (ribs[i] == null) { modifiedRibs.Add(null); continue; }
                if (ribTenons[i].Count > 0)
                {
                    var unioned = new List<Brep> { ribs[i] };
                    unioned.AddRange(ribTenons[i]);
                    // All tenons of a rib go into one union call and only the first result Brep is
                    // kept; when the union returns nothing, the rib passes through unchanged.
                    Brep[] res = Brep.CreateBooleanUnion(unioned, tol);
                    if (res != null && res.Length > 0)
                        modifiedRibs.Add(res[0]);
                    else
                        modifiedRibs.Add(ribs[i]);
                }
                else
                {
                    modifiedRibs.Add(ribs[i]);
                }
            }

            // Boolean Difference Panels
            for (int j = 0; j < panels.Count; j++)
            {
                // Null panels keep their slot the same way as null ribs. All mortises of a panel
                // are subtracted in one call and the first result is kept.
                if (panels[j] == null) { modifiedPanels.Add(null); continue; }
                if (panelMortises[j].Count > 0)
                {
                    Brep[] res = Brep.CreateBooleanDifference(new List<Brep> { panels[j] }, panelMortises[j], tol);
                    if (res != null && res.Length > 0)
                        modifiedPanels.Add(res[0]);
                    else
                        modifiedPanels.Add(panels[j]); // Keep original if failed
                }
                else
                {
                    modifiedPanels.Add(panels[j]);
                }
            }

            DA.SetDataList(0, modifiedRibs);
            DA.SetDataList(1, modifiedPanels);
            DA.SetDataList(2, debugCurves);
        }

        protected override Bitmap Icon { get { return null; } }
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// fixed; Icon returns null, so no custom icon is supplied.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("C652B1B5-9F16-4C55-8519-5E48B3BA216A"); } }
    }
}
