using System.Collections.Generic;

namespace Rhino.Input
{
    /// <summary>
    /// A simple display conduit class for drawing the points picked so far
    /// on DrawOverlay event.
    /// </summary>
    public class DrawMultiplePointsConduit : Display.DisplayConduit
    {
        readonly System.Drawing.Color m_color;
        readonly List<Geometry.Point3d> m_points;

        /// <summary>Constructor</summary>
        public DrawMultiplePointsConduit()
        {
            m_points = new List<Geometry.Point3d>();
            m_color = ApplicationSettings.AppearanceSettings.DefaultObjectColor;
        }

        /// <summary>
        /// Number of points picked so far.
        /// </summary>
        public int PointCount => m_points.Count;

        /// <summary>
        /// The live list, so the next redraw shows what callers add or remove.
        /// </summary>
        public List<Geometry.Point3d> Points => m_points;

        /// <summary>
        /// Adds a picked point.
        /// </summary>
        public void AddPoint(Geometry.Point3d point)
        {
            m_points.Add(point);
        }

        /// <summary>
        /// Removes the last picked point, if any (undo of one pick).
        /// </summary>
        public void RemoveLastPoint()
        {
            if (m_points.Count > 0)
                m_points.RemoveAt(m_points.Count - 1);
        }

        /// <summary>
        /// Overriding the CalculateBoundingBox event to include the points.
        /// </summary>
        protected override void CalculateBoundingBox(Display.CalculateBoundingBoxEventArgs e)
        {
            if (m_points.Count > 0)
                e.IncludeBoundingBox(new Geometry.BoundingBox(m_points));
        }

        /// <summary>
        /// Overriding the DrawOverlay to draw the points.
        /// </summary>
        protected override void DrawOverlay(Display.DrawEventArgs e)
        {
            if (m_points.Count > 0)
                e.Display.DrawPoints(m_points, Display.PointStyle.RoundControlPoint, 3, m_color);
        }
    }
}
