// Stand-in for RhinoCommon (the CAD host's API): points and vectors (Point3d, Point3f, Point2d, Vector3d) with real maths. Plain replacement, see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>A location in 3d space.</summary>
    [Serializable]
    public struct Point3d : IEquatable<Point3d>
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>X coordinate.</summary>
        public double X { get; set; }

        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }

        /// <summary>Z coordinate.</summary>
        public double Z { get; set; }

        /// <summary>The point (0,0,0).</summary>
        public static Point3d Origin => new Point3d(0, 0, 0);

        /// <summary>The unset point.</summary>
        public static Point3d Unset => new Point3d(GeoMath.UnsetValue, GeoMath.UnsetValue, GeoMath.UnsetValue);

        /// <summary>True when every coordinate is a set, finite number.</summary>
        public bool IsValid => GeoMath.IsValidDouble(X) && GeoMath.IsValidDouble(Y) && GeoMath.IsValidDouble(Z);

        /// <summary>Distance to another point.</summary>
        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));

        /// <summary>Squared distance to another point.</summary>
        public double DistanceToSquared(Point3d other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>Applies a transformation to this point.</summary>
        public void Transform(Transform xform)
        {
            this = xform * this;
        }

        /// <summary>Exact equality.</summary>
        public bool Equals(Point3d other) => X == other.X && Y == other.Y && Z == other.Z;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);

        /// <inheritdoc/>
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);

        /// <inheritdoc/>
        public override string ToString() => GeoMath.Format(X, Y, Z);

        /// <summary>Point plus vector.</summary>
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        /// <summary>Point minus vector.</summary>
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        /// <summary>Vector from b to a.</summary>
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);

        /// <summary>Widens a single-precision point.</summary>
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    /// <summary>A single-precision location in 3d space.</summary>
    [Serializable]
    public struct Point3f
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>X coordinate.</summary>
        public float X { get; set; }

        /// <summary>Y coordinate.</summary>
        public float Y { get; set; }

        /// <summary>Z coordinate.</summary>
        public float Z { get; set; }

        /// <summary>Narrows a double-precision point.</summary>
        public static explicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
    }

    /// <summary>A location in 2d space (screen coordinates for 2d drawing).</summary>
    [Serializable]
    public struct Point2d
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>X coordinate.</summary>
        public double X { get; set; }

        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }
    }

    /// <summary>A direction and length in 3d space.</summary>
    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        /// <summary>Creates a vector from its components.</summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Creates the vector from the origin to a point.</summary>
        public Vector3d(Point3d p) : this(p.X, p.Y, p.Z)
        {
        }

        /// <summary>X component.</summary>
        public double X { get; set; }

        /// <summary>Y component.</summary>
        public double Y { get; set; }

        /// <summary>Z component.</summary>
        public double Z { get; set; }

        /// <summary>The vector (1,0,0).</summary>
        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        /// <summary>The vector (0,1,0).</summary>
        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        /// <summary>The vector (0,0,1).</summary>
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        /// <summary>The unset vector.</summary>
        public static Vector3d Unset => new Vector3d(GeoMath.UnsetValue, GeoMath.UnsetValue, GeoMath.UnsetValue);

        /// <summary>True when every component is a set, finite number.</summary>
        public bool IsValid => GeoMath.IsValidDouble(X) && GeoMath.IsValidDouble(Y) && GeoMath.IsValidDouble(Z);

        /// <summary>Euclidean length.</summary>
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>True when the length is at most the tolerance.</summary>
        public bool IsTiny(double tolerance = 1e-12) => Length <= tolerance;

        /// <summary>Scales the vector to unit length; false for a zero vector.</summary>
        public bool Unitize()
        {
            var len = Length;
            if (len <= 0 || !IsValid)
                return false;
            X /= len;
            Y /= len;
            Z /= len;
            return true;
        }

        /// <summary>Rotates the vector about an axis by an angle in radians.</summary>
        public bool Rotate(double angleRadians, Vector3d rotationAxis)
        {
            if (rotationAxis.IsTiny())
                return false;
            this = Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin) * this;
            return true;
        }

        /// <summary>Applies the linear part of a transformation.</summary>
        public void Transform(Transform xform)
        {
            this = xform * this;
        }

        /// <summary>Cross product a × b.</summary>
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>Exact equality.</summary>
        public bool Equals(Vector3d other) => X == other.X && Y == other.Y && Z == other.Z;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Vector3d v && Equals(v);

        /// <inheritdoc/>
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);

        /// <inheritdoc/>
        public override string ToString() => GeoMath.Format(X, Y, Z);

        /// <summary>Sum.</summary>
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        /// <summary>Difference.</summary>
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>Negation.</summary>
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);

        /// <summary>Scaling.</summary>
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);

        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>Division by a number.</summary>
        public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.X / t, v.Y / t, v.Z / t);

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);
    }

    /// <summary>Numeric helpers shared by the geometry types.</summary>
    internal static class GeoMath
    {
        /// <summary>The value that marks an unset number.</summary>
        public const double UnsetValue = -1.23432101234321e+308;

        /// <summary>True for a finite number that is not the unset value.</summary>
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

        /// <summary>Comma-separated invariant text of numbers.</summary>
        public static string Format(params double[] values) =>
            string.Join(",", Array.ConvertAll(values, v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }
}
