using Rhino.Geometry;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Input
{
    /// <summary>
    /// A point getter whose point lands on the host breps when there are any, otherwise on its drawing plane.
    /// </summary>
    public class GetPointOnBreps : GetPoint
    {
        /// <summary>
        /// The breps the point is pulled onto.
        /// </summary>
        public List<Brep> Breps { get; } = new List<Brep>();

        /// <summary>
        /// The drawing plane.
        /// </summary>
        public Plane Plane { get; private set; }

        /// <summary>
        /// The current point, pulled onto the breps or the plane.
        /// </summary>
        public Point3d ClosestPoint { get; private set; }

        public GetPointOnBreps(Plane plane)
        {
            SetBasePlane(plane);
        }

        /// <summary>
        /// Changes the drawing plane.
        /// </summary>
        public void SetBasePlane(Plane plane)
        {
            Plane = plane;
            ClosestPoint = plane.Origin;
        }

        protected override void OnMouseMove(GetPointMouseEventArgs e)
        {
            ClosestPoint = PullPoint(e.Point);
            base.OnMouseMove(e);
        }

        private Point3d PullPoint(Point3d point)
        {
            if (!Breps.Any())
                return Plane.ClosestPoint(point);
            return Breps.Select(b => b.ClosestPoint(point)).OrderBy(p => p.DistanceTo(point)).First();
        }
    }
}
