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
  /// Energy Construction Sets Manager Command.
  /// </summary>
  public class PO_EnergyConstructionSets : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the last instance the host constructed; Instance returns it.
    /// </summary>
    private static PO_EnergyConstructionSets _instance;

    /// <summary>
    /// Instantiate EnergyConstructionSets command instance.
    /// </summary>
    public PO_EnergyConstructionSets()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergyConstructionSets command.
    /// </summary>
    public static PO_EnergyConstructionSets Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergyConstructionSets"; }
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
                // A non-interactive run prints a notice and still returns Success, leaving the
                // model untouched.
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
    /// Construction sets are edited on a duplicate of the energy properties. A null result means
    /// cancel, and the model is left as it was.
    /// </summary>
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      var modelEnergyProperties = modelEnt.HBModelProperties.Energy;
      // create copy of model energy properties
      var dupLib = modelEnergyProperties.DuplicateModelEnergyProperties();
      Dialog_ConstructionSetManager dialog = new Honeybee.UI.Dialog_ConstructionSetManager(ref dupLib, false);

      List<IBuildingConstructionset> result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      
      if (result != null)
      {
        // do the undo-redo action 
        Action redoAction = () => modelEnt.HBModelProperties.Energy = dupLib;
        // The original properties object is captured so the undo event can put it back. redoAction
        // holds the edited copy.
        Action undoAction = () => modelEnt.HBModelProperties.Energy = modelEnergyProperties;
        doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
          new UndoRedoActions(undoAction, redoAction));
        // This call applies the confirmed edits. The undo event registered above can reverse it.
        redoAction?.Invoke();
      }
    }
    
  }
}
