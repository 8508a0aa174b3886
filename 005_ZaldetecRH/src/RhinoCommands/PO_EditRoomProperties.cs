/*
 * Lets the user pick Brep objects, keeps those that are RoomObject, and edits their Honeybee room
 * properties in a semi-modal dialog. RunCommand checks the license and gathers the selection, then
 * hands the rooms to SetProperties. SetProperties works on duplicated Honeybee rooms and a
 * duplicated model-properties library, so nothing in the model changes until the dialog returns a
 * result. The edited rooms are paired back with their Rhino objects by position and written into
 * duplicated Rhino objects that keep the original Ids. These are committed through
 * ModelEntity.CurrentModel.Update with redo and undo actions that switch the library between the
 * new and old copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.UI;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using Core;
using Core.Objects;
using Honeybee.UI;
using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditRoomProperties : Command
    {
        /// <summary>
        /// Every constructor call overwrites this field, including the implicit base call from
        /// PO_SetRoomProperties, so Instance returns whichever object was constructed last.
        /// </summary>
        static PO_EditRoomProperties _instance;
        public PO_EditRoomProperties()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_EditRoomProperties command.</summary>
        public static PO_EditRoomProperties Instance
        {
            get { return _instance; }
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_EditRoomProperties";

        /// <summary>
        /// Returns Failure when the license check fails, on a non-interactive run, when no
        /// RoomObject is selected, or on any exception. Returns the picker's own result if
        /// selection is aborted, and Success after the edit and a redraw.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // license check
            string msg;
            if (!Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            try
            {
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select rooms to set their properties");
                    go.GeometryFilter = ObjectType.Brep;

                    // Requires at least one object; the 0 maximum means there is no upper limit.
                    go.GetMultiple(1, 0);

                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Cancel;

                    List<RoomObject> roomObjs;

                    // This check comes after the selection prompt, so a scripted run still asks
                    // for objects before it fails.
                    if (mode != RunMode.Interactive)
                    {
                        string str = string.Format($"Scriptable version of {EnglishName}" +
                                           $" command not implemented.");
                        RhinoApp.WriteLine(str);
                        return Result.Failure;
                    }

                    // The Brep filter also admits plain Breps; OfType keeps only RoomObject and
                    // drops the rest without a message.
                    roomObjs = go.Objects().Select(c => c.Object()).OfType<RoomObject>().ToList();

                    if (!roomObjs.Any())
                    {
                        RhinoApp.WriteLine("No room was selected!");
                        return Result.Failure;
                    }

                    SetProperties(doc, roomObjs);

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
        /// Given to the dialog as its sensor picker; returns [X, Y, Z] of the picked point, or null
        /// when the user cancels.
        /// </summary>
        private static List<double> SelectDaylightSensorPoint()
        {
            var res = RhinoGet.GetPoint("Place a daylight sensor position for the room", true, out var sPoint);
            if (res != Result.Success) return null;
            return new List<double> { sPoint.X, sPoint.Y, sPoint.Z };
        }

        /// <summary>
        /// Given to the dialog as its internal-mass picker; returns the summed area of the picked
        /// surfaces, or 0 on cancel or when none are valid. For example, surfaces of 12.5 and 7.5
        /// give 20.0.
        /// </summary>
        private static double SelectInternalMassGeometry()
        {
            // Clearing the selection and redrawing starts the pick from an empty selection.
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            RhinoDoc.ActiveDoc.Views.Redraw();
            const ObjectType guidType = ObjectType.Surface | ObjectType.Brep | ObjectType.PolysrfFilter;
            var res = RhinoGet.GetMultipleObjects("Select one or more internal mass surfaces for the area calculation",
                                                  true, guidType, out var guids);
            if (res != Result.Success) return 0;

            // Each pick is converted to a Brep, and only those whose IsValid is true take part in
            // the sum.
            var breps = guids.Select(c => Brep.TryConvertBrep(c.Geometry())).Where(c => c.IsValid).ToList();

            if (breps == null || !breps.Any())
            {
                RhinoApp.WriteLine("No valid surface for internal mass");
                return 0.0;
            }

            var area = breps.Sum(c => c.GetArea());
            return area;
        }

        /// <summary>
        /// Zip pairs by index, so the dialog's list must keep the order of roomObjs. If either list
        /// is shorter, the extra items are skipped.
        /// </summary>
        public static void SetProperties(RhinoDoc doc, List<RoomObject> roomObjs)
        {
            // duplicate objects in any case to avoid any unwanted changes
            var rooms = roomObjs.Select(c => c.ToHBObject()).ToList();

            var modelEntity = ModelEntity.CurrentModel;
            // These duplicates are what the dialog edits, so the Honeybee objects behind roomObjs
            // stay unchanged on cancel.
            rooms = rooms.Select(c => c.DuplicateRoom()).ToList();

            // we just need to duplicate the library to make sure undo/redo works
            // as expected
            var libOld = modelEntity.HBModelProperties;
            // libOld is kept as the undo state while the dialog edits only libNew.
            ModelProperties libNew = libOld.DuplicateModelProperties();

            var dialog = new Dialog_RoomProperty(libNew, rooms);
            dialog.SetInternalMassPicker(SelectInternalMassGeometry);
            dialog.SetSensorPositionPicker(SelectDaylightSensorPoint);
            dialog.SetAmbientCoffConditionRoomPicker(Utility.SelectRoomIdPicker);

            // Any result that is not a List<Room>, such as a cancelled dialog, returns before the
            // document or the library is touched.
            if (!(dialog.ShowSemiModal(doc, RhinoEtoApp.MainWindow) is List<Room> newProp)) return;

            var newRoomObjects = roomObjs.Zip(newProp, (rm, hb) => new { rm, hb });
            var rhinoObjs = new List<RhinoObject>();

            foreach (var roomPair in newRoomObjects)
            {
                // duplicate object
                // copy geometry and attributes from the original
                var newObj = roomPair.rm.DuplicateRoomObject();
                // update property
                newObj.UpdateHBObjectProperty(roomPair.hb);
                // add the Id
                newObj.Id = roomPair.rm.Id;
                // add it to objects
                rhinoObjs.Add(newObj);
            }

            // do action
            Action redo= () =>
            {
                // Both closures capture fixed library instances, so repeated undo and redo swap
                // between the same two objects.
                modelEntity.SetModelProperty(libNew);
            };

            Action undo= () =>
            {
                modelEntity.SetModelProperty(libOld);
            };

            ModelEntity.CurrentModel.Update(doc, rhinoObjs, redo, undo);
        }
    }
}
