// Part of the stand-in for Rhino's RhinoCommon: a polygon mesh of triangles and quads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Vertices, faces (triangles have C == D) and vertex normals. Topology (edges, closedness,
    /// holes) goes by vertex position, so vertices left unwelded still join their neighbours.
    /// </summary>
    public class Mesh : GeometryBase
    {
        internal List<Point3d> V = new List<Point3d>();
        internal List<MeshFace> F = new List<MeshFace>();
        internal List<Vector3d> N = new List<Vector3d>();

        public Mesh() { }

        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces => new MeshFaceList(this);
        public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
        /// <summary>
        /// Only the number of distinct edges, matched by position, is kept; RhinoCommon's topology
        /// edge list also gives each edge's vertices and connected faces.
        /// </summary>
        public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(EdgeUses().Count);

        public override bool IsValid =>
            V.Count > 0 && F.Count > 0 && V.All(p => p.IsValid) &&
            F.All(f => new[] { f.A, f.B, f.C, f.D }.All(i => i >= 0 && i < V.Count));

        /// <summary>Every edge (by position) is used by exactly two faces.</summary>
        public bool IsClosed { get { var e = EdgeUses(); return e.Count > 0 && e.Values.All(c => c == 2); } }

        internal static int[] Corners(MeshFace f) => f.IsTriangle ? new[] { f.A, f.B, f.C } : new[] { f.A, f.B, f.C, f.D };

        /// <summary>Topological vertex of each vertex: one per distinct position.</summary>
        internal int[] Topo()
        {
            var w = new PointWeld(1e-9);
            return V.Select(w.Add).ToArray();
        }

        Dictionary<(int, int), int> EdgeUses()
        {
            var t = Topo(); var d = new Dictionary<(int, int), int>();
            foreach (var f in F)
            {
                var c = Corners(f);
                for (int i = 0; i < c.Length; i++)
                {
                    int a = t[c[i]], b = t[c[(i + 1) % c.Length]];
                    if (a == b) continue;
                    var k = (Math.Min(a, b), Math.Max(a, b));
                    d[k] = d.TryGetValue(k, out int n) ? n + 1 : 1;
                }
            }
            return d;
        }

        public Mesh DuplicateMesh() => new Mesh { V = V.ToList(), F = F.ToList(), N = N.ToList() };
        public override GeometryBase Duplicate() => DuplicateMesh();
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(V);

        public override bool Transform(Transform xform)
        {
            // Vertex normals are recomputed from the moved faces rather than transformed, so
            // normals that were set by hand are lost, unlike RhinoCommon, which transforms the
            // existing normals.
            V = V.Select(p => xform * p).ToList();
            if (N.Count > 0) Normals.ComputeNormals();
            return true;
        }

        public void Append(Mesh other)
        {
            if (other == null) return;
            int o = V.Count;
            bool keepN = N.Count == V.Count && other.N.Count == other.V.Count;
            V.AddRange(other.V);
            F.AddRange(other.F.Select(f => new MeshFace(f.A + o, f.B + o, f.C + o, f.D + o)));
            if (keepN) N.AddRange(other.N); else N.Clear();
        }

        internal Vector3d FaceNormal(MeshFace f) => Poly.Unit(Poly.Newell(Corners(f).Select(i => V[i]).ToList()));

        /// <summary>Each loop of naked edges is closed by triangles (the loop's polygon, ear-clipped).</summary>
        public bool FillHoles()
        {
            var t = Topo(); var uses = EdgeUses();
            // A naked edge a->b of a face is walked b->a by the patch.
            var next = new Dictionary<int, List<(int to, int vFrom)>>();
            foreach (var f in F)
            {
                var c = Corners(f);
                for (int i = 0; i < c.Length; i++)
                {
                    int a = c[i], b = c[(i + 1) % c.Length];
                    if (t[a] == t[b] || uses[(Math.Min(t[a], t[b]), Math.Max(t[a], t[b]))] != 1) continue;
                    if (!next.TryGetValue(t[b], out var l)) next[t[b]] = l = new List<(int, int)>();
                    l.Add((t[a], b));
                }
            }
            bool any = false;
            foreach (int start in next.Keys.ToList())
                while (next[start].Count > 0)
                {
                    var ring = new List<int>(); int cur = start; bool closed = false;
                    for (int g = 0; g < 1000000; g++)
                    {
                        if (!next.TryGetValue(cur, out var l) || l.Count == 0) break;
                        var (to, vFrom) = l[l.Count - 1]; l.RemoveAt(l.Count - 1);
                        ring.Add(vFrom);
                        if (to == start) { closed = true; break; }
                        cur = to;
                    }
                    if (!closed || ring.Count < 3) continue;
                    var pts = ring.Select(i => V[i]).ToList();
                    var n = Poly.Newell(pts);
                    if (n.Length <= 0) continue;
                    foreach (var tri in Poly.Triangulate(new[] { pts }, n, out _))
                        F.Add(new MeshFace(ring[tri[0]], ring[tri[1]], ring[tri[2]]));
                    any = true;
                }
            if (any && N.Count > 0) Normals.ComputeNormals();
            return true;
        }

        /// <summary>Gives each vertex one copy per group of its faces whose normals differ by more than the angle.</summary>
        public bool Unweld(double angleToleranceRadians, bool modifyNormals)
        {
            var fn = F.Select(FaceNormal).ToList();
            var byVertex = new Dictionary<int, List<(int face, int corner)>>();
            for (int fi = 0; fi < F.Count; fi++)
            {
                var c = Corners(F[fi]);
                for (int k = 0; k < c.Length; k++)
                {
                    if (!byVertex.TryGetValue(c[k], out var l)) byVertex[c[k]] = l = new List<(int, int)>();
                    if (!l.Any(x => x.face == fi)) l.Add((fi, k));
                }
            }
            var faces = F.Select(Corners).ToList();
            foreach (var kv in byVertex)
            {
                var groups = new List<(Vector3d n, List<(int face, int corner)> members)>();
                foreach (var m in kv.Value)
                {
                    var g = groups.FirstOrDefault(x => Vector3d.VectorAngle(x.n, fn[m.face]) <= angleToleranceRadians + 1e-9);
                    if (g.members == null) groups.Add((fn[m.face], new List<(int, int)> { m })); else g.members.Add(m);
                }
                for (int gi = 1; gi < groups.Count; gi++)
                {
                    V.Add(V[kv.Key]);
                    if (N.Count > 0) N.Add(N[kv.Key]);
                    foreach (var (face, _) in groups[gi].members)
                    {
                        var c = faces[face];
                        for (int k = 0; k < c.Length; k++) if (c[k] == kv.Key) c[k] = V.Count - 1;
                    }
                }
            }
            F = faces.Select(c => c.Length == 3 ? new MeshFace(c[0], c[1], c[2]) : new MeshFace(c[0], c[1], c[2], c[3])).ToList();
            if (N.Count != V.Count || modifyNormals) Normals.ComputeNormals();
            return true;
        }

        /// <summary>Joins vertices at one position whose faces' normals differ by no more than the angle.</summary>
        public bool Weld(double angleToleranceRadians)
        {
            var fn = F.Select(FaceNormal).ToList();
            var vn = new Vector3d[V.Count];
            for (int fi = 0; fi < F.Count; fi++) foreach (int i in Corners(F[fi]).Distinct()) vn[i] = vn[i] + fn[fi];
            var t = Topo(); var map = Enumerable.Range(0, V.Count).ToArray();
            var reps = new Dictionary<int, List<int>>();
            for (int i = 0; i < V.Count; i++)
            {
                if (!reps.TryGetValue(t[i], out var l)) reps[t[i]] = l = new List<int>();
                int r = l.FirstOrDefault(j => vn[j].IsZero || vn[i].IsZero || Vector3d.VectorAngle(vn[j], vn[i]) <= angleToleranceRadians + 1e-9, -1);
                if (r < 0) l.Add(i); else { map[i] = r; vn[r] = vn[r] + vn[i]; }
            }
            Remap(map);
            Compact();
            Normals.ComputeNormals();
            return true;
        }

        void Remap(int[] map) => F = F.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();

        /// <summary>Turns faces to agree with their neighbours across shared edges; a closed mesh then faces outward. Returns the count turned.</summary>
        public int UnifyNormals()
        {
            var t = Topo();
            var edgeFaces = new Dictionary<(int, int), List<int>>();
            for (int fi = 0; fi < F.Count; fi++)
            {
                var c = Corners(F[fi]);
                for (int i = 0; i < c.Length; i++)
                {
                    int a = t[c[i]], b = t[c[(i + 1) % c.Length]];
                    var k = (Math.Min(a, b), Math.Max(a, b));
                    if (!edgeFaces.TryGetValue(k, out var l)) edgeFaces[k] = l = new List<int>();
                    l.Add(fi);
                }
            }
            bool Walks(int fi, int a, int b)
            {
                var c = Corners(F[fi]);
                for (int i = 0; i < c.Length; i++) if (t[c[i]] == a && t[c[(i + 1) % c.Length]] == b) return true;
                return false;
            }
            var flip = new bool[F.Count]; var seen = new bool[F.Count]; int count = 0;
            for (int s = 0; s < F.Count; s++)
            {
                if (seen[s]) continue;
                seen[s] = true; var q = new Queue<int>(); q.Enqueue(s);
                while (q.Count > 0)
                {
                    int fi = q.Dequeue(); var c = Corners(F[fi]);
                    for (int i = 0; i < c.Length; i++)
                    {
                        int a = t[c[i]], b = t[c[(i + 1) % c.Length]];
                        if (flip[fi]) (a, b) = (b, a);
                        var l = edgeFaces[(Math.Min(a, b), Math.Max(a, b))];
                        if (l.Count != 2) continue;
                        int o = l[0] == fi ? l[1] : l[0];
                        if (seen[o]) continue;
                        seen[o] = true; flip[o] = Walks(o, a, b); q.Enqueue(o);
                    }
                }
            }
            for (int i = 0; i < F.Count; i++) if (flip[i]) { F[i] = Reverse(F[i]); count++; }
            if (IsClosed && (VolumeMassProperties.Compute(this)?.Volume ?? 0) < 0) { F = F.Select(Reverse).ToList(); count = F.Count - count; }
            if (N.Count > 0) Normals.ComputeNormals();
            return count;
        }

        static MeshFace Reverse(MeshFace f) => f.IsTriangle ? new MeshFace(f.A, f.C, f.B) : new MeshFace(f.A, f.D, f.C, f.B);

        /// <summary>Drops faces with bad or repeated corners and vertices no face uses.</summary>
        public bool Compact()
        {
            F = F.Where(f => Corners(f).All(i => i >= 0 && i < V.Count) && Corners(f).Distinct().Count() == Corners(f).Length).ToList();
            var used = new bool[V.Count];
            foreach (var f in F) foreach (int i in Corners(f)) used[i] = true;
            var map = new int[V.Count]; var nv = new List<Point3d>(); var nn = new List<Vector3d>();
            for (int i = 0; i < V.Count; i++)
            {
                map[i] = -1;
                if (!used[i]) continue;
                map[i] = nv.Count; nv.Add(V[i]);
                if (N.Count == V.Count) nn.Add(N[i]);
            }
            V = nv; N = nn;
            Remap(map);
            return true;
        }

        /// <summary>One mesh per face: its polygon (holes respected) ear-clipped into triangles.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            // meshingParameters is never read, so every face is ear-clipped the same way whatever
            // the settings, whereas RhinoCommon uses them to set mesh density and tolerance.
            if (brep == null) return null;
            var res = new List<Mesh>();
            foreach (var f in brep.Faces)
            {
                var tris = Poly.Triangulate(f.L, f.Pl.ZAxis, out var pts);
                if (tris.Count == 0) continue;
                var m = new Mesh { V = pts };
                foreach (var t in tris) m.F.Add(new MeshFace(t[0], t[1], t[2]));
                m.Compact();
                m.Normals.ComputeNormals();
                res.Add(m);
            }
            return res.ToArray();
        }
    }
}
