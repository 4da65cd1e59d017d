// Part of the stand-in for Rhino's RhinoCommon: meshing settings (planar polygon faces are meshed exactly whatever they say).
namespace Rhino.Geometry
{
    public class MeshingParameters
    {
        public bool JaggedSeams { get; set; }
        public bool SimplePlanes { get; set; }
        public bool RefineGrid { get; set; }
        public double Tolerance { get; set; }
        public double MinimumTolerance { get; set; }
        public double RelativeTolerance { get; set; }
        public static MeshingParameters FastRenderMesh => new MeshingParameters { SimplePlanes = true, RelativeTolerance = 0.65 };
        public static MeshingParameters Default => new MeshingParameters();
    }
}
