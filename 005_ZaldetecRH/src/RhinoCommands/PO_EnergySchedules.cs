using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Core;
using Honeybee.UI;
using Rhino.UI;
using HoneybeeSchema;
using HoneybeeSchema.Energy;

namespace Zaldetec.RH.RhinoCommands
{
  /// <summary>
  /// Energy Schedules Manager Command.
  /// </summary>
  public class PO_EnergySchedules : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the last instance the host constructed; Instance returns it.
    /// </summary>
    private static PO_EnergySchedules _instance;

    /// <summary>
    /// Instantiate EnergySchedules command instance.
    /// </summary>
    public PO_EnergySchedules()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergySchedules command.
    /// </summary>
    public static PO_EnergySchedules Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergySchedules"; }
    }

    /// <inheritdoc />
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // check if license is valid
      if(!Utility.CheckIfLicensed(out string message))
      {
        Rhino.RhinoApp.WriteLine(message);
        return Result.Failure;
      }
      try
      {
        var rc = Result.Success;
                // A non-interactive run returns Success after a notice, leaving schedules
                // unchanged.
                if (mode != RunMode.Interactive)
        {
          string resultString = string.Format(
                        $"Scriptable version of {EnglishName} command not implemented.");
          Rhino.RhinoApp.WriteLine(resultString);
          return rc;
        }

                ResourceManager(doc);
        return rc;
      }
      catch (Exception ex)
      {
        Utility.ShowMessage(ex);
        return Result.Failure;

      }
    }
    /// <summary>
    /// Schedule rulesets are edited on a duplicate of the energy properties. A null dialog result
    /// means cancel, and nothing is written.
    /// </summary>
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      var modelEnergyProperties = modelEnt.HBModelProperties.Energy;
            // create copy of model energy properties
            var dupLib = modelEnergyProperties.DuplicateModelEnergyProperties();
      Dialog_ScheduleRulesetManager dialog = new Honeybee.UI.Dialog_ScheduleRulesetManager(ref dupLib, false);

      List<ISchedule> result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      if (result != null)
      {
                // do the undo-redo action 
                Action redoAction = () => modelEnt.HBModelProperties.Energy = dupLib;
                // undoAction puts back the original captured properties; redoAction installs the
                // edited copy.
                Action undoAction = () => modelEnt.HBModelProperties.Energy = modelEnergyProperties;
                doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
                  new UndoRedoActions(undoAction, redoAction));
        // This call applies the confirmed schedule edits to the model.
        redoAction?.Invoke();
      }
    }
    
  }
}
