/*
 * Draws a string as black, screen-aligned text anchored at a 3D point. The point is the item's
 * geometry, so transforming the item moves the label, and Duplicate copies the point while sharing
 * the immutable string.
 */
using Rhino.Geometry;
using Rhino.Display;

using System.Drawing;
using Point = Rhino.Geometry.Point;

namespace Core.Render
{
    public class RenderText : IRenderItem
    {
        public Point Location;

        GeometryBase IRenderItem.Geometry => Location;

        public string Text;

        public RenderText(Point location, string text)
        {
            Location = location;
            Text = text;
        }

        public RenderText(Point3d location, string text) : this(new Point(location), text)
        {

        }

        public IRenderItem Duplicate() => new RenderText(Location.Duplicate() as Point, Text);

        public bool Render(DrawEventArgs e)
        {
            // The final true centres the text on the point.
            e.Display.Draw2dText(Text, Color.Black, Location.Location, true);

            return true;
        }
    }
}
