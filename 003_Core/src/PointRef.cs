/*
 * Pairs a Rhino point with a payload; the generic subclass returns the payload cast to T, which
 * its constructor guarantees.
 */
using Rhino.Geometry;

namespace Core
{
    public class PointRef<T> : PointRef
    {
        public override Point3d Point => base.Point;
        public new T Refdata
        {
            get => (T)(base.Refdata);
        }
        public PointRef(Point3d p, T data) : base(p, data) { }
    }
    public class PointRef
    {
        public virtual Point3d Point { get; }
        public object Refdata { get; }
        public PointRef(Point3d p, object data)
        {
            Point = p;
            Refdata = data;
        }
    }
}
