/*
 * Rhino command that has the user pick curves and set two options, passes the curves to the
 * FixCurves extension with the chosen threshold, and previews the results in magenta. The preview
 * comes from a display conduit held in a static field, whose two lists RunCommand fills before
 * asking for confirmation and clears in its finally block. Enter adds the returned geometry with
 * its attributes to the document and, if chosen, deletes the selected curves. A derived command
 * under another name shows a message and then runs the same flow.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;


using Rhino.Input;

using System.Drawing;

using Core;
using static Core.GeometryBaseExtension;


namespace Zaldetec.RH.RhinoCommands
{
    public class PO_Align2DPlans : Command
    {
        /// <summary>
        /// Static, so every instance of this command and of the derived command shares one conduit.
        /// </summary>
        private static DisplayFixed2DPlans _display;
        private static PO_Align2DPlans _instance;

        public PO_Align2DPlans()
        {
            // The derived command also runs this constructor, so Instance and _display point at
            // whichever instance was built last.
            _instance = this;
            _display = new DisplayFixed2DPlans();
        }

        ///<summary>The only instance of the PO_Align2DPlans command.</summary>
        public static PO_Align2DPlans Instance
        {
            get { return _instance; }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PO_Align2DPlans"; }
        }

        internal class DisplayFixed2DPlans : DisplayConduit
        {
            internal List<PolylineCurve> Curves = new List<PolylineCurve>();
            internal List<Point3d> Points = new List<Point3d>();

            public DisplayFixed2DPlans()
            {
            }

            /// <summary>
            /// Runs after the document objects are drawn, so the preview sits on top of them.
            /// Curves are drawn one pixel thicker than the view default and points as size-3 X
            /// marks. The null checks are needed because RunCommand sets both lists to null when it
            /// finishes.
            /// </summary>
            protected override void PostDrawObjects(DrawEventArgs e)
            {
                base.PostDrawObjects(e);

                int thickness = e.Display.DefaultCurveThickness + 1;
                Color fixedColor = Color.Magenta;

                if (Curves != null)
                    foreach (var curve in Curves)
                        e.Display.DrawCurve(curve, color: fixedColor, thickness: thickness);

                if (Points != null)
                    e.Display.DrawPoints(
                        points: Points,
                        style: PointStyle.X,
                        pointSize: 3,
                        color: fixedColor);
            }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var tolog = new List<Point3d>();
            // The license check comes before the scripted-mode check, so an unlicensed run fails
            // with the license message in either mode.
            if (!Utility.CheckIfLicensed(out string msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            var distanceTolerance = doc.ModelAbsoluteTolerance;

            if (mode == RunMode.Scripted)
            {
                msg = string.Format(@"Scriptable version of PO_Align2DPlans command not implemented.");
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            try
            {
                // Returns null when the user cancels or selects nothing, which ends the command as
                // Cancel before any preview appears.
                var rhCurves = SelectObjects(doc, out double threshold, out bool deleteInputs);

                if (rhCurves == null || !rhCurves.Any())
                    return Result.Cancel;

                // FixCurves adds points to tolog; they become the X marks in the preview.
                var polys = rhCurves.FixCurves(threshold, ref tolog, true);

                using (var go = new GetOption())
                {
                    // Both lists are set before the conduit is enabled and the views redrawn, so
                    // the first preview frame already shows them.
                    _display.Curves = (polys.Select(c => c.Geo)).ToList();
                    _display.Points = tolog;
                    _display.Enabled = true;
                    doc.Views.Redraw();
                    go.SetCommandPrompt("Press Enter to accept fixes");
                    // Enter with no input counts as success. Escape gives a non-success result, so
                    // nothing is added and the finally block still removes the preview.
                    go.AcceptNothing(true);

                    var gr = go.Get();

                    if (go.CommandResult() != Result.Success)
                        return Result.Cancel;
                }


                // Each result is added with its own Att, so every new curve gets the attributes
                // carried with it.
                foreach (var poly in polys)
                    doc.Objects.AddCurve(poly.Geo, poly.Att);

                // Originals are deleted only after all results have been added, so a failure while
                // adding leaves the inputs in place.
                if (deleteInputs)
                {
                    var ids = rhCurves.Select(c => c.Id);
                    doc.Objects.Delete(ids, true);
                }

                RhinoApp.WriteLine($"Done!");
                return Result.Success;
            }
            catch (Exception e)
            {
                Utility.ShowMessage(e);
                return Result.Failure;
            }
            finally
            {
                // Runs on every exit, including the Cancel returns and exceptions, so the preview
                // never stays on screen.
                _display.Enabled = false;
                _display.Curves = null;
                _display.Points = null;
                doc.Views.Redraw();
            }
        }

        private static List<CurveObject> SelectObjects(RhinoDoc doc, out double threshold, out bool deleteInputs)
        {
            // The default threshold is ten times the model tolerance; for example, a tolerance of
            // 0.001 gives 0.01.
            threshold = doc.ModelAbsoluteTolerance;
            threshold *= 10;
            deleteInputs = true;

            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Select 2D curves");
                go.GeometryFilter = ObjectType.Curve;

                go.EnableClearObjectsOnEntry(false);
                go.DeselectAllBeforePostSelect = false;
                go.SubObjectSelect = false;

                var deleteIpOpt = new OptionToggle(deleteInputs, "No", "Yes");
                // The true flag with 0 sets a lower limit of 0 on the threshold.
                var toleranceOpt = new OptionDouble(threshold, true, 0);

                // The options are cleared and added again on each pass. Enter with no selection
                // turns off preselection and prompts again. A preselected set also turns off
                // preselection and loops, so the prompt and options still appear without losing
                // that selection. Only a selection made at the prompt breaks out; any other result
                // returns null.
                while (true)
                {
                    go.ClearCommandOptions();
                    go.AddOptionToggle("DeleteInputs", ref deleteIpOpt);
                    go.AddOptionDouble("Threshold", ref toleranceOpt);

                    // Asks for at least one curve, with no upper limit.
                    GetResult res = go.GetMultiple(1, 0);

                    if (res == GetResult.Nothing)
                    {
                        go.EnablePreSelect(false, true);
                        continue;
                    }
                    else if (res == GetResult.Option)
                    {
                        continue;
                    }
                    else if (res == GetResult.Object)
                    {
                        if (go.ObjectsWerePreselected)
                            go.EnablePreSelect(false, true);
                        else break;
                    }
                    else return null;
                }

                if (go.CommandResult() != Rhino.Commands.Result.Success)
                    return null;

                if (go.ObjectCount == 0)
                    return null;

                // Option values are read only after the loop, so changes made during any pass are
                // kept.
                deleteInputs = deleteIpOpt.CurrentValue;
                threshold = toleranceOpt.CurrentValue;
                try
                {
                    // Picked objects that are not CurveObject are dropped here.
                    var rhCurves = go.Objects().Select(c => c.Object()).OfType<CurveObject>().ToList();
                    return rhCurves;
                }
                catch (Exception e)
                {
                    Dialogs.ShowMessage(e.Message, "Error");
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Shows a deprecation message, then runs the base command unchanged.
    /// </summary>
    public class PO_Snap2DPlans: PO_Align2DPlans
    {
        public override string EnglishName
        {
            get { return "PO_Snap2DPlans"; }
        }
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Dialogs.ShowMessage("PO_Snap2DPlans is deprecated, please use PO_Align2DPlans instead.", "Pollination");
            return base.RunCommand(doc, mode);
        }
    }
}
