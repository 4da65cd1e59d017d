// Part of the stand-in for the Grasshopper SDK: goo, the wrappers that carry values between parameters.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Grasshopper's IGH_Goo also declares members such as TypeName, Duplicate and CastFrom, which
    /// this stub leaves out; only validity, the script value and casting out are declared here.
    /// </summary>
    public interface IGH_Goo
    {
        bool IsValid { get; }
        object ScriptVariable();
        bool CastTo<Q>(out Q target);
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        Guid ReferenceID { get; set; }
        BoundingBox Boundingbox { get; }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        /// <summary>
        /// The only constructor here takes the value, whereas Grasshopper's GH_Goo&lt;T&gt; and goo
        /// types such as GH_Number can also be created without an argument.
        /// </summary>
        protected GH_Goo(T value) { Value = value; }
        public T Value { get; set; }
        public virtual bool IsValid => Value != null;
        public object ScriptVariable() => Value;
        public bool CastTo<Q>(out Q target) => GH_Convert.TryConvert(Value, out target);
        public override string ToString() => Value is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : Value?.ToString() ?? "<null>";
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo(T value) : base(value) { }
        public Guid ReferenceID { get; set; }
        public BoundingBox Boundingbox => GH_Convert.TryConvert(Value, out GeometryBase g) ? g.GetBoundingBox(true) : BoundingBox.Empty;
    }

    public class GH_Number : GH_Goo<double> { public GH_Number(double v) : base(v) { } }
    public class GH_Integer : GH_Goo<int> { public GH_Integer(int v) : base(v) { } }
    public class GH_Boolean : GH_Goo<bool> { public GH_Boolean(bool v) : base(v) { } }
    public class GH_String : GH_Goo<string> { public GH_String(string v) : base(v) { } }
    public class GH_Colour : GH_Goo<Color> { public GH_Colour(Color v) : base(v) { } }
    public class GH_Guid : GH_Goo<Guid> { public GH_Guid(Guid v) : base(v) { } }
    public class GH_Vector : GH_Goo<Vector3d> { public GH_Vector(Vector3d v) : base(v) { } }
    public class GH_ObjectWrapper : GH_Goo<object> { public GH_ObjectWrapper(object v) : base(v) { } }
    public class GH_Plane : GH_GeometricGoo<Plane> { public GH_Plane(Plane v) : base(v) { } }
    public class GH_Point : GH_GeometricGoo<Point3d> { public GH_Point(Point3d v) : base(v) { } }
    public class GH_Line : GH_GeometricGoo<Line> { public GH_Line(Line v) : base(v) { } }
    public class GH_Arc : GH_GeometricGoo<Arc> { public GH_Arc(Arc v) : base(v) { } }
    public class GH_Circle : GH_GeometricGoo<Circle> { public GH_Circle(Circle v) : base(v) { } }
    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d> { public GH_Rectangle(Rectangle3d v) : base(v) { } }
    public class GH_Box : GH_GeometricGoo<Box> { public GH_Box(Box v) : base(v) { } }
    public class GH_Curve : GH_GeometricGoo<Curve> { public GH_Curve(Curve v) : base(v) { } }
    public class GH_Brep : GH_GeometricGoo<Brep> { public GH_Brep(Brep v) : base(v) { } }
    /// <summary>A surface travels as a one-face Brep.</summary>
    public class GH_Surface : GH_GeometricGoo<Brep> { public GH_Surface(Brep v) : base(v) { } }
    public class GH_Mesh : GH_GeometricGoo<Mesh> { public GH_Mesh(Mesh v) : base(v) { } }
    /// <summary>Any other geometry (points, text, dots, dimensions, extrusions).</summary>
    public class GH_GeometryGoo : GH_GeometricGoo<GeometryBase> { public GH_GeometryGoo(GeometryBase v) : base(v) { } }
}
