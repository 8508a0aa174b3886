/*
 * Converts selected closed polysurfaces into room objects and registers them with the current
 * model. RunCommand checks the license and runs a selection loop with three options: custom
 * properties, skipping objects that are already rooms, and a maximum roof angle. It keeps only
 * solid breps and passes them to ConvertToRoom. ConvertToRoom builds one room object per brep and
 * collects per-object conversion errors instead of stopping. It can run SetProperties to edit room
 * properties and the model library through a dialog, then adds the rooms with undo and redo
 * actions that swap the library. Any errors are labelled in the document and listed in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Honeybee.UI;
using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>convert closed polysurfaces to honeybee Room object. </summary>
    public class PO_AddRooms : Command
    {
        public PO_AddRooms()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        #region Singleton

        ///<summary>The only instance of this command.</summary>
        public static PO_AddRooms Instance
        {
            get { return _instance; }
        }
        private static PO_AddRooms _instance;

        #endregion

        #region RhinoCommand

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PO_AddRooms"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // test license first
            if (!Utility.CheckIfLicensed(out string expMsg))
            {
                RhinoApp.WriteLine(expMsg);
                return Result.Failure;
            }

            try
            {
                // The toggle shows No_RecreateAllRooms when false and Yes when true; it starts
                // true, and while it is true, objects that are already rooms are left out of the
                // conversion.
                var setDirOption = new OptionToggle(true, "No_RecreateAllRooms", "Yes");

                var objRefs = new List<ObjRef>();
                // Default for the MaxRoofAngle option; the chosen value is passed to each
                // RoomObject as maxAngle.
                double roofAngle = 30.0;

                bool customProperty = false;

                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select closed objects for converting to rooms");
                    go.GeometryFilter =
                        ObjectType.Brep | ObjectType.PolysrfFilter;
                    go.EnableClearObjectsOnEntry(false);
                    go.EnableUnselectObjectsOnExit(false);
                    go.DeselectAllBeforePostSelect = false;
                    #region Options

                    // Custom is True
                    var customize = new OptionToggle(true, "Custom", "Default");
                    var maxRoofAngle = new OptionDouble(roofAngle);
                    while (true)
                    {
                        // Options are cleared and re-added each pass, and their values are read
                        // only after the loop, so the last state of each toggle and of the angle
                        // is what counts.
                        go.ClearCommandOptions();
                        var customOption = go.AddOptionToggle("Property", ref customize);
                        go.AddOptionToggle("SkipExistingRoom", ref setDirOption);
                        go.AddOptionDouble("MaxRoofAngle", ref maxRoofAngle);
                        // perform the user's request and obtain the next input.
                        GetResult res = go.GetMultiple(1, 0);
                        if (res == GetResult.Option)
                        {
                            // After any option, preselection is turned off so the next GetMultiple
                            // prompt collects objects interactively.
                            go.EnablePreSelect(false, true);
                            CommandLineOption opt = go.Option();
                            if (opt == null)
                                continue;
                        }
                        else if (res == GetResult.Nothing) // user has selected some preselected objects and pressed ENTER
                        {
                             // With preselected objects, Enter re-prompts with preselection
                             // disabled; otherwise Enter ends the loop with whatever is already
                             // collected.
                             if (go.ObjectsWerePreselected)
                            {
                                go.EnablePreSelect(false, true);
                                continue;
                            }
                            break;
                        }
                        else if (res == GetResult.Object)
                        {
                            break;
                        }
                        else
                        {
                            // Any other result, such as Escape, cancels the command.
                            return Result.Cancel;
                        }
                    }
                    #endregion
                    if (go.CommandResult() != Result.Success)
                        return Result.Failure;
                    if (go.ObjectCount == 0)
                        return Result.Nothing;

                    var recreate = setDirOption.CurrentValue;
                    // customize starts true, shown as Default, so custom properties are requested
                    // only when the user switched it to Custom.
                    customProperty = !customize.CurrentValue;
                    roofAngle = maxRoofAngle.CurrentValue;

                    // The null-conditional compared with true drops references with no brep as
                    // well as open breps, so only closed solids reach ConvertToRoom.
                    var solidObjs =
                        go.Objects().Where(c => c.Brep()?.IsSolid == true);

                    objRefs = recreate ? solidObjs.Where(c => !EntityHelper.IsRoom(c)).ToList() : solidObjs.ToList();
                }

                // Rooms that converted are already added to the model by ConvertToRoom even when
                // errs is not empty; the Failure result reports the objects that failed.
                ConvertToRoom(doc, objRefs, customProperty, roofAngle, out List<InValidHBObj> errs);
                if (errs.Any())
                {
                    Utility.LabelInValid(doc, errs);
                    var msgs = string.Join(Environment.NewLine, errs.Select(c => c.FormatedErrorMessage));
                    Rhino.UI.Dialogs.ShowTextDialog(
                        msgs, "Error");
                    return Result.Failure;
                }

                doc.Views.Redraw();
                // The message counts the filtered references passed to ConvertToRoom.
                var count = objRefs.Count();
                var msg = count > 1 ? $"{count} rooms were created successfully!" : $"{count} room was created successfully!";
                RhinoApp.WriteLine(msg);
                
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Public and static, so it can be called without running the command. Each brep becomes a
        /// RoomObject using the model tolerance and maxAngle. An InValidHBObj thrown by the
        /// constructor is recorded in errs and that object is skipped; any other exception
        /// propagates to the caller.
        /// </summary>
        public static void ConvertToRoom(RhinoDoc doc, IEnumerable<ObjRef> roomObjRefs, 
            bool customProperty, double maxAngle, out List<InValidHBObj> errs)
        {
            errs = new List<InValidHBObj>();
            double tolerance = doc.ModelAbsoluteTolerance;
            
            List<RoomObject> rObjs = new List<RoomObject>();
            foreach (ObjRef obj in roomObjRefs)
            {
                RoomObject rObj;
                try
                {
                    var brep = Brep.TryConvertBrep(obj.Geometry());
                    rObj = new RoomObject(brep, tolerance, maxAngle);
                }
                catch (InValidHBObj err)
                {
                    errs.Add(err);
                    continue;
                }
                // The room takes the Id of the selected object it was built from.
                rObj.Id = obj.ObjectId;
                rObjs.Add(rObj);
            }

            var modelEntity = ModelEntity.CurrentModel;
            // libOld is copied before the dialog so undo can restore it; libNew stays that same
            // copy unless the dialog is confirmed.
            var libOld = modelEntity.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                rObjs = (SetProperties(
                    lib: libOld, objs: rObjs, out HoneybeeSchema.ModelProperties gp));
                libNew = gp;
            }

            // The closures capture both library copies and are handed to Add, so undoing the
            // addition restores the old library and redo reapplies the new one.
            Action redoAction = () => { modelEntity.SetModelProperty(libNew); };
            Action undoAction = () => { modelEntity.SetModelProperty(libOld); };

            modelEntity.Add<RoomObject>(doc, rObjs, doAct: redoAction, undoAct: undoAction);
        }

        /// <summary>
        /// Shows the room property dialog on copies of the rooms' Honeybee data and on a duplicate
        /// library. On cancel, the input list and the original lib come back unchanged. Otherwise
        /// the results are paired with the rooms by position through Zip, which stops at the
        /// shorter list. Each room is duplicated, updated with its edited data and given back its
        /// Id.
        /// </summary>
        private static List<RoomObject> SetProperties(
            HoneybeeSchema.ModelProperties lib, List<RoomObject> objs, 
            out HoneybeeSchema.ModelProperties updatedLib)
        {
            var rooms = objs.Select(c => c.Data.HBObjectCopy).ToList();
            var properties = lib.DuplicateModelProperties();
            updatedLib = lib;
            var dlg = new Dialog_RoomProperty(properties, rooms);
            var rc = dlg.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
            if (rc==null) return objs;
            updatedLib = properties;
            // update the room properties
            var pair = rc.Zip(objs, (hb, obj) => new { hb = hb, obj = obj });
            var updatedObjs = new List<RoomObject>();
            foreach (var ta in pair)
            {
                // keep the Json but update the old one with modified data
                // this is more reliable than replacing everything since the application might modify
                // how the data is saved. Better to keep everything from the JSON that is not in the dialogue
                var newObj = ta.obj.DuplicateRoomObject();
                newObj.UpdateHBObjectProperty(ta.hb);
                newObj.Id = ta.obj.Id;
                updatedObjs.Add(newObj);
            }
            return updatedObjs;
        }

        #endregion
    }
}
