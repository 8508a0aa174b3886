// Stand-in for RhinoCommon (the CAD host's API): Plane, Line, Rectangle3d and Polyline with real maths. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>An oriented plane: origin and orthonormal X, Y, Z axes.</summary>
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        /// <summary>Creates a plane through a point with a normal.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin;
            ZAxis = normal;
            ZAxis.Unitize();
            // Any vector not parallel to the normal gives the X axis.
            var seed = Math.Abs(ZAxis.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis;
            XAxis = Vector3d.CrossProduct(seed, ZAxis);
            if (Math.Abs(ZAxis.X) < 1e-12 && Math.Abs(ZAxis.Y) < 1e-12)
                XAxis = ZAxis.Z >= 0 ? Vector3d.XAxis : -Vector3d.XAxis;
            XAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
            YAxis.Unitize();
        }

        /// <summary>Creates a plane from an origin and X and Y directions (Y is made perpendicular to X).</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection;
            XAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(xDirection, yDirection);
            ZAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
            YAxis.Unitize();
        }

        /// <summary>Origin point.</summary>
        public Point3d Origin;

        /// <summary>X axis (unit).</summary>
        public Vector3d XAxis;

        /// <summary>Y axis (unit).</summary>
        public Vector3d YAxis;

        /// <summary>Z axis (unit normal).</summary>
        public Vector3d ZAxis;

        /// <summary>Origin Z coordinate.</summary>
        public double OriginZ { get => Origin.Z; set => Origin.Z = value; }

        /// <summary>The plane normal (same as ZAxis).</summary>
        public Vector3d Normal => ZAxis;

        /// <summary>The world XY plane.</summary>
        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };

        /// <summary>The world YZ plane.</summary>
        public static Plane WorldYZ => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.YAxis, YAxis = Vector3d.ZAxis, ZAxis = Vector3d.XAxis };

        /// <summary>The world ZX plane.</summary>
        public static Plane WorldZX => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.ZAxis, YAxis = Vector3d.XAxis, ZAxis = Vector3d.YAxis };

        /// <summary>The unset plane.</summary>
        public static Plane Unset => new Plane { Origin = Point3d.Unset, XAxis = Vector3d.Unset, YAxis = Vector3d.Unset, ZAxis = Vector3d.Unset };

        /// <summary>True when the origin is set and the axes form an orthonormal frame.</summary>
        public bool IsValid =>
            Origin.IsValid && XAxis.IsValid && YAxis.IsValid && ZAxis.IsValid
            && Math.Abs(XAxis.Length - 1) < 1e-9 && Math.Abs(YAxis.Length - 1) < 1e-9 && Math.Abs(XAxis * YAxis) < 1e-9;

        /// <summary>Returns a copy.</summary>
        public Plane Clone() => this;

        /// <summary>Point at plane coordinates (u, v).</summary>
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        /// <summary>Signed distance from the plane to a point (positive on the normal side).</summary>
        public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;

        /// <summary>Projection of a point onto the plane.</summary>
        public Point3d ClosestPoint(Point3d point) => point - ZAxis * DistanceTo(point);

        /// <summary>Plane coordinates (s, t) of the projection of a point.</summary>
        public bool ClosestParameter(Point3d point, out double s, out double t)
        {
            var v = point - Origin;
            s = v * XAxis;
            t = v * YAxis;
            return IsValid;
        }

        /// <summary>Applies a transformation to origin and axes.</summary>
        public bool Transform(Transform xform)
        {
            var o = xform * Origin;
            var x = xform * (Origin + XAxis) - o;
            var y = xform * (Origin + YAxis) - o;
            this = new Plane(o, x, y);
            return IsValid;
        }

        /// <summary>Exact equality.</summary>
        public bool Equals(Plane other) => Origin == other.Origin && XAxis == other.XAxis && YAxis == other.YAxis && ZAxis == other.ZAxis;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Plane p && Equals(p);

        /// <inheritdoc/>
        public override int GetHashCode() => Origin.GetHashCode() ^ ZAxis.GetHashCode();

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Plane a, Plane b) => a.Equals(b);

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Plane a, Plane b) => !a.Equals(b);
    }

    /// <summary>A finite line segment from one point to another.</summary>
    [Serializable]
    public struct Line
    {
        /// <summary>Creates a segment between two points.</summary>
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        /// <summary>Creates a segment from a start point and a span vector.</summary>
        public Line(Point3d from, Vector3d span)
        {
            From = from;
            To = from + span;
        }

        /// <summary>Start point.</summary>
        public Point3d From { get; set; }

        /// <summary>End point.</summary>
        public Point3d To { get; set; }

        /// <summary>Start Z.</summary>
        public double FromZ { get => From.Z; set => From = new Point3d(From.X, From.Y, value); }

        /// <summary>End Z.</summary>
        public double ToZ { get => To.Z; set => To = new Point3d(To.X, To.Y, value); }

        /// <summary>The unset line.</summary>
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        /// <summary>True when both ends are set and distinct.</summary>
        public bool IsValid => From.IsValid && To.IsValid && From != To;

        /// <summary>Vector from start to end.</summary>
        public Vector3d Direction => To - From;

        /// <summary>Length of the segment.</summary>
        public double Length => From.DistanceTo(To);

        /// <summary>Point at a parameter (0 = From, 1 = To).</summary>
        public Point3d PointAt(double t) => From + Direction * t;

        /// <summary>Parameter of the closest point on the infinite line.</summary>
        private double ClosestParameter(Point3d point)
        {
            var d = Direction;
            var len2 = d * d;
            return len2 > 0 ? ((point - From) * d) / len2 : 0;
        }

        /// <summary>Closest point on the line, limited to the segment when asked.</summary>
        public Point3d ClosestPoint(Point3d point, bool limitToFiniteSegment)
        {
            var t = ClosestParameter(point);
            if (limitToFiniteSegment)
                t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        /// <summary>Applies a transformation to both ends.</summary>
        public bool Transform(Transform xform)
        {
            From = xform * From;
            To = xform * To;
            return true;
        }
    }

    /// <summary>A rectangle on a plane, spanned from the plane origin by a width and a height.</summary>
    [Serializable]
    public struct Rectangle3d
    {
        private Plane _plane;
        private double _x0, _x1, _y0, _y1;

        /// <summary>Creates a rectangle on a plane from two opposite corners (projected to the plane).</summary>
        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            _plane = plane;
            plane.ClosestParameter(cornerA, out var ax, out var ay);
            plane.ClosestParameter(cornerB, out var bx, out var by);
            _x0 = Math.Min(ax, bx);
            _x1 = Math.Max(ax, bx);
            _y0 = Math.Min(ay, by);
            _y1 = Math.Max(ay, by);
        }

        /// <summary>Size along the plane X axis.</summary>
        public double Width => _x1 - _x0;

        /// <summary>Size along the plane Y axis.</summary>
        public double Height => _y1 - _y0;

        /// <summary>Width times height.</summary>
        public double Area => Width * Height;

        /// <summary>True for a valid plane and non-negative sizes.</summary>
        public bool IsValid => _plane.IsValid && Width >= 0 && Height >= 0;

        /// <summary>Corner 0..3, counter-clockwise from the minimum corner.</summary>
        private Point3d Corner(int index)
        {
            switch (index % 4)
            {
                case 0: return _plane.PointAt(_x0, _y0);
                case 1: return _plane.PointAt(_x1, _y0);
                case 2: return _plane.PointAt(_x1, _y1);
                default: return _plane.PointAt(_x0, _y1);
            }
        }

        /// <summary>The closed outline (five points, first repeated at the end).</summary>
        public Polyline ToPolyline() => new Polyline(new[] { Corner(0), Corner(1), Corner(2), Corner(3), Corner(0) });

        /// <summary>
        /// Rectangle from a closed run of at least three corners: the first edge sets the X axis and
        /// width, the third corner sets the height.
        /// </summary>
        public static Rectangle3d CreateFromPolyline(IEnumerable<Point3d> polyline)
        {
            var pts = polyline.ToList();
            if (pts.Count < 3)
                return new Rectangle3d { _plane = Plane.Unset };
            var plane = new Plane(pts[0], pts[1] - pts[0], pts[2] - pts[1]);
            return new Rectangle3d(plane, pts[0], pts[2]);
        }
    }

    /// <summary>An ordered list of points joined by straight segments.</summary>
    [Serializable]
    public class Polyline : List<Point3d>
    {
        /// <summary>Creates a polyline through the given points.</summary>
        public Polyline(IEnumerable<Point3d> points) : base(points)
        {
        }

        /// <summary>The segments between consecutive points.</summary>
        public Line[] GetSegments()
        {
            var lines = new Line[Math.Max(0, Count - 1)];
            for (var i = 0; i < lines.Length; i++)
                lines[i] = new Line(this[i], this[i + 1]);
            return lines;
        }

        /// <summary>A curve over the same points.</summary>
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }
}
