/*
 * Runs the same adjacency check as the curve command, but for closed solids. The user picks Breps
 * or extrusions, and only the solid, valid ones reach the shared adjacency dialog, with false as
 * its final flag. A failed license check writes its message and stops before any selection. The
 * panel view model is cleared first, so a cancelled or empty pick leaves it blank.
 */
using System;
using System.Linq;
using Core;
using Zaldetec.RH.UI;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_CheckGeometryAdjacency : Command
    {
        public PO_CheckGeometryAdjacency()
        {
            _instance = this;
        }

        static PO_CheckGeometryAdjacency _instance;
        public static PO_CheckGeometryAdjacency Instance => _instance;

        public override string EnglishName => "PO_CheckGeometryAdjacency";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
             if (!Utility.CheckIfLicensed(out var m))
            {
                RhinoApp.WriteLine(m);
                return Result.Failure;
            }

            try
            {
                var tol = doc.ModelAbsoluteTolerance;
                // The band runs from a tenth of the model tolerance to five times it; a tolerance
                // of 0.001 gives 0.0001 to 0.005.
                var maxTol = tol * 5;
                var minTol = tol / 10;

                CheckAdjacency(doc, maxTol, minTol);

                return Result.Success;
            }
            catch (Exception ex)
            {
                ex.ShowMessage();
                return Result.Failure;
            }
        }

        /// <summary>
        /// Check adjacency.
        /// </summary>
        public static void CheckAdjacency(RhinoDoc doc, double maxTol, double minTol)
        {
            CheckGeometryAdjacencyPanelViewModel.Clear();

            var objs = SelectObjects();
            if (objs == null || !objs.Any()) return;

            var dialog = Dialog_CheckGeometryAdjacency.Instance;
            dialog.ShowModal(RhinoEtoApp.MainWindow);
            // The min and max values are swapped back into min-then-max order for this call.
            Dialog_CheckGeometryAdjacency.Update(doc.RuntimeSerialNumber, objs, minTol, maxTol, false);

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Select closed objects.
        /// </summary>
        private static System.Collections.Generic.List<RhinoObject> SelectObjects()
        {
            using (GetObject gObj = new GetObject())
            {
                gObj.SetCommandPrompt("Select closed objects (Brep, Extrusion, or Room)");
                // Only Brep and extrusion geometry can be picked at the prompt.
                gObj.GeometryFilter = ObjectType.Brep | ObjectType.Extrusion;
                var res = gObj.GetMultiple(1, 0);
                if (gObj.CommandResult() != Result.Success)
                    return null;

                if (gObj.ObjectCount == 0)
                    return null;

                try
                {
                    var breps = gObj.Objects()
                        .Where(c => c.Brep()?.IsSolid == true);
                    return breps.Select(c => c.Object()).Where(c => c.IsValid).ToList();
                }
                catch (Exception e)
                {
                    // Errors during filtering are shown in a dialog, and the null return makes
                    // CheckAdjacency return quietly.
                    Rhino.UI.Dialogs.ShowMessage(e.Message, "Error");
                    return null;
                }
            }
        }
    }
}
