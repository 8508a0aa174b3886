/*
 * Provides a command that edits the properties of selected aperture objects in a modal dialog and
 * writes the edits back with undo support, plus a deprecated alias that only shows a message. The
 * command checks the license, collects polysurface selections, keeps only aperture objects and
 * hands them to SetProperties. SetProperties gives the dialog duplicated apertures and a duplicate
 * of the model properties. Returned apertures are paired back to their objects in selection order.
 * The updated objects, or their top hosts, are then sent to the model update along with redo and
 * undo actions that swap the property set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Objects;
using Honeybee.UI;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditApertureProperties : Command
    {
        private static PO_EditApertureProperties _instance;
        public PO_EditApertureProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditApertureProperties command.</summary>
        public static PO_EditApertureProperties Instance => _instance;

        public override string EnglishName => "PO_EditApertureProperties";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out var licenseMessage))
            {
                RhinoApp.WriteLine(licenseMessage);
                return Result.Failure;
            }

            try
            {
                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select apertures to set their properties");
                    go.GeometryFilter = Rhino.DocObjects.ObjectType.PolysrfFilter;
                    go.GetMultiple(1, 0);
                    // A cancelled or failed pick returns that same result rather than a generic
                    // failure.
                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Nothing;

                    // Only interactive runs continue, because the edit depends on a modal dialog.
                    if (mode != RunMode.Interactive)
                    {
                        var msg = string.Format("Scriptable version of " + EnglishName + " command not implemented.");
                        RhinoApp.WriteLine(msg);
                        return Result.Failure;
                    }

                    // Selected objects that are not apertures are ignored, and the command fails
                    // only when none remain.
                    var ApertureObjs = go.Objects().Select(c => c.Object()).OfType<ApertureObject>().ToList();

                    if (!ApertureObjs.Any())
                    {
                        RhinoApp.WriteLine("No Aperture was selected!");
                        return Result.Failure;
                    }

                    SetProperties(doc, ApertureObjs);
                    doc.Views.Redraw();
                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Each written-back object reuses the Id of its source object, so ApertureObjs must be
        /// objects that already exist in the document.
        /// </summary>
        public static void SetProperties(RhinoDoc doc, List<ApertureObject> ApertureObjs)
        {
            // duplicate for comparison
            var apertures = ApertureObjs.Select(c => c.Data.HBObjectCopy).ToList();
            var currentModel = ModelEntity.CurrentModel;
            apertures = apertures.Select(c => c.DuplicateAperture()).ToList();

            // show dialog
            var lib = currentModel.HBModelProperties;
            // The dialog works on libDup, while lib is kept unchanged as the state the undo action
            // restores.
            var libDup = lib.DuplicateModelProperties();
            var d = new Dialog_ApertureProperty(libDup, apertures);
            var newApertures = d.ShowModal(RhinoEtoApp.MainWindow);

            // return if null
            if (newApertures == null) return;

            // update Rhino object
            var data = ApertureObjs.Zip(newApertures, (rm, hb) => new { rm, hb });
            var objs = new List<RhinoObject>();
            // Zip pairs objects with dialog results by position, so results must come back in the
            // order they were passed in. Any extra items on either side are dropped silently.
            foreach (var m in data)
            {
                // The duplicate takes the edited properties and the original Id so that it stands
                // in for the selected document object.
                var newRoom = m.rm.DuplicateApertureObject();
                newRoom.UpdateHBObjectProperty(m.hb.DuplicateAperture());

                newRoom.Id = m.rm.Id;
                // A top host goes straight into the update list. Otherwise the child object is
                // replaced in the document first and its top object is collected instead, so the
                // update always receives top-level objects.
                if (newRoom.IsTopHost)
                {
                    // no need to update
                    objs.Add(newRoom);
                }
                else
                {
                    // update top room too
                    doc.Objects.Replace(new ObjRef(newRoom.Id), newRoom);
                    objs.Add(newRoom.TopObj.Object());
                }
            }


            // Redo restores libDup and undo restores lib, the two property sets captured around
            // the dialog.
            Action redoAction = () => currentModel.SetModelProperty(libDup);
            Action undoAction = () => currentModel.SetModelProperty(lib);

            // All edited objects go through a single Update call together with the two
            // property-set actions.
            ModelEntity.CurrentModel.Update(doc, objs, redoAction, undoAction);
        }
    }

    /// <summary>
    /// Kept under the old command name. It overrides RunCommand to show a notice and cancel, so it
    /// never reaches the inherited selection or editing code.
    /// </summary>
    public class PO_SetApertureProperties : PO_EditApertureProperties
    {
        public override string EnglishName => "PO_SetApertureProperties";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Dialogs.ShowMessage("PO_SetApertureProperties is deprecated, please use PO_EditApertureProperties instead.", "Pollination");
            return Result.Cancel;
        }
    }
}
