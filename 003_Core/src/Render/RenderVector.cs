/*
 * Draws a direction arrow from an anchor point, in red unless another colour is given. Only the
 * point is exposed as the item's geometry, so that point is what OnTransform moves. Duplicate
 * copies the point and keeps the same vector and colour.
 */
using Rhino.Display;
using Rhino.Geometry;

using System.Drawing;
using Point = Rhino.Geometry.Point;

namespace Core.Render
{
    public class RenderVector : IRenderItem
    {
        public Point Location;
        public Vector3d Vector;

        GeometryBase IRenderItem.Geometry => Location;

        public Color VectorColor = Color.Red;

        public RenderVector(Point location, Vector3d vector, Color vectorColor = default(Color))
        {
            Location = location;
            Vector = vector;
            // default(Color), which equals Color.Empty, means no colour was given, so red stays.
            if (vectorColor != default(Color))
            {
                VectorColor = vectorColor;
            }
        }
        public IRenderItem Duplicate() => new RenderVector(Location.Duplicate() as Point, Vector, VectorColor);

        public bool Render(DrawEventArgs e)
        {
            // An unset vector draws nothing and reports false.
            if (Vector == Vector3d.Unset)
            {
                return false;
            }

            e.Display.DrawDirectionArrow(Location.Location, Vector, VectorColor);

            return true;
        }
    }
}
