/*
 * Turns selected closed Brep or extrusion objects into plan curves, adds them to the document and
 * optionally deletes the inputs. RunCommand reads a stored DeleteInputs flag and passes it by
 * reference into SelectObjects, where the user can toggle it. It saves the possibly changed value
 * back before extraction. GetPlaneCurves returns geometry and attribute pairs, which are added one
 * by one, and a summary with both counts is printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Rhino.Commands;

namespace Zaldetec.RH.RhinoCommands
{
  /// <summary>
  /// Extract 2D Plans Command.
  /// </summary>
  public class PO_Extract2DPlans : Command
  {
    private static PO_Extract2DPlans _instance;

    /// <summary>
    /// Instantiate Extract2DPlans command instance.
    /// </summary>
    public PO_Extract2DPlans()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of Extract2DPlans command.
    /// </summary>
    public static PO_Extract2DPlans Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_Extract2DPlans"; }
    }

    /// <inheritdoc />
    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
            // check if license is valid
            if (!Utility.CheckIfLicensed(out string message))
            {
                Rhino.RhinoApp.WriteLine(message);
                return Result.Failure;
            }
            try
            {
                var tolerance = doc.ModelAbsoluteTolerance;
                bool deleteInput = true;
                // The default of true applies only when no value has been stored yet.
                deleteInput = Settings.GetBool("deleteInput", deleteInput);
                var solids = SelectObjects(ref deleteInput);

                // SelectObjects returns null on cancel or error, and an empty list when every
                // picked object was open; both end as Cancel without saving the flag.
                if (solids == null || !solids.Any())
                    return Result.Cancel;

                // Saved only after a usable selection, so a toggle changed in a cancelled prompt
                // is not remembered.
                Settings.SetBool("deleteInput", deleteInput);

                // extract objects
                var curves = solids.GetPlaneCurves(tolerance);

                // bake output into the document
                foreach (var curveAtt in curves)
                {
                    doc.Objects.AddCurve(curveAtt.Geo, curveAtt.Att);
                }

                // Inputs are deleted only after every curve has been added.
                if (deleteInput)
                {
                    // delete inputs
                    var ids = solids.Select(c => c.Id);
                    doc.Objects.Delete(ids, true);
                }

                // For example, 3 solids yielding 12 curves prints "12 curves are extracted from 3
                // geometries."
                Rhino.RhinoApp.WriteLine($"{curves.Count} curves are extracted from {solids.Count} geometries.");
                return Result.Success;
            }
            catch (Exception e)
            {
                Utility.ShowMessage(e);
                return Result.Failure;
            }
        }


    private static List<Rhino.DocObjects.RhinoObject> SelectObjects(ref bool deleteInput)
    {
      // prompt for selection
      using (var rs = new Rhino.Input.Custom.GetObject())
      {

        rs.SetCommandPrompt("Select closed objects (Brep, Extrusion, or Room)");

        // set up geometry filter to be surface, polysurface or extrusion
        rs.GeometryFilter =
          Rhino.DocObjects.ObjectType.Brep | Rhino.DocObjects.ObjectType.Extrusion;
        // Objects already selected stay selected when the prompt starts and after it re-runs.
        rs.EnableClearObjectsOnEntry(false);
        rs.DeselectAllBeforePostSelect = false;
        rs.SubObjectSelect = false;

        var deleteInputOption = new Rhino.Input.Custom.OptionToggle(deleteInput, "No", "Yes");

        // Choosing the option, or arriving with preselected objects, re-prompts with preselection
        // off so the DeleteInputs toggle is still offered; earlier picks are kept because clearing
        // on entry is disabled.
        while (true)
        {
          // clear options before starting
          rs.ClearCommandOptions();
          var idx = rs.AddOptionToggle("DeleteInputs", ref deleteInputOption);


          // At least one object is required, and a maximum of 0 leaves the count unlimited.
          var get_rc = rs.GetMultiple(1, 0);
          if (get_rc == Rhino.Input.GetResult.Option)
          {
            rs.EnablePreSelect(false, true);
            continue;
          }

          // check if the pre-selected or recently selected objects are in fact valid
          else if (rs.ObjectsWerePreselected)
          {
            rs.EnablePreSelect(false, true);
            continue;
          }
          else if (get_rc != Rhino.Input.GetResult.Object)
          {
            // Escape, Enter with nothing picked, or any other result ends the selection with null.
            return null;
          }

          break;
        }

        if (rs.CommandResult() != Rhino.Commands.Result.Success || rs.ObjectCount == 0)
        {
          return null;
        }

        // Read only after a successful pick, so the caller's flag is left unchanged on cancel.
        deleteInput = deleteInputOption.CurrentValue;

        try
        {
          // Objects that cannot convert to a Brep or are not closed are dropped silently, so the
          // list can be empty even though ObjectCount was positive.
          var solids = rs.Objects().Where(c =>
          {
            var geo = Rhino.Geometry.Brep.TryConvertBrep(c.Geometry());
            return geo?.IsSolid == true;

          }).Select(c => c.Object()).Where(c => c.IsValid).ToList();

          return solids;
        }
        catch (Exception ex)
        {
          // A failure while filtering shows its message and returns null, which the caller treats
          // as Cancel.
          Rhino.UI.Dialogs.ShowMessage(ex.Message, "Error");
          return null;
        }
      }

    }


  }
}
