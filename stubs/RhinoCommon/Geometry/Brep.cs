// Stand-in for RhinoCommon (the CAD host's API): Brep as a set of planar polygon faces, BrepFace, BrepLoop. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// A boundary representation made of planar polygon faces (each with its own Surface). Two faces
    /// are joined where they share an edge within the brep's join tolerance; the brep is solid when
    /// every edge is shared by exactly two faces.
    /// </summary>
    [Serializable]
    public class Brep : GeometryBase
    {
        private readonly List<BrepFace> _faces = new List<BrepFace>();
        private double _tolerance = 1e-6;

        /// <summary>Creates an empty brep.</summary>
        public Brep()
        {
        }

        /// <summary>The faces.</summary>
        public BrepFaceList Faces => new BrepFaceList(_faces);

        /// <summary>The surfaces under the faces, in face order.</summary>
        public BrepSurfaceList Surfaces => new BrepSurfaceList(_faces.Select(f => f.UnderlyingSurface()).ToList());

        /// <summary>All loops of all faces.</summary>
        public BrepLoopList Loops => new BrepLoopList(_faces.SelectMany(f => f.Loops).ToList());

        /// <inheritdoc/>
        public override bool IsValid => base.IsValid && _faces.Count > 0 && _faces.All(f => f.IsValid);

        /// <summary>True when every edge is shared by exactly two faces.</summary>
        public bool IsSolid => _faces.Count > 0 && EdgeGroups().All(g => g.Count == 2);

        /// <summary>True for a single-face brep.</summary>
        public bool IsSurface => _faces.Count == 1;

        internal BrepFace AddFace(Surface surface)
        {
            var face = new BrepFace(_faces.Count, surface);
            _faces.Add(face);
            return face;
        }

        /// <summary>A deep copy: faces, surfaces and every user dictionary.</summary>
        public Brep DuplicateBrep()
        {
            var copy = CopyUserDataTo(new Brep { _tolerance = _tolerance });
            foreach (var f in _faces)
                copy.AddFace(f.UnderlyingSurface().DuplicateSurface());
            return copy;
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => DuplicateBrep();

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            _faces.ForEach(f => f.UnderlyingSurface().Transform(xform));
            return true;
        }

        internal override IEnumerable<Point3d> BoundingPoints() => _faces.SelectMany(f => f.UnderlyingSurface().BoundingPoints());

        /// <summary>Reverses every face.</summary>
        public void Flip() => _faces.ForEach(f => f.UnderlyingSurface().Reverse());

        /// <summary>Adds copies of another brep's faces.</summary>
        public void Append(Brep other)
        {
            foreach (var f in other._faces)
                AddFace(f.UnderlyingSurface().DuplicateSurface());
        }

        /// <summary>Total face area.</summary>
        public double GetArea() => _faces.Sum(f => f.UnderlyingSurface().GetArea(out _));

        private double SignedVolume() =>
            _faces.Sum(f => f.UnderlyingSurface().GetArea(out var c) * (new Vector3d(c) * f.UnderlyingSurface().Normal)) / 3;

        /// <summary>Closest point on any face.</summary>
        public Point3d ClosestPoint(Point3d testPoint) =>
            _faces.Select(f => f.UnderlyingSurface().ClosestPoint(testPoint))
                .OrderBy(p => p.DistanceToSquared(testPoint)).DefaultIfEmpty(Point3d.Unset).First();

        /// <summary>Every edge once, as a line curve.</summary>
        public Curve[] DuplicateEdgeCurves() => EdgeGroups().Select(g => (Curve)new LineCurve(new Line(g[0].A, g[0].B))).ToArray();

        /// <summary>Naked edges (used by one face) of outer and/or inner loops, as line curves.</summary>
        public Curve[] DuplicateNakedEdgeCurves(bool outer, bool inner) =>
            EdgeGroups().Where(g => g.Count == 1 && (g[0].Outer ? outer : inner))
                .Select(g => (Curve)new LineCurve(new Line(g[0].A, g[0].B))).ToArray();

        /// <summary>True when both breps have matching faces (same vertices within the tolerance).</summary>
        public bool IsDuplicate(Brep other, double tolerance)
        {
            if (other == null || other._faces.Count != _faces.Count)
                return false;
            bool Same(Surface a, Surface b) =>
                a.Outer.Count == b.Outer.Count && a.Outer.All(p => b.Outer.Any(q => q.DistanceTo(p) <= tolerance));
            return _faces.All(f => other._faces.Any(g => Same(f.UnderlyingSurface(), g.UnderlyingSurface())));
        }

        /// <summary>
        /// Adds a planar face in each closed loop of naked edges. Returns the capped copy, or null
        /// when nothing could be capped.
        /// </summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            var naked = EdgeGroups().Where(g => g.Count == 1).Select(g => (g[0].A, g[0].B)).ToList();
            var loops = GeoUtil.Chain(naked, tolerance);
            var caps = loops.Select(l => new Surface(Enumerable.Reverse(l))).Where(s => s.IsPlanar(tolerance)).ToList();
            if (caps.Count == 0)
                return null;
            var result = DuplicateBrep();
            result._tolerance = Math.Max(_tolerance, tolerance);
            caps.ForEach(s => result.AddFace(s));
            result.Orient();
            return result;
        }

        /// <summary>Not done by the stand-in: faces are kept as they are; returns false.</summary>
        public bool MergeCoplanarFaces(double tolerance) => false;

        /// <summary>Not done by the stand-in: faces are kept as they are; returns false.</summary>
        public bool MergeCoplanarFaces(double tolerance, double angleTolerance) => false;

        /// <summary>Not done by the stand-in (edges are matched geometrically anyway); returns 0.</summary>
        public int JoinNakedEdges(double tolerance) => 0;

        /// <summary>Not done by the stand-in; returns whether the brep is valid.</summary>
        public bool Repair(double tolerance) => IsValid;

        /// <summary>Not done by the stand-in: no split is computed; returns an empty array.</summary>
        public static Brep[] CreateBooleanSplit(Brep brep, Brep cutter, double tolerance) => new Brep[0];

        /// <summary>Converts a brep (copy), surface, face, extrusion or mesh to a brep; null otherwise.</summary>
        public static Brep TryConvertBrep(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Brep b:
                    return b.DuplicateBrep();
                case BrepFace f:
                    return f.DuplicateFace(false);
                case Extrusion e:
                    return e.ToBrep();
                case Surface s:
                    var brep = new Brep();
                    brep.AddFace(s.DuplicateSurface());
                    return brep;
                case Mesh m:
                    var fromMesh = new Brep();
                    foreach (var face in m.Faces)
                        fromMesh.AddFace(new Surface(face.Indices().Select(i => (Point3d)m.Vertices[i])));
                    return fromMesh.IsValid ? fromMesh : null;
                default:
                    return null;
            }
        }

        /// <summary>A single planar face through four corners; null when they are not planar.</summary>
        public static Brep CreateFromCornerPoints(Point3d a, Point3d b, Point3d c, Point3d d, double tolerance)
        {
            var s = new Surface(new[] { a, b, c, d });
            if (!s.IsPlanar(Math.Max(tolerance, 1e-9)))
                return null;
            var brep = new Brep();
            brep.AddFace(s);
            return brep;
        }

        /// <summary>A closed box brep with outward normals on a bounding box.</summary>
        public static Brep CreateFromBox(BoundingBox box) => box.IsValid ? CreateFromBox(box.GetCorners()) : null;

        /// <summary>
        /// A closed box brep from eight corners: bottom four counter-clockwise seen from above, then
        /// the top four in the same order (the order of BoundingBox.GetCorners).
        /// </summary>
        public static Brep CreateFromBox(IEnumerable<Point3d> corners)
        {
            var c = corners?.ToArray();
            if (c == null || c.Length != 8)
                return null;
            var brep = new Brep();
            int[][] quads = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            foreach (var q in quads)
                brep.AddFace(new Surface(q.Select(i => c[i])));
            if (brep.SignedVolume() < 0)
                brep.Flip();
            return brep;
        }

        /// <summary>Planar breps from one closed planar curve.</summary>
        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        /// <summary>
        /// One single-face brep per closed planar curve (open curves are first joined end to end into
        /// loops); a curve lying inside a larger coplanar one becomes a hole of it. Null when no curve gives a face.
        /// </summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var curves = (inputLoops ?? Enumerable.Empty<Curve>()).Where(c => c != null).ToList();
            var segments = curves.Where(c => !c.IsClosed).SelectMany(c => c.Points.Zip(c.Points.Skip(1), (a, b) => (a, b))).ToList();
            var joined = GeoUtil.Chain(segments, Math.Max(tolerance, 1e-9)).Select(l => (Curve)new PolylineCurve(l.Concat(l.Take(1))));
            var loops = curves.Where(c => c.IsClosed).Concat(joined)
                .Where(c => c.IsPlanar(Math.Max(tolerance, 1e-9)))
                .Select(c => new Surface(c.Points))
                .Where(s => s.IsValid)
                .OrderByDescending(s => s.GetArea(out _))
                .ToList();
            var outers = new List<Surface>();
            foreach (var s in loops)
            {
                var host = outers.FirstOrDefault(o =>
                    o.TryGetPlane(out var pl, double.MaxValue)
                    && s.Outer.All(p => Math.Abs(pl.DistanceTo(p)) <= Math.Max(tolerance, 1e-9))
                    && o.Contains(GeoUtil.Average(s.Outer), pl) && !o.Inner.Any(h => new Surface(h).Contains(GeoUtil.Average(s.Outer), pl)));
                if (host != null)
                    host.Inner.Add(s.Outer);
                else
                {
                    // Outer loops run counter-clockwise about the curve's own normal.
                    outers.Add(s);
                }
            }
            if (outers.Count == 0)
                return null;
            return outers.Select(o =>
            {
                var b = new Brep();
                b.AddFace(o);
                return b;
            }).ToArray();
        }

        /// <summary>Joins breps that share edges within the tolerance; faces are copied and oriented consistently.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var all = new Brep { _tolerance = Math.Max(tolerance, 1e-9) };
            foreach (var b in brepsToJoin ?? Enumerable.Empty<Brep>())
                if (b != null)
                    all.Append(b);
            if (all._faces.Count == 0)
                return new Brep[0];
            var result = new List<Brep>();
            foreach (var component in all.Components())
            {
                var brep = new Brep { _tolerance = all._tolerance };
                component.ForEach(i => brep.AddFace(all._faces[i].UnderlyingSurface()));
                brep.Orient();
                result.Add(brep);
            }
            return result.ToArray();
        }

        /// <summary>Joins the breps (no trimming is done by the stand-in).</summary>
        public static Brep[] CreateSolid(IEnumerable<Brep> breps, double tolerance) => JoinBreps(breps, tolerance);

        /// <summary>One brep holding copies of all faces, without joining.</summary>
        public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance)
        {
            var merged = new Brep { _tolerance = Math.Max(tolerance, 1e-9) };
            foreach (var b in brepsToMerge ?? Enumerable.Empty<Brep>())
                if (b != null)
                    merged.Append(b);
            return merged._faces.Count == 0 ? null : merged;
        }

        internal struct Edge
        {
            public Point3d A, B;
            public int Face;
            public bool Outer;
        }

        /// <summary>Directed loop edges grouped by the undirected edge they lie on.</summary>
        internal List<List<Edge>> EdgeGroups()
        {
            var groups = new List<List<Edge>>();
            for (var fi = 0; fi < _faces.Count; fi++)
            {
                var s = _faces[fi].UnderlyingSurface();
                foreach (var loop in s.Loops())
                    for (var i = 0; i < loop.Count; i++)
                    {
                        var e = new Edge { A = loop[i], B = loop[(i + 1) % loop.Count], Face = fi, Outer = ReferenceEquals(loop, s.Outer) };
                        if (e.A.DistanceTo(e.B) <= _tolerance)
                            continue;
                        var g = groups.FirstOrDefault(x => SameEdge(x[0], e));
                        if (g == null)
                            groups.Add(new List<Edge> { e });
                        else
                            g.Add(e);
                    }
            }
            return groups;
        }

        private bool SameEdge(Edge a, Edge b) =>
            (a.A.DistanceTo(b.A) <= _tolerance && a.B.DistanceTo(b.B) <= _tolerance)
            || (a.A.DistanceTo(b.B) <= _tolerance && a.B.DistanceTo(b.A) <= _tolerance);

        /// <summary>Face indices of each edge-connected group of faces.</summary>
        private List<List<int>> Components()
        {
            var parent = Enumerable.Range(0, _faces.Count).ToArray();
            int Find(int i) => parent[i] == i ? i : parent[i] = Find(parent[i]);
            foreach (var g in EdgeGroups())
                for (var k = 1; k < g.Count; k++)
                    parent[Find(g[k].Face)] = Find(g[0].Face);
            return Enumerable.Range(0, _faces.Count).GroupBy(Find).Select(x => x.ToList()).ToList();
        }

        /// <summary>Flips faces so that neighbours run shared edges in opposite directions, and solids point outward.</summary>
        internal void Orient()
        {
            var flip = new bool?[_faces.Count];
            var links = EdgeGroups().Where(g => g.Count == 2 && g[0].Face != g[1].Face).ToList();
            for (var start = 0; start < _faces.Count; start++)
            {
                if (flip[start] != null)
                    continue;
                flip[start] = false;
                var queue = new Queue<int>(new[] { start });
                while (queue.Count > 0)
                {
                    var f = queue.Dequeue();
                    foreach (var g in links.Where(x => x[0].Face == f || x[1].Face == f))
                    {
                        var other = g[0].Face == f ? g[1].Face : g[0].Face;
                        if (flip[other] != null)
                            continue;
                        var sameDirection = g[0].A.DistanceTo(g[1].A) <= _tolerance;
                        flip[other] = flip[f] ^ sameDirection;
                        queue.Enqueue(other);
                    }
                }
            }
            for (var i = 0; i < _faces.Count; i++)
                if (flip[i] == true)
                    _faces[i].UnderlyingSurface().Reverse();
            if (IsSolid && SignedVolume() < 0)
                Flip();
        }
    }

    /// <summary>A face of a brep: a view on its underlying planar surface, whose user data it shares.</summary>
    [Serializable]
    public class BrepFace : Surface
    {
        private readonly Surface _surface;

        internal BrepFace(int index, Surface surface) : base(null)
        {
            FaceIndex = index;
            _surface = surface;
            Outer = surface.Outer;
            Inner = surface.Inner;
        }

        /// <summary>Index of this face in the brep.</summary>
        public int FaceIndex { get; }

        /// <summary>The underlying surface's user data (a face keeps no data of its own).</summary>
        public override ArchivableDictionary UserDictionary => _surface.UserDictionary;

        /// <summary>The loops of this face, outer first.</summary>
        public BrepLoopList Loops => new BrepLoopList(_surface.Loops().Select(l => new BrepLoop(l)).ToList());

        /// <summary>The component index of this face.</summary>
        public ComponentIndex ComponentIndex() => new ComponentIndex(ComponentIndexType.BrepFace, FaceIndex);

        /// <summary>The surface under the face (same object each call, shared with Brep.Surfaces).</summary>
        public Surface UnderlyingSurface() => _surface;

        /// <summary>A new single-face brep with a copy of this face and its surface user data.</summary>
        public Brep DuplicateFace(bool duplicateMeshes)
        {
            var brep = new Brep();
            brep.AddFace(_surface.DuplicateSurface());
            return brep;
        }

        /// <inheritdoc/>
        public override Surface DuplicateSurface() => _surface.DuplicateSurface();

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => DuplicateFace(false);
    }

    /// <summary>A closed loop of a brep face.</summary>
    public class BrepLoop
    {
        private readonly List<Point3d> _points;

        internal BrepLoop(List<Point3d> points)
        {
            _points = points;
        }

        /// <summary>The loop as a closed polyline curve.</summary>
        public Curve To3dCurve() => new PolylineCurve(_points.Concat(_points.Take(1)));
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The faces of a brep.</summary>
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly List<BrepFace> _items;

        internal BrepFaceList(List<BrepFace> items)
        {
            _items = items;
        }

        /// <summary>Number of faces.</summary>
        public int Count => _items.Count;

        /// <summary>The face at an index.</summary>
        public BrepFace this[int index] => _items[index];

        /// <summary>Shrinking the underlying surfaces to the trims has nothing to do on planar polygons; returns true.</summary>
        public bool ShrinkFaces() => true;

        /// <inheritdoc/>
        public IEnumerator<BrepFace> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The surfaces of a brep, in face order.</summary>
    public class BrepSurfaceList : IEnumerable<Surface>
    {
        private readonly List<Surface> _items;

        internal BrepSurfaceList(List<Surface> items)
        {
            _items = items;
        }

        /// <summary>The surface at an index.</summary>
        public Surface this[int index] => _items[index];

        /// <inheritdoc/>
        public IEnumerator<Surface> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The loops of a brep or face.</summary>
    public class BrepLoopList : IEnumerable<BrepLoop>
    {
        private readonly List<BrepLoop> _items;

        internal BrepLoopList(List<BrepLoop> items)
        {
            _items = items;
        }

        /// <inheritdoc/>
        public IEnumerator<BrepLoop> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
