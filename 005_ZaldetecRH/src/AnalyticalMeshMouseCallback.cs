/*
 * Lets the user drag an analytical mesh's on-screen legend to a new place and edit legend settings
 * by double click. A mouse-down on the legend of a visible mesh marks that legend selected and
 * stores where inside the legend the click landed. Later mouse moves pass that offset to the
 * legend so it can be placed under the cursor, and the next mouse-down commits the object and
 * releases the legend. A double click finds its target from the held legend, the selected document
 * object or a legend under the cursor, shows Dialog_Legend, and replaces the document object with
 * a new mesh object drawn with the chosen legend settings.
 */
using Core;
using Core.Objects;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using Eto.Forms;
using Honeybee.UI;
using System.Linq;
using System.Drawing;
using Point = System.Drawing.Point;

namespace Zaldetec.RH
{
    public class AnalyticalMeshMouseCallback : MouseCallback
    {
        #region Variables

        /// <summary>
        /// Non-null only while a legend is being moved; OnEndMouseDown and OnMouseDoubleClick both
        /// check it before anything else.
        /// </summary>
        private AnalyticalMeshObject _selectedLegendHost;
        /// <summary>
        /// Offset of the grab point from the legend's top-left corner, kept so the legend does not
        /// jump to put its corner under the cursor.
        /// </summary>
        private Point _relativeVector;

        #endregion

        /// <summary>
        /// Returns the first visible mesh whose legend boundary holds the point, in model order, so
        /// overlapping legends resolve to the earlier mesh.
        /// </summary>
        private bool GetClickedLegend(Point clickedPoint, out AnalyticalMeshObject meshObject)
        {
            var objs = ModelEntity.CurrentModel.AnalyticalMeshObjects;
            objs = objs.Where(c => c.Visible).ToList();
            meshObject = null;

            foreach (AnalyticalMeshObject meshObj in objs)
            {
                LegendParameter parameter = meshObj.Data.LegendParameter;

                if (parameter.GetBoundary.Contains(clickedPoint))
                {
                    RhinoApp.WriteLine("Double clicked on legend");
                    meshObject = meshObj;
                    return true;
                }
            }
            return false;
        }

        private void ClearSelectedLegend()
        {
            if (_selectedLegendHost != null)
            {
                _selectedLegendHost.LegendScreen.Selected = false;
                _selectedLegendHost = null;
            }
        }

        protected override void OnEndMouseDown(MouseCallbackEventArgs e)
        {
            // A legend is already held, so this click is its drop point and ends the move instead
            // of starting a new pick.
            if (_selectedLegendHost != null)
            {
                // selected state, new location for legend

                _selectedLegendHost.CommitChanges();
                // clear selection
                ClearSelectedLegend();
                e.View.Redraw();
                return;
            }

            base.OnEndMouseDown(e);

            bool found = GetClickedLegend(e.ViewportPoint, out AnalyticalMeshObject meshObject);
            if (!found) return;

            var legend = meshObject.LegendScreen;
            if (legend == null) return;
            if (!legend.Boundary.Contains(e.ViewportPoint)) return;

            if (_selectedLegendHost == null)
            {
                meshObject.LegendScreen.Selected = true;
                _selectedLegendHost = meshObject;
                // For example, a click at (150, 90) on a legend whose corner is at (120, 60)
                // stores (30, 30).
                _relativeVector = new Point(
                e.ViewportPoint.X - _selectedLegendHost.LegendScreen.Boundary.Location.X,
                e.ViewportPoint.Y - _selectedLegendHost.LegendScreen.Boundary.Location.Y);

                // allow user to move the legend
                GetPoint pts = new GetPoint();
                pts.SetCommandPrompt($"New location");
                pts.SetCursor(CursorStyle.Rotating);
                // The returned point is not read; the legend's position comes from OnLegendMove
                // and is committed on the next mouse-down.
                pts.Get(true, true);
            }
            return;
        }
        protected override void OnEndMouseMove(MouseCallbackEventArgs e)
        {
            base.OnEndMouseMove(e);
            // Does nothing unless a legend is held, so ordinary mouse moves pass through.
            _selectedLegendHost?.LegendScreen?.OnLegendMove(e, _relativeVector);
        }

        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            var doc = RhinoDoc.ActiveDoc;

            // Either an existing AnalyticalMesh or a picked legend, then look for current picked mesh
            AnalyticalMeshObject selectedObj;
            selectedObj = _selectedLegendHost ??
                          doc.Objects.GetSelectedObjects(false, false).FirstOrDefault(c => c is AnalyticalMeshObject) as AnalyticalMeshObject;
            // It's not an exist AnalyticalMesh, then might be a legend screen
            if (selectedObj == null)
            {
                if (GetClickedLegend(e.ViewportPoint, out AnalyticalMeshObject meshObject))
                    selectedObj = meshObject;
            }
            else
            {
                RhinoApp.WriteLine($"Double clicked on AnalyticalMesh");
            }

            // always clear the selected legend
            ClearSelectedLegend();

            if (selectedObj == null)
                return;

            // This is an AnalyticalMesh obj
            var data = selectedObj.Data;

            if (!data.IsValid) return;
            // Taken before the dialog opens, so the settings from before the dialog are still at
            // hand if the dialog returns nothing.
            var legend = data.LegendParameter.Duplicate();

            void DefaultAction(LegendParameter l)
            {
                var resultValues = selectedObj.Data.ResultValues;

                var redrawMesh = new AnalyticalMeshObject(selectedObj.MeshGeometry, resultValues, l);

                // The new object keeps the old object's id, so references to that id reach the
                // redrawn mesh.
                doc.Objects.Replace(new ObjRef(selectedObj.Id), redrawMesh);
                e.View.Document.Views.Redraw();
            }

            Dialog_Legend dialog_Legend = new Dialog_Legend(data.LegendParameter, DefaultAction);
            var dialogResult = dialog_Legend.ShowModal(RhinoEtoApp.MainWindow);

            // A null result, such as from closing the dialog without a choice, falls back to the
            // earlier copy, and the mesh is rebuilt anyway.
            dialogResult = dialogResult ?? legend;
            DefaultAction(dialogResult);
        }
    }
}
