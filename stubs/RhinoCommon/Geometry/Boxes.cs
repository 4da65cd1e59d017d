// Part of the stand-in for Rhino's RhinoCommon: bounding boxes, oriented boxes, rectangles and cylinders.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(IEnumerable<Point3d> points) : this(Empty.Min, Empty.Max) { foreach (var p in points) Union(p); }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => 0.5 * (Min + Max);
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d point)
        {
            if (!point.IsValid) return;
            if (!IsValid) { Min = Max = point; return; }
            Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
            Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
        }

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            Union(other.Min);
            Union(other.Max);
        }
    }

    /// <summary>The points plane.PointAt(x, y, z) for x, y, z in the three intervals.</summary>
    public struct Box
    {
        public Plane Plane;
        public Interval X, Y, Z;
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }

        public static Box Unset
        {
            get { var u = new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue); return new Box(Plane.Unset, u, u, u); }
        }
        public bool IsValid => Plane.IsValid && X.IsIncreasing && Y.IsIncreasing && Z.IsIncreasing;

        /// <summary>Bottom corners (z = Z.T0) counter-clockwise from (X.T0, Y.T0), then the top ones.</summary>
        public Point3d[] GetCorners()
        {
            var c = new Point3d[8];
            for (int i = 0; i < 8; i++)
                c[i] = Plane.PointAt(i % 4 == 0 || i % 4 == 3 ? X.T0 : X.T1, i % 4 < 2 ? Y.T0 : Y.T1, i < 4 ? Z.T0 : Z.T1);
            return c;
        }

        public Brep ToBrep() => Brep.CreateFromBox(this);
    }

    public struct Rectangle3d
    {
        public Plane Plane;
        public Interval X, Y;
        public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }
        public Rectangle3d(Plane plane, Interval width, Interval height) { Plane = plane; X = width; Y = height; }

        public double Width => Math.Abs(X.Length);
        public double Height => Math.Abs(Y.Length);
        public double Area => Width * Height;

        /// <summary>Corners 0..3 counter-clockwise from (X.T0, Y.T0).</summary>
        public Point3d Corner(int index) => Plane.PointAt(index == 0 || index == 3 ? X.T0 : X.T1, index < 2 ? Y.T0 : Y.T1);
        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });
        public NurbsCurve ToNurbsCurve() => ToPolyline().ToNurbsCurve();
    }

    /// <summary>A cylinder on a base circle, from Height1 to Height2 along the plane normal.</summary>
    public struct Cylinder
    {
        public Plane BasePlane;
        public double Radius, Height1, Height2;
        public Cylinder(Circle baseCircle, double height) { BasePlane = baseCircle.Plane; Radius = baseCircle.Radius; Height1 = 0; Height2 = height; }

        public double TotalHeight => Height2 - Height1;
        public bool IsValid => BasePlane.IsValid && Radius > 0 && TotalHeight != 0;
        public Brep ToBrep(bool capBottom, bool capTop) => Brep.CreateFromCylinder(this, capBottom, capTop);
    }
}
