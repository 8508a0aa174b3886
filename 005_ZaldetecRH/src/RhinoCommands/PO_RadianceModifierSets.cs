/*
 * Opens a modal manager for the current model's Radiance modifier sets and, when the dialog
 * returns a non-null result, installs the edited copy as one undoable step. RunCommand checks the
 * license and rejects non-interactive runs before calling ResourceManager, which hands the dialog
 * a duplicate so the live properties are not edited directly.
 */
using Core;

using Eto.Forms;

using HoneybeeSchema;

using Honeybee.UI;

using Rhino;
using Rhino.Commands;
using Rhino.UI;

using System;

namespace Zaldetec.RH.RhinoCommands
{
  public class PO_RadianceModifierSets : Rhino.Commands.Command
  {
    private static PO_RadianceModifierSets _instance;

    public PO_RadianceModifierSets()
    {
      _instance = this;
    }
    
    public static PO_RadianceModifierSets Instance => _instance;

    public override string EnglishName { get => "PO_RadianceModifierSets"; }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if(!Utility.CheckIfLicensed(out string msg))
      {
        RhinoApp.WriteLine(msg);
        return Result.Failure;
      }

      try
      {
        Result rc = Result.Cancel;
        if (mode != RunMode.Interactive)
        {
          string msg2 = $"Scriptable version of {EnglishName} command not implemented.";
          RhinoApp.WriteLine(msg2);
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

    private void ResourceManager(RhinoDoc doc)
    {
      ModelEntity modelEnt = ModelEntity.CurrentModel;
      ModelRadianceProperties lib = modelEnt.HBModelProperties.Radiance;
      // The original `lib` is kept untouched so the undo action can restore it.
      var dupLib = lib.DuplicateModelRadianceProperties();
      var r = new Dialog_ModifierSetManager(ref dupLib, false);

      if (r.ShowModal(RhinoEtoApp.MainWindow) != null)
      {
        // Both closures capture the two property objects, so undo and redo just swap which one the
        // model holds.
        Action redoAc = new(() => modelEnt.HBModelProperties.Radiance = dupLib);
        Action undoAc = new(() => modelEnt.HBModelProperties.Radiance = lib);
        _ = doc.AddCustomUndoEvent(EnglishName,
          UndoHandler.OnCustomUndo, new UndoRedoActions(undoAc, redoAc));
        // Registering the undo event only stores the actions, so the edited properties are applied
        // here.
        redoAc?.Invoke();
      }
    }
  }
}
