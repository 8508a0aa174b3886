// Stand-in for RhinoCommon (the CAD host's API): GeometryBase, Point, ComponentIndex, MeshingParameters, AreaMassProperties. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Collections;

namespace Rhino.Geometry
{
    /// <summary>Base class of every geometry object: user data, validity, bounding box, transform, duplicate.</summary>
    [Serializable]
    public abstract class GeometryBase : IDisposable
    {
        private ArchivableDictionary _userDictionary;

        /// <summary>User data stored on this geometry; copied by Duplicate.</summary>
        public virtual ArchivableDictionary UserDictionary => _userDictionary ?? (_userDictionary = new ArchivableDictionary());

        /// <summary>True when the geometry is usable.</summary>
        public virtual bool IsValid => !Disposed;

        /// <summary>True after Dispose.</summary>
        public bool Disposed { get; private set; }

        /// <summary>Marks the geometry disposed.</summary>
        public void Dispose()
        {
            Disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>The points that span this geometry, used for bounding boxes.</summary>
        internal abstract IEnumerable<Point3d> BoundingPoints();

        /// <summary>Applies a transformation to the geometry itself.</summary>
        public abstract bool Transform(Transform xform);

        /// <summary>A deep copy, user data included.</summary>
        public abstract GeometryBase Duplicate();

        /// <summary>A copy of this geometry (same as Duplicate here).</summary>
        public GeometryBase DuplicateShallow() => Duplicate();

        /// <summary>World-aligned bounding box (exact for these polygonal stand-ins, whatever the flag).</summary>
        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(BoundingPoints());

        /// <summary>Copies this object's user dictionary to a duplicate.</summary>
        internal T CopyUserDataTo<T>(T target) where T : GeometryBase
        {
            if (_userDictionary != null)
                target._userDictionary = _userDictionary.Clone();
            return target;
        }
    }

    /// <summary>A point object (geometry wrapper around a Point3d).</summary>
    [Serializable]
    public class Point : GeometryBase
    {
        /// <summary>Creates a point object at a location.</summary>
        public Point(Point3d location)
        {
            Location = location;
        }

        /// <summary>The location.</summary>
        public Point3d Location { get; set; }

        /// <inheritdoc/>
        public override bool IsValid => base.IsValid && Location.IsValid;

        internal override IEnumerable<Point3d> BoundingPoints() => new[] { Location };

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            Location = xform * Location;
            return true;
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => CopyUserDataTo(new Point(Location));
    }

    /// <summary>A text label at a point (added by ObjectTable.AddTextDot).</summary>
    [Serializable]
    public class TextDot : GeometryBase
    {
        /// <summary>Creates a dot with a text at a location.</summary>
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        /// <summary>The label.</summary>
        public string Text { get; set; }

        /// <summary>The location.</summary>
        public Point3d Point { get; set; }

        internal override IEnumerable<Point3d> BoundingPoints() => new[] { Point };

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            Point = xform * Point;
            return true;
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => CopyUserDataTo(new TextDot(Text, Point));
    }

    /// <summary>A non-linear deformation of space (no morphs are provided by the stand-in).</summary>
    public abstract class SpaceMorph
    {
    }

    /// <summary>Kind of sub-object a ComponentIndex points to.</summary>
    public enum ComponentIndexType
    {
        /// <summary>Not a sub-object.</summary>
        InvalidType = 0,

        /// <summary>A brep face.</summary>
        BrepFace = 3
    }

    /// <summary>Identifies a sub-object (face, edge, ...) of a geometry.</summary>
    [Serializable]
    public struct ComponentIndex
    {
        /// <summary>Creates an index of a sub-object.</summary>
        public ComponentIndex(ComponentIndexType type, int index)
        {
            ComponentIndexType = type;
            Index = index;
        }

        /// <summary>Kind of sub-object.</summary>
        public ComponentIndexType ComponentIndexType { get; }

        /// <summary>Index of the sub-object in its list.</summary>
        public int Index { get; }

        /// <summary>The index meaning "no sub-object".</summary>
        public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);
    }

    /// <summary>Settings for turning surfaces into meshes (planar faces are always meshed exactly here).</summary>
    [Serializable]
    public class MeshingParameters
    {
        /// <summary>Default settings.</summary>
        public static MeshingParameters Default => new MeshingParameters();

        /// <summary>Settings for the fewest faces.</summary>
        public static MeshingParameters Minimal => new MeshingParameters();

        /// <summary>Settings for quick render meshes.</summary>
        public static MeshingParameters FastRenderMesh => new MeshingParameters();

        /// <summary>Shortest edge wanted (not used by the planar mesher).</summary>
        public double MinimumEdgeLength { get; set; } = 0.0001;
    }

    /// <summary>Area and centroid of planar geometry.</summary>
    public class AreaMassProperties
    {
        private AreaMassProperties(double area, Point3d centroid)
        {
            Area = area;
            Centroid = centroid;
        }

        /// <summary>Total area.</summary>
        public double Area { get; }

        /// <summary>Area centroid.</summary>
        public Point3d Centroid { get; }

        /// <summary>Area properties of a planar face or surface.</summary>
        public static AreaMassProperties Compute(Surface surface) => surface == null ? null : Combine(new[] { surface });

        /// <summary>Area properties of the region inside a closed planar curve; null for an open curve.</summary>
        public static AreaMassProperties Compute(Curve curve)
        {
            if (curve == null || !curve.IsClosed)
                return null;
            var pts = curve.Points.Take(curve.Points.Count - 1).ToList();
            var area = GeoUtil.PolygonArea(pts, out var centroid);
            return new AreaMassProperties(area, centroid);
        }

        private static AreaMassProperties Combine(IEnumerable<Surface> surfaces)
        {
            double total = 0;
            var sum = new Vector3d();
            foreach (var s in surfaces)
            {
                var a = s.GetArea(out var c);
                total += a;
                sum += new Vector3d(c) * a;
            }
            return new AreaMassProperties(total, total > 0 ? GeoUtil.AsPoint(sum / total) : Point3d.Unset);
        }
    }

    /// <summary>Polygon helpers for the planar stand-in geometry.</summary>
    internal static class GeoUtil
    {
        /// <summary>The point at the tip of a vector.</summary>
        public static Point3d AsPoint(Vector3d v) => new Point3d(v.X, v.Y, v.Z);

        /// <summary>Average of points.</summary>
        public static Point3d Average(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            if (list.Count == 0)
                return Point3d.Unset;
            return new Point3d(list.Average(p => p.X), list.Average(p => p.Y), list.Average(p => p.Z));
        }

        /// <summary>Newell normal of a polygon (length = twice the area), no closing point expected.</summary>
        public static Vector3d NewellNormal(IList<Point3d> pts)
        {
            var n = new Vector3d();
            for (var i = 0; i < pts.Count; i++)
            {
                var a = pts[i];
                var b = pts[(i + 1) % pts.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            return n;
        }

        /// <summary>Area and centroid of a planar polygon (no closing point).</summary>
        public static double PolygonArea(IList<Point3d> pts, out Point3d centroid)
        {
            centroid = Average(pts);
            if (pts.Count < 3)
                return 0;
            var n = NewellNormal(pts);
            var area = n.Length / 2;
            if (area <= 0 || !n.Unitize())
                return 0;
            // Fan from the first vertex; signed sub-areas weight the sub-centroids.
            var sum = new Vector3d();
            double total = 0;
            for (var i = 1; i < pts.Count - 1; i++)
            {
                var a = Vector3d.CrossProduct(pts[i] - pts[0], pts[i + 1] - pts[0]) * n / 2;
                var c = new Vector3d(pts[0] + new Vector3d(pts[i]) + new Vector3d(pts[i + 1])) / 3;
                sum += c * a;
                total += a;
            }
            if (Math.Abs(total) > 0)
                centroid = AsPoint(sum / total);
            return area;
        }

        /// <summary>Drops a repeated closing point.</summary>
        public static List<Point3d> Open(IEnumerable<Point3d> points)
        {
            var list = points.ToList();
            if (list.Count > 1 && list[0].DistanceTo(list[list.Count - 1]) < 1e-12)
                list.RemoveAt(list.Count - 1);
            return list;
        }

        /// <summary>
        /// Chains directed segments into loops of points (no closing point) by matching ends within the
        /// tolerance; open chains are kept only when asked (then the last point is included).
        /// </summary>
        public static List<List<Point3d>> Chain(List<(Point3d A, Point3d B)> segments, double tolerance, bool keepOpen = false)
        {
            var left = new List<(Point3d A, Point3d B)>(segments);
            var result = new List<List<Point3d>>();
            while (left.Count > 0)
            {
                var chain = new List<Point3d> { left[0].A, left[0].B };
                left.RemoveAt(0);
                while (true)
                {
                    var end = chain[chain.Count - 1];
                    var next = left.FindIndex(s => s.A.DistanceTo(end) <= tolerance);
                    if (next < 0)
                        break;
                    chain.Add(left[next].B);
                    left.RemoveAt(next);
                }
                var closed = chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tolerance;
                if (closed)
                    chain.RemoveAt(chain.Count - 1);
                if (closed || keepOpen)
                    result.Add(closed && keepOpen ? chain.Concat(chain.Take(1)).ToList() : chain);
            }
            return result;
        }

        /// <summary>Closest point on a segment.</summary>
        public static Point3d ClosestOnSegment(Point3d a, Point3d b, Point3d p) => new Line(a, b).ClosestPoint(p, true);

        /// <summary>Triangulates a planar polygon with holes by ear clipping after bridging holes; returns vertex triples.</summary>
        public static List<Point3d[]> Triangulate(List<Point3d> outer, IList<List<Point3d>> holes, Vector3d normal)
        {
            var ring = MergeHoles(outer, holes, normal);
            var result = new List<Point3d[]>();
            var plane = new Plane(ring.Count > 0 ? ring[0] : Point3d.Origin, normal);
            var uv = ring.Select(p => { plane.ClosestParameter(p, out var u, out var v); return (u, v); }).ToList();
            var idx = Enumerable.Range(0, ring.Count).ToList();
            var guard = 0;
            while (idx.Count > 3 && guard++ < 10000)
            {
                var clipped = false;
                for (var i = 0; i < idx.Count; i++)
                {
                    int ia = idx[(i + idx.Count - 1) % idx.Count], ib = idx[i], ic = idx[(i + 1) % idx.Count];
                    if (Cross(uv[ia], uv[ib], uv[ic]) <= 1e-14)
                        continue;
                    var ear = true;
                    foreach (var j in idx)
                    {
                        if (j == ia || j == ib || j == ic || ring[j].DistanceTo(ring[ia]) < 1e-12 || ring[j].DistanceTo(ring[ib]) < 1e-12 || ring[j].DistanceTo(ring[ic]) < 1e-12)
                            continue;
                        if (InTriangle(uv[j], uv[ia], uv[ib], uv[ic]))
                        {
                            ear = false;
                            break;
                        }
                    }
                    if (!ear)
                        continue;
                    result.Add(new[] { ring[ia], ring[ib], ring[ic] });
                    idx.RemoveAt(i);
                    clipped = true;
                    break;
                }
                if (!clipped)
                {
                    // Degenerate rest: finish with a fan.
                    for (var i = 1; i < idx.Count - 1; i++)
                        result.Add(new[] { ring[idx[0]], ring[idx[i]], ring[idx[i + 1]] });
                    return result;
                }
            }
            if (idx.Count == 3)
                result.Add(new[] { ring[idx[0]], ring[idx[1]], ring[idx[2]] });
            return result;
        }

        /// <summary>Joins each hole to the outer ring by a bridge between their nearest vertices.</summary>
        private static List<Point3d> MergeHoles(List<Point3d> outer, IList<List<Point3d>> holes, Vector3d normal)
        {
            var ring = new List<Point3d>(outer);
            if (holes == null)
                return ring;
            foreach (var hole in holes.Where(h => h.Count >= 3))
            {
                // Holes run opposite to the outer loop.
                var h = new List<Point3d>(hole);
                if (NewellNormal(h) * normal > 0)
                    h.Reverse();
                int bi = 0, bj = 0;
                var best = double.MaxValue;
                for (var i = 0; i < ring.Count; i++)
                    for (var j = 0; j < h.Count; j++)
                    {
                        var d = ring[i].DistanceToSquared(h[j]);
                        if (d < best)
                        {
                            best = d;
                            bi = i;
                            bj = j;
                        }
                    }
                var merged = ring.Take(bi + 1).ToList();
                for (var k = 0; k <= h.Count; k++)
                    merged.Add(h[(bj + k) % h.Count]);
                merged.AddRange(ring.Skip(bi));
                ring = merged;
            }
            return ring;
        }

        private static double Cross((double u, double v) a, (double u, double v) b, (double u, double v) c) =>
            (b.u - a.u) * (c.v - a.v) - (b.v - a.v) * (c.u - a.u);

        private static bool InTriangle((double u, double v) p, (double u, double v) a, (double u, double v) b, (double u, double v) c) =>
            Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
    }
}
