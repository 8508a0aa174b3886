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
  /// Energy HVACs Manager Command.
  /// </summary>
  public class PO_EnergyHVACs : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the last instance the host constructed; Instance returns it.
    /// </summary>
    private static PO_EnergyHVACs _instance;

    /// <summary>
    /// Instantiate EnergyHVACs command instance.
    /// </summary>
    public PO_EnergyHVACs()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergyHVACs command.
    /// </summary>
    public static PO_EnergyHVACs Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergyHVACs"; }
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
                // Scripted runs return Success after a notice, without editing anything.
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
    /// HVACs are edited on a duplicate of the energy properties. The model changes only if the
    /// dialog returns a non-null list.
    /// </summary>
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      var modelEnergyProperties = modelEnt.HBModelProperties.Energy;
            // create copy of model energy properties
            var dupLib = modelEnergyProperties.DuplicateModelEnergyProperties();
      Dialog_HVACManager dialog = new Honeybee.UI.Dialog_HVACManager(ref dupLib, false);

      List<IHvac> result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      if (result != null)
      {
                // do the undo-redo action 
                Action redoAction = () => modelEnt.HBModelProperties.Energy = dupLib;
                // undoAction restores the captured original, while redoAction installs the edited
                // duplicate.
                Action undoAction = () => modelEnt.HBModelProperties.Energy = modelEnergyProperties;
                doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
                  new UndoRedoActions(undoAction, redoAction));
        // This invocation is what applies the edits to the current model.
        redoAction?.Invoke();
      }
    }
    
  }
}
