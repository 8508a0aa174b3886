using System.Collections.Generic;

namespace Rhino.Input
{
    /// <summary>
    /// A simple display conduit class for drawing multiple separate
    /// curves on DrawOverlay event.
    /// </summary>
    public class DrawMultipleCurvesConduit : Display.DisplayConduit
    {
        readonly System.Drawing.Color m_color;
        readonly List<Geometry.PolylineCurve> m_curves;

        /// <summary>Constructor</summary>
        public DrawMultipleCurvesConduit()
        {
            m_curves = new List<Geometry.PolylineCurve>();
            // The colour is read once here, so later changes to the default object colour don't
            // affect an existing conduit.
            m_color = ApplicationSettings.AppearanceSettings.DefaultObjectColor;
        }

        public void AddCurve(Geometry.PolylineCurve point)
        {
            m_curves.Add(point);
        }

        /// <summary>
        /// This returns the live list, so anything callers add or remove is drawn on the next
        /// redraw.
        /// </summary>
        public List<Geometry.PolylineCurve> Curves => m_curves;

        /// <summary>
        /// Overriding the CalculateBoundingBox event to include the curves.
        /// </summary>
        /// <param name="e"></param>
        protected override void CalculateBoundingBox(Display.CalculateBoundingBoxEventArgs e)
        {
            // Including every curve's box keeps the viewport's clipping range from cutting off
            // preview curves that lie outside the document's objects.
            foreach (var c in m_curves)
            {
                var bbox = c.GetBoundingBox(false);
                e.IncludeBoundingBox(bbox);
            }
        }

        /// <summary>
        /// Overriding the DrawOverlay to draw the curves.
        /// </summary>
        /// <param name="e"></param>
        protected override void DrawOverlay(Display.DrawEventArgs e)
        {
            foreach (var c in m_curves)
            {
                e.Display.DrawCurve(c, m_color);
            }
        }
    }

    /// <summary>
    /// The active viewport and its construction plane are captured at construction. ResetCPlane
    /// restores that captured plane, and all later calls act on that same viewport.
    /// </summary>
    public class CPlaneManager
    {
        private Rhino.RhinoDoc _doc;
        private Display.RhinoViewport _view;
        private DocObjects.ConstructionPlane _CPlane;

        public CPlaneManager(RhinoDoc doc)
        {
            _doc = doc;
            _view = _doc.Views.ActiveView.ActiveViewport;
            _CPlane = _view.GetConstructionPlane();
        }

        // Set the construction plane to the given elevation. The construction plane will be the same as the World XY plane but with the given elevation.
        public Geometry.Plane SetCPlane(double elevation)
        {
            Geometry.Plane plane = Geometry.Plane.WorldXY;
            // For example, an elevation of 3.5 gives origin (0, 0, 3.5) with the world X, Y and Z
            // axes.
            plane.OriginZ = elevation;
            SetCPlane(plane);
            return plane;
        }

        // Set the construction plane to the given plane.
        public void SetCPlane(Geometry.Plane plane)
        {
            // An unset plane is ignored, leaving the viewport's current construction plane in
            // place.
            if (plane == Geometry.Plane.Unset) return;

            // Create a new construction plane and set its elevation
            var CPlane = new DocObjects.ConstructionPlane();
            CPlane.Plane = plane;
            CPlane.ShowAxes = false;
            CPlane.ShowZAxis = false;
            CPlane.ShowGrid = true;

            // Grid and snap settings come from the plane captured at construction, so moving
            // between floors keeps the same grid density and snapping.
            CPlane.GridLineCount = _CPlane.GridLineCount;
            CPlane.GridSpacing = _CPlane.GridSpacing;
            CPlane.ThickLineFrequency = _CPlane.ThickLineFrequency;
            CPlane.SnapSpacing = _CPlane.SnapSpacing;

            // Set the construction plane in the active viewport
            _view.SetConstructionPlane(CPlane);
        }

        // Reset the construction plane to the world XY plane
        public void ResetCPlane()
        {
            if (_view != null && _CPlane != null)
                _view.SetConstructionPlane(_CPlane);
        }
    }
}
