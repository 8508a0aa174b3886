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
  /// Energy Materials Manager Command.
  /// </summary>
  public class PO_EnergyMaterials : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the last instance the host constructed; Instance returns it.
    /// </summary>
    private static PO_EnergyMaterials _instance;

    /// <summary>
    /// Instantiate EnergyMaterials command instance.
    /// </summary>
    public PO_EnergyMaterials()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergyMaterials command.
    /// </summary>
    public static PO_EnergyMaterials Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergyMaterials"; }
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
                // A non-interactive run returns Success with just a notice, so scripts see no
                // failure.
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
    /// Materials are edited on a duplicate of the energy properties. On cancel (a null result) the
    /// model keeps its original object.
    /// </summary>
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      var modelEnergyProperties = modelEnt.HBModelProperties.Energy;
            // create copy of model energy properties
            var dupLib = modelEnergyProperties.DuplicateModelEnergyProperties();
      Dialog_MaterialManager dialog = new Honeybee.UI.Dialog_MaterialManager(ref dupLib, false);

      List<IMaterial> result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      if (result != null)
      {
                // do the undo-redo action 
                Action redoAction = () => modelEnt.HBModelProperties.Energy = dupLib;
                // The original object is captured for the undo event, and redoAction carries the
                // edited duplicate.
                Action undoAction = () => modelEnt.HBModelProperties.Energy = modelEnergyProperties;
                doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
                  new UndoRedoActions(undoAction, redoAction));
        // Running redoAction now applies the confirmed material edits.
        redoAction?.Invoke();
      }
    }
    
  }
}
