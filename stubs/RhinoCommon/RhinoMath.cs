// Part of the stand-in for Rhino's RhinoCommon: math constants and unit systems.
using System;

namespace Rhino
{
    public enum UnitSystem { None, Millimeters, Meters }

    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963E-10;
        public const double UnsetValue = -1.23432101234321E+308;
        public const double HalfPI = Math.PI / 2.0;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static bool IsValidDouble(double x) => x != UnsetValue && double.IsFinite(x);

        /// <summary>Factor that turns a length in <paramref name="from"/> units into <paramref name="to"/> units.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Meters(from) / Meters(to);
        static double Meters(UnitSystem u) => u == UnitSystem.Millimeters ? 0.001 : 1.0;
    }
}
