/*
 * Repairs holes in Grasshopper mesh and Brep geometry and reports each input's outcome in a text
 * log. Meshes are copied, hole-filled, rewelded and optionally cleaned. Breps first have inner
 * loops dropped from their planar faces and coplanar faces merged, then are meshed and filled the
 * same way. When requested, each filled mesh is turned back into a Brep and merged again. Solving
 * reads six inputs by index, processes items one at a time under a per-item exception guard, and
 * writes three output lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using BelbeVan.Helps;

namespace BelbeVan.GH
{
    public class RemoveHoles : LicensedGHComponent
    {
        /// <summary>
        /// Registers the component under category "BelbeVan", subcategory "Repair"; the long string
        /// is the tooltip description.
        /// </summary>
        public RemoveHoles()
          : base("Remove Holes",
                 "RmHoles",
                 "Xóa/lấp lỗ. Mesh: FillHoles(). Brep: bỏ inner loops mặt phẳng, (tùy chọn) Merge coplanar, rồi Mesh → FillHoles → (tùy chọn) dựng lại Brep.",
                 "BelbeVan", "Repair")
        { }

        /// <summary>
        /// Inputs are read by position in SolveLicensedInstance (0 to 5), so reordering these
        /// registrations changes which value each GetData call receives.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddGeometryParameter("Geometry", "G", "Brep hoặc Mesh (một hoặc danh sách).", GH_ParamAccess.list);
            p.AddBooleanParameter("Rebuild Brep", "B", "Cố gắng dựng lại Brep từ Mesh đã lấp lỗ.", GH_ParamAccess.item, false);
            p.AddNumberParameter("Weld Angle", "W", "Góc hàn (độ) sau khi lấp lỗ (0–180).", GH_ParamAccess.item, 180.0);
            p.AddBooleanParameter("Clean", "C", "Dọn dẹp: UnifyNormals, Compact, CombineIdentical.", GH_ParamAccess.item, true);

            // Điều khiển gộp mặt phẳng
            p.AddBooleanParameter("Merge Coplanar", "MC", "Gộp các mặt đồng phẳng để đơn giản hóa Brep.", GH_ParamAccess.item, true);
            p.AddNumberParameter("Angle Tol", "A", "Ngưỡng góc (độ) coi là đồng phẳng khi gộp.", GH_ParamAccess.item, 1.0);
        }

        /// <summary>
        /// Outputs are written by index 0, 1 and 2. The Brep list only receives entries whose
        /// rebuild succeeded, so it can be shorter than the mesh list and is not index-aligned with
        /// it.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddMeshParameter("Mesh", "M", "Mesh sau khi xóa/lấp lỗ.", GH_ParamAccess.list);
            p.AddBrepParameter("Brep (optional)", "Brep", "Brep dựng lại (nếu bật 'Rebuild Brep').", GH_ParamAccess.list);
            p.AddTextParameter("Log", "L", "Nhật ký xử lý.", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            // Nothing is read or output unless the activation check passes.
            if (!EnsureActivatedOrError()) return;
            var list = new List<GeometryBase>();
            bool rebuild = false; double angleDeg = 180.0; bool clean = true;
            bool mergeCoplanar = true; double angleTolDeg = 1.0;

            // Only the geometry list is required; the other inputs keep the defaults declared
            // above when absent.
            if (!DA.GetDataList(0, list)) return;
            DA.GetData(1, ref rebuild);
            DA.GetData(2, ref angleDeg);
            DA.GetData(3, ref clean);
            DA.GetData(4, ref mergeCoplanar);
            DA.GetData(5, ref angleTolDeg);

            // The weld angle is clamped to 0–180°, so 200 becomes 180 (π rad) and -5 becomes 0,
            // which turns off the unweld/weld step in FillAllHoles.
            angleDeg = Math.Max(0.0, Math.Min(180.0, angleDeg));
            double weldAngleRad = RhinoMath.ToRadians(angleDeg);
            // The coplanar angle has no upper clamp, only a floor of zero.
            double angleTolRad = RhinoMath.ToRadians(Math.Max(0.0, angleTolDeg));
            // Falls back to 0.001 when no Rhino document is active.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;

            var outMeshes = new List<Mesh>();
            var outBreps = new List<Brep>();
            var log = new List<string>();
            int idx = 0;

            foreach (var g in list)
            {
                // The counter is advanced before the try, so log numbers stay 1-based and match
                // input order even when an item throws.
                idx++;
                try
                {
                    // --- Case 1: Mesh
                    if (g is Mesh m)
                    {
                        // Works on a copy so the upstream mesh is left untouched.
                        var mm = m.DuplicateMesh();
                        FillAllHoles(mm, weldAngleRad, clean);

                        outMeshes.Add(mm);
                        if (rebuild)
                        {
                            var brepFromMesh = TryBrepFromMesh(mm);
                            // A failed rebuild from a mesh adds nothing to the Brep output and
                            // writes no log line for it.
                            if (brepFromMesh != null)
                            {
                                if (mergeCoplanar)
                                {
                                    var (bm, mergedCount) = MergeAllCoplanarFaces(brepFromMesh, tol, angleTolRad);
                                    // MergeAllCoplanarFaces returns null only for null input, so
                                    // this fallback keeps the unmerged Brep in that case.
                                    brepFromMesh = bm ?? brepFromMesh;
                                    log.Add($"[{idx}] Rebuild Brep: merged coplanar={mergedCount}");
                                }
                                outBreps.Add(brepFromMesh);
                            }
                        }
                        log.Add($"[{idx}] Mesh ✓  v={mm.Vertices.Count}, f={mm.Faces.Count}");
                        continue;
                    }

                    // --- Case 2: Brep
                    if (g is Brep b)
                    {
                        // (A) Bỏ inner loops mặt phẳng
                        var bPlanarCleaned = RemovePlanarInnerLoops(b, tol, out string logCleanup);
                        log.Add($"[{idx}] Brep planar cleanup: {logCleanup}");

                        // (B) Gộp mặt đồng phẳng trước khi mesh hóa
                        Brep bForMesh = bPlanarCleaned;
                        if (mergeCoplanar)
                        {
                            int before = bPlanarCleaned?.Faces.Count ?? 0;
                            var (bMerged, mergedCount) = MergeAllCoplanarFaces(bPlanarCleaned, tol, angleTolRad);
                            // bForMesh stays the cleaned Brep only when merging returned null.
                            if (bMerged != null) bForMesh = bMerged;
                            log.Add($"[{idx}] Merge coplanar: merged={mergedCount}, faces {before}→{bForMesh?.Faces.Count}");
                        }

                        // (C) Brep → Mesh → FillHoles
                        var mFromBrep = MeshFromBrep(bForMesh);
                        FillAllHoles(mFromBrep, weldAngleRad, clean);
                        outMeshes.Add(mFromBrep);

                        if (rebuild)
                        {
                            var rebuilt = TryBrepFromMesh(mFromBrep);
                            if (rebuilt != null)
                            {
                                if (mergeCoplanar)
                                {
                                    var (bm, mergedCount) = MergeAllCoplanarFaces(rebuilt, tol, angleTolRad);
                                    rebuilt = bm ?? rebuilt;
                                    log.Add($"[{idx}] Rebuild Brep: merged coplanar={mergedCount}");
                                }
                                outBreps.Add(rebuilt);
                                log.Add($"[{idx}] Brep→Mesh→Brep ✓");
                            }
                            else
                            {
                                log.Add($"[{idx}] Brep→Mesh ✓  (rebuild Brep ✗)");
                            }
                        }
                        else
                        {
                            log.Add($"[{idx}] Brep→Mesh ✓  v={mFromBrep.Vertices.Count}, f={mFromBrep.Faces.Count}");
                        }
                        continue;
                    }

                    // Items that are neither Mesh nor Brep, including nulls, are logged and
                    // skipped.
                    log.Add($"[{idx}] Unsupported: {g?.GetType().Name}. Bỏ qua.");
                }
                catch (Exception ex)
                {
                    // An exception is logged with the item number and the loop moves on; anything
                    // already added to the outputs for that item stays there.
                    log.Add($"[{idx}] Error: {ex.Message}");
                }
            }

            DA.SetDataList(0, outMeshes);
            DA.SetDataList(1, outBreps);
            DA.SetDataList(2, log);
        }

        // ---------------- Internals ----------------

        private static Mesh MeshFromBrep(Brep b)
        {
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
            // MinimumTolerance is a quarter of the model tolerance, for example 0.001 gives
            // 0.00025, and SimplePlanes keeps planar faces coarsely meshed.
            var mp = new MeshingParameters
            {
                JaggedSeams = false,
                SimplePlanes = true,
                RefineGrid = true,
                Tolerance = tol,
                MinimumTolerance = tol * 0.25,
                RelativeTolerance = 0.5
            };

            // CreateFromBrep returns one mesh per face; they are appended into a single mesh. On
            // failure an empty mesh is returned instead of null.
            var meshes = Mesh.CreateFromBrep(b, mp);
            if (meshes == null || meshes.Length == 0) return new Mesh();

            var acc = new Mesh();
            foreach (var mi in meshes) acc.Append(mi);
            return acc;
        }

        private static void FillAllHoles(Mesh m, double weldAngleRadians, bool clean)
        {
            if (m == null) return;
            // Holes are filled before normals are rebuilt, so the new faces take part in the
            // reweld and cleanup below.
            m.FillHoles();
            if (weldAngleRadians > 0)
            {
                // Unwelding at angle 0 splits every shared edge, then Weld rejoins the edges whose
                // faces meet below the chosen angle; at π every edge is rejoined. Each call is
                // separately guarded so one failure does not skip the rest.
                try { m.Unweld(0.0, true); } catch { }
                try { m.Weld(weldAngleRadians); } catch { }
            }
            if (clean)
            {
                // Normals are unified before they are recomputed, and identical vertices are then
                // combined ignoring normals and extra data before Compact drops unused items.
                try { m.UnifyNormals(); } catch { }
                try { m.Normals.ComputeNormals(); } catch { }
                try { m.Vertices.CombineIdentical(true, true); } catch { }
                try { m.Compact(); } catch { }
            }
        }

        private static Brep TryBrepFromMesh(Mesh m)
        {
            if (m == null || !m.IsValid) return null;
            try
            {
                // The first attempt passes true for the trimmedTriangles argument; if that throws
                // or gives an invalid Brep, the call is retried with false.
                var b = Brep.CreateFromMesh(m, true);
                if (b != null && b.IsValid) return b;
            }
            catch { }
            try
            {
                var b2 = Brep.CreateFromMesh(m, false);
                if (b2 != null && b2.IsValid) return b2;
            }
            catch { }
            return null;
        }

        // 1) Bỏ inner loops mặt phẳng
        private static Brep RemovePlanarInnerLoops(Brep b, double tol, out string info)
        {
            // "no change" survives only for null input; any other Brep gets a count summary.
            info = "no change";
            if (b == null) return null;

            var facesOut = new List<Brep>();
            int loopsRemovedTotal = 0;

            foreach (var f in b.Faces)
            {
                // Faces that are not planar within tol, or have just one loop, are copied as they
                // are.
                if (!f.TryGetPlane(out var plane, tol))
                {
                    facesOut.Add(f.DuplicateFace(true));
                    continue;
                }

                if (f.Loops.Count <= 1)
                {
                    facesOut.Add(f.DuplicateFace(true));
                    continue;
                }

                // For a planar face with holes, a new planar Brep is built from the outer boundary
                // alone, dropping every other loop; the removed count adds Loops.Count - 1 per
                // face.
                var outerLoop = f.Loops.FirstOrDefault(l => l.LoopType == BrepLoopType.Outer);
                if (outerLoop == null)
                {
                    facesOut.Add(f.DuplicateFace(true));
                    continue;
                }

                var outerCrv = JoinLoopCurves(outerLoop);
                if (outerCrv == null)
                {
                    facesOut.Add(f.DuplicateFace(true));
                    continue;
                }

                var planarBreps = Brep.CreatePlanarBreps(outerCrv, tol);
                if (planarBreps != null && planarBreps.Length > 0)
                {
                    // Only the first planar Brep from the outer curve is used.
                    facesOut.Add(planarBreps[0]);
                    loopsRemovedTotal += (f.Loops.Count - 1);
                }
                else
                {
                    facesOut.Add(f.DuplicateFace(true));
                }
            }

            Brep rebuilt = null;
            // A single face is used directly without joining.
            if (facesOut.Count == 1)
                rebuilt = facesOut[0];
            else
            {
                var joined = Brep.JoinBreps(facesOut, tol);
                // Only the first joined piece becomes the result; if joining gives nothing, the
                // input Brep is returned unchanged.
                if (joined != null && joined.Length > 0) rebuilt = joined[0];
            }

            info = $"removed inner loops={loopsRemovedTotal}, faces={facesOut.Count}";
            return rebuilt ?? b;
        }

        private static Curve JoinLoopCurves(BrepLoop loop)
        {
            var segs = new List<Curve>();
            foreach (var tr in loop.Trims)
            {
                // Trims without an edge are skipped. Edge copies are reversed to match trim
                // direction so the segments chain around the loop before joining.
                var edge = tr.Edge;
                if (edge == null) continue;
                var c = edge.DuplicateCurve();
                if (tr.IsReversed()) c.Reverse();
                segs.Add(c);
            }

            // Uses a fixed 1e-6 join tolerance rather than the model tolerance; only the first
            // joined curve is returned, or null if none.
            var joined = Curve.JoinCurves(segs, joinTolerance: 1e-6);
            if (joined == null || joined.Length == 0) return null;
            return joined[0];
        }

        // 2) Gộp tất cả mặt đồng phẳng — đặt TRƯỚC khi mesh hóa
        private static (Brep brep, int merged) MergeAllCoplanarFaces(Brep b, double tol, double angleTolRad)
        {
            if (b == null) return (null, 0);
            try
            {
                // Merging happens on a duplicate, so the caller's Brep is unchanged.
                var dup = b.DuplicateBrep();
                int before = dup.Faces.Count;

                bool ok = false;
                // If the tolerance-and-angle overload throws, the single-argument overload is
                // tried with the tolerance alone.
                try { ok = dup.MergeCoplanarFaces(tol, angleTolRad); }   // RhinoCommon overload có angleTolerance
                catch
                {
                    // If both overloads throw, ok is false and the duplicate is returned with a
                    // count of zero.
                    try { ok = dup.MergeCoplanarFaces(tol); }    // 1 tham số (tolerance)
                    catch { ok = false; }
                }

                int after = dup.Faces.Count;
                // The merged count is the drop in face count, so 6 faces reduced to 4 gives 2. It
                // is reported only when the merge call returned true.
                int mergedCount = Math.Max(0, before - after);
                return (dup, ok ? mergedCount : 0);
            }
            catch
            {
                // Any other failure returns the original Brep with a count of zero.
                return (b, 0);
            }
        }


        protected override System.Drawing.Bitmap Icon => Helpers.BitmapFromResource("hole_");
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must stay
        /// constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("88F2A6E3-DAC5-4F9C-8F51-B09AC44A92D9");
    }
}
