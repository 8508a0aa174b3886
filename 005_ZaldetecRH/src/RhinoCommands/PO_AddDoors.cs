/*
 * Turns planar surfaces and single-face extrusions into doors. The user first picks host rooms or
 * orphaned faces, or picks nothing, and then picks the door geometry. RunCommand collects both
 * selections and sends the doors to AddDoorToRoom, AddDoorToOrphanedFaces or AddOrphanedDoors.
 * Each of these builds door objects and may pass them through SetProperties, which edits a
 * duplicate of the model properties library in a dialog. It then gives ModelEntity.CurrentModel a
 * do action and an undo action that swap that library and remove or restore the orphaned doors it
 * used up.
 */
namespace Zaldetec.RH.RhinoCommands
{
    using Core;
    using Core.Data;
    using Core.Objects;
    using Honeybee.UI;
    using HoneybeeSchema;
    using Rhino;
    using Rhino.Commands;
    using Rhino.DocObjects;
    using Rhino.Geometry;
    using Rhino.Input;
    using Rhino.Input.Custom;
    using Rhino.UI;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// RhinoCommon identifies the command by this GUID, so changing it registers a different
    /// command.
    /// </summary>
    [System.Runtime.InteropServices.Guid("403E5822-C8D5-462C-9271-8BABB28444AD")]
    public class PO_AddDoors : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object, or null before any is constructed.
        /// </summary>
        private static PO_AddDoors _instance;
        public PO_AddDoors()
        {
            _instance = this;
        }

        public static PO_AddDoors Instance => _instance;

        public override string EnglishName => "PO_AddDoors";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The license is checked before any prompt, so an unlicensed run only prints the
            // reason and selects nothing.
            if (!Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Failure;
            }

            try
            {
                // Select target object to add doors
                IEnumerable<RoomObject> rooms = new List<RoomObject>();
                // Both start as empty lists so the later Any and Count checks still work when the
                // user skips host selection.
                IEnumerable<OrphanedFaceObject> orphanedFaces = new List<OrphanedFaceObject>();
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select rooms or orphaned faces for adding doors to, skip for adding orphaned doors.");
                    go.GeometryFilter = ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;
                    // AcceptNothing together with GetMultiple(0, 0) lets Enter with no selection
                    // succeed, which leads to the orphaned-door path.
                    go.AcceptNothing(true);
                    go.GetMultiple(0, 0);
                    if (go.CommandResult() != Result.Success)
                        return Result.Failure;

                    if (go.ObjectCount > 0)
                    {
                        var objs = go.Objects().Select(c => c.Object());
                        // These are lazy queries over objs, so they are re-evaluated at every
                        // later Count or Any. Selected breps that are neither rooms nor orphaned
                        // faces, and invalid ones, are silently dropped.
                        rooms = objs.OfType<RoomObject>().Where(c => c.IsValid);
                        orphanedFaces = objs.OfType<OrphanedFaceObject>().Where(c => c.IsValid);
                        RhinoApp.WriteLine($"{rooms.Count()} rooms and {orphanedFaces.Count()} orphaned faces are selected.");
                    }
                }

                // Select doors to add
                var doors = new List<BrepObject>();
                bool customProperty = false;
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select planar surfaces for creating doors");
                    go.GeometryFilter = ObjectType.Surface | ObjectType.Extrusion;
                    go.GroupSelect = false;
                    go.EnableClearObjectsOnEntry(true);
                    go.SubObjectSelect = false;

                    // RhinoCommon's OptionToggle takes (initial, off label, on label), so true
                    // shows "Default". That is why customProperty is set to the inverse of
                    // CurrentValue, and why it starts false.
                    OptionToggle modifyProperty = new OptionToggle(true, "Custom", "Default");

                    // The option list is cleared and rebuilt on every pass because AddOptionToggle
                    // must be registered again before each GetMultiple call.
                    while (true)
                    {
                        go.ClearCommandOptions();
                        int optPropertyIndex = go.AddOptionToggle("Property", ref modifyProperty);
                        GetResult res = go.GetMultiple(1, 0);

                        if (res == GetResult.Option)
                        {
                            // After an option click, preselection is turned off so the next
                            // GetMultiple asks for a fresh pick instead of reusing pre-picked
                            // objects.
                            go.EnablePreSelect(false, true);
                            CommandLineOption option = go.Option();
                            if (option == null) continue;
                            else if (mode != RunMode.Interactive)
                            {
                                string cf = string.Format("Scriptable version of PO_AddDoors command not implemented.");
                                RhinoApp.WriteLine(cf);
                                return Result.Failure;
                            }
                            else if (option.Index == optPropertyIndex) customProperty = !modifyProperty.CurrentValue;
                        }
                        else if (res != GetResult.Object)
                        {
                            RhinoApp.WriteLine("No planar surface is selected!");
                            return Result.Nothing;
                        }
                        else
                        {
                            // Preselected objects do not end the loop. Preselection is disabled
                            // and the prompt repeats, so the objects are picked at the prompt
                            // where the Property option is shown.
                            if (go.ObjectsWerePreselected)
                            {
                                go.EnablePreSelect(false, true);
                                continue;
                            }
                            else break;
                        }
                    }

                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.Objects().Count() == 0)
                        return Result.Failure;

                    var objs = go.Objects().Select(c => c.Object()).ToList();
                    var brep = objs.OfType<BrepObject>().ToList();
                    var extrusions = objs.OfType<ExtrusionObject>();
                    // An extrusion is converted to a Brep and kept only if it has a single face.
                    // It replaces the original in the document under the same Id, so later door
                    // objects can replace it in turn. Multi-face extrusions are skipped without a
                    // message.
                    foreach (var ext in extrusions)
                    {
                        Brep bExt = Brep.TryConvertBrep(ext.Geometry);
                        if (bExt.Faces.Count > 1) { continue; }
                        doc.Objects.Replace(ext.Id, bExt);
                        // After Replace, FindId returns the new document object under the old Id,
                        // which is expected to be a BrepObject.
                        var newBrepObject = doc.Objects.FindId(ext.Id) as BrepObject;
                        brep.Add(newBrepObject);
                    }

                    // For example, if every input was a multi-face extrusion, brep stays empty and
                    // the command fails here.
                    if (!brep.Any())
                    {
                        RhinoApp.WriteLine("Geometry type not supported. Please provide breps or surfaces.");
                        return Result.Failure;
                    }

                    doors.AddRange(brep);
                }


                // The same door list goes to both host kinds when rooms and orphaned faces are
                // both picked. Orphaned doors are made only when no host was picked.
                if (rooms.Any())
                    AddDoorToRoom(doc, rooms, doors, customProperty);

                if (orphanedFaces.Any())
                    AddDoorToOrphanedFaces(doc, orphanedFaces, doors, customProperty);

                if (rooms.Count() + orphanedFaces.Count() == 0)
                    AddOrphanedDoors(doc, doors, customProperty);

                doc.Views.Redraw();

                return Result.Success;
            }
            catch (Exception e)
            {
                Utility.ShowMessage(e);
                return Result.Failure;
            }
        }

        public static void AddDoorToRoom(RhinoDoc doc, IEnumerable<RoomObject> hosts, IEnumerable<BrepObject> doors, bool customProperty)
        {
            var tolerance = doc.ModelAbsoluteTolerance;
            var angleTolerance = doc.ModelAngleToleranceRadians;

            // Existing doors are kept only while orphaned, other Honeybee objects are excluded,
            // and plain breps are kept. ToList evaluates the filter once.
            doors = doors.Where(c =>
            {
                if ((c is DoorObject d)) { return d.Data.IsOrphaned; }
                else if ((c is HoneybeeBrepObject)) { return false; }
                else { return true; }
            }).ToList();

            var modifiedRooms = new List<RoomObject>();
            var allModifiedObjects = new List<DoorObject>();
            var faceAdjacencyMapDoors = new List<AdjacencyTargetPair>();
            // addedIds makes sure each door goes to at most one room: the first room in host order
            // whose AddDoors accepts it.
            var addedIds = new List<Guid>();

            foreach (RoomObject room in hosts)
            {
                // This query is lazy, so it reads addedIds as it stands when AddDoors enumerates
                // it in this iteration.
                var todoDoors = doors.Where(c => !addedIds.Contains(c.Id));
                var newRoom = room.AddDoors(todoDoors, out List<DoorObject> modifiedDoorObjects, out List<AdjacencyTargetPair> adjacencyMapDoors, tolerance, angleTolerance);
                // A room that accepts no doors is skipped and never reaches modifiedRooms.
                if (!modifiedDoorObjects.Any()) continue;

                allModifiedObjects.AddRange(modifiedDoorObjects);
                faceAdjacencyMapDoors.AddRange(adjacencyMapDoors);
                addedIds.AddRange(modifiedDoorObjects.Select(c => c.Id));
                modifiedRooms.Add(newRoom);

                RhinoApp.WriteLine($"{modifiedDoorObjects.Count} door(s) are going to be added to room [{room.Data.DisplayName ?? room.Data.Identifier}]");
            }


            // boundary condition updates
            ModelEntity model = ModelEntity.CurrentModel;
            if (faceAdjacencyMapDoors.Any())
            {
                // Adjacency pairs are grouped by the adjacent room's Honeybee ID, then by the ID
                // of the face that hosts them, so each face is read and written once.
                var conditionMap = faceAdjacencyMapDoors.GroupBy(c => c.TopHostHBObjID);
                foreach (var map in conditionMap)
                {
                    string roomID = map.Key;
                    model.HBIDGuidMap.TryGetValue(roomID, out Guid guid);

                    // find hosts
                    ObjRef topObjRef = new ObjRef(guid);
                    // An in-memory room already changed in this run is preferred over the document
                    // copy so its pending door edits are not lost.
                    RoomObject roomObj = modifiedRooms.FirstOrDefault(r => r.Id == guid) ?? (topObjRef.Object() as RoomObject);
                    // Faces are keyed by face identifier, and ToDictionary throws if two faces
                    // share one.
                    var faceDictionary = roomObj.BrepGeometry.Faces.ToDictionary(c => c.TryGetFaceDataCopy().Identifier);

                    var conditionSubMap = map.GroupBy(c => c.DirectHostHBObjID);
                    foreach (var subMap in conditionSubMap)
                    {
                        string directHostID = subMap.Key;
                        var isContained = faceDictionary.TryGetValue(directHostID, out BrepFace face);
                        // The exception reaches RunCommand's catch, which shows it and returns
                        // Failure before this method replaces any door in the document.
                        if (!isContained) throw new ArgumentException(
                            $"Found invalid boundary condition data: [{directHostID}] from the Room [{roomID}]. \n\nPlease double check or solve adjacency for above room and its adjacent rooms again!");

                        var children = subMap.Select(c => c.ChildObject).OfType<DoorObject>().ToList();
                        FaceData fData = face.TryGetFaceDataCopy();
                        foreach (var obj in children)
                        {
                            // Each adjacent door gets the adjacent room as its direct host and is
                            // queued for writing with the other doors.
                            obj.Data.SetDirectHost(topObjRef);
                            allModifiedObjects.Add(obj);
                        }
                        fData.AddDoors(children);
                        // The changed face data is stored back on the face with FaceData.SetData.
                        FaceData.SetData(face, fData);
                    }
                    // A room can be appended twice, once from the loop above and once here;
                    // Distinct below removes the repeats.
                    modifiedRooms.Add(roomObj);
                }
            }

            modifiedRooms = modifiedRooms.Distinct().ToList();

            // libOld is a duplicate of the current properties, and libNew stays identical to it
            // unless the property dialog is confirmed.
            ModelProperties libOld = model.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                allModifiedObjects = SetProperties(libOld, allModifiedObjects, out var updatedLib);
                libNew = updatedLib;
            }

            // Doors created for adjacent faces are new document objects, while every other door
            // replaces its source geometry under the same Id.
            var adjacentObjIds = faceAdjacencyMapDoors.Select(c => c.ChildObject.Id);
            foreach (DoorObject obj in allModifiedObjects)
            {
                if (adjacentObjIds.Contains(obj.Id))
                {
                    // add adajcent doors
                    doc.Objects.AddRhinoObject(obj);
                }
                else
                {
                    doc.Objects.Replace(obj.Id, obj);
                }
            }

            var newIDs = allModifiedObjects.Select(c => c.Id);
            // These are the orphaned input doors that were attached to a host. The do action
            // removes them from the model and the undo action adds them back.
            var deletedOrpanedObjs = doors.OfType<DoorObject>().Where(c => newIDs.Contains(c.Id)).ToList();
            Action doBlock = () =>
            {
                ModelEntity.CurrentModel.Delete(deletedOrpanedObjs);
                model.SetModelProperty(libNew);
            };

            Action undoBlock = () =>
            {
                ModelEntity.CurrentModel.Add(deletedOrpanedObjs);
                model.SetModelProperty(libOld);
            };

            // The rooms and both actions go to the model in one Update call, which receives the do
            // and undo pair together.
            ModelEntity.CurrentModel.Update(doc, modifiedRooms, doBlock, undoBlock);
        }
        public static void AddDoorToOrphanedFaces(RhinoDoc doc, IEnumerable<OrphanedFaceObject> hosts, IEnumerable<BrepObject> doors, bool customProperty)
        {
            var tolerance = doc.ModelAbsoluteTolerance;
            var angleTolerance = doc.ModelAngleToleranceRadians;

            // Uses the same filter as AddDoorToRoom: orphaned doors and plain breps pass, and
            // other Honeybee objects do not.
            doors = doors.Where(c =>
            {
                if ((c is DoorObject d)) { return d.Data.IsOrphaned; }
                else if ((c is HoneybeeBrepObject)) { return false; }
                else { return true; }

            }).ToList();

            var modifiedOrphangedRooms = new List<OrphanedFaceObject>();
            var allModifiedObjects = new List<DoorObject>();

            foreach (OrphanedFaceObject obj in hosts)
            {
                // Unlike AddDoorToRoom, each face is offered the full door list, because no set of
                // already-placed Ids is kept here.
                var newOrphanedFace = obj.AddDoors(doors, out List<DoorObject> modifiedBreps, tolerance, angleTolerance);
                if (!modifiedBreps.Any()) continue;

                allModifiedObjects.AddRange(modifiedBreps);
                // The new face takes the old Id so the model update replaces the existing orphaned
                // face rather than adding a second one.
                newOrphanedFace.Id = obj.Id;
                modifiedOrphangedRooms.Add(newOrphanedFace);
                RhinoApp.WriteLine($"{modifiedBreps.Count} door(s) have been successfully added to {obj.Data.Identifier}");
            }

            ModelEntity model = ModelEntity.CurrentModel;
            ModelProperties libOld = model.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                allModifiedObjects = SetProperties(libOld, allModifiedObjects, out var updatedLib);
                libNew = updatedLib;
            }

            var newIDs = allModifiedObjects.Select(c => c.Id);
            var deletedOrpanedObjs = doors.OfType<DoorObject>().Where(c => newIDs.Contains(c.Id)).ToList();
            Action doBlock = () =>
            {
                ModelEntity.CurrentModel.Delete(deletedOrpanedObjs);
                model.SetModelProperty(libNew);
            };

            Action undoBlock = () =>
            {
                ModelEntity.CurrentModel.Add(deletedOrpanedObjs);
                model.SetModelProperty(libOld);
            };

            // Doors are written to the document before the Update call, each replacing the object
            // with its Id.
            foreach (DoorObject obj in allModifiedObjects)
            {
                doc.Objects.Replace(obj.Id, obj);
            }

            ModelEntity.CurrentModel.Update(doc, modifiedOrphangedRooms, doBlock, undoBlock);
        }

        private static void AddOrphanedDoors(RhinoDoc doc, IEnumerable<BrepObject> doors, bool customProperty)
        {
            var tolerance = doc.ModelAbsoluteTolerance;
            var angleTolerance = doc.ModelAngleToleranceRadians;

            // Anything already a door, orphaned or not, is excluded here. Every other brep is
            // wrapped as a new orphaned door.
            doors = doors.Where(c => !(c is DoorObject)).ToList();

            int count = 0;
            List<DoorObject> outObjs = new List<DoorObject>();
            foreach (BrepObject b in doors)
            {
                Brep br = b.BrepGeometry.DuplicateBrep();
                DoorObject door = new DoorObject(br);
                // The wrapper keeps the source object's Id and uses duplicated geometry, so the
                // source brep is left unchanged.
                door.Id = b.Id;
                outObjs.Add(door);
                count++;
            }

            ModelEntity model = ModelEntity.CurrentModel;
            ModelProperties libOld = model.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                outObjs = SetProperties(libOld, outObjs, out var updatedLib);
                libNew = updatedLib;
            }

            Action doBlock = () =>
            {
                model.SetModelProperty(libNew);
            };

            Action undoBlock = () =>
            {
                model.SetModelProperty(libOld);
            };


            // Only the properties library swap is in the actions, since no hosts or earlier doors
            // are changed on this path.
            ModelEntity.CurrentModel.Add(doc, outObjs, doBlock, undoBlock);
            RhinoApp.WriteLine($"{count} orphaned doors are added");
        }

        private static List<DoorObject> SetProperties(ModelProperties lib, List<DoorObject> objs, out ModelProperties updatedLib)
        {
            // The dialog edits modProps, a second duplicate, so lib stays intact if the user
            // cancels.
            var props = objs.Select(c => c.HBObjectCopy).ToList();
            var modProps = lib.DuplicateModelProperties();
            updatedLib = lib;

            var dlg = new Dialog_DoorProperty(modProps, props);
            var updatedProps = dlg.ShowModal(RhinoEtoApp.MainWindow);

            // A cancelled dialog gives null, and the doors come back unchanged with updatedLib
            // still set to lib, untouched by the dialog.
            if (updatedProps == null) return objs;
            else
            {
                updatedLib = modProps;
                // Zip pairs the edited properties with the doors by position, and the result is as
                // long as the shorter of the two lists.
                var zip = updatedProps.Zip(objs, (hb, obj) => (hb, obj));
                var result = new List<DoorObject>();
                foreach (var (hb, obj) in zip)
                {
                    // Each door is duplicated, given its edited properties, and keeps the original
                    // Id so the later Replace or Add targets the same object.
                    var newObj = obj.DuplicateDoorObject();
                    newObj.UpdateHBObjectProperty(hb);
                    newObj.Id = obj.Id;
                    result.Add(newObj);
                }
                return result;
            }
        }
    }
}
