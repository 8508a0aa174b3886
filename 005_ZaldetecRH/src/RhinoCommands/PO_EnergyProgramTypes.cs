/*
 * Registers a Rhino command that checks the license and, only when run interactively, opens a
 * program-type manager dialog on a duplicate of the current model's properties. If the dialog
 * returns a non-null list, the duplicate's Energy properties replace the model's and an undo event
 * is recorded that restores the Energy object read beforehand.
 */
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
  /// Energy Program Types Manager Command.
  /// </summary>
  public class PO_EnergyProgramTypes : Rhino.Commands.Command
  {
    private static PO_EnergyProgramTypes _instance;

    /// <summary>
    /// Instantiate EnergyProgramTypes command instance.
    /// </summary>
    public PO_EnergyProgramTypes()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergyProgramTypes command.
    /// </summary>
    public static PO_EnergyProgramTypes Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergyProgramTypes"; }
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
                // Scripted runs print a notice and still report Success without opening any
                // dialog.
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
        // Any exception from the dialog or the undo setup is shown to the user and reported as
        // Failure.
        Utility.ShowMessage(ex);
        return Result.Failure;

      }
    }
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      // The whole property object is duplicated for the dialog, but only its Energy part is
      // written back below, so changes the dialog makes to other parts of dupLib are not applied.
      var lib = modelEnt.HBModelProperties;
      var libEnergy = lib.Energy;
      // create copy of model properties
      var dupLib = lib.DuplicateModelProperties();
      Dialog_ProgramTypeManager dialog = new Honeybee.UI.Dialog_ProgramTypeManager(ref dupLib, false);

      List<IProgramtype> result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      // A null result leaves the model untouched and records no undo event.
      if (result != null)
      {
                // do the undo-redo action 
                Action redoAction = () => modelEnt.HBModelProperties.Energy = dupLib.Energy;
                // libEnergy was read before the dialog ran, so undo reinstates that original
                // object rather than the edited duplicate.
                Action undoAction = () => modelEnt.HBModelProperties.Energy = libEnergy;
                doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
                  new UndoRedoActions(undoAction, redoAction));
        // Invoking redoAction applies the edited Energy properties to the model.
        redoAction?.Invoke();
      }
    }
    
  }
}
