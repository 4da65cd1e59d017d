// Part of the stand-in for Rhino's RhinoCommon: the Brep enums the plug-in names.
namespace Rhino.Geometry
{
    public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2, Slit = 3, CurveOnSurface = 4, PointOnSurface = 5 }
    public enum PipeCapMode { None = 0, Flat = 1, Round = 2 }
}
