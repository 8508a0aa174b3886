/*
 * Lets the user move and edit the global render legend with the mouse. A click inside the legend
 * boundary selects the legend and records the offset from its top-left corner to the cursor; later
 * mouse moves pass that offset to the legend so it follows the cursor, and a second click inside
 * the boundary drops the selection. A double click opens a modal legend dialog and applies its
 * result through GlobalRenderer.
 */
using Honeybee.UI;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using System;
using System.Drawing;

namespace Core.Render
{
    public class GlobalLegendMouseCallback : MouseCallback
    {
        /// <summary>
        /// Non-null only while a legend is being dragged; this field is what switches click
        /// behavior between select and release.
        /// </summary>
        private LegendScreen _selectedLegend;
        /// <summary>
        /// Cursor offset from the legend's top-left corner, e.g. mouse (120,80) with legend at
        /// (100,50) gives (20,30).
        /// </summary>
        private Point _relativeVector;

        protected override void OnEndMouseDown(MouseCallbackEventArgs e)
        {
            base.OnEndMouseDown(e);

            var renderMesh = GlobalRenderer.RenderMesh;
            if (renderMesh == null) return;
            // Clicks outside the legend boundary are ignored, so a selected legend is released
            // only by clicking inside it again.
            if (!renderMesh.LegendBoundary.Contains(e.ViewportPoint))
                return;

            if (_selectedLegend == null)
            {
                _selectedLegend = renderMesh.LegendScreen; // get a reference so that we can modify it
                _selectedLegend.Selected = true;

                var mousePoint = e.ViewportPoint;
                var refPoint = _selectedLegend.Boundary.Location;

                var x = mousePoint.X - refPoint.X;
                var y = mousePoint.Y - refPoint.Y;

                _relativeVector = new Point(x, y);

                // Starts an interactive point pick with a pointing-hand cursor; the picked point
                // itself is not used.
                var gp = new Rhino.Input.Custom.GetPoint();
                gp.SetCommandPrompt("New location");
                gp.SetCursor(Rhino.UI.CursorStyle.PointingHand);
                gp.Get(true, true);
            }
            else
            {
                ClearSelectedLegend();
                e.View.Redraw();
            }

        }

        private void ClearSelectedLegend()
        {
            if(_selectedLegend != null)
            {
                _selectedLegend.Selected = false;
                _selectedLegend = null;
            }
        }

        protected override void OnEndMouseMove(MouseCallbackEventArgs e)
        {
            base.OnEndMouseMove(e);
            if (_selectedLegend == null)
                return;

            _selectedLegend.OnLegendMove(e, _relativeVector);
        }

        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
            base.OnMouseDoubleClick(e);
         
            var legendParameter = GlobalRenderer.LegendParameter;
            if (legendParameter == null) return;

            if (!legendParameter.GetBoundary.Contains(e.ViewportPoint))
                return;

            ClearSelectedLegend();
            RhinoApp.WriteLine("Double clicked on legend");
            // Copied before the dialog opens so a null dialog result falls back to the original
            // settings.
            var legendParameterTemp = legendParameter.Duplicate();
            // Clears the cached mesh before setting the new legend parameter and redraws every
            // view of the document; it is handed to the dialog and also run once with the final
            // result.
            Action<LegendParameter> callback_doubleClick = (l) =>
            {
                GlobalRenderer.ClearMeshCache();
                GlobalRenderer.SetLegendParameter(l);
                e.View.Document.Views.Redraw();
            };
            var dialog = new Dialog_Legend(legendParameter, callback_doubleClick);
            var legendParam = dialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
            legendParam = legendParam ?? legendParameterTemp;
            callback_doubleClick(legendParam);
        }
    }
}
