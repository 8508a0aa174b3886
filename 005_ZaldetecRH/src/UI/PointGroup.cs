/*
 * Holds a point list with its count and a bounding box that is rebuilt on each read, and a display
 * conduit that draws its own point list in the foreground as magenta round points of size 4.
 */
#region Using directives

using System.Collections.Generic;

using Rhino.Display;
using Rhino.Geometry;

#endregion

namespace Zaldetec.RH.UI
{
    internal class PointGroup
    {
        public int Count { get; }
        public List<Point3d> Points { get; }

        public PointGroup(List<Point3d> points)
        {
            Points = points;
            // Count is taken at construction, so later changes to the shared list do not update
            // it.
            Count = points.Count;
        }
        public BoundingBox BoundingBox
        {
            get
            {
                return new BoundingBox(Points);
            }
        }
    }


    internal class DrawPointGroups : DisplayConduit
    {
        internal List<Point3d> Points = new List<Point3d>();
        public DrawPointGroups()
        {
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);
            e.Display.DrawPoints(Points, PointStyle.RoundActivePoint, 4, System.Drawing.Color.Magenta);
        }
    }

}
