// Stand-in for RhinoCommon (the CAD host's API): 4x4 transformation matrix with real maths. Plain replacement, see README.
using System;

namespace Rhino.Geometry
{
    /// <summary>A 4x4 homogeneous transformation matrix (row-major, column vectors).</summary>
    [Serializable]
    public struct Transform : IEquatable<Transform>
    {
        private double[] _m;

        /// <summary>Creates a matrix with the given value on the diagonal and zeros elsewhere.</summary>
        private Transform(double diagonalValue)
        {
            _m = new double[16];
            for (var i = 0; i < 4; i++)
                _m[i * 5] = diagonalValue;
        }

        private double[] M => _m ?? (_m = new double[16]);

        /// <summary>The identity transformation.</summary>
        public static Transform Identity => new Transform(1);

        /// <summary>The unset transformation (every entry unset).</summary>
        public static Transform Unset
        {
            get
            {
                var t = new Transform(0);
                for (var i = 0; i < 16; i++)
                    t._m[i] = GeoMath.UnsetValue;
                return t;
            }
        }

        /// <summary>True when every entry is a set, finite number.</summary>
        public bool IsValid => Array.TrueForAll(M, GeoMath.IsValidDouble);

        /// <summary>Translation by a vector.</summary>
        public static Transform Translation(Vector3d motion)
        {
            var t = Identity;
            t._m[3] = motion.X;
            t._m[7] = motion.Y;
            t._m[11] = motion.Z;
            return t;
        }

        /// <summary>Right-handed rotation by an angle in radians about an axis through a centre point.</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            var a = rotationAxis;
            if (!a.Unitize())
                return Identity;
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            var r = Identity;
            r._m[0] = c + a.X * a.X * k;
            r._m[1] = a.X * a.Y * k - a.Z * s;
            r._m[2] = a.X * a.Z * k + a.Y * s;
            r._m[4] = a.Y * a.X * k + a.Z * s;
            r._m[5] = c + a.Y * a.Y * k;
            r._m[6] = a.Y * a.Z * k - a.X * s;
            r._m[8] = a.Z * a.X * k - a.Y * s;
            r._m[9] = a.Z * a.Y * k + a.X * s;
            r._m[10] = c + a.Z * a.Z * k;
            var v = new Vector3d(rotationCenter);
            return Translation(v) * r * Translation(-v);
        }

        /// <summary>
        /// Change of basis: maps coordinates described in plane0 to coordinates described in plane1
        /// (a point p = plane0.Origin + x·X0 + y·Y0 + z·Z0 gets the coordinates it has in plane1).
        /// </summary>
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => ToPlaneSpace(plane1) * FromPlaneSpace(plane0);

        /// <summary>Maps plane coordinates (x,y,z) to the world point they describe.</summary>
        private static Transform FromPlaneSpace(Plane p)
        {
            var t = Identity;
            var cols = new[] { p.XAxis, p.YAxis, p.ZAxis };
            for (var c = 0; c < 3; c++)
            {
                t._m[c] = cols[c].X;
                t._m[4 + c] = cols[c].Y;
                t._m[8 + c] = cols[c].Z;
            }
            t._m[3] = p.Origin.X;
            t._m[7] = p.Origin.Y;
            t._m[11] = p.Origin.Z;
            return t;
        }

        /// <summary>Maps a world point to its coordinates in an orthonormal plane.</summary>
        private static Transform ToPlaneSpace(Plane p)
        {
            var t = Identity;
            var rows = new[] { p.XAxis, p.YAxis, p.ZAxis };
            var o = new Vector3d(p.Origin);
            for (var r = 0; r < 3; r++)
            {
                t._m[r * 4] = rows[r].X;
                t._m[r * 4 + 1] = rows[r].Y;
                t._m[r * 4 + 2] = rows[r].Z;
                t._m[r * 4 + 3] = -(rows[r] * o);
            }
            return t;
        }

        /// <summary>Product a·b (b is applied first).</summary>
        public static Transform Multiply(Transform a, Transform b)
        {
            var r = new Transform(0);
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (var k = 0; k < 4; k++)
                        sum += a.M[i * 4 + k] * b.M[k * 4 + j];
                    r._m[i * 4 + j] = sum;
                }
            return r;
        }

        /// <summary>Product of two transformations (b is applied first).</summary>
        public static Transform operator *(Transform a, Transform b) => Multiply(a, b);

        /// <summary>Transforms a point (with homogeneous division).</summary>
        public static Point3d operator *(Transform t, Point3d p)
        {
            var m = t.M;
            var x = m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3];
            var y = m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7];
            var z = m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11];
            var w = m[12] * p.X + m[13] * p.Y + m[14] * p.Z + m[15];
            return w != 0 && w != 1 ? new Point3d(x / w, y / w, z / w) : new Point3d(x, y, z);
        }

        /// <summary>Transforms a vector (linear part only).</summary>
        public static Vector3d operator *(Transform t, Vector3d v)
        {
            var m = t.M;
            return new Vector3d(
                m[0] * v.X + m[1] * v.Y + m[2] * v.Z,
                m[4] * v.X + m[5] * v.Y + m[6] * v.Z,
                m[8] * v.X + m[9] * v.Y + m[10] * v.Z);
        }

        /// <summary>Exact equality of all entries.</summary>
        public bool Equals(Transform other)
        {
            for (var i = 0; i < 16; i++)
                if (M[i] != other.M[i])
                    return false;
            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Transform t && Equals(t);

        /// <inheritdoc/>
        public override int GetHashCode() => M[3].GetHashCode() ^ M[7].GetHashCode() ^ M[0].GetHashCode();

        /// <summary>Exact equality.</summary>
        public static bool operator ==(Transform a, Transform b) => a.Equals(b);

        /// <summary>Exact inequality.</summary>
        public static bool operator !=(Transform a, Transform b) => !a.Equals(b);
    }
}
