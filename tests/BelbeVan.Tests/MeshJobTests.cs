using System;
using System.Collections.Generic;
using System.Linq;
using BelbeVan.GH;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;
using static BelbeVan.Tests.Host;

namespace BelbeVan.Tests
{
    public class MeshJobTests
    {
        public MeshJobTests() => Licensed();

        private static Curve Loop(params Point3d[] corners) => new PolylineCurve(new Polyline(corners.Append(corners[0])));

        /// <summary>A 10×10×10 box whose top face has a 4×4 hole in its middle.</summary>
        private static Brep BoxWithHoledTop()
        {
            var box = new Box(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), new Interval(0, 10)).ToBrep();
            var faces = box.Faces.Where(f => f.PointAt(0.5, 0.5).Z < 9).Select(f => f.DuplicateFace(false)).ToList();
            var top = Brep.CreatePlanarBreps(new[]
            {
                Loop(new Point3d(0, 0, 10), new Point3d(10, 0, 10), new Point3d(10, 10, 10), new Point3d(0, 10, 10)),
                Loop(new Point3d(3, 3, 10), new Point3d(7, 3, 10), new Point3d(7, 7, 10), new Point3d(3, 7, 10)),
            }, 0.01).Single();
            faces.Add(top);
            return Brep.JoinBreps(faces, 0.01).Single();
        }

        /// <summary>A 10-unit cube mesh with its top face missing.</summary>
        private static Mesh OpenCube()
        {
            var m = new Mesh();
            foreach (var z in new[] { 0, 10 })
                foreach (var (x, y) in new[] { (0, 0), (10, 0), (10, 10), (0, 10) })
                    m.Vertices.Add(x, y, z);
            m.Faces.AddFace(0, 3, 2, 1);
            for (int i = 0; i < 4; i++) m.Faces.AddFace(i, (i + 1) % 4, (i + 1) % 4 + 4, i + 4);
            return m;
        }

        private static Brep Block(double x, double y, double z) =>
            new Box(Plane.WorldXY, new Interval(0, x), new Interval(0, y), new Interval(0, z)).ToBrep();

        /// <summary>A vertical rib (x=0, y 0..ribLength, z −20..20) on a horizontal panel (z=0, x −50..50, y 0..100); S=10, L=20, G=0.2, H=5, C=3.</summary>
        private static (XGrooveCurved, Brep) Groove(double ribLength)
        {
            NewDocument();
            var rib = new PlaneSurface(new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis), new Interval(0, ribLength), new Interval(-20, 20)).ToBrep();
            var panel = new PlaneSurface(Plane.WorldXY, new Interval(-50, 50), new Interval(0, 100)).ToBrep();
            return (Solve(new XGrooveCurved(), new[] { rib }, new[] { panel }, 10.0, 20.0, 0.2, 5.0, 3), panel);
        }

        [Fact]
        public void RemoveHolesFillsBrepAndMeshHoles()
        {
            NewDocument();
            var c = Solve(new RemoveHoles(), new GeometryBase[] { BoxWithHoledTop(), OpenCube(), new LineCurve(new Line(0, 0, 0, 1, 0, 0)) }, true);
            var meshes = Out<Mesh>(c, 0);
            Assert.Equal(2, meshes.Count);
            Assert.All(meshes, m => Assert.True(m.IsClosed));
            Assert.All(meshes, m => Assert.Equal(600.0, AreaMassProperties.Compute(m).Area, 6));
            var log = Out<string>(c, 2);
            Assert.Contains(log, l => l.StartsWith("[1] Brep planar cleanup: removed inner loops=1"));
            Assert.Contains("[3] Unsupported: LineCurve. Bỏ qua.", log);

            var rebuilt = Out<Brep>(c, 1);
            Assert.Equal(2, rebuilt.Count);
            Assert.All(rebuilt, b => Assert.True(b.IsValid && b.IsSolid && b.Faces.Count == 6));
            Assert.Contains(log, l => l.StartsWith("[2] Rebuild Brep: merged coplanar=") && !l.EndsWith("=0"));
        }

        [Fact]
        public void RemoveHolesWeldAngleAndCleanup()
        {
            var creased = Out<Mesh>(Solve(new RemoveHoles(), new[] { OpenCube() }, false, 30.0, false), 0).Single();
            Assert.Equal(24, creased.Vertices.Count);
            Assert.Equal(8, Out<Mesh>(Solve(new RemoveHoles(), new[] { OpenCube() }, false, 30.0, true), 0).Single().Vertices.Count);
            var raw = Solve(new RemoveHoles(), new[] { OpenCube() }, false, 0.0, false);
            Assert.Equal(8, Out<Mesh>(raw, 0).Single().Vertices.Count);
            Assert.True(Out<Mesh>(raw, 0).Single().IsClosed);
        }

        [Fact]
        public void ShapeClassifierGroupsSameShapes()
        {
            var turned = Block(4, 2, 1);
            turned.Transform(Transform.Translation(new Vector3d(20, 5, 3)) * Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            var c = Solve(new ShapeClassifierComponent(), new List<object> { Block(4, 2, 1), Block(3, 3, 3), turned, "not geometry" });
            var tree = c.Params.Output[0].VolatileData;
            Assert.Equal(2, tree.PathCount);
            Assert.Equal(2, tree.get_Branch(new GH_Path(0)).Count);
            Assert.Single(tree.get_Branch(new GH_Path(1)));
        }

        [Fact]
        public void XGrooveCurvedAddsTenonsAndMortises()
        {
            var (c, _) = Groove(100);
            Assert.Equal(100.0, Out<Curve>(c, 2).Single().GetLength(), 6);
            var newPanel = Out<Brep>(c, 1).Single();
            // The end mortises run 0.1 past the panel's edges (y 0 and 100), so they are notches of 10.2 × 20.1.
            Assert.Equal(10000 - 2 * 10.2 * 20.2 - 2 * 10.2 * 20.1, newPanel.GetArea(), 6);
            var joints = new[] { 10.0, 36.6666667, 63.3333333, 90.0 };
            Assert.All(joints, y => Assert.True(newPanel.ClosestPoint(new Point3d(0, y, 0)).DistanceTo(new Point3d(0, y, 0)) > 5));
            var newRib = Out<Brep>(c, 0).Single();
            Assert.All(joints, y => Assert.True(newRib.ClosestPoint(new Point3d(5, y, 22)).DistanceTo(new Point3d(5, y, 22)) < 1e-6));
            Assert.True(newRib.ClosestPoint(new Point3d(5, 23.3, 22)).DistanceTo(new Point3d(5, 23.3, 22)) > 1);
        }

        [Fact]
        public void XGrooveCurvedSkipsCurvesTooShortForJoints()
        {
            var (c, panel) = Groove(30);
            Assert.Empty(Out(c, 2));
            Assert.Same(panel, Out(c, 1).Single());
        }
    }
}
