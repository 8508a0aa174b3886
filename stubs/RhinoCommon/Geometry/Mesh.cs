// Stand-in for RhinoCommon (the CAD host's API): Mesh with vertices, triangle/quad faces and vertex colours. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A polygon mesh of triangles and quads.</summary>
    [Serializable]
    public class Mesh : GeometryBase
    {
        /// <summary>Creates an empty mesh.</summary>
        public Mesh()
        {
            Vertices = new MeshVertexList();
            Faces = new MeshFaceList(this);
            VertexColors = new MeshVertexColorList(this);
        }

        /// <summary>The vertices.</summary>
        public MeshVertexList Vertices { get; }

        /// <summary>The faces.</summary>
        public MeshFaceList Faces { get; }

        /// <summary>One colour per vertex, or empty.</summary>
        public MeshVertexColorList VertexColors { get; }

        /// <inheritdoc/>
        public override bool IsValid =>
            base.IsValid && Vertices.Count > 0 && Faces.Count > 0 && Faces.All(f => f.Indices().All(i => i >= 0 && i < Vertices.Count));

        /// <summary>Adds a copy of another mesh's vertices, faces and colours.</summary>
        public void Append(Mesh other)
        {
            if (other == null)
                return;
            var offset = Vertices.Count;
            if (VertexColors.Count == 0 && other.VertexColors.Count > 0 && offset > 0)
                VertexColors.Fill(offset, Color.Empty);
            foreach (var v in other.Vertices)
                Vertices.Add(v);
            foreach (var f in other.Faces)
                Faces.AddFace(new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset));
            if (other.VertexColors.Count > 0)
                other.VertexColors.ToList().ForEach(c => VertexColors.Add(c));
            else if (VertexColors.Count > 0)
                VertexColors.Fill(Vertices.Count, Color.Empty);
        }

        /// <summary>Appends several meshes.</summary>
        public void Append(IEnumerable<Mesh> meshes)
        {
            foreach (var m in meshes)
                Append(m);
        }

        /// <summary>A deep copy with user data.</summary>
        public Mesh DuplicateMesh()
        {
            var copy = CopyUserDataTo(new Mesh());
            copy.Append(this);
            return copy;
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => DuplicateMesh();

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            for (var i = 0; i < Vertices.Count; i++)
                Vertices.SetVertex(i, xform * (Point3d)Vertices[i]);
            return true;
        }

        internal override IEnumerable<Point3d> BoundingPoints() => Vertices.Select(v => (Point3d)v);

        /// <summary>Nothing to rebuild: normals are computed from the faces when needed.</summary>
        public void RebuildNormals()
        {
        }

        /// <summary>Not done by the stand-in: face orientation is kept; returns 0 faces changed.</summary>
        public int UnifyNormals() => 0;

        /// <summary>Boundary edges (used by one face, matched by vertex position) chained into polylines.</summary>
        public Polyline[] GetNakedEdges()
        {
            var edges = new List<(Point3d, Point3d)>();
            var counts = new Dictionary<(Point3d, Point3d), int>();
            foreach (var f in Faces)
            {
                var idx = f.Indices().ToArray();
                for (var i = 0; i < idx.Length; i++)
                {
                    Point3d a = Vertices[idx[i]], b = Vertices[idx[(i + 1) % idx.Length]];
                    var key = Compare(a, b) <= 0 ? (a, b) : (b, a);
                    counts[key] = counts.TryGetValue(key, out var n) ? n + 1 : 1;
                    edges.Add((a, b));
                }
            }
            var naked = edges.Where(e => counts[Compare(e.Item1, e.Item2) <= 0 ? e : (e.Item2, e.Item1)] == 1).ToList();
            return GeoUtil.Chain(naked, 1e-9, true).Select(l => new Polyline(l)).ToArray();
        }

        private static int Compare(Point3d a, Point3d b) =>
            a.X != b.X ? a.X.CompareTo(b.X) : a.Y != b.Y ? a.Y.CompareTo(b.Y) : a.Z.CompareTo(b.Z);

        /// <summary>Closest point on the mesh within a distance (0 = any); returns the face index or -1.</summary>
        public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, double maximumDistance)
        {
            pointOnMesh = Point3d.Unset;
            var best = -1;
            var bestD = double.MaxValue;
            for (var fi = 0; fi < Faces.Count; fi++)
            {
                var f = Faces[fi];
                var s = new Surface(f.Indices().Select(i => (Point3d)Vertices[i]));
                var c = s.ClosestPoint(testPoint);
                var d = c.DistanceTo(testPoint);
                if (c.IsValid && d < bestD && (maximumDistance <= 0 || d <= maximumDistance))
                {
                    bestD = d;
                    best = fi;
                    pointOnMesh = c;
                }
            }
            return best;
        }

        /// <summary>Meshes each planar face of a brep (ear-clipped triangles, holes respected): one mesh per face.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null)
                return null;
            var result = new List<Mesh>();
            foreach (var face in brep.Faces)
            {
                var s = face.UnderlyingSurface();
                if (!s.IsValid)
                    continue;
                var mesh = new Mesh();
                foreach (var tri in GeoUtil.Triangulate(s.Outer, s.Inner, s.Normal))
                {
                    var i = mesh.Vertices.Count;
                    tri.ToList().ForEach(p => mesh.Vertices.Add(p));
                    mesh.Faces.AddFace(i, i + 1, i + 2);
                }
                result.Add(mesh);
            }
            return result.ToArray();
        }
    }

    /// <summary>A mesh face: three (C == D) or four vertex indices.</summary>
    [Serializable]
    public struct MeshFace
    {
        /// <summary>Creates a triangle.</summary>
        public MeshFace(int a, int b, int c) : this(a, b, c, c)
        {
        }

        /// <summary>Creates a quad.</summary>
        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>First vertex index.</summary>
        public int A { get; set; }

        /// <summary>Second vertex index.</summary>
        public int B { get; set; }

        /// <summary>Third vertex index.</summary>
        public int C { get; set; }

        /// <summary>Fourth vertex index (equals C for a triangle).</summary>
        public int D { get; set; }

        /// <summary>True for a quad.</summary>
        public bool IsQuad => C != D;

        internal IEnumerable<int> Indices() => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The vertices of a mesh.</summary>
    public class MeshVertexList : IEnumerable<Point3f>
    {
        private readonly List<Point3f> _items = new List<Point3f>();

        /// <summary>Number of vertices.</summary>
        public int Count => _items.Count;

        /// <summary>The vertex at an index.</summary>
        public Point3f this[int index] => _items[index];

        /// <summary>Adds a vertex; returns its index.</summary>
        public int Add(double x, double y, double z) => Add(new Point3f((float)x, (float)y, (float)z));

        /// <summary>Adds a vertex; returns its index.</summary>
        public int Add(Point3d vertex) => Add(vertex.X, vertex.Y, vertex.Z);

        /// <summary>Adds a vertex; returns its index.</summary>
        internal int Add(Point3f vertex)
        {
            _items.Add(vertex);
            return _items.Count - 1;
        }

        /// <summary>Replaces a vertex.</summary>
        internal bool SetVertex(int index, Point3d vertex)
        {
            _items[index] = (Point3f)vertex;
            return true;
        }

        /// <inheritdoc/>
        public IEnumerator<Point3f> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The faces of a mesh.</summary>
    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly List<MeshFace> _items = new List<MeshFace>();
        private readonly Mesh _mesh;

        internal MeshFaceList(Mesh mesh)
        {
            _mesh = mesh;
        }

        /// <summary>Number of faces.</summary>
        public int Count => _items.Count;

        /// <summary>The face at an index.</summary>
        public MeshFace this[int index] => _items[index];

        /// <summary>Adds a face; returns its index.</summary>
        public int AddFace(MeshFace face)
        {
            _items.Add(face);
            return _items.Count - 1;
        }

        /// <summary>Adds a triangle; returns its index.</summary>
        public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));

        /// <summary>Adds a quad; returns its index.</summary>
        public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));

        /// <summary>Centre of a face (average of its corners).</summary>
        public Point3d GetFaceCenter(int index) => GeoUtil.Average(_items[index].Indices().Select(i => (Point3d)_mesh.Vertices[i]));

        /// <inheritdoc/>
        public IEnumerator<MeshFace> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The per-vertex colours of a mesh.</summary>
    public class MeshVertexColorList : IEnumerable<Color>
    {
        private readonly List<Color> _items = new List<Color>();
        private readonly Mesh _mesh;

        internal MeshVertexColorList(Mesh mesh)
        {
            _mesh = mesh;
        }

        /// <summary>Number of colours.</summary>
        public int Count => _items.Count;

        /// <summary>Adds a colour; returns its index.</summary>
        public int Add(Color color)
        {
            _items.Add(color);
            return _items.Count - 1;
        }

        /// <summary>Gives every vertex the same colour.</summary>
        public bool CreateMonotoneMesh(Color baseColor)
        {
            _items.Clear();
            Fill(_mesh.Vertices.Count, baseColor);
            return true;
        }

        internal void Fill(int count, Color color)
        {
            while (_items.Count < count)
                _items.Add(color);
        }

        /// <inheritdoc/>
        public IEnumerator<Color> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
