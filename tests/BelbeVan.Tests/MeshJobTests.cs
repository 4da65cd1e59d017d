/*
 * Builds small Breps and meshes, runs each component through Solve, and reads its output
 * parameters with Out. RemoveHoles is checked by area, closedness, vertex counts and log lines.
 * ShapeClassifierComponent is checked on grouping under rotation, scaling and mirroring.
 * XGrooveCurved is checked on how many joints it cuts into a rib and a panel, and where.
 */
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
        /// <summary>
        /// xUnit creates a new instance for each test, so Licensed runs before every one.
        /// </summary>
        public MeshJobTests() => Licensed();

        /// <summary>
        /// Appends the first corner again so the polyline closes into a loop.
        /// </summary>
        private static Curve Loop(params Point3d[] corners) => new PolylineCurve(new Polyline(corners.Append(corners[0])));

        /// <summary>A 10×10×10 box whose top face has a 4×4 hole in its middle.</summary>
        private static Brep BoxWithHoledTop()
        {
            var box = new Box(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), new Interval(0, 10)).ToBrep();
            // Keeps each face whose sample point lies below z=9, which drops only the top face at
            // z=10, and copies each kept face as its own Brep.
            var faces = box.Faces.Where(f => f.PointAt(0.5, 0.5).Z < 9).Select(f => f.DuplicateFace(false)).ToList();
            // With the 3..7 square inside the outer square, CreatePlanarBreps makes one face with
            // a hole, of area 100 − 16 = 84.
            var top = Brep.CreatePlanarBreps(new[]
            {
                Loop(new Point3d(0, 0, 10), new Point3d(10, 0, 10), new Point3d(10, 10, 10), new Point3d(0, 10, 10)),
                Loop(new Point3d(3, 3, 10), new Point3d(7, 3, 10), new Point3d(7, 7, 10), new Point3d(3, 7, 10)),
            }, 0.01).Single();
            faces.Add(top);
            // The six faces join into one Brep whose only gap is the 4×4 hole.
            return Brep.JoinBreps(faces, 0.01).Single();
        }

        /// <summary>A 10-unit cube mesh with its top face missing.</summary>
        private static Mesh OpenCube()
        {
            var m = new Mesh();
            foreach (var z in new[] { 0, 10 })
                foreach (var (x, y) in new[] { (0, 0), (10, 0), (10, 10), (0, 10) })
                    m.Vertices.Add(x, y, z);
            // Vertices 0..3 run anticlockwise seen from above, so the order 0,3,2,1 points the
            // bottom normal down, outward.
            m.Faces.AddFace(0, 3, 2, 1);
            // Each side joins bottom edge i→i+1 to the top vertices four places later; the modulo
            // wraps i=3 back to 0.
            for (int i = 0; i < 4; i++) m.Faces.AddFace(i, (i + 1) % 4, (i + 1) % 4 + 4, i + 4);
            return m;
        }

        private static Brep Block(double x, double y, double z) =>
            new Box(Plane.WorldXY, new Interval(0, x), new Interval(0, y), new Interval(0, z)).ToBrep();

        /// <summary>A closed tetrahedron with right-angled edges 4, 2, 1 at the origin (no mirror symmetry); −1 reflects it in x.</summary>
        private static Mesh Corner(double sx)
        {
            var m = new Mesh();
            foreach (var (x, y, z) in new[] { (0, 0, 0), (4, 0, 0), (0, 2, 0), (0, 0, 1) }) m.Vertices.Add(sx * x, y, z);
            foreach (var (a, b, c) in new[] { (0, 2, 1), (0, 1, 3), (0, 3, 2), (1, 2, 3) })
                if (sx > 0) m.Faces.AddFace(a, b, c); else m.Faces.AddFace(a, c, b);
            return m;
        }

        /// <summary>A vertical rib (x=0, y 0..ribLength, z −20..20) on a horizontal panel (z=0, x −50..50, y 0..100); S=20, L=10, G=0.2, H=5.</summary>
        private static (XGrooveCurved, Brep) Groove(double ribLength, int count = 3)
        {
            NewDocument();
            // The plane's axes are Y and Z, so the rib lies in x=0.
            var rib = new PlaneSurface(new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis), new Interval(0, ribLength), new Interval(-20, 20)).ToBrep();
            var panel = new PlaneSurface(Plane.WorldXY, new Interval(-50, 50), new Interval(0, 100)).ToBrep();
            return (Solve(new XGrooveCurved(), new[] { rib }, new[] { panel }, 20.0, 10.0, 0.2, 5.0, count), panel);
        }

        [Fact]
        public void RemoveHolesFillsBrepAndMeshHoles()
        {
            NewDocument();
            // Log entries are numbered from 1, so the line, the third input, appears as [3].
            var c = Solve(new RemoveHoles(), new GeometryBase[] { BoxWithHoledTop(), OpenCube(), new LineCurve(new Line(0, 0, 0, 1, 0, 0)) }, true);
            var meshes = Out<Mesh>(c, 0);
            Assert.Equal(2, meshes.Count);
            Assert.All(meshes, m => Assert.True(m.IsClosed));
            // 600 is six 10×10 faces, so both the Brep's 4×4 hole and the mesh's missing top are
            // filled flush.
            Assert.All(meshes, m => Assert.Equal(600.0, AreaMassProperties.Compute(m).Area, 6));
            var log = Out<string>(c, 2);
            Assert.Contains(log, l => l.StartsWith("[1] Brep planar cleanup: removed inner loops=1"));
            Assert.Contains("[3] Unsupported: LineCurve. Bỏ qua.", log);

            var rebuilt = Out<Brep>(c, 1);
            Assert.Equal(2, rebuilt.Count);
            Assert.All(rebuilt, b => Assert.True(b.IsValid && b.IsSolid && b.Faces.Count == 6));
            // The [2] entry is for the open mesh, and its merged count must not be zero.
            Assert.Contains(log, l => l.StartsWith("[2] Rebuild Brep: merged coplanar=") && !l.EndsWith("=0"));
        }

        [Fact]
        public void RemoveHolesWeldAngleAndCleanup()
        {
            // At 30° with false, the 90° cube edges keep their vertices apart, giving 6 faces × 4
            // corners = 24. Passing true gives back the 8 cube corners.
            var creased = Out<Mesh>(Solve(new RemoveHoles(), new[] { OpenCube() }, false, 30.0, false), 0).Single();
            Assert.Equal(24, creased.Vertices.Count);
            Assert.Equal(8, Out<Mesh>(Solve(new RemoveHoles(), new[] { OpenCube() }, false, 30.0, true), 0).Single().Vertices.Count);
            // An angle of 0 leaves the 8 shared vertices as they are, and the filled mesh is still
            // closed.
            var raw = Solve(new RemoveHoles(), new[] { OpenCube() }, false, 0.0, false);
            Assert.Equal(8, Out<Mesh>(raw, 0).Single().Vertices.Count);
            Assert.True(Out<Mesh>(raw, 0).Single().IsClosed);
        }

        [Fact]
        public void ShapeClassifierGroupsSameShapes()
        {
            var turned = Block(4, 2, 1);
            // Rotated 90° about Z and moved, the block joins the first one in branch 0. The cube
            // sits alone in branch 1, and the string appears in no branch.
            turned.Transform(Transform.Translation(new Vector3d(20, 5, 3)) * Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin));
            var c = Solve(new ShapeClassifierComponent(), new List<object> { Block(4, 2, 1), Block(3, 3, 3), turned, "not geometry" });
            var tree = c.Params.Output[0].VolatileData;
            Assert.Equal(2, tree.PathCount);
            Assert.Equal(2, tree.get_Branch(new GH_Path(0)).Count);
            Assert.Single(tree.get_Branch(new GH_Path(1)));

            // Scale Invariant: the scaled and the turned copies join their originals.
            var big = Block(8, 4, 2);
            // big is the 4×2×1 block doubled, turned 1 radian about (1,2,3) and moved.
            big.Transform(Transform.Translation(new Vector3d(30, -5, 2)) * Transform.Rotation(1.0, new Vector3d(1, 2, 3), Point3d.Origin));
            var shapes = new List<object> { Block(4, 2, 1), Block(8, 4, 2), big, Block(1, 1, 1), Block(2, 2, 2) };
            var si = Solve(new ShapeClassifierComponent(), shapes, true);
            var groups = si.Params.Output[0].VolatileData;
            // IndexOf maps each grouped item back to its input position, so the groups are
            // compared as index lists.
            var members = groups.Paths.Select(p => groups.get_Branch(p).Cast<Grasshopper.Kernel.Types.IGH_Goo>().Select(g => shapes.IndexOf(g.ScriptVariable())));
            Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 3, 4 } }, members);

            // Curve moments (length²) scale by scale², so a curve and its double join too.
            var lines = new List<object> { new LineCurve(new Line(0, 0, 0, 0.1, 0, 0)), new LineCurve(new Line(0, 1, 0, 0.2, 1, 0)) };
            // The lines have lengths 0.1 and 0.2 at different positions.
            Assert.Equal(1, Solve(new ShapeClassifierComponent(), lines, true).Params.Output[0].VolatileData.PathCount);

            // Distinguish Mirror off: a shape without mirror symmetry and its mirror image form one group.
            Assert.Equal(1, Solve(new ShapeClassifierComponent(), new List<object> { Corner(1), Corner(-1) }).Params.Output[0].VolatileData.PathCount);
        }

        [Fact]
        public void XGrooveCurvedAddsTenonsAndMortises()
        {
            // C joints centred on the trimmed curve (y 20..80), both ends included; C below 1 counts as 1.
            foreach (var (count, joints) in new[] { (3, new[] { 20.0, 50, 80 }), (2, new[] { 20.0, 80 }), (1, new[] { 50.0 }), (0, new[] { 50.0 }) })
            {
                var (c, _) = Groove(100, count);
                // The curve output keeps the full 100-unit rib length, not the trimmed 20..80
                // span.
                Assert.Equal(100.0, Out<Curve>(c, 2).Single().GetLength(), 6);
                var newPanel = Out<Brep>(c, 1).Single();
                // Each mortise removes 10.2 × 10.2 (L + G) from the panel area of 10000. For 3
                // joints that is 10000 − 3 × 104.04 = 9687.88.
                Assert.Equal(10000 - joints.Length * 10.2 * 10.2, newPanel.GetArea(), 6);
                var newRib = Out<Brep>(c, 0).Single();
                foreach (var y in new[] { 20.0, 35, 50, 65, 80 })
                {
                    // y 35 and 65 lie between joints, so they must fail both probes. The panel
                    // point is more than 5 away only inside a cut. The rib probe at x=5, z=22 lies
                    // off the flat rib's plane and above its top at 20.
                    Assert.Equal(joints.Contains(y), newPanel.ClosestPoint(new Point3d(0, y, 0)).DistanceTo(new Point3d(0, y, 0)) > 5);
                    Assert.Equal(joints.Contains(y), newRib.ClosestPoint(new Point3d(5, y, 22)).DistanceTo(new Point3d(5, y, 22)) < 1e-6);
                }
            }
        }

        [Fact]
        public void XGrooveCurvedSkipsCurvesTooShortForJoints()
        {
            // A 30-long rib is too short for the joints to fit.
            var (c, panel) = Groove(30);
            Assert.Empty(Out(c, 2));
            // Assert.Same checks that the input panel instance is passed through unchanged.
            Assert.Same(panel, Out(c, 1).Single());
        }
    }
}
