/*
 * Interactive Rhino command that turns picked planar surfaces or extrusions into Honeybee
 * apertures (windows). A first prompt optionally picks host rooms or orphaned faces. A second
 * prompt picks the surfaces and offers a Property toggle. The surfaces are attached to rooms, to
 * orphaned faces, or both, or they become standalone orphaned apertures when no host was picked.
 * Every path can route the new apertures through SetProperties for a property dialog. Each path
 * then hands the results to ModelEntity.CurrentModel with paired do/undo actions that swap the
 * model property library.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Core;
using Core.Data;
using Core.Objects;
using System;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>
    /// PO_AddApertures
    /// </summary>
    public class PO_AddApertures : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command.
        /// </summary>
        private static PO_AddApertures _instance;
        /// <summary>initialize the command instance.</summary>
        public PO_AddApertures()
        {
            _instance = this;
        }

        /// <summary>Get the singleton instance for this command.</summary>
        public static PO_AddApertures Instance => _instance;

        /// <summary>The command name as it appears on the Rhino command line.</summary>
        public override string EnglishName => "PO_AddApertures";

        /// <summary>Run the command.</summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Without a license the command prints the returned message and stops before any
            // prompt.
            if (!Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Failure;
            }

            try
            {

                // Both start empty so the Any and Count checks after selection still work when the
                // host prompt is skipped.
                IEnumerable<RoomObject> rooms = new List<RoomObject>();
                IEnumerable<OrphanedFaceObject> orphanedFaces = new List<OrphanedFaceObject>();
                // step 1: select context
                using (GetObject getObject = new GetObject())
                {
                    getObject.SetCommandPrompt("Select rooms or orphaned faces for adding windows to, skip for adding orphaned windows.");
                    getObject.GeometryFilter = ObjectType.Brep;
                    getObject.GroupSelect = false;
                    getObject.SubObjectSelect = false;
                    // Finishing with nothing picked is accepted and leaves both collections empty,
                    // which later routes the surfaces to AddOrphanedApertures.
                    getObject.AcceptNothing(true);
                    getObject.GetMultiple(0, 0);

                    if (getObject.CommandResult() != Result.Success)
                        return Result.Failure;

                    if (getObject.ObjectCount > 0)
                    {
                        // These are deferred queries, so each later Any or Count call re-runs
                        // them. Picked breps that are neither a valid RoomObject nor a valid
                        // OrphanedFaceObject are silently dropped.
                        var rhObjs = getObject.Objects().Select(c => c.Object());
                        rooms = rhObjs.OfType<RoomObject>().Where(c => c.IsValid);
                        orphanedFaces = rhObjs.OfType<OrphanedFaceObject>().Where(c => c.IsValid);

                        RhinoApp.WriteLine($"{rooms.Count()} rooms and {orphanedFaces.Count()} orphaned faces are selected.");
                    }
                }

                var breps = new List<BrepObject>();
                // Stays false (no dialog) unless the Property toggle is flipped before the
                // surfaces are picked.
                bool customProperty = false;
                using (GetObject getObject = new GetObject())
                {
                    getObject.SetCommandPrompt(
                        $"Select planar surfaces for creating windows");
                    getObject.GeometryFilter = ObjectType.Surface | ObjectType.Extrusion;
                    getObject.GroupSelect = false;
                    getObject.EnableClearObjectsOnEntry(true);
                    getObject.SubObjectSelect = false;

                    // Customized property command line;
                    var boolCustomProperty = new OptionToggle(true, "Custom", "Default");

                    // Loops until the user actually picks objects. Clicking an option, or arriving
                    // with preselected objects, leads back to the prompt.
                    while (true)
                    {
                        // Preview the option
                        getObject.ClearCommandOptions();
                        // Options are cleared and re-added each pass so the toggle shows its
                        // current value.
                        var customPropOption = getObject.AddOptionToggle("Property", ref boolCustomProperty);

                        // go to get face/aperture
                        var rc = getObject.GetMultiple(1, 0);
                        if (rc == GetResult.Option)
                        {
                            // Turns preselection off so the next GetMultiple prompts instead of
                            // returning objects that were already selected.
                            getObject.EnablePreSelect(false, true);
                            var option = getObject.Option();
                            if (option == null)
                                continue;

                            // This only runs when an option is clicked, so scripted runs fail at
                            // that point with a message.
                            if (mode != RunMode.Interactive)
                            {
                                string scriptOption =
                                    string.Format($"Scriptable version of PO_AddApertures command not implemented.");
                                RhinoApp.WriteLine(scriptOption);
                                return Result.Failure;
                            }

                            // The toggle is built with initial value true, off text "Custom" and
                            // on text "Default". It starts showing Default, which gives
                            // customProperty false. One click makes CurrentValue false, showing
                            // Custom, so customProperty becomes true.
                            if (option.Index == customPropOption)
                            {
                                customProperty = !boolCustomProperty.CurrentValue;
                            }
                            continue;
                        }
                        else if (rc != GetResult.Object)
                        {
                            // Any other result, such as a cancel, ends the command with Nothing.
                            RhinoApp.WriteLine("No planar surface is selected!");
                            return Result.Nothing;
                        }
                        else if (getObject.ObjectsWerePreselected)
                        {
                            // Preselected objects are discarded, and the user must pick the
                            // surfaces interactively on the next pass.
                            getObject.EnablePreSelect(false, true);
                            continue;
                        }

                        break;
                    }
                    if (getObject.CommandResult() != Result.Success)
                        return getObject.CommandResult();
                    var selObjects = getObject.Objects();
                    if (selObjects.Count() == 0)
                        return Result.Failure;

                    // Extrusions are converted below because the rest of the command works only on
                    // BrepObject.
                    var objList = selObjects.Select(c => c.Object()).ToList();
                    // try to convert all the extrusion object to brep
                    var brepObjs = objList.OfType<BrepObject>().ToList();
                    var extrusiondObjs = objList.OfType<ExtrusionObject>();
                    foreach (var etru in extrusiondObjs)
                    {
                        // Only conversions that yield a single face are used. Such an extrusion is
                        // replaced in the document under the same Id and then re-fetched as a
                        // BrepObject.
                        var brep = Brep.TryConvertBrep(etru.Geometry);
                        // skip extrusions that do not converge to breps such as shapes with curvy corners
                        if (brep.Faces.Count > 1)
                            continue;
                        doc.Objects.Replace(etru.Id, brep);
                        var newbrepObj = doc.Objects.FindId(etru.Id) as BrepObject;
                        brepObjs.Add(newbrepObj);
                    }
                    // Reached when every pick was a multi-face extrusion.
                    if (!brepObjs.Any())
                    {
                        RhinoApp.WriteLine("Geometry type not supported. Please provide breps or surfaces.");
                        return Result.Failure;
                    }
                    breps.AddRange(brepObjs);
                }

                // The room and orphaned-face paths both run when both kinds were picked, each
                // receiving the same surfaces.
                if (rooms.Any())
                    AddAperturesToRoom(doc, rooms, breps, customProperty);

                if (orphanedFaces.Any())
                    AddAperturesToOrphanedFaces(doc, orphanedFaces, breps, customProperty);

                // Only when no host of either kind was picked do the surfaces become standalone
                // apertures.
                if (rooms.Count() + orphanedFaces.Count() == 0)
                    AddOrphanedApertures(doc, breps, customProperty);

                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }


        /// <summary>
        /// Add apertures to room if apertures are overlapping wit room faces
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="rooms"></param>
        /// <param name="apertures"></param>
        /// <param name="customProperty"></param>
        public static void AddAperturesToRoom(
            RhinoDoc doc,
            IEnumerable<RoomObject> rooms,
            IEnumerable<BrepObject> apertures,
            bool customProperty)
        {
            var tol = doc.ModelAbsoluteTolerance;
            var angTol = doc.ModelAngleToleranceRadians;

            // Keeps plain breps that are not Honeybee objects, plus apertures that are still
            // orphaned. Apertures that already have a host, and other Honeybee objects, are
            // excluded.
            apertures = apertures.Where(c => (
                        c is ApertureObject aptObj
                            ? aptObj.Data.IsOrphaned
                            : !(c is HoneybeeBrepObject)
                )).ToList();

            var testRooms = new List<RoomObject>();
            var addedApertures = new List<ApertureObject>();
            var adjacencyPairs = new List<AdjacencyTargetPair>();
            var addedIds = new List<Guid>();

            // fisrt create new adjacent window sets and add directly to the room
            foreach (var room in rooms)
            {
                // Surfaces whose Ids are already in addedIds are withheld from later rooms. The
                // first room in the sequence that accepts a surface takes it.
                var remainedAps = apertures.Where(c => !addedIds.Contains(c.Id));
                // Returns the updated room, together with the new apertures and the adjacency
                // pairs describing matching apertures for neighbouring rooms' faces.
                var newRoom = room.AddApertures(remainedAps, out List<ApertureObject> newApertures, out List<AdjacencyTargetPair> newAdjacencyPairs, tol, angTol);
                if (!newApertures.Any())
                    continue;
                addedApertures.AddRange(newApertures);
                adjacencyPairs.AddRange(newAdjacencyPairs);
                addedIds.AddRange(newApertures.Select(c => c.Id));
                testRooms.Add(newRoom);
                RhinoApp.WriteLine($"{newApertures.Count} window(s) are going to be added to room [{room.Data.DisplayName ?? room.Data.Identifier}]");
            }

            // update adjacent objects
            var customHBMEntity = ModelEntity.CurrentModel;
            if (adjacencyPairs.Any())
            {
                // Pairs are grouped by the neighbouring room's Honeybee identifier. That
                // identifier is mapped to the Rhino object Guid through HBIDGuidMap.
                var pairPerRoom = adjacencyPairs.GroupBy(c => c.TopHostHBObjID);
                foreach (var pairsFromRoom in pairPerRoom)
                {
                    var roomID = pairsFromRoom.Key;
                    _ = customHBMEntity.HBIDGuidMap.TryGetValue(roomID, out Guid guid);
                    var roomRef = new ObjRef(guid);
                    // The room already updated in the first loop is preferred, so its edits are
                    // not overwritten by the document copy.
                    var room = testRooms.FirstOrDefault(r => r.Id == guid) ?? roomRef.Object() as RoomObject;
                    // Faces are keyed by their face-data Identifier so pairs can find their host
                    // face. ToDictionary throws if two faces share an identifier.
                    var facesByWindows = room.BrepGeometry.Faces.ToDictionary(
                        c => EntityHelper.TryGetFaceDataCopy(c).Identifier);
                    var pairsPerFace = pairsFromRoom.GroupBy(c => c.DirectHostHBObjID);
                    foreach (var item in pairsPerFace)
                    {
                        var wid = item.Key;
                        var isIdentified = facesByWindows.TryGetValue(wid, out BrepFace face);
                        // This exception propagates to RunCommand's catch, which shows it and
                        // returns Failure.
                        if (!isIdentified)
                            throw new ArgumentException(
                                $"Found invalid boundary condition data: [{wid}] " +
                                $"from the Room [{roomID}]. " +
                                $"\n\nPlease double check or solve adjacency for above room and its adjacent rooms again!");
                        var apertuesToAdjacentSurface = item.Select(c => c.ChildObject).OfType<ApertureObject>().ToList();
                        var data = EntityHelper.TryGetFaceDataCopy(face);
                        // add windows to roomObj
                        foreach (var ap in apertuesToAdjacentSurface)
                        {
                            // Adjacent apertures are hosted on the neighbour and added to
                            // addedApertures so they get properties and geometry below.
                            ap.Data.SetDirectHost(roomRef);
                            addedApertures.Add(ap);
                        }
                        data.AddApertures(apertuesToAdjacentSurface);
                        // The face data is a copy, so it must be written back onto the brep face
                        // for the new apertures to stick.
                        FaceData.SetData(face, data);
                    }
                    // A room can be added twice here; the Distinct call below removes the repeat.
                    testRooms.Add(room);
                }
            }

            testRooms = testRooms.Distinct().ToList();
            // libOld is a copy of the current library. libNew stays identical to it unless the
            // dialog returns an edited library.
            var libOld = customHBMEntity.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                addedApertures = SetProperties(libOld, addedApertures, out HoneybeeSchema.ModelProperties updatedLibrary);
                libNew = updatedLibrary;
            }

            // add geometry
            var adjacentObjIDs = adjacencyPairs.Select(c => c.ChildObject.Id);
            // Adjacent apertures are new objects and are added. The others carry the Id of a
            // picked surface and replace that object in place.
            foreach (var ap in addedApertures)
            {
                if (adjacentObjIDs.Contains(ap.Id))
                {
                    doc.Objects.AddRhinoObject(ap);
                    continue;
                }
                doc.Objects.Replace(ap.Id, ap);
            }
            var newIDs = addedApertures.Select(c => c.Id);

            // create interactive commands
            var deletedOrpanedObjs = apertures.OfType<ApertureObject>().Where(c => newIDs.Contains(c.Id)).ToList();
            // The apertures matched in the deletion list below carry the Id of a picked orphaned
            // aperture that now has a host. doWork removes them from the model's orphan set and
            // applies the new library; undoWork restores both.
            Action doWork = () =>
            {
                ModelEntity.CurrentModel.Delete(deletedOrpanedObjs);
                customHBMEntity.SetModelProperty(libNew);
            };
            Action undoWork = () =>
            {
                ModelEntity.CurrentModel.Add(deletedOrpanedObjs);
                customHBMEntity.SetModelProperty(libOld);
            };
            // update HB model
            ModelEntity.CurrentModel.Update(doc, testRooms, doWork, undoWork);
        }

        /// <summary>
        /// Add apertures to orphaned face if the face is overlapping with apertures
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="faces"></param>
        /// <param name="apertures"></param>
        /// <param name="customProperty"></param>
        public static void AddAperturesToOrphanedFaces(
            RhinoDoc doc,
            IEnumerable<OrphanedFaceObject> faces,
            IEnumerable<BrepObject> apertures,
            bool customProperty)
        {
            var tol = doc.ModelAbsoluteTolerance;
            var angTol = doc.ModelAngleToleranceRadians;

            // Applies the same filter as AddAperturesToRoom: orphaned apertures and non-Honeybee
            // breps only.
            apertures = apertures.Where(c => (
                        c is ApertureObject aptObj
                            ? aptObj.Data.IsOrphaned
                            : !(c is HoneybeeBrepObject)
                )).ToList();

            var newFaces = new List<OrphanedFaceObject>();
            var addedApertures = new List<ApertureObject>();
            foreach (var face in faces)
            {
                // Unlike the room path, each face is tested against the full filtered list.
                var newFace = face.AddApertures(apertures, out List<ApertureObject> newApertures, tol, angTol);

                if (!newApertures.Any())
                    continue;
                addedApertures.AddRange(newApertures);
                // Keeping the original Id lets the updated face stand in for the picked face when
                // the model is updated.
                newFace.Id = face.Id;
                newFaces.Add(newFace);
                RhinoApp.WriteLine($"{newApertures.Count} window(s) are going to be added to room [{face.Data.DisplayName ?? face.Data.Identifier}]");
            }

            var customHBMEntity = ModelEntity.CurrentModel;
            var libOld = customHBMEntity.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                addedApertures = SetProperties(libOld, addedApertures, out HoneybeeSchema.ModelProperties updatedLibrary);
                libNew = updatedLibrary;
            }
            var newIDs = addedApertures.Select(c => c.Id);
            var deletedOrpanedObjs = apertures.OfType<ApertureObject>().Where(c => newIDs.Contains(c.Id)).ToList();
            // doWork and undoWork mirror the room path: they swap the orphan list entries and the
            // property library.
            Action doWork = () =>
            {
                ModelEntity.CurrentModel.Delete(deletedOrpanedObjs);
                customHBMEntity.SetModelProperty(libNew);
            };
            Action undoWork = () =>
            {
                ModelEntity.CurrentModel.Add(deletedOrpanedObjs);
                customHBMEntity.SetModelProperty(libOld);
            };
            // Each new aperture reuses a picked object's Id, so Replace swaps the surface for the
            // aperture.
            foreach (var ap in addedApertures)
            {
                doc.Objects.Replace(ap.Id, ap);
            }

            // update HB model
            Core.ModelEntity.CurrentModel.Update(doc, newFaces, doWork, undoWork);
        }

        /// <summary>
        /// Add regular breps as apertures.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="apertures"></param>
        /// <param name="customProperty"></param>
        private static void AddOrphanedApertures(RhinoDoc doc, IEnumerable<BrepObject> apertures, bool customProperty)
        {
            // skip objects that are already apertures
            apertures = apertures.Where(c => !(c is ApertureObject)).ToList();
            // Counts only the breps converted here, which is the figure reported at the end.
            var countOrphandObjs = 0;
            var addedObjs = new List<ApertureObject>();
            foreach (var item in apertures)
            {
                // The geometry is duplicated for the new ApertureObject, which takes the source
                // Id.
                var brep = item.BrepGeometry.DuplicateBrep();
                var apObj = new ApertureObject(brep);
                apObj.Id = item.Id;
                addedObjs.Add(apObj);
                countOrphandObjs++;
            }

            var customHBMEntity = Core.ModelEntity.CurrentModel;
            var libOld = customHBMEntity.HBModelProperties.DuplicateModelProperties();
            var libNew = libOld;
            if (customProperty)
            {
                addedObjs = SetProperties(libOld, addedObjs, out HoneybeeSchema.ModelProperties updatedLibrary);
                libNew = updatedLibrary;
            }

            // No orphan bookkeeping is needed here, so the actions only switch the property
            // library.
            Action doWork = () => { customHBMEntity.SetModelProperty(libNew); };
            Action undoWork = () => { customHBMEntity.SetModelProperty(libOld); };
            Core.ModelEntity.CurrentModel.Add(doc, addedObjs, doWork, undoWork);
            RhinoApp.WriteLine($"{countOrphandObjs} orphaned apertures are added");
        }

        /// <summary>
        /// Opens a ApertureObject Dialog Box to allow the user for changing property. If canceled, returns the input objects.
        /// </summary>
        /// <param name="lib"></param>
        /// <param name="objs"></param>
        /// <param name="updatedLib"></param>
        /// <returns></returns>
        private static List<ApertureObject> SetProperties(HoneybeeSchema.ModelProperties lib, List<ApertureObject> objs, out HoneybeeSchema.ModelProperties updatedLib)
        {
            // The dialog edits copies of the Honeybee objects and a duplicate library, so
            // cancelling leaves lib and objs untouched.
            var aps = objs.Select(c => c.HBObjectCopy).ToList();
            var libTesting = lib.DuplicateModelProperties();
            updatedLib = lib;
            var apDialog = new Honeybee.UI.Dialog_ApertureProperty(libTesting, aps);

            // show dialog
            var dialog = apDialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
            // A null result means the dialog was cancelled; updatedLib stays as the input lib,
            // untouched by the dialog.
            if (dialog == null)
                return objs;
            // On confirm, the library edited by the dialog becomes the returned one.
            updatedLib = libTesting;

            // Returned Honeybee objects are paired with the inputs by position. If the counts
            // differ, Zip stops at the shorter sequence.
            var apsObjsToSet = dialog.Zip(objs, (hb, obj) => new { hb, obj });
            var apsObjs = new List<ApertureObject>();
            foreach (var item in apsObjsToSet)
            {
                // Properties are applied to a duplicate whose Id is restored, so later Replace or
                // Add calls target the original document object.
                var apObj = item.obj.DuplicateApertureObject();
                apObj.UpdateHBObjectProperty(item.hb);
                apObj.Id = item.obj.Id;
                apsObjs.Add(apObj);
            }
            return apsObjs;
        }
    }
}
