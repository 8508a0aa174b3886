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
  /// Energy Service Hot Water Systems Manager Command.
  /// </summary>
  public class PO_EnergySHWs : Rhino.Commands.Command
  {
    /// <summary>
    /// Holds the last instance the host constructed; Instance returns it.
    /// </summary>
    private static PO_EnergySHWs _instance;

    /// <summary>
    /// Instantiate EnergySHWs command instance.
    /// </summary>
    public PO_EnergySHWs()
    {
      _instance = this;
    }

    /// <summary>
    /// Return a static instance of EnergySHWs command.
    /// </summary>
    public static PO_EnergySHWs Instance
    {
      get { return _instance; }
    }

    /// <inheritdoc />
    public override string EnglishName
    {
      get { return "PO_EnergySHWs"; }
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
                // Scripted runs return Success with a notice and no changes.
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
    /// Hot-water systems are edited on a duplicate of the energy properties. The model changes only
    /// when the dialog returns a non-null list.
    /// </summary>
    private void ResourceManager (RhinoDoc doc)
    {
      var modelEnt = ModelEntity.CurrentModel;
      var modelEnergyProperties = modelEnt.HBModelProperties.Energy;
            // create copy of model energy properties
            var dupLib = modelEnergyProperties.DuplicateModelEnergyProperties();
      // The room picker lets the dialog ask the user to select rooms in the document.
      Dialog_SHWManager dialog = new Honeybee.UI.Dialog_SHWManager(ref dupLib, false, Utility.SelectRoomIdPicker);

      // The dialog is shown semi-modally with the document, so the viewport stays usable for
      // picking rooms while it is open.
      List<SHWSystem> result = dialog.ShowSemiModal(doc, RhinoEtoApp.MainWindow);

      if (result != null)
      {
                // do the undo-redo action 
                Action redoAction = () => modelEnt.HBModelProperties.Energy = dupLib;
                // The original captured properties are restored by undoAction, and the edited copy
                // is applied by redoAction.
                Action undoAction = () => modelEnt.HBModelProperties.Energy = modelEnergyProperties;
                doc.AddCustomUndoEvent(EnglishName, UndoHandler.OnCustomUndo,
                  new UndoRedoActions(undoAction, redoAction));
        // Invoking redoAction here applies the confirmed hot-water system edits.
        redoAction?.Invoke();
      }
    }

   
  }
}
