// Stand-in for RhinoCommon (the CAD host's API): axis-aligned BoundingBox with real maths. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>An axis-aligned box given by its minimum and maximum corners.</summary>
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        /// <summary>Creates a box from two corners (not sorted).</summary>
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>The smallest box holding all the points (Empty for none).</summary>
        public BoundingBox(IEnumerable<Point3d> points) : this()
        {
            this = Empty;
            if (points == null)
                return;
            foreach (var p in points)
                Union(p);
        }

        /// <summary>Minimum corner.</summary>
        public Point3d Min { get; set; }

        /// <summary>Maximum corner.</summary>
        public Point3d Max { get; set; }

        /// <summary>The empty box (minimum greater than maximum).</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        /// <summary>The unset box.</summary>
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        /// <summary>True when both corners are set and Min ≤ Max on every axis.</summary>
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        /// <summary>Centre point.</summary>
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        /// <summary>Vector from Min to Max.</summary>
        public Vector3d Diagonal => Max - Min;

        /// <summary>Grows the box to hold a point.</summary>
        internal void Union(Point3d point)
        {
            if (!point.IsValid)
                return;
            if (!IsValid)
            {
                Min = point;
                Max = point;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, point.X), Math.Min(Min.Y, point.Y), Math.Min(Min.Z, point.Z));
            Max = new Point3d(Math.Max(Max.X, point.X), Math.Max(Max.Y, point.Y), Math.Max(Max.Z, point.Z));
        }

        /// <summary>Grows the box to hold another box.</summary>
        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
                return;
            Union(other.Min);
            Union(other.Max);
        }

        /// <summary>True when the point is inside or on the box.</summary>
        public bool Contains(Point3d point) => Contains(point, false);

        /// <summary>True when the point is inside (strictly, when asked) the box.</summary>
        public bool Contains(Point3d point, bool strict)
        {
            if (!IsValid || !point.IsValid)
                return false;
            return strict
                ? point.X > Min.X && point.X < Max.X && point.Y > Min.Y && point.Y < Max.Y && point.Z > Min.Z && point.Z < Max.Z
                : point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;
        }

        /// <summary>True when the other box lies inside this one.</summary>
        public bool Contains(BoundingBox box) => Contains(box.Min) && Contains(box.Max);

        /// <summary>Grows the box by an amount on every side.</summary>
        public void Inflate(double amount)
        {
            if (!IsValid)
                return;
            Min = new Point3d(Min.X - amount, Min.Y - amount, Min.Z - amount);
            Max = new Point3d(Max.X + amount, Max.Y + amount, Max.Z + amount);
        }

        /// <summary>The eight corners (bottom four counter-clockwise from Min, then the top four).</summary>
        public Point3d[] GetCorners()
        {
            if (!IsValid)
                return null;
            return new[]
            {
                new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z),
                new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
                new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z),
                new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z),
            };
        }

        /// <summary>The corner furthest from a point.</summary>
        public Point3d FurthestPoint(Point3d point) =>
            new Point3d(
                Math.Abs(point.X - Min.X) > Math.Abs(point.X - Max.X) ? Min.X : Max.X,
                Math.Abs(point.Y - Min.Y) > Math.Abs(point.Y - Max.Y) ? Min.Y : Max.Y,
                Math.Abs(point.Z - Min.Z) > Math.Abs(point.Z - Max.Z) ? Min.Z : Max.Z);

        /// <summary>Exact equality.</summary>
        public bool Equals(BoundingBox other) => Min == other.Min && Max == other.Max;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is BoundingBox b && Equals(b);

        /// <inheritdoc/>
        public override int GetHashCode() => Min.GetHashCode() ^ (Max.GetHashCode() * 31);
    }
}
