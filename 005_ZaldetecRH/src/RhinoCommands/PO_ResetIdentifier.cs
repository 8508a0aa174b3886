/*
 * Gives new identifiers to selected Honeybee objects in the Rhino document. RunCommand re-prompts
 * a GetObject that carries an ID-option list and four toggles. Their values are kept in the
 * command Settings between runs. After a confirmation dialog it calls ResetID. ResetID groups the
 * picks per object and sends each one to a helper for its type. Each helper works on a duplicate.
 * All errors are collected before the document is touched, and only then are the document objects
 * replaced by their copies. Validate can then write the whole model to a temporary HBJSON file and
 * check it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using HB = HoneybeeSchema;
using P = Core;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Geometry;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_ResetIdentifier : Command
    {
        private static PO_ResetIdentifier _instance = null;
        public PO_ResetIdentifier()
            : base()
        {
            _instance = this;
        }
        ///<summary>The only instance of the PO_ResetIdentifier command.</summary>
        public static PO_ResetIdentifier Instance => _instance;
        public override string EnglishName => "PO_ResetIdentifier";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!P.Utility.CheckIfLicensed(out string message))
            {
                RhinoApp.WriteLine(message);
                return Result.Failure;
            }

            try
            {
                // Unlike the boundary-condition command, this check runs before any selection
                // prompt.
                if (mode != RunMode.Interactive)
                {
                    string text = string.Format($"Scriptable version of {EnglishName} command not implemented.");
                    RhinoApp.WriteLine(text);
                    return Result.Failure;
                }

                // select objects
                var objs = new List<ObjRef>();
                // Restores the ID option chosen in the last run. Each of the three toggles below
                // falls back to true when no value has been stored yet.
                Settings.TryGetEnumValue("NewIDOption", out P.Data.NewIdOption newIDOpt);

                if (!Settings.TryGetBool("ResetFace", out bool resetFace))
                    resetFace = true;

                if (!Settings.TryGetBool("ResetRoom", out bool resetRoom))
                    resetRoom = true;

                if (!Settings.TryGetBool("ResetRad", out bool resetRad))
                    resetRad = true;

                if (!Settings.TryGetBool("Validate", out bool validate))
                    validate = true;

                var resetFaceOpt = new OptionToggle(resetFace, "No", "Yes");
                var resetRoomOpt = new OptionToggle(resetRoom, "No", "Yes");
                var resetRadOpt = new OptionToggle(resetRad, "No", "Yes");
                var validateOpt = new OptionToggle(validate, "No", "Yes");
                
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select rooms, apertures, doors, shades, sensor grids, or views");
                    // Clearing on entry is off and post-select deselection is disabled. This keeps
                    // objects already picked when the prompt repeats after an option change.
                    go.EnableClearObjectsOnEntry(false);
                    go.DeselectAllBeforePostSelect = false;

                    // loop for selection
                    while (true)
                    {
                        // Options are cleared and added again on each pass, so the ID list shows
                        // the newly chosen enum value.
                        go.ClearCommandOptions();

                        int intOpt = go.AddOptionEnumList("ID", newIDOpt);

                        go.AddOptionToggle("Face", ref resetFaceOpt);
                        go.AddOptionToggle("Room", ref resetRoomOpt);
                        go.AddOptionToggle("SensorGrid_View", ref resetRadOpt);
                        go.AddOptionToggle("Validate", ref validateOpt);

                        // Single faces can be picked only while the Face toggle is on. With it
                        // off, every pick refers to a whole object.
                        bool subObjSelect = resetFaceOpt.CurrentValue;
                        go.GeometryFilter = ObjectType.Point | ObjectType.Surface | ObjectType.Brep | ObjectType.Mesh;
                        go.SubObjectSelect = subObjSelect;

                        go.GetMultiple(1, 0);

                        GetResult getResult = go.Result();

                        // Toggle options update through their ref arguments, so only the ID enum
                        // has to be read explicitly. After any option the prompt repeats with
                        // preselection off.
                        if (getResult == GetResult.Option)
                        {
                            // an option was selected... could be one of the add option enums
                            int currenOptIndex = go.OptionIndex();

                            if (currenOptIndex == intOpt) // enum
                            {
                                newIDOpt = go.GetSelectedEnumValue<P.Data.NewIdOption>();
                            }


                            go.EnablePreSelect(false, true);
                            continue;
                        }

                        // handle selection, no selection, or other option
                        if (getResult != GetResult.Object)
                            return Result.Cancel;

                        // handle preselected objects
                        if (go.ObjectsWerePreselected)
                        {
                            // With preselected objects the loop runs once more, so the options can
                            // still be seen and changed before the user confirms.
                            go.EnablePreSelect(false, true);
                            continue;
                        }

                        // The loop is left only after an interactive object pick.
                        break;
                    }

                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    // insert selected object into the list
                    objs = go.Objects().ToList();

                    // Settings are saved before the filtering and the confirmation dialog, so the
                    // choices persist even if the user answers No.
                    this.Settings.SetEnumValue("NewIDOption", newIDOpt);
                    this.Settings.SetBool("ResetFace", resetFaceOpt.CurrentValue);
                    this.Settings.SetBool("ResetRoom", resetRoomOpt.CurrentValue);
                    this.Settings.SetBool("ResetRad", (bool)resetRadOpt.CurrentValue);
                    this.Settings.SetBool("Validate", validateOpt.CurrentValue);

                    // Keeps only objects that carry Honeybee data; ResetID's type checks then
                    // decide which of these are handled.
                    List<ObjRef> validObjs = objs.Where(c => P.EntityHelper.IsHBObj(c.Object())).ToList();

                    if (!validObjs.Any())
                    {
                        RhinoApp.WriteLine("No object was selected!");
                        return Result.Failure;
                    }

                    string msg = "Resetting identifiers will also reset the boundary conditions for adjacent surfaces. To avoid creating invalid models, re-run the solve adjacency command.\nDo you want to continue?";
                    var result = Dialogs.ShowMessage(msg, "Zaldetec",
                        ShowMessageButton.YesNo, ShowMessageIcon.Question);

                    // Any answer other than Yes stops the command before any object is changed.
                    if (result != ShowMessageResult.Yes)
                        return Result.Nothing;

                    bool resetFaceIfAny = resetFaceOpt.CurrentValue;
                    bool resetRoomIfAny = resetRoomOpt.CurrentValue;
                    bool resetRadIfAny = resetRadOpt.CurrentValue;

                    // update objects
                    ResetID(doc, validObjs, newIDOpt, resetFaceIfAny, resetRoomIfAny, resetRadIfAny);
                    // Validation runs after ResetID has replaced the objects, so it checks the
                    // updated model.
                    if (validateOpt.CurrentValue)
                    {
                        Validate(doc);
                    }

                    RhinoApp.WriteLine("Done!");

                    doc.Views.Redraw();
                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                P.Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Validates the whole current model, not just the selection. A null model throws, and
        /// RunCommand's catch block reports the exception.
        /// </summary>
        private static void Validate(RhinoDoc doc)
        {
            P.ModelEntity model = P.ModelEntity.CurrentModel;
            var hbObj = model.GetHBModel(false);
            if (hbObj == null) throw new ArgumentNullException("Input model");

            // A document without a name gets a random file name for the export.
            string modelName = doc.Name ?? Path.GetRandomFileName();


            string ghRunFolder = System.IO.Path.GetTempPath();
            string hbjsonPath = System.IO.Path.Combine(ghRunFolder, modelName + ".hbjson");

            if (System.IO.File.Exists(hbjsonPath))
                System.IO.File.Delete(hbjsonPath);

            using (var sw = new StreamWriter(hbjsonPath))
            {
                var json = hbObj.ToJson(false);
                sw.Write(json);
            }

            // validate the model
            P.Utility.ValidateModel(hbjsonPath);
        }

        /// <summary>
        /// Works in two phases. First it builds reset copies of every object and collects any
        /// failures. Then, only if none failed, it replaces the document objects.
        /// </summary>
        private static void ResetID(RhinoDoc doc, List<ObjRef> objs, P.Data.NewIdOption newIdOpt,
            bool resetFaceIfAny, bool resetRoomIfAny, bool resetRadIfAny)
        {
            double tol = doc.ModelAbsoluteTolerance;

            // Grouping by ObjectId turns several face picks on one room into one group, so each
            // object is reset once.
            var modelObjGroup = objs.GroupBy(c => c.ObjectId);
            var objRefs = new List<RhinoObject>();
            var errors = new List<string>();
            foreach (var rmRefg in modelObjGroup)
            {
                ObjRef rmRef = rmRefg.FirstOrDefault();
                RhinoObject rmRefObj = rmRef.Object();

                // The label is set before each reset call, so the catch block can name the object
                // that failed.
                string errorMessage = string.Empty;

                try
                {
                    // Rooms are handled whatever the toggles say, and the toggles are passed on to
                    // ResetRoom. Apertures, doors, shades and orphaned faces need the Face toggle;
                    // views and sensor grids need the SensorGrid_View toggle. Other objects are
                    // skipped without notice.
                    if (rmRefObj is P.Objects.RoomObject rmObj)
                    {
                        errorMessage = $"Room {rmObj.Data.DisplayName}[{rmObj.Data.Identifier}]";
                        P.Objects.RoomObject resetRoom = ResetRoom(rmRefg, newIdOpt, tol, resetFaceIfAny, resetRoomIfAny);
                        objRefs.Add(resetRoom);
                    }
                    else if (rmRefObj is P.Objects.ApertureObject glzObj && resetFaceIfAny)
                    {
                        errorMessage = $"Aperture {glzObj.Data.DisplayName}[{glzObj.Data.Identifier}]";
                        var glzObjOrg = ResetAperture(rmRefg, newIdOpt);
                        objRefs.Add(glzObjOrg);
                    }
                    else if (rmRefObj is P.Objects.DoorObject doorObj && resetFaceIfAny)
                    {
                        errorMessage = $"Door {doorObj.Data.DisplayName}[{doorObj.Data.Identifier}]";
                        P.Objects.DoorObject doorOrg = ResetDoor(rmRefg, newIdOpt);
                        objRefs.Add(doorOrg);
                    }
                    else if (rmRefObj is P.Objects.ShadeObject shadeObj && resetFaceIfAny)
                    {
                        errorMessage = $"Shade {shadeObj.Data.DisplayName}[{shadeObj.Data.Identifier}]";
                        P.Objects.ShadeObject shadeOrg = ResetShade(rmRefg, newIdOpt);
                        objRefs.Add(shadeOrg);
                    }
                    else if (rmRefObj is P.Objects.OrphanedFaceObject orphanedObj && resetFaceIfAny)
                    {

                        errorMessage = $"OrphanedFace {orphanedObj.Data.DisplayName}[{orphanedObj.Data.Identifier}]";
                        P.Objects.OrphanedFaceObject orphanedObjOrg = ResetOrFace(rmRefg, newIdOpt);
                        objRefs.Add(orphanedObjOrg);
                    }
                    else if (rmRefObj is P.Objects.ViewObject viewObj && resetRadIfAny)
                    {
                        errorMessage = $"View {viewObj.Data.DisplayName}[{viewObj.Data.Identifier}]";
                        P.Objects.ViewObject viewObjOrg = ResetViewObj(rmRefg, newIdOpt);
                        objRefs.Add(viewObjOrg);
                    }
                    else if (rmRefObj is P.Objects.SensorGridObject sensorObj && resetRadIfAny)
                    {
                        errorMessage = $"Sensor {sensorObj.Data.DisplayName}[{sensorObj.Data.Identifier}]";
                        P.Objects.SensorGridObject sensorObjOrg = ResetSensorGrid(rmRefg, newIdOpt);
                        objRefs.Add(sensorObjOrg);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add($"{errorMessage}: {ex.Message}");
                }
            }

            // Throwing here, before any Replace, leaves the document unchanged if even one object
            // failed. RunCommand then shows the message and skips validation.
            if (errors.Any())
            {
                throw new ArgumentException("Failed to reset following objects identifiers:\n" + 
                    "\n" + string.Join("\n", errors));
            }

            // send all objects back to Rhino
            foreach (var newObj in objRefs)
            {
                // get the rhino object and store attributes
                var currentAttribute = doc.Objects.FindId(newObj.Id).Attributes.Duplicate();

                // replace the current objet
                doc.Objects.Replace(new ObjRef(newObj.Id), newObj);

                // restore attributes
                newObj.Attributes = currentAttribute;
                // The attributes were read from the document object before Replace and are put
                // back on the new object, then committed.
                newObj.CommitChanges();
            }
        }

        /// <summary>
        /// Returns a duplicate of the room. When the face toggle is on, it gives the targeted faces
        /// new IDs and resets their boundary conditions. When the room toggle is on, it also gives
        /// the room a new ID. Face targeting follows the same rule as the selection: the picked
        /// faces, or every face if the room was picked whole.
        /// </summary>
        private static P.Objects.RoomObject ResetRoom(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIDOpt, 
            double tol, bool resetRoomFaceIfAny, bool resetRoomIfAny)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            P.Objects.RoomObject roomObj = rmRef.Object() as P.Objects.RoomObject;
            P.Objects.RoomObject roomObjOrg = roomObj.DuplicateRoomObject();

            if (resetRoomFaceIfAny)
            {
                IEnumerable<int> selFaceIndices = rmRefg.Select(c => c.GeometryComponentIndex.Index).Where(c => c >= 0);

                if (!selFaceIndices.Any())
                    selFaceIndices = roomObjOrg.BrepGeometry.Faces.Select(c => c.FaceIndex);

                foreach (var face in roomObjOrg.BrepGeometry.Faces)
                {
                    if (!selFaceIndices.Contains(face.ComponentIndex().Index))
                        continue;
                    
                    P.Data.FaceData faceData = P.EntityHelper.TryGetFaceDataCopy(face);
                    // Each targeted face gets a new identifier according to the chosen ID option.
                    faceData.ResetHBObjID(newIDOpt);

                    HB.Face hbFace = faceData.HBObjectCopy;
                    // A Surface boundary condition points at an adjacent face by identifier, so it
                    // is reset to Outdoors. Other conditions stay unless the ground test below
                    // applies.
                    if (hbFace.BoundaryCondition.Obj is HB.Surface)
                        hbFace.BoundaryCondition = new HB.Outdoors();

                    // Regardless of its previous condition, a face whose boundary vertices all
                    // have Z at or below the tolerance becomes Ground.
                    bool isGround = P.Convert.ToHBFace3D(face, tol).Boundary
                            .Select(c => c[2]).All(c => c <= tol);

                    if (isGround)
                        hbFace.BoundaryCondition = new HB.Ground();

                    // update the model
                    faceData.UpdateHBObjectProperty(hbFace);
                    P.Data.FaceData.SetData(face, faceData);
                }
            }

            if (resetRoomIfAny)
            {
                roomObjOrg.ResetHBObjID(newIDOpt);
            }

            // The copy takes the original object's Id, because ResetID finds and replaces the
            // document object by that Id.
            roomObjOrg.Id = rmRef.ObjectId;
            return roomObjOrg;
        }

        /// <summary>
        /// Duplicates the aperture, gives it a new ID, and also calls ResetBoundaryCondition on the
        /// copy.
        /// </summary>
        private static P.Objects.ApertureObject ResetAperture(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIdOpt)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            P.Objects.ApertureObject glzObj = rmRef.Object() as P.Objects.ApertureObject;
            P.Objects.ApertureObject glzObjOrg = glzObj.DuplicateApertureObject();
            glzObjOrg.ResetHBObjID(newIdOpt);
            glzObjOrg.ResetBoundaryCondition(true);

            glzObjOrg.Id = rmRef.ObjectId;
            return glzObjOrg;
        }

        /// <summary>
        /// Follows the same steps as ResetAperture, applied to doors.
        /// </summary>
        private static P.Objects.DoorObject ResetDoor(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIdOpt)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            P.Objects.DoorObject glzObj = rmRef.Object() as P.Objects.DoorObject;
            P.Objects.DoorObject glzObjOrg = glzObj.DuplicateDoorObject();
            glzObjOrg.ResetHBObjID(newIdOpt);
            glzObjOrg.ResetBoundaryCondition(true);

            glzObjOrg.Id = rmRef.ObjectId;
            return glzObjOrg;
        }

        /// <summary>
        /// Shades only get a new ID; their boundary condition is not touched.
        /// </summary>
        private static P.Objects.ShadeObject ResetShade(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIdOpt)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            P.Objects.ShadeObject shadeObj = rmRef.Object() as P.Objects.ShadeObject;
            P.Objects.ShadeObject shadeObjOrg = shadeObj.DuplicateShadeObject();
            shadeObjOrg.ResetHBObjID(newIdOpt);

            shadeObjOrg.Id = rmRef.ObjectId;
            return shadeObjOrg;
        }

        /// <summary>
        /// Orphaned faces only get a new ID, like shades.
        /// </summary>
        private static P.Objects.OrphanedFaceObject ResetOrFace(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIdOpt)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            var orIF = rmRef.Object() as P.Objects.OrphanedFaceObject;
            P.Objects.OrphanedFaceObject orIFOrg = orIF.DuplicateOrphanedFaceObject();
            orIFOrg.ResetHBObjID(newIdOpt);

            orIFOrg.Id = rmRef.ObjectId;
            return orIFOrg;
        }

        /// <summary>
        /// Duplicates the view and gives it a new ID; it is driven by the SensorGrid_View toggle.
        /// </summary>
        private static P.Objects.ViewObject ResetViewObj(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIdOpt)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            P.Objects.ViewObject viewO = rmRef.Object() as P.Objects.ViewObject;
            P.Objects.ViewObject viewCopy = viewO.DuplicateViewObject();
            viewCopy.ResetHBObjID(newIdOpt);

            viewCopy.Id = rmRef.ObjectId;
            return viewCopy;
        }

        /// <summary>
        /// Duplicates the sensor grid and gives it a new ID, keeping the original Id so the
        /// document object can be replaced.
        /// </summary>
        private static P.Objects.SensorGridObject ResetSensorGrid(IGrouping<Guid, ObjRef> rmRefg, P.Data.NewIdOption newIdOpt)
        {
            ObjRef rmRef = rmRefg.FirstOrDefault();
            P.Objects.SensorGridObject senO = rmRef.Object() as P.Objects.SensorGridObject;
            P.Objects.SensorGridObject senOrg = senO.DuplicateSensorGridObject();
            senOrg.ResetHBObjID(newIdOpt);

            senOrg.Id = rmRef.ObjectId;
            return senOrg;
        }
    }
}
