/*
 * Lets the user pick curves, then shows the shared adjacency dialog and hands it the picked
 * objects with a tolerance band taken from the document. RunCommand checks the license, builds the
 * band and calls CheckAdjacency. CheckAdjacency clears the shared panel view model before asking
 * for a selection, so a cancelled or empty pick leaves the panel blank.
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
    public class PO_Check2DPlans : Command
    {
        public PO_Check2DPlans()
        {
            // The constructor stores itself in the static field, so Instance returns the last
            // command built, or null before any is built.
            _instance = this;
        }

        static PO_Check2DPlans _instance;
        public static PO_Check2DPlans Instance => _instance;

        public override string EnglishName => "PO_Check2DPlans";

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
                // With a model tolerance of 0.01, maxTol is 0.05 and minTol is 0.001.
                var maxTol = tol * 5;
                var minTol = tol / 10;

                // Arguments go in max-then-min order here, while Update below receives min then
                // max.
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
            // Passes true as the final flag, where the solid-object adjacency command passes
            // false.
            Dialog_CheckGeometryAdjacency.Update(doc.RuntimeSerialNumber, objs, minTol, maxTol, true);

            RhinoDoc.ActiveDoc.Views.Redraw();
        }

        /// <summary>
        /// Select 2D objects.
        /// </summary>
        private static System.Collections.Generic.List<RhinoObject> SelectObjects()
        {
            using (GetObject gObj = new GetObject())
            {
                gObj.SetCommandPrompt("Select 2D curves");
                gObj.GeometryFilter = ObjectType.Curve;
                // A minimum of 1 and a maximum of 0 lets the user pick any number of curves, but
                // at least one.
                var res = gObj.GetMultiple(1, 0);
                if (gObj.CommandResult() != Result.Success)
                    return null;

                if (gObj.ObjectCount == 0)
                    return null;

                try
                {
                    // Invalid objects are dropped, so the list can be empty after a successful
                    // pick, and CheckAdjacency then returns before showing the dialog.
                    return gObj.Objects().Select(c => c.Object()).Where(c => c.IsValid).ToList();
                }
                catch (Exception e)
                {
                    Rhino.UI.Dialogs.ShowMessage(e.Message, "Error");
                    return null;
                }
            }
        }
    }
}
