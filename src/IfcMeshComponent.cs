/*
 * Loads an IFC file with xBIM, builds its geometry context and turns each shape instance's
 * triangulation into a separate Rhino mesh, paired with the instance's IFC type id as text. Meshes
 * that fail validation are skipped before their info is added, so both outputs stay index-aligned.
 * When Bake switches from false to true, each mesh is also copied into the active document on an
 * "IFC Mesh" layer. Any exception ends the run with an error message and leaves the outputs and
 * the stored bake state untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using Xbim.Ifc;
using Xbim.ModelGeometry.Scene;
using Xbim.Common.Geometry;
using Xbim.Common.XbimExtensions;

namespace BelbeVan.GH
{
    public class IfcMeshComponent : Helps.LicensedGHComponent
    {
        /// <summary>
        /// Holds the Bake value from the last run that finished without error, so baking happens
        /// only on a false-to-true change and not on every recompute while Bake stays true.
        /// </summary>
        private bool lastBakeState;

        public IfcMeshComponent()
          : base("Ifc Mesh Reader",
                 "IfcMesh",
                 "Reads an IFC file via xBIM 6 and outputs separate Meshes per object, with optional Bake.",
                 "BelbeVan",
                 "IFC")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("IFC Path", "P", "Path to the IFC (.ifc) file", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Bake meshes into Rhino model", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Meshes", "M", "Separate meshes per IFC product", GH_ParamAccess.list);
            pManager.AddTextParameter("Info", "I", "IFC Type or Name for each mesh", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            if (!EnsureActivatedOrError()) return;
            string path = null;
            bool bake = false;

            // parameters
            if (!DA.GetData(0, ref path) || string.IsNullOrWhiteSpace(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Missing IFC path.");
                return;
            }
            if (!File.Exists(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"File not found: {path}");
                return;
            }
            DA.GetData(1, ref bake);

            // prepare outputs
            var meshes = new List<Mesh>();
            var infos = new List<string>();

            try
            {
                using IfcStore model = IfcStore.Open(path);

                // create geometry context
                var context = new Xbim3DModelContext(model);
                // ShapeInstances and ShapeGeometry below read the geometry that this call
                // generates, so it must run first.
                context.CreateContext();

                // iterate over each geometry instance (shape)
                foreach (XbimShapeInstance shapeInst in context.ShapeInstances())
                {
                    // get the raw triangulated geometry
                    var geom = context.ShapeGeometry(shapeInst);
                    if (geom?.ShapeData == null) continue;

                    // parse the XbimShapeTriangulation from binary data
                    using var ms = new MemoryStream(geom.ShapeData);
                    using var br = new BinaryReader(ms);
                    // The stream and reader are declared with using inside the loop, so they are
                    // disposed at the end of each shape's iteration.
                    var tri = br.ReadShapeTriangulation();      // extension method on BinaryReader

                    // apply any instance transform
                    if (!shapeInst.Transformation.IsIdentity)
                        tri = tri.Transform(shapeInst.Transformation);

                    // build a Rhino.Geometry.Mesh
                    var rmesh = new Mesh();
                    // add vertices
                    foreach (var v in tri.Vertices)
                        rmesh.Vertices.Add(v.X, v.Y, v.Z);
                    // add faces (triangles)
                    foreach (var faceTri in tri.Faces)
                    {
                        var idx = faceTri.Indices;
                        // Indices are read in groups of three; an incomplete tail is ignored, e.g.
                        // a Count of 7 gives triangles at 0 and 3 only.
                        for (int i = 0; i + 2 < idx.Count; i += 3)
                            rmesh.Faces.AddFace(idx[i], idx[i + 1], idx[i + 2]);
                    }
                    rmesh.Normals.ComputeNormals();
                    rmesh.Compact();

                    // Invalid meshes are skipped before anything is added to meshes or infos,
                    // which keeps the two lists paired.
                    if (!rmesh.IsValid) continue;
                    meshes.Add(rmesh);

                    // info: you could fetch IfcRoot via model.Instances[shapeInst.EntityLabel] if needed
                    var ifcType = shapeInst.IfcTypeId;
                    // This is the numeric IFC type id turned into text, not the object's name.
                    infos.Add(ifcType.ToString());

                    // bake if requested
                    if (bake && !lastBakeState)
                    {
                        var doc = RhinoDoc.ActiveDoc;
                        if (doc != null)
                        {
                            // The layer is looked up by full path and created in white only if it
                            // is absent, so repeated bakes reuse the same layer.
                            int layerIndex = doc.Layers.FindByFullPath("IFC Mesh", -1);
                            if (layerIndex < 0)
                                layerIndex = doc.Layers.Add("IFC Mesh", Color.White);

                            var attr = new ObjectAttributes
                            {
                                LayerIndex = layerIndex,
                                Name = ifcType.ToString()
                            };

                            // A duplicate is added so the document object and the mesh sent to the
                            // output are separate instances.
                            doc.Objects.AddMesh(rmesh.DuplicateMesh(), attr);
                        }
                    }
                }

                // One redraw after the loop instead of one per baked mesh.
                if (bake && !lastBakeState)
                    RhinoDoc.ActiveDoc?.Views.Redraw();
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Error: {ex.Message}");
                return;
            }

            // set outputs
            DA.SetDataList(0, meshes);
            DA.SetDataList(1, infos);
            // Updated only here, after the outputs are set; an exception returns earlier, so a
            // later run with Bake still true bakes again.
            lastBakeState = bake;
        }

        protected override System.Drawing.Bitmap Icon =>
               Helps.Helpers.BitmapFromResource("ifc");

        public override Guid ComponentGuid =>
            new Guid("47234D0D-DEF6-49F9-A13D-F7D3AEF9A0F0");
    }
}
