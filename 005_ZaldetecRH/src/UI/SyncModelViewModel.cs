/*
 * Builds a review list of differences between the Honeybee model currently in the Rhino document
 * and an incoming model, then applies the rows the user accepts. The constructor runs GetDiffs
 * once per object family (rooms, orphaned faces, apertures, doors and shades) and fills a
 * grid-bound collection of Diff rows in that order. SetMergeCommand walks the accepted rows and
 * routes each to AddObj, RemoveObj or UpdateObj by its DiffType, collecting new Rhino objects,
 * objects to delete and InValidHBObj errors. It then hands both object lists to the ModelEntity in
 * one call, redraws the views, shows any errors and closes the owning dialog. SelectAll and
 * SortList only reorder or re-flag the same rows and rebuild the collection so the grid sees the
 * change.
 */
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Schemas = HoneybeeSchema;
using System.Windows.Input;
using HoneybeeSchema;
using Core.Objects;
using Convert = Core.Convert;
using Rhino.Geometry;

namespace Zaldetec.RH.UI
{
    public class SyncModelViewModel : ViewModel
    {
        private RhinoDoc _doc;
        /// <summary>
        /// Bound to the grid; every row change goes through this collection, and the merge reads
        /// each row's Accept flag from it.
        /// </summary>
        private DataStoreCollection<Diff> _gridViewDataCollection = new DataStoreCollection<Diff>();
        private bool _selectAll = true;
        public List<int> SelectedRows;
        private Dialog _dialog;

        public DataStoreCollection<Diff> GridViewDataCollection
        {
            get => _gridViewDataCollection;
            set => SetProperty(value, ref _gridViewDataCollection);
        }

        /// <summary>
        /// The setter flags every row before storing the value, so the rows are rewritten even when
        /// the value is unchanged.
        /// </summary>
        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                SelectUnselectAll(value);
                SetProperty(value, ref _selectAll);
            }
        }

        /// <summary>
        /// Rows from all five families go into one list, rooms first, then orphaned faces,
        /// apertures, doors and shades; within each family GetDiffs lists removed, then added, then
        /// updated rows.
        /// </summary>
        public SyncModelViewModel(RhinoDoc doc,Schemas.Model currentModel, Schemas.Model newModel,Dialog dialog)
        {
            _doc = doc;
            _dialog = dialog;
            var roomDiffs = GetDiffs(currentModel.Rooms, newModel.Rooms);

            var orpFaceDiffs = GetDiffs(currentModel.OrphanedFaces, newModel.OrphanedFaces);
            var orpAptDiffs = GetDiffs(currentModel.OrphanedApertures, newModel.OrphanedApertures);
            var orpdoorDiffs = GetDiffs(currentModel.OrphanedDoors, newModel.OrphanedDoors);
            var orpShadeDiffs = GetDiffs(currentModel.OrphanedShades, newModel.OrphanedShades);

            var all = roomDiffs.Concat(orpFaceDiffs).Concat(orpAptDiffs).Concat(orpdoorDiffs).Concat(orpShadeDiffs);

            GridViewDataCollection.AddRange(all);
        }


        /// <summary>
        /// A new RelayCommand is built on every read of this property; its body is the only place
        /// where the document is changed.
        /// </summary>
        public ICommand SetMergeCommand => new RelayCommand(() =>
        {
            var diffs = GridViewDataCollection;
            var doc = _doc;
            var modelEntity = ModelEntity.CurrentModel;
            var errors = new List<InValidHBObj>();
            var addedObjs = new List<RhinoObject>();
            var removedObjs = new List<RhinoObject>();
            foreach (Diff diff in diffs)
            {
                // Rows the user left unticked are ignored, whatever their type.
                if (!diff.Accept) continue;
                if (diff.DiffType == DiffEnum.Added)
                {
                    AddObj(diff, doc, modelEntity, ref errors,out RhinoObject addedObj);
                    addedObjs.Add(addedObj);
                }
                else if(diff.DiffType == DiffEnum.Removed)
                {
                   RemoveObj(diff, modelEntity, ref errors, out List<RhinoObject> removedObj);
                    removedObjs.AddRange(removedObj);
                }
                else if(diff.DiffType == DiffEnum.Updated)
                {
                    UpdateObj(diff, doc, modelEntity,ref errors, out List<RhinoObject> addedObj, out List<RhinoObject> removedObj);
                    //add first then remove!!!!
                    addedObjs.AddRange(addedObj);
                    removedObjs.AddRange(removedObj);
                }
            }
            // The new objects are not added here; adding and deleting them are wrapped as actions
            // and passed to ModelEntity.Delete together with the objects to remove.
            Action addAction = () => {
                modelEntity.Add(addedObjs);
            };
            Action removeAction = () => {
                // This second action passes the added objects, not the removed ones, to Delete.
                modelEntity.Delete(addedObjs);
            };
            modelEntity.Delete(doc,removedObjs,addAction, removeAction);
            doc.Views.Redraw();
            // Only InValidHBObj failures reach this list; any other exception thrown inside the
            // helpers leaves the command before the dialog is closed.
            if (errors.Any())
                Rhino.UI.Dialogs.ShowTextDialog(string.Join(Environment.NewLine, errors.Select(c => c.FormatedErrorMessage)), "Error");
            _dialog.Close();
        });

        /// <summary>
        /// Converts the incoming Honeybee object into a new Rhino object by its concrete type; if
        /// conversion throws InValidHBObj, the error is recorded and addedObj stays null.
        /// </summary>
        private void AddObj(Diff diff, RhinoDoc doc, ModelEntity modelEntity, ref List<InValidHBObj> errors, out RhinoObject addedObj)
        {
            addedObj = null;
            try
            {
                var oldObj = diff.OldObj;
                var newObj = diff.NewObj;
                // Type tests are checked in this order, so a type matching several branches takes
                // the first one.
                if (newObj is Room room)
                {
                    var rhObj = Convert.ToRHRoom(room, doc);
                    addedObj = rhObj;
                }
                else if (newObj is Aperture aperture)
                {
                    addedObj = Convert.ToRHOrphanedAperture(aperture, doc);
                }
                else if (newObj is Door door)
                {
                    addedObj = Convert.ToRHOrphanedDoor(door,doc);
                }
                else if(newObj is Face face)
                {
                    var rhObj = Convert.ToRHOrphanedFace(face, doc);
                    addedObj = rhObj;
                }
                else if(newObj is Shade shade)
                {
                    addedObj = Convert.ToRHOrphanedShade(shade, doc);
                }
                else
                {
                    // A type outside these five is not caught by the handler below and leaves the
                    // merge command.
                    throw new ArgumentException($"Not supported type {newObj?.GetType()}");
                }
            }
            catch (InValidHBObj ex)
            {
                errors.Add(ex);
            }
        }

        /// <summary>
        /// Finds the Rhino object in the model whose stored Identifier equals the removed object's
        /// Identifier and returns it together with its child objects; if nothing matches, the list
        /// comes back empty.
        /// </summary>
        private void RemoveObj(Diff diff, ModelEntity modelEntity, ref List<InValidHBObj> errors,out List<RhinoObject> removedObj)
        {
            removedObj = new List<RhinoObject>();
            try
            {
                var oldObj = diff.OldObj;
                if (oldObj is Room rm)
                {
                    // FirstOrDefault means only the first object with this Identifier is removed
                    // if several share it.
                    var rhObj = modelEntity.RoomObjects.FirstOrDefault(c => c.Data.Identifier == rm.Identifier);
                    if (rhObj == null) return;
                    removedObj.Add(rhObj);
                    // Children are gathered so sub-objects such as apertures or doors are deleted
                    // together with their host.
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                }
                else if(oldObj is Aperture apt)
                {
                    var rhObj = modelEntity.OrphanedApertureObjects.FirstOrDefault(c => c.Data.Identifier == apt.Identifier);
                    if (rhObj == null) return;
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                }
                else if(oldObj is Door door)
                {
                    var rhObj = modelEntity.OrphanedDoorObjects.FirstOrDefault(c => c.Data.Identifier == door.Identifier);
                    if (rhObj == null) return;
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                }
                else if(oldObj is Face face)
                {
                    var rhObj = modelEntity.OrphanedFaceObjects.FirstOrDefault(c => c.Data.Identifier == face.Identifier);
                    if (rhObj == null) return;
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                }
                else if (oldObj is Shade shd)
                {
                    // Shades are removed without gathering child objects, unlike the other four
                    // branches.
                    var rhObj = modelEntity.OrphanedShadeObjects.FirstOrDefault(c => c.Data.Identifier == shd.Identifier);
                    if (rhObj == null) return;
                    removedObj.Add(rhObj);
                }
            }
            catch (InValidHBObj ex)
            {
                errors.Add(ex);
            }
        }

        /// <summary>
        /// Rebuilds one changed object: the old Rhino object and its children go to removedObj, and
        /// a freshly converted object goes to addedObj. SyncGeometry and SyncMetadata pick which
        /// side supplies geometry and which supplies data.
        /// </summary>
        private void UpdateObj(Diff diff, RhinoDoc doc, ModelEntity modelEntity, ref List<InValidHBObj> errors, out List<RhinoObject> addedObj, out List<RhinoObject> removedObj)
        {
            addedObj = new List<RhinoObject>();
            removedObj = new List<RhinoObject>();
            try
            {
                var oldObj = diff.OldObj;
                var newObj = diff.NewObj;
                var syncGeo = diff.SyncGeometry;
                var syncData = diff.SyncMetadata;
                // With neither flag set the row is accepted but changes nothing, and both lists
                // come back empty.
                if (!syncGeo && !syncData) return;

                if (oldObj is Room rm)
                {
                    // Rooms are looked up through modelEntity.Rooms resolved to RoomObject, not
                    // through RoomObjects as RemoveObj does.
                    var rhObj = modelEntity.Rooms.Select(c => c.Object()).OfType<RoomObject>().FirstOrDefault(c => c.Data.Identifier == rm.Identifier);
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                    // This placeholder is replaced by one of the branches below.
                    var rrm = new Room("null",faces:new List<Face>(), new RoomPropertiesAbridged());
                    // Example: SyncGeometry true and SyncMetadata false takes the second branch, a
                    // duplicate of the old room carrying the new room's faces, so names and
                    // properties stay as they were.
                    if(syncData & syncGeo)
                    {
                        rrm = (Room)newObj;
                    }
                    else if(!syncData && syncGeo)
                    {
                        rrm = rm.DuplicateRoom();
                        rrm.Faces = ((Room)newObj).Faces;
                    }
                    else if (!syncGeo && syncData)
                    {
                        // No copy is taken here, so assigning Faces also changes the Diff's NewObj
                        // instance itself.
                        rrm = (Room)newObj;
                        rrm.Faces = rm.DuplicateRoom().Faces;
                    }
                    var newRhobj = Convert.ToRHRoom(rrm, doc);
                    // The old object's Rhino attributes are duplicated onto the new one and
                    // committed, so its attribute settings survive the rebuild.
                    newRhobj.Attributes = rhObj.Attributes.Duplicate();
                    newRhobj.CommitChanges();
                    // Only the first old aperture's attributes are read; that single set is copied
                    // onto every aperture of the new room, even if the old apertures differed.
                    var aptObj = rhObj.Apertures.Select(c => c.Object()).FirstOrDefault();
                    if(aptObj != null)
                    {
                        var aptRhObj = newRhobj.Apertures.Select(c => c.Object());
                        var aptData = aptObj.Attributes;
                        foreach (var a in aptRhObj)
                        {
                            a.Attributes = aptData.Duplicate();
                            a.CommitChanges();
                        }
                    }

                    var drObj = rhObj.Doors.Select(c => c.Object()).FirstOrDefault();
                    if (drObj != null)
                    {
                        var drRhObj = newRhobj.Doors.Select(c => c.Object());
                        var drData = drObj.Attributes;
                        foreach (var a in drRhObj)
                        {
                            a.Attributes = drData.Duplicate();
                            a.CommitChanges();
                        }
                    }

                    // Indoor and outdoor shades are treated as one pool, so one shade's attributes
                    // end up on all new shades of the room.
                    var shObj = rhObj.IndoorShades.Concat(rhObj.OutdoorShades).Select(c => c.Object()).FirstOrDefault();
                    if (shObj != null)
                    {
                        var shadeRhObj = newRhobj.IndoorShades.Concat(newRhobj.OutdoorShades).Select(c => c.Object());
                        var aptData = shObj.Attributes;
                        foreach (var a in shadeRhObj)
                        {
                            a.Attributes = aptData.Duplicate();
                            a.CommitChanges();
                        }
                    }

                    addedObj.Add(newRhobj);
                }
                else if (oldObj is Aperture apt)
                {
                    // Orphaned apertures follow the same three cases as rooms, with Geometry in
                    // place of Faces.
                    var rhObj = modelEntity.OrphanedApertures.Select(c => c.Object()).OfType<ApertureObject>().FirstOrDefault(c => c.Data.Identifier == apt.Identifier);
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                    // The placeholder built here is replaced by one of the branches below.
                    var rrm = new Aperture("null", new Face3D(new List<List<double>>()),new Outdoors(), new AperturePropertiesAbridged());
                    if (syncData && syncGeo)
                    {
                        rrm = (Aperture)newObj;
                    }
                    else if (!syncData && syncGeo)
                    {
                        rrm = apt.DuplicateAperture();
                        rrm.Geometry = ((Aperture)newObj).Geometry;
                    }
                    else if (!syncGeo && syncData)
                    {
                        rrm = (Aperture)newObj;
                        rrm.Geometry = apt.DuplicateAperture().Geometry;
                    }
                    // Only the aperture's own attributes are carried over; nothing is copied onto
                    // its children.
                    var newRhobj = Convert.ToRHOrphanedAperture(rrm, doc);
                    newRhobj.Attributes = rhObj.Attributes.Duplicate();
                    newRhobj.CommitChanges();
                    addedObj.Add(newRhobj);

                }
                else if (oldObj is Door door)
                {
                    // Doors repeat the aperture pattern: the old object and its children are
                    // queued for removal and one rebuilt object is added.
                    var rhObj = modelEntity.OrphanedDoors.Select(c => c.Object()).OfType<DoorObject>().FirstOrDefault(c => c.Data.Identifier == door.Identifier);
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                    var rrm = new Door("null", new Face3D(new List<List<double>>()), new Outdoors(), new DoorPropertiesAbridged());
                    if (syncData && syncGeo)
                    {
                        rrm = (Door)newObj;
                    }
                    else if (!syncData && syncGeo)
                    {
                        rrm = door.DuplicateDoor();
                        rrm.Geometry = ((Door)newObj).Geometry;
                    }
                    else if (!syncGeo && syncData)
                    {
                        rrm = (Door)newObj;
                        rrm.Geometry = door.DuplicateDoor().Geometry;
                    }
                    var newRhobj = Convert.ToRHOrphanedDoor(rrm, doc);
                    newRhobj.Attributes = rhObj.Attributes.Duplicate();
                    newRhobj.CommitChanges();
                    addedObj.Add(newRhobj);
                }
                else if (oldObj is Face face)
                {
                    // The face branch copies attributes onto the new face's apertures, doors and
                    // shades from the first old one of each kind, but not onto the face object
                    // itself.
                    var rhObj = modelEntity.OrphanedFaceObjects.FirstOrDefault(c => c.Data.Identifier == face.Identifier);
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);

                    var rrm = new Face("null", new Face3D(new List<List<double>>()), FaceType.Wall, new Outdoors(), new FacePropertiesAbridged());
                    if (syncData && syncGeo)
                    {
                        rrm = (Face)newObj;
                    }
                    else if (!syncData && syncGeo)
                    {
                        rrm = face.DuplicateFace();
                        rrm.Geometry = ((Face)newObj).Geometry;
                    }
                    else if (!syncGeo && syncData)
                    {
                        rrm = (Face)newObj;
                        rrm.Geometry = face.DuplicateFace().Geometry;
                    }
                    var newRhobj = Convert.ToRHOrphanedFace(rrm, doc);
                    var aptObj = rhObj.Apertures.Select(c => c.Object()).FirstOrDefault();
                    if(aptObj != null)
                    {
                        var aptRhObj = newRhobj.Apertures.Select(c => c.Object());
                        var aptAttr = aptObj.Attributes;
                        foreach (var a in aptRhObj)
                        {
                            a.Attributes = aptAttr.Duplicate();
                            a.CommitChanges();
                        }
                    }

                    var doorObj = rhObj.Doors.Select(c => c.Object()).FirstOrDefault();
                    if(doorObj != null)
                    {
                        var doorRhObj = newRhobj.Doors.Select(c => c.Object());
                        var doorAttr = doorObj.Attributes;
                        foreach (var d in doorRhObj)
                        {
                            d.Attributes = doorAttr.Duplicate();
                            d.CommitChanges();
                        }
                    }

                    var shObj = rhObj.IndoorShades.Concat(rhObj.OutdoorShades).Select(c => c.Object()).FirstOrDefault();
                    if (shObj != null)
                    {
                        var shadeRhObj = newRhobj.IndoorShades.Concat(newRhobj.OutdoorShades).Select(c => c.Object());
                        var aptData = shObj.Attributes;
                        foreach (var a in shadeRhObj)
                        {
                            a.Attributes = aptData.Duplicate();
                            a.CommitChanges();
                        }
                    }


                    addedObj.Add(newRhobj);
                }
                else if (oldObj is Shade shd)
                {
                    // Unlike RemoveObj, this branch also queues the old shade's children for
                    // deletion.
                    var rhObj = modelEntity.OrphanedShadeObjects.FirstOrDefault(c => c.Data.Identifier == shd.Identifier);
                    removedObj.Add(rhObj);
                    var childs = rhObj.ChildObjects.Select(c => c.Object()).ToList();
                    removedObj.AddRange(childs);
                    var rrm = new Shade("null", new Face3D(new List<List<double>>()), new ShadePropertiesAbridged());
                    if (syncData && syncGeo)
                    {
                        rrm = (Shade)newObj;
                    }
                    else if (!syncData && syncGeo)
                    {
                        rrm = shd.DuplicateShade();
                        rrm.Geometry = ((Shade)newObj).Geometry;
                    }
                    else if (!syncGeo && syncData)
                    {
                        rrm = (Shade)newObj;
                        rrm.Geometry = shd.DuplicateShade().Geometry;
                    }
                    var newRhobj = Convert.ToRHOrphanedShade(rrm, doc);
                    // The rebuilt shade takes over the old shade's attributes before being
                    // committed.
                    newRhobj.Attributes = rhObj.Attributes.Duplicate();
                    newRhobj.CommitChanges();
                    addedObj.Add(newRhobj);
                }
            }
            catch (InValidHBObj ex)
            {
                errors.Add(ex);
            }
        }

        /// <summary>
        /// Sets Accept on every row, then clears the collection and adds the same items back so the
        /// bound grid is notified of the change.
        /// </summary>
        private void SelectUnselectAll(bool select)
        {
            var temp = new List<Diff>();
            foreach (var d in _gridViewDataCollection)
            {
                d.Accept = select;
                temp.Add(d);
            }
            GridViewDataCollection.Clear();
            GridViewDataCollection.AddRange(temp);
        }
        /// <summary>
        /// Matches objects by Identifier. For example, current ids A and B against incoming ids B
        /// and C give Removed A, Added C, and a comparison of the two B objects. Null lists are
        /// treated as empty, so a family missing from one model shows every object of the other as
        /// added or removed.
        /// </summary>
        private List<Diff> GetDiffs<T>(List<T> currentObjs, List<T> incomingObjs) where T : HoneybeeSchema.IDdBaseModel
        {
            var d = new List<Diff>();
            currentObjs = currentObjs ?? new List<T>();
            incomingObjs = incomingObjs ?? new List<T>();
            var currentObjIds = currentObjs?.Select(c => c.Identifier);
            var incomingObjIds = incomingObjs?.Select(c => c.Identifier);
            // Except and Intersect are set operations, so duplicate identifiers are reduced to one
            // id before objects are looked up.
            var removed = currentObjIds?.Except(incomingObjIds);
            var removedObjs = currentObjs?.Where(c => removed?.Contains(c.Identifier) == true)?
                .Select(c => new Diff((IDdBaseModel)c, null, DiffEnum.Removed));

            d.AddRange(removedObjs);

            var added = incomingObjIds?.Except(currentObjIds);
            var addedObjs = incomingObjs?.Where(c => added?.Contains(c.Identifier) == true)?
                .Select(c => new Diff(null, (IDdBaseModel)c, DiffEnum.Added)); ;

            d.AddRange(addedObjs);

            // Each shared id is resolved with First, so with duplicates only the first object on
            // each side is compared.
            var updateds = currentObjIds?.Intersect(incomingObjIds);
            foreach (var id in updateds)
            {
                var currentObj = currentObjs.First(c => c.Identifier == id);
                var incomingObj = incomingObjs.First(c => c.Identifier == id);

                // if the objects are differents we set them as updated
                // it could be only metadata or a full geometry update
                if ((HoneybeeObject)(object)currentObj != (HoneybeeObject)(object)incomingObj)
                    d.Add(new Diff((IDdBaseModel)currentObj, (IDdBaseModel)incomingObj, DiffEnum.Updated));
            }

            return d;
        }

        /// <summary>
        /// Reorders the rows by the string that sortFunc returns for each one, ascending unless
        /// descend is true.
        /// </summary>
        public void SortList(Func<Diff, string> sortFunc, bool descend = false)
        {
            // use a custom comparer to customize numeric sorting
            var comparer = new Core.StringComparer();

            var sortedList = descend ?
                GridViewDataCollection.OrderByDescending(sortFunc, comparer)
                : GridViewDataCollection.OrderBy(sortFunc, comparer);

            // The sorted query is lazy over the collection it reads, so it has to be copied into a
            // list before Clear; clearing first would leave nothing to add back.
            var sorted = sortedList.Select(c => c).ToList();

            GridViewDataCollection.Clear();
            GridViewDataCollection.AddRange(sorted);
        }
    }
}
