// Part of the stand-in for Rhino's RhinoCommon: a numeric interval [T0, T1], possibly decreasing.
using System;

namespace Rhino.Geometry
{
    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        /// <summary>T1 - T0: negative for a decreasing interval.</summary>
        public double Length => T1 - T0;
        public bool IsIncreasing => T0 < T1 && RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public double ParameterAt(double normalizedParameter) => (1 - normalizedParameter) * T0 + normalizedParameter * T1;
        public double NormalizedParameterAt(double intervalParameter) => (intervalParameter - T0) / (T1 - T0);
    }
}
