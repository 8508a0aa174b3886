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
  /// Energy Constructions Manager Command.
  /// </summary>
  public class PO_EnergyConstructions : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the last instance the host constructed; Instance returns it.
    /// </summary>
    private static PO_EnergyConstructions _instance;

    /// <summary>
    /// Instantiate EnergyConstructions command instance.
    /// </summary>
    public PO_EnergyConstructions()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergyConstructions command.
    /// </summary>
    public static PO_EnergyConstructions Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergyConstructions"; }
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
                // Scripted runs print a notice and return Success without opening the dialog or
                // changing the model.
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
    /// The dialog edits a duplicate, so the model is unchanged until the user confirms. A null
    /// result means the dialog was cancelled and nothing is applied.
    /// </summary>
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      var modelEnergyProperties = modelEnt.HBModelProperties.Energy;
      // create copy of model energy properties
      var dupLib = modelEnergyProperties.DuplicateModelEnergyProperties();
      Dialog_ConstructionManager dialog = new Honeybee.UI.Dialog_ConstructionManager(ref dupLib, false);

      List<IConstruction> result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      if (result != null)
      {
        // redoAction applies the edited copy and undoAction restores the original.
        Action redoAction =  () => modelEnt.HBModelProperties.Energy = dupLib;
        Action undoAction = () => modelEnt.HBModelProperties.Energy = modelEnergyProperties;
        doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
          new UndoRedoActions(undoAction, redoAction));
        // Invoking redoAction here is what actually writes the edits into the model.
        redoAction?.Invoke();
      }
    }
  }
}
