/*
 * Resets the legend positions of the current model, and separately those of its analytical
 * objects, after the usual license check. The renderer's mesh cache is then cleared and the views
 * are redrawn, so the legends are rebuilt at their reset locations. Any exception is shown to the
 * user, and the command reports failure.
 */
using System;

using P = Core;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_ResetLegendLocation : Command
    {
        private static PO_ResetLegendLocation _instance = null;
        public PO_ResetLegendLocation()
            : base()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_ResetLegendLocation command.</summary>
        public static PO_ResetLegendLocation Instance => _instance;

        public override string EnglishName => "PO_ResetLegendLocation";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!P.Utility.CheckIfLicensed(out string message))
            {
                RhinoApp.WriteLine(message);
                return Result.Failure;
            }

            try
            {
                var model = P.ModelEntity.CurrentModel;
                model.ResetLegendLocation();
                model.ResetAnalyticalObjectsLegendLocation();

                // Without clearing the cache, cached display meshes could still draw the legends
                // at their old positions.
                P.Render.GlobalRenderer.ClearMeshCache();
                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                P.Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }
    }
}
