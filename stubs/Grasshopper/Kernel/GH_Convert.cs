// Part of the stand-in for the Grasshopper SDK: wrapping values in goo and converting them as a reader asks.
using System;
using System.Drawing;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        /// <summary>Wraps a raw value in the goo Grasshopper uses for its kind.</summary>
        public static IGH_Goo ToGoo(object value)
        {
            switch (value)
            {
                case null: return null;
                case IGH_Goo g: return g;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case string s: return new GH_String(s);
                case Color c: return new GH_Colour(c);
                case Guid id: return new GH_Guid(id);
                case Vector3d v: return new GH_Vector(v);
                case Plane p: return new GH_Plane(p);
                case Point3d p: return new GH_Point(p);
                case Line l: return new GH_Line(l);
                case Arc a: return new GH_Arc(a);
                case Circle c: return new GH_Circle(c);
                case Rectangle3d r: return new GH_Rectangle(r);
                case Box b: return new GH_Box(b);
                case Polyline pl: return new GH_Curve(new PolylineCurve(pl));
                case Curve c: return new GH_Curve(c);
                case Brep b: return new GH_Brep(b);
                case Surface s: return new GH_Surface(s.ToBrep());
                case Mesh m: return new GH_Mesh(m);
                case GeometryBase g: return new GH_GeometryGoo(g);
                default: return new GH_ObjectWrapper(value);
            }
        }

        /// <summary>Converts a goo or a raw value to the type a reader asks for.</summary>
        public static bool TryConvert<T>(object value, out T result)
        {
            bool ok = TryConvert(value, typeof(T), out object o);
            result = ok ? (T)o : default;
            return ok;
        }

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null) return false;
            if (type.IsInstanceOfType(value)) { result = value; return true; }
            if (value is IGH_Goo goo)
            {
                var raw = goo.ScriptVariable();
                if (raw is IGH_Goo || raw == null) return false;
                return TryConvert(raw, type, out result);
            }
            if (typeof(IGH_Goo).IsAssignableFrom(type))
            {
                var wrapped = ToGoo(value);
                if (type.IsInstanceOfType(wrapped)) { result = wrapped; return true; }
                var inner = GooValueType(type);
                if (inner == null || !TryConvert(value, inner, out object v)) return false;
                result = Activator.CreateInstance(type, v);
                return true;
            }
            result = ConvertValue(value, type);
            return result != null;
        }

        private static Type GooValueType(Type gooType)
        {
            for (var t = gooType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GH_Goo<>))
                    return t.GetGenericArguments()[0];
            return null;
        }

        private static object ConvertValue(object v, Type t)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(double))
                return v switch { int i => (double)i, float f => (double)f, string s when double.TryParse(s, NumberStyles.Float, inv, out var d) => d, _ => null };
            if (t == typeof(int))
                return v switch { double d => (int)Math.Round(d), string s when int.TryParse(s, NumberStyles.Integer, inv, out var i) => i, _ => null };
            if (t == typeof(bool))
                return v switch { int i => i != 0, double d => d != 0, string s when bool.TryParse(s, out var b) => b, _ => null };
            if (t == typeof(string))
                return v is IFormattable f ? f.ToString(null, inv) : v.ToString();
            if (t == typeof(Guid))
                return v is string s && Guid.TryParse(s, out var g) ? g : null;
            if (t == typeof(Point3d))
                return v is Rhino.Geometry.Point p ? p.Location : null;
            if (t == typeof(Line))
            {
                if (v is LineCurve lc) return lc.Line;
                if (v is Curve c && c.IsLinear()) return new Line(c.PointAtStart, c.PointAtEnd);
                return null;
            }
            if (t == typeof(Arc))
            {
                if (v is ArcCurve ac && !ac.IsClosed) return ac.Arc;
                return null;
            }
            if (t == typeof(Circle))
            {
                if (v is ArcCurve ac && ac.IsClosed) return new Circle(ac.Arc.Plane, ac.Arc.Radius);
                return null;
            }
            if (typeof(Curve).IsAssignableFrom(t) || t == typeof(GeometryBase))
            {
                object c = v switch
                {
                    Line l => new LineCurve(l),
                    Arc a => new ArcCurve(a),
                    Circle ci => new ArcCurve(ci),
                    Polyline pl => new PolylineCurve(pl),
                    Rectangle3d r => r.ToNurbsCurve(),
                    _ => null
                };
                if (c != null) return t.IsInstanceOfType(c) ? c : null;
            }
            if (t == typeof(Brep) || t == typeof(GeometryBase))
            {
                object b = v switch { Box box => box.ToBrep(), Surface s => s.ToBrep(), _ => null };
                if (b != null) return b;
            }
            if (t == typeof(GeometryBase) && v is Point3d pt) return new Rhino.Geometry.Point(pt);
            return null;
        }
    }
}
