// Stand-in for RhinoCommon (the CAD host's API): curves as polylines (Curve, PolylineCurve, LineCurve). Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A curve; every curve of this stand-in is a polyline through its points, parameterised by segment index.</summary>
    [Serializable]
    public abstract class Curve : GeometryBase
    {
        /// <summary>Creates a curve through points.</summary>
        protected Curve(IEnumerable<Point3d> points)
        {
            Points = points?.ToList() ?? new List<Point3d>();
        }

        /// <summary>The vertices of the curve.</summary>
        internal List<Point3d> Points { get; private set; }

        /// <inheritdoc/>
        public override bool IsValid => base.IsValid && Points.Count >= 2 && Points.All(p => p.IsValid) && GetLength() > 0;

        /// <summary>Start point.</summary>
        public Point3d PointAtStart => Points.Count > 0 ? Points[0] : Point3d.Unset;

        /// <summary>End point.</summary>
        public Point3d PointAtEnd => Points.Count > 0 ? Points[Points.Count - 1] : Point3d.Unset;

        /// <summary>True when the curve has at least three segments' worth of points and ends where it starts.</summary>
        public bool IsClosed => Points.Count >= 4 && PointAtStart.DistanceTo(PointAtEnd) <= 1e-10;

        /// <summary>Total length.</summary>
        public double GetLength() => Segments().Sum(l => l.Length);

        /// <summary>Point at a fraction (0..1) of the curve length.</summary>
        public Point3d PointAtNormalizedLength(double length)
        {
            var target = GetLength() * Math.Max(0, Math.Min(1, length));
            foreach (var seg in Segments())
            {
                if (target <= seg.Length)
                    return seg.Length > 0 ? seg.PointAt(target / seg.Length) : seg.From;
                target -= seg.Length;
            }
            return PointAtEnd;
        }

        /// <summary>True when every point lies on one plane within the tolerance.</summary>
        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);

        /// <summary>The plane of the curve when it is planar (a line or collinear points get a plane through them).</summary>
        public bool TryGetPlane(out Plane plane, double tolerance = 1e-9)
        {
            plane = Plane.Unset;
            var pts = GeoUtil.Open(Points);
            if (pts.Count < 2)
                return false;
            var n = GeoUtil.NewellNormal(pts);
            if (!n.Unitize())
            {
                // Collinear: any plane holding the line.
                var d = PointAtEnd - PointAtStart;
                if (d.IsTiny())
                    return false;
                var side = Vector3d.CrossProduct(d, Vector3d.ZAxis);
                plane = new Plane(PointAtStart, d, side.IsTiny() ? Vector3d.XAxis : Vector3d.ZAxis);
                return true;
            }
            var candidate = new Plane(GeoUtil.Average(pts), n);
            if (pts.Any(p => Math.Abs(candidate.DistanceTo(p)) > tolerance))
                return false;
            plane = new Plane(pts[0], n);
            return true;
        }

        /// <summary>The curve's points as a polyline (always succeeds for these stand-in curves).</summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(Points);
            return Points.Count >= 2;
        }

        /// <summary>A deep copy.</summary>
        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>Closes the curve by adding the start point when the ends are further apart than the tolerance.</summary>
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed)
                return true;
            if (Points.Count < 3)
                return false;
            if (PointAtStart.DistanceTo(PointAtEnd) <= tolerance)
                Points[Points.Count - 1] = PointAtStart;
            else
                Points.Add(PointAtStart);
            return IsClosed;
        }

        /// <inheritdoc/>
        public override bool Transform(Transform xform)
        {
            for (var i = 0; i < Points.Count; i++)
                Points[i] = xform * Points[i];
            return true;
        }

        internal override IEnumerable<Point3d> BoundingPoints() => Points;

        internal IEnumerable<Line> Segments()
        {
            for (var i = 0; i + 1 < Points.Count; i++)
                yield return new Line(Points[i], Points[i + 1]);
        }
    }

    /// <summary>A curve through a list of points.</summary>
    [Serializable]
    public class PolylineCurve : Curve
    {
        /// <summary>Creates a polyline curve through points.</summary>
        public PolylineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => CopyUserDataTo(new PolylineCurve(Points));
    }

    /// <summary>A curve on a straight segment.</summary>
    [Serializable]
    public class LineCurve : Curve
    {
        /// <summary>Creates a line curve on a segment.</summary>
        public LineCurve(Line line) : base(new[] { line.From, line.To })
        {
        }

        /// <inheritdoc/>
        public override GeometryBase Duplicate() => CopyUserDataTo(new LineCurve(new Line(PointAtStart, PointAtEnd)));
    }
}
