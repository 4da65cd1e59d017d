// Part of the stand-in for Rhino's RhinoCommon: a triangle (C == D) or quad of vertex indices.
namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsTriangle => C == D;
    }
}
