// Stand-in for RhinoCommon (the CAD host's API): Surface as a planar polygon with holes, and Extrusion. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// A planar trimmed surface: an outer loop and optional inner loops (holes) of points, no closing
    /// point repeated. It is the geometry under each BrepFace and carries its own UserDictionary.
    /// </summary>
    [Serializable]
    public class Surface : GeometryBase
    {
        /// <summary>Creates a surface from its loops.</summary>
        internal Surface(IEnumerable<Point3d> outer, IEnumerable<IEnumerable<Point3d>> inner = null)
        {
            Outer = GeoUtil.Open(outer ?? Enumerable.Empty<Point3d>());
            Inner = inner?.Select(l => GeoUtil.Open(l)).ToList() ?? new List<List<Point3d>>();
        }

        /// <summary>Outer loop (counter-clockwise about the normal).</summary>
        internal List<Point3d> Outer { get; set; }

        /// <summary>Inner loops (holes).</summary>
        internal List<List<Point3d>> Inner { get; set; }

        /// <summary>Unit normal from the outer loop.</summary>
        internal Vector3d Normal
        {
            get
            {
                var n = GeoUtil.NewellNormal(Outer);
                n.Unitize();
                return n;
            }
        }

        /// <inheritdoc/>
        public override bool IsValid => base.IsValid && Outer.Count >= 3 && GeoUtil.NewellNormal(Outer).Length > 0;

        /// <summary>Normal at a parameter (the same everywhere on a planar surface).</summary>
        public Vector3d NormalAt(double u, double v) => Normal;

        /// <summary>True when all loop points lie on one plane within 1e-9.</summary>
        public bool IsPlanar() => IsPlanar(1e-9);

        /// <summary>True when all loop points lie on one plane within the tolerance.</summary>
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);

        /// <summary>The plane of the surface (origin at the first vertex, X along the first edge).</summary>
        public bool TryGetPlane(out Plane plane, double tolerance = 1e-9)
        {
            plane = Plane.Unset;
            if (!IsValid)
                return false;
            var n = Normal;
            var fit = new Plane(GeoUtil.Average(Outer), n);
            if (Outer.Concat(Inner.SelectMany(l => l)).Any(p => Math.Abs(fit.DistanceTo(p)) > tolerance))
                return false;
            plane = new Plane(Outer[0], Outer[1] - Outer[0], Vector3d.CrossProduct(n, Outer[1] - Outer[0]));
            return true;
        }

        /// <summary>Parameters, the surface plane's coordinates, of the closest point on the trimmed region.</summary>
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            u = v = 0;
            return TryGetPlane(out var plane, double.MaxValue) && plane.ClosestParameter(ClosestPoint(testPoint), out u, out v);
        }

        /// <summary>Closest point on the trimmed region.</summary>
        internal Point3d ClosestPoint(Point3d point)
        {
            if (!TryGetPlane(out var plane, double.MaxValue))
                return Outer.Count > 0 ? Outer[0] : Point3d.Unset;
            var projected = plane.ClosestPoint(point);
            if (Contains(projected, plane))
                return projected;
            var best = Point3d.Unset;
            var bestD = double.MaxValue;
            foreach (var loop in Loops())
                for (var i = 0; i < loop.Count; i++)
                {
                    var c = GeoUtil.ClosestOnSegment(loop[i], loop[(i + 1) % loop.Count], point);
                    var d = c.DistanceToSquared(point);
                    if (d < bestD)
                    {
                        bestD = d;
                        best = c;
                    }
                }
            return best;
        }

        /// <summary>True when a point in the plane is inside the outer loop and outside every hole.</summary>
        internal bool Contains(Point3d point, Plane plane) =>
            InLoop(point, Outer, plane) && !Inner.Any(h => InLoop(point, h, plane));

        private static bool InLoop(Point3d point, List<Point3d> loop, Plane plane)
        {
            plane.ClosestParameter(point, out var x, out var y);
            var inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                plane.ClosestParameter(loop[i], out var xi, out var yi);
                plane.ClosestParameter(loop[j], out var xj, out var yj);
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>Outer loop then inner loops.</summary>
        internal IEnumerable<List<Point3d>> Loops() => new[] { Outer }.Concat(Inner);

        /// <summary>Area with holes removed, and its centroid.</summary>
        internal double GetArea(out Point3d centroid)
        {
            var area = GeoUtil.PolygonArea(Outer, out var c);
            var sum = new Vector3d(c) * area;
            var total = area;
            foreach (var hole in Inner)
            {
                var a = GeoUtil.PolygonArea(hole, out var hc);
                sum -= new Vector3d(hc) * a;
                total -= a;
            }
            centroid = total > 0 ? GeoUtil.AsPoint(sum / total) : c;
            return total;
        }

        /// <summary>Reverses the orientation of every loop.</summary>
        internal void Reverse()
        {
            Outer.Reverse();
            Inner.ForEach(l => l.Reverse());
        }

        /// <summary>An extrusion of a profile curve along a vector.</summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction) =>
            profile == null || !profile.IsValid || direction.IsTiny() ? null : new Extrusion(profile, direction);

        internal override IEnumerable<Point3d> BoundingPoints() => Outer.Concat(Inner.SelectMany(l => l));

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            foreach (var loop in Loops())
                for (var i = 0; i < loop.Count; i++)
                    loop[i] = xform * loop[i];
            return true;
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => DuplicateSurface();

        /// <summary>A deep copy with its user data.</summary>
        public virtual Surface DuplicateSurface() => CopyUserDataTo(new Surface(Outer, Inner));
    }

    /// <summary>A profile curve swept along a straight direction; converts to a brep with one face per profile segment.</summary>
    [Serializable]
    public class Extrusion : Surface
    {
        private readonly Curve _profile;
        private Vector3d _direction;

        /// <summary>Creates an extrusion of a copy of the profile.</summary>
        internal Extrusion(Curve profile, Vector3d direction) : base(null)
        {
            _profile = profile.DuplicateCurve();
            _direction = direction;
        }

        /// <inheritdoc/>
        public override bool IsValid => !Disposed && _profile.IsValid && !_direction.IsTiny();

        /// <summary>The side faces as an open brep (no caps).</summary>
        public Brep ToBrep()
        {
            var brep = new Brep();
            var pts = _profile.Points;
            for (var i = 0; i + 1 < pts.Count; i++)
                brep.AddFace(new Surface(new[] { pts[i], pts[i + 1], pts[i + 1] + _direction, pts[i] + _direction }));
            return brep;
        }

        internal override IEnumerable<Point3d> BoundingPoints() => _profile.Points.Concat(_profile.Points.Select(p => p + _direction));

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            _profile.Transform(xform);
            _direction = xform * _direction;
            return true;
        }

        /// <inheritdoc/>
        public override Surface DuplicateSurface() => CopyUserDataTo(new Extrusion(_profile, _direction));
    }
}
