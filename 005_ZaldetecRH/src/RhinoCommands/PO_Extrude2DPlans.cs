/*
 * Turns the curves a user picks into extruded Breps. RunCommand checks the license and the model
 * unit, then seeds the height from a per-unit default that any saved command settings override.
 * SelectObjects prompts for curves and hands the three option values back through ref parameters.
 * The options are saved only when curves come back. The curves are then extruded in one call, the
 * inputs are deleted if that option is on, and each Brep is added to the document with the
 * attributes returned alongside it.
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

using Core;
using Core.Objects;

using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_Extrude2DPlans : Command
    {
        private static PO_Extrude2DPlans _instance;
        /// <summary>
        /// Default heights per unit: the metric entries all equal 3 m and the imperial ones 10 ft.
        /// A unit missing here leaves the height at 0.
        /// </summary>
        private Dictionary<UnitSystem, double> _defaultDepth = new Dictionary<UnitSystem, double>
        {
            { UnitSystem.Millimeters, 3000 },
            { UnitSystem.Centimeters, 300 },
            { UnitSystem.Meters, 3 },
            { UnitSystem.Feet, 10 },
            { UnitSystem.Inches,  120}
        };
        public PO_Extrude2DPlans() => _instance = this;
        public static PO_Extrude2DPlans Instance => _instance;
        public override string EnglishName => "PO_Extrude2DPlans";

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out string m))
            {
                RhinoApp.WriteLine(m);
                return Rhino.Commands.Result.Failure;
            }

            try
            {
                var modelUnit = doc.ModelUnitSystem;

                // Compares by enum member name, so a Rhino UnitSystem passes only if Units has a
                // member spelled exactly the same.
                bool supportedUnits = Enum.GetNames(typeof(Units)).Contains(modelUnit.ToString());
                if (!supportedUnits)
                    throw new ArgumentException($"Unit [{modelUnit}] is not supported.");

                // If the unit passed the check above but has no entry in the table, TryGetValue
                // leaves height at 0 unless a saved setting replaces it below.
                _defaultDepth.TryGetValue(modelUnit, out double height);
                var tol = doc.ModelAbsoluteTolerance;

                var deleteInput = true;
                var useLocal = true;

                // Each saved value overrides the default, and the second argument is used when
                // nothing has been stored yet.
                deleteInput = Settings.GetBool("deleteInput", deleteInput);
                height = Settings.GetDouble("height", height);
                useLocal = Settings.GetBool("useLocal", useLocal);

                // The ref values already hold any option edits even if the user cancels, but they
                // are persisted below only when curves were returned.
                var curves = SelectObjects(ref height, ref useLocal, ref deleteInput);


                // Null means cancel, no pick or an error while reading objects. Empty means every
                // picked object was invalid or not a CurveObject.
                if (curves == null || !curves.Any())
                    return Rhino.Commands.Result.Nothing;

                Settings.SetBool("deleteInput", deleteInput);
                Settings.SetDouble("height", height);
                Settings.SetBool("useLocal", useLocal);

                // Each returned item pairs a Brep with the attributes it is added with below.
                List<GeometryBaseExtension.ObjWithAtt<Brep>> breps = curves.ExtrudeCurves(height, useLocal, tol);

                // Deletion runs after extrusion so the source curves are still intact while
                // ExtrudeCurves reads them.
                if (deleteInput)
                {
                    var ids = curves.Select(c => c.Id);
                    doc.Objects.Delete(ids, true);
                }

                foreach (var data in breps)
                {
                    doc.Objects.AddBrep(data.Geo, data.Att);
                }

                // The count is of Breps added, not of input curves.
                RhinoApp.WriteLine($"{breps.Count} were created");


                return Rhino.Commands.Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Rhino.Commands.Result.Failure;
            }
        }

        /// <summary>
        /// Loops on GetMultiple so option clicks and preselected objects lead back to the prompt
        /// with preselection turned off. The option values are always written back to the ref
        /// parameters before the result is checked.
        /// </summary>
        private static List<CurveObject> SelectObjects(
            ref double height,
            ref bool useLocalHeightIfAny,
            ref bool deleteInput)
        {
            using (var go = new GetObject())
            {
                go.SetCommandPrompt("Select closed curves for extrusion");
                // Keeps objects already gathered when the prompt is re-entered after an option
                // click.
                go.EnableClearObjectsOnEntry(false);
                go.DeselectAllBeforePostSelect = false; // So objects will be already selected if the command is repeated
                go.GeometryFilter = ObjectType.Curve;
                go.SubObjectSelect = false;

                // depthOption holds the DeleteInputs toggle, and perCorrectionOption holds the
                // UseLocalHeightIfAny toggle.
                var depthOption = new OptionToggle(deleteInput, "No", "Yes");
                // The height option has a lower limit of 0.0.
                var globalHeightOption = new OptionDouble(height, true, 0.0);
                var perCorrectionOption = new OptionToggle(useLocalHeightIfAny, "No", "Yes");

                GetResult res;
                while (true)
                {
                    // Options are cleared and re-added on each pass so they are not listed twice
                    // when the loop repeats.
                    go.ClearCommandOptions();
                    // option for global height
                    go.AddOptionDouble("GlobalHeight", ref globalHeightOption);
                    // option for local height
                    go.AddOptionToggle("UseLocalHeightIfAny", ref perCorrectionOption);
                    // option for delete inputs
                    var pID = go.AddOptionToggle("DeleteInputs", ref depthOption);

                    // At least one object is needed; a maximum of 0 leaves the count unlimited.
                    res = go.GetMultiple(1, 0);

                    if (res == GetResult.Option)
                    {
                        go.EnablePreSelect(false, true);
                        continue;
                    }
                    else if (go.ObjectsWerePreselected)
                    {
                        go.EnablePreSelect(false, true);
                        continue;
                    }

                    break;
                }

                // Copied before the result check, so option changes made before a cancel still
                // reach the caller.
                useLocalHeightIfAny = perCorrectionOption.CurrentValue;
                height = globalHeightOption.CurrentValue;
                deleteInput = depthOption.CurrentValue;

                if (go.CommandResult() != Rhino.Commands.Result.Success)
                    return null;

                if (go.ObjectCount == 0)
                    return null;

                try
                {
                    var objref = go.Objects();
                    // Objects that are not CurveObjects or fail IsValid are dropped silently, so
                    // the list may be empty.
                    var curves = objref.Select(c => c.Object()).OfType<CurveObject>()
                    .Where(c => c.IsValid).ToList();

                    return curves;
                }
                catch (Exception ex)
                {
                    Rhino.UI.Dialogs.ShowMessage(ex.Message, "Error");
                    return null;
                }
            }
        }
    }
}
