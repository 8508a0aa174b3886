/*
 * Lets the user pick 2D curves and a reference plane, then hands them to the Check2DOrthogonal
 * dialog together with an angle tolerance. RunCommand runs only in interactive mode and starts
 * GetCheck with WorldXY and a default tolerance of 0.01. GetCheck calls SelectObjects, which runs
 * the curve pick with CustomPlane and AngleTolerance options and may call GetPlaneFromX. It then
 * opens the dialog and passes it the document serial number, plane, tolerance and curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

using Core;
using Zaldetec.RH.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_Check2DOrtho : Command
    {
        static PO_Check2DOrtho _instance;

        public PO_Check2DOrtho()
        {
            _instance = this;
        }

        public static PO_Check2DOrtho Instance => _instance;

        public override string EnglishName => "PO_Check2DOrtho";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out string msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            // Scripted runs stop here because the command depends on the interactive pick and the
            // dialog.
            if (mode != RunMode.Interactive)
            {
                var rmsg = $"Scriptable version of PO_Check2DOrtho " +
                    $"command not implemented.";
                RhinoApp.WriteLine(rmsg);
                return Result.Failure;
            }


            try
            {
                // default angle tolerance
                var atol = 0.01;

                GetCheck(doc, Plane.WorldXY, atol);


                RhinoApp.WriteLine($"Done!");

                doc.Views.Redraw();

                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// The plane and tolerance the user chose replace the passed values; when no curves were
        /// picked it returns without opening the dialog.
        /// </summary>
        public static void GetCheck(
            RhinoDoc doc, Plane plane, double atol)
        {
            var crvs = SelectObjects(plane,
                atol, out Plane userPlane,
                out double userATol);

            if (crvs == null || !crvs.Any())
                return;

            atol = userATol;
            plane = userPlane;

            // The dialog is the shared Instance, and Update receives the document's
            // RuntimeSerialNumber rather than the document itself.
            var dialog = Dialog_Check2DOrthogonal.Instance;
            dialog.ShowModal(RhinoEtoApp.MainWindow);
            Dialog_Check2DOrthogonal.Update(
                doc.RuntimeSerialNumber, plane, atol, crvs);
            doc.Views.Redraw();
        }

        /// <summary>
        /// Returns the picked curve objects, or null on cancel, an empty selection or an error;
        /// userPlane and userATol start as the passed values and change only through the options.
        /// </summary>
        static List<CurveObject> SelectObjects(Plane plane, double atol,
            out Plane userPlane, out double userATol)
        {
            userATol = atol;

            // The toggle starts at Custom when the caller passes a plane other than WorldXY.
            var wP = plane != Plane.WorldXY;

            userPlane = plane;

            // set up the curve picker
            using (var gs = new GetObject())
            {
                gs.SetCommandPrompt("Select 2D curves");
                gs.GeometryFilter = ObjectType.Curve;
                gs.EnableClearObjectsOnEntry(false);
                gs.DeselectAllBeforePostSelect = false;
                gs.SubObjectSelect = false;

                // options
                var customPlaneOpt = new OptionToggle(wP, "WorldXY", "Custom");
                var atolOpt = new OptionDouble(userATol, true, 0);

                while (true)
                {
                    // Options are cleared and re-added on each pass so the prompt shows the
                    // current toggle and tolerance values.
                    gs.ClearCommandOptions();

                    var customPlaneIndex = gs.AddOptionToggle("CustomPlane", ref customPlaneOpt);
                    gs.AddOptionDouble("AngleTolerance", ref atolOpt);

                    // get response from the user
                    var rc = gs.GetMultiple(1, 0);

                    // GetMultiple(1, 0) needs at least one curve and allows any number. After an
                    // option, preselection is turned off so the next pass asks for a fresh pick.
                    if (rc == GetResult.Option)
                    {
                        gs.EnablePreSelect(false, true);
                        var opt = gs.Option();
                        if (opt == null) continue;

                        // A custom plane is requested only when the toggle ends up on Custom.
                        if (opt.Index == customPlaneIndex && customPlaneOpt.CurrentValue)
                            userPlane = GetPlaneFromX();

                        continue;
                    }
                    else if (rc == GetResult.Object)
                    {
                        // Preselected curves are not taken at once: preselection is turned off and
                        // the prompt repeats while they stay selected, since clearing on entry is
                        // disabled; a post-selection ends the loop.
                        if (gs.ObjectsWerePreselected) gs.EnablePreSelect(false, true);
                        else break;

                        continue;
                    }
                    else
                    {
                        return null;
                    }
                }

                if (gs.CommandResult() != Result.Success)
                    return null;

                if (gs.ObjectCount == 0) return null;

                // store angle tolerance
                userATol = atolOpt.CurrentValue;

                // get 2d curves
                try
                {
                    // Only CurveObject instances are returned, and any exception shows a message
                    // and returns null.
                    var crvObjs = gs.Objects()
                        .Select(c => c.Object())
                        .OfType<CurveObject>().ToList();

                    return crvObjs;
                }
                catch (Exception ex)
                {
                    Rhino.UI.Dialogs.ShowMessage(ex.Message, "Error");
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds a plane from a line the user draws: the origin is at its start, X runs along it,
        /// and Y is X turned 90 degrees about world Z. For a line from (0,0,0) to (3,4,0), X is
        /// (0.6,0.8,0) and Y is (-0.8,0.6,0). Cancelling returns WorldXY.
        /// </summary>
        public static Plane GetPlaneFromX()
        {
            var p = Plane.WorldXY;

            var rc = RhinoGet.GetLine(out Line line);
            if (rc != Result.Success)
                return p;

            // get origin and x axis
            var o = line.PointAt(0);
            var x = line.Direction;
            x.Unitize();

            // mimic y axis
            var y = x;
            y.Rotate(0.5 * Math.PI, Vector3d.ZAxis);
            p = new Plane(o, x, y);

            return p;
        }
    }
}
