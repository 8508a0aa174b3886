/*
 * Provides a command that edits the properties of selected door objects in a modal dialog and
 * writes them back with undo support, plus a deprecated alias that only shows a message. The
 * command checks the license, takes polysurface selections, keeps only door objects and passes
 * them to SetProperties. SetProperties hands the dialog duplicated doors and a duplicated property
 * set. It then pairs the returned doors with the selected objects by position and sends the
 * updated objects, or their top hosts, to the model update with redo and undo actions.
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
    public class PO_EditDoorProperties : Command
    {
        private static PO_EditDoorProperties _instance;
        public PO_EditDoorProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditDoorProperties command.</summary>
        public static PO_EditDoorProperties Instance => _instance;

        public override string EnglishName => "PO_EditDoorProperties";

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
                    go.SetCommandPrompt("Select doors to set their properties");
                    go.GeometryFilter = Rhino.DocObjects.ObjectType.PolysrfFilter;
                    go.GetMultiple(1, 0);
                    // Passes a cancelled or failed pick result straight back to Rhino.
                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Nothing;

                    // Scripted runs stop here, since editing needs the modal dialog.
                    if (mode != RunMode.Interactive)
                    {
                        var msg = string.Format("Scriptable version of " + EnglishName + " command not implemented.");
                        RhinoApp.WriteLine(msg);
                        return Result.Failure;
                    }

                    // Non-door selections are filtered out, and the command fails only if no door
                    // remains.
                    var DoorObjs = go.Objects().Select(c => c.Object()).OfType<DoorObject>().ToList();

                    if (!DoorObjs.Any())
                    {
                        RhinoApp.WriteLine("No Door was selected!");
                        return Result.Failure;
                    }

                    SetProperties(doc, DoorObjs);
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
        /// Each updated object copies the Id of its source, so DoorObjs must already be in the
        /// document.
        /// </summary>
        public static void SetProperties(RhinoDoc doc, List<DoorObject> DoorObjs)
        {
            // duplicate for comparison
            var doors = DoorObjs.Select(c => c.Data.HBObjectCopy).ToList();
            var currentModel = ModelEntity.CurrentModel;
            doors = doors.Select(c => c.DuplicateDoor()).ToList();

            // show dialog
            var lib = currentModel.HBModelProperties;
            // The dialog edits libDup, leaving lib as the state the undo action restores.
            var libDup = lib.DuplicateModelProperties();
            var d = new Dialog_DoorProperty(libDup, doors);
            var newDoors = d.ShowModal(RhinoEtoApp.MainWindow);

            // return if null
            if (newDoors == null) return;

            // update Rhino object
            var data = DoorObjs.Zip(newDoors, (rm, hb) => new { rm, hb });
            var objs = new List<RhinoObject>();
            // Pairing is by position through Zip. If the dialog returns a different number of
            // doors, the unmatched items are dropped without notice.
            foreach (var m in data)
            {
                var newRoom = m.rm.DuplicateDoorObject();
                // The returned door is applied as is here, while the aperture command duplicates
                // each returned item before applying it.
                newRoom.UpdateHBObjectProperty(m.hb);

                newRoom.Id = m.rm.Id;
                // A top host is collected directly. A hosted door is first replaced in the
                // document, and then its top object is collected so the update works on top-level
                // objects.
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

            // One Update call carries every collected object plus both property-set actions.
            ModelEntity.CurrentModel.Update(doc, objs, redoAction, undoAction);
        }
    }

    /// <summary>
    /// The old command name now only shows a deprecation notice and cancels, never running the
    /// inherited door editing.
    /// </summary>
    public class PO_SetDoorProperties : PO_EditDoorProperties
    {
        public override string EnglishName => "PO_SetDoorProperties";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Dialogs.ShowMessage("PO_SetDoorProperties is deprecated, please use PO_EditDoorProperties instead.", "Pollination");
            return Result.Cancel;
        }
    }
}
