/*
 * Splits a picked room into several rooms using a cutter surface, which is either a picked brep or
 * a rectangle the user draws. RunCommand collects the room and the cutter and passes them to
 * SplitRoom. SplitRoom boolean-splits the room geometry, caps any open piece, and builds a new
 * RoomObject from each solid piece, using a copy of the original room's data and attributes. On
 * each face of a new piece, apertures, doors and shades that touch the face are duplicated onto
 * the new room by MoveAptOver, MoveDoorOver and the MoveShdOver overloads, and each original is
 * deleted once it has been copied. Finally the source room is deleted, and the new rooms are
 * registered with the current model together with redo and undo actions.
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
using Rhino.Runtime;
using Core;
using Core.Data;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SplitRoom : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns whichever PO_SplitRoom object was
        /// constructed last.
        /// </summary>
        private static PO_SplitRoom _instance;
        public PO_SplitRoom()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_SplitRoom command.</summary>
        public static PO_SplitRoom Instance => _instance;

        public override string EnglishName => "PO_SplitRoom";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Filled only when the user chooses the Draw option at the cutter prompt.
            Point3d[] points;
            // The license check runs before any prompt; if it fails, the message is printed and
            // the command stops.
            if(!Utility.CheckIfLicensed(out string message2))
            {                
                RhinoApp.WriteLine(message2);
                return Result.Failure;
            }

            try
            {
                RoomObject room = null;
                IEnumerable<RoomObject> rooms = new List<RoomObject>();
                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select a room to split");
                    // The filter admits any brep, but only a RoomObject is kept below, so picking
                    // a plain brep ends with the "No room is selected!" message.
                    go.GeometryFilter = ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;
                    go.Get();
                    if (go.CommandResult() != Result.Success || go.ObjectCount <= 0)
                        return Result.Failure;

                    // Takes the first picked object that is a RoomObject, or null if there is
                    // none.
                    room = go.Objects().Select(c => c.Object()).OfType<RoomObject>().FirstOrDefault();
                }

                if (room == null)
                {
                    RhinoApp.WriteLine("No room is selected!");
                    return Result.Failure;
                }

                bool close = true;
                Brep cutter = null;
                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select a cutter");
                    go.GeometryFilter = ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;

                    int optIndex = go.AddOption("Draw");
                    // The user must pick the cutter now, so an object that is already selected,
                    // such as the room, is not taken as the cutter.
                    go.DisablePreSelect();
                    var res = go.Get();
                    // GetResult.Option means the user clicked Draw rather than picking an object.
                    if (res == GetResult.Option)
                    {
                        var opRes = RhinoGet.GetRectangle("Draw a cutter", out points);
                        if (opRes != Result.Success)
                        {
                            return opRes;
                        }

                        // GetRectangle returns four corner points, and these become a single
                        // planar surface brep that serves as the cutter.
                        cutter = Brep.CreateFromCornerPoints(points[0], points[1], points[2], points[3], doc.ModelAbsoluteTolerance);
                    }
                    else if(res==GetResult.Object && go.ObjectCount > 0)
                    {
                        cutter = go.Objects().Select(c => c.Brep()).FirstOrDefault();
                    }
                    else
                    {
                        return Result.Failure;
                    }
                }


                // A cutter that is missing or invalid ends the command without printing a message.
                if (cutter == null || !cutter.IsValid)
                    return Result.Failure;

                SplitRoom(doc, room, cutter);

                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                // This also catches the ArgumentException that SplitRoom throws when the split
                // fails.
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        private static void SplitRoom(RhinoDoc doc,RoomObject room, Brep cutter)
        {
            double tol = doc.ModelAbsoluteTolerance;
            // Splits the room's brep with the cutter at the document tolerance.
            Brep[] cutBreps = Brep.CreateBooleanSplit(room.BrepGeometry, cutter, tol);
            // Solid pieces are kept as they are, and open pieces have their planar holes capped so
            // each can become a closed room.
            var brps = cutBreps.Select(c => c.IsSolid ? c : c.CapPlanarHoles(tol)).ToList();
            // The split must give at least two pieces, and all of them must be solid; for example,
            // one piece alone throws.
            if (brps.Count() < 2 || brps.Any(c => !c.IsSolid))
                throw new ArgumentException("Failed to split room, please ensure your cutter plane that cuts through the room");
            // Data of the original room, read again after the face loop to find room-level shades
            // for each piece.
            var roomData = room.Data;
            List<RoomObject> newRooms = new List<RoomObject>();
            foreach (var brp in brps)
            {
                // Shrinks each face's underlying surface toward its trimmed region before the room
                // is built.
                brp.Faces.ShrinkFaces();
                // Each piece starts from a copy of the original room's Honeybee object, so its
                // settings are kept.
                var newRoom = new RoomObject(brp, roomData.HBObjectCopy, tol);
                newRoom.Id = Guid.NewGuid();
                // Gives the copy a fresh Honeybee identifier so the pieces do not share the
                // original's ID.
                newRoom.ResetHBObjID(NewIdOption.AnotherNewId);
                // Reference to the new room by its Guid, used as the host for every moved
                // aperture, door and shade.
                ObjRef hostId = new ObjRef(newRoom.Id);
                doc.Objects.AddRhinoObject(newRoom);
                // Attributes are copied after the object is added, and CommitChanges stores them.
                newRoom.Attributes = room.Attributes.Duplicate();
                newRoom.CommitChanges();

                // Identifier taken after the reset, so faces record the new room's ID.
                string roomId = newRoom.Data.Identifier;

                

                foreach(BrepFace fc in newRoom.BrepGeometry.Faces)
                {
                    // Tight bounding box of the face, used below to test which shades overlap it.
                    var fBox = fc.GetBoundingBox(true);
                    var data = EntityHelper.TryGetFaceDataCopy(fc);
                    // A face without valid data gets fresh FaceData built from the face.
                    if (!data.IsValid)
                    {
                        //set properties
                        data = new FaceData(fc,30,0.001);
                    }
                    data.AddRoomID(roomId);
                    
                    // Keeps only the apertures whose first face has a point on this face,
                    // according to HasOnePointOnFace.
                    List<ApertureObject> originalApts = data.ApertureObjRefsWithoutHistory.Where(c => c.Brep().Faces.First().HasOnePointOnFace(fc)).Select(c => c.Object() as ApertureObject).ToList();
                    List<DoorObject> originalDrs = data.DoorObjRefsWithoutHistory.Where(c => c.Brep().Faces.First().HasOnePointOnFace(fc)).Select(c => c.Object() as DoorObject).ToList();
                    // Clearing and then adding swaps the old references for the duplicates hosted
                    // on the new room.
                    data.ClearApertures();
                    var newApts = originalApts.Select(c => MoveAptOver(doc, hostId, c)).ToList();
                    data.AddApertures(newApts);
                    data.ClearDoors();
                    var newDrs = originalDrs.Select(c => MoveDoorOver(doc, hostId, c)).ToList();
                    data.AddDoors(newDrs);

                    // Shades are matched by bounding-box overlap within tolerance, not by exact
                    // geometry.
                    List<ShadeObject> originalIndoorShds = data.IndoorShadeObjRefsWithoutHistory.Where(c => fBox.isIntersected(c.Geometry().GetBoundingBox(false),tol)).Select(c => c.Object() as ShadeObject).ToList();
                    List<ShadeObject> originalOutdoorShds = data.OutdoorShadeObjRefsWithoutHistory.Where(c => fBox.isIntersected(c.Geometry().GetBoundingBox(false), tol)).Select(c => c.Object() as ShadeObject).ToList();
                    //delete them from the host
                    data.ClearAllShades();
                    //move over
                    var indoorShades = MoveShdOver(doc, hostId, originalIndoorShds);
                    data.AddShades(indoorShades,true);
                    var outdoorShades = MoveShdOver(doc, hostId, originalOutdoorShds);
                    data.AddShades(outdoorShades, false);

                    // Writes the updated data back onto the face.
                    FaceData.SetData(fc, data);
                }
                //shades processing
                var rmBox = brp.GetBoundingBox(false);
                // Room-level shades of the original room whose boxes overlap this piece's box are
                // moved to this piece.
                var originalIndoorShds2 = roomData.IndoorShadeObjRefsWithoutHistory
                    .Where(c => rmBox.isIntersected(c.Geometry().GetBoundingBox(false), tol))
                    .Select(c => c.Object() as ShadeObject).ToList();
                var originalOutdoorShds2 = roomData.OutdoorShadeObjRefsWithoutHistory
                                  .Where(c => rmBox.isIntersected(c.Geometry().GetBoundingBox(false), tol))
                                  .Select(c => c.Object() as ShadeObject).ToList();
                //delete them from the host
                newRoom.Data.ClearAllShades();
                //move over
                var indoorShades2 = MoveShdOver(doc, hostId, originalIndoorShds2);
                newRoom.Data.AddShades(indoorShades2, true);
                var outdoorShades2 = MoveShdOver(doc, hostId, originalOutdoorShds2);
                newRoom.Data.AddShades(outdoorShades2, false);


                newRooms.Add(newRoom);
            }

            // The source room is deleted only after every piece has been built.
            doc.Objects.Delete(room, true, true);
            // Redo deletes the source room from the model and undo adds it back. The new rooms are
            // registered with these actions.
            Action redo = () => { ModelEntity.CurrentModel.Delete(new List<RhinoObject>() { room }); };
            Action undo = () => { ModelEntity.CurrentModel.Add(new List<RhinoObject>() { room }); };
            // Registers the new rooms with the model together with the redo and undo actions.
            ModelEntity.CurrentModel.Add(doc, newRooms, redo, undo);
        }

        /// <summary>
        /// Duplicates an aperture under a new Guid, hosts it on the new room, copies its shades
        /// across, and deletes the original aperture; it returns a reference to the duplicate.
        /// </summary>
        private static ObjRef MoveAptOver(RhinoDoc doc,ObjRef newHostRoom,ApertureObject apt)
        {
            //move the aperture over to a new objref also clear indoor/outdoor shades
            var newApt = apt.DuplicateApertureObject();
            newApt.Id = Guid.NewGuid();
            newApt.SetDirectHost(newHostRoom);
            doc.Objects.AddRhinoObject(newApt);
            newApt.Data.ClearAllShades();
            //move shades over
            var indoorShades = apt.IndoorShadeObjects.ToList();
            // The overload with a direct host makes the aperture the shade's direct host and the
            // room its top host.
            var oldIndoorShds = MoveShdOver(doc, newHostRoom,newApt, indoorShades);
            newApt.Data.AddShades(oldIndoorShds, true);
            var outdoorShades = apt.OutdoorShadeObjects.ToList();
            var oldOutdoorShds = MoveShdOver(doc, newHostRoom,newApt, outdoorShades);
            newApt.Data.AddShades(oldOutdoorShds, false);

            // Attributes are applied after the object is added, and CommitChanges stores them.
            newApt.Attributes = apt.Attributes.Duplicate();
            newApt.CommitChanges();
            //purge the old object
            doc.Objects.Delete(apt, true, true);
            return new ObjRef(newApt.Id);
        }

        /// <summary>
        /// Works the same way as MoveAptOver, but for doors: it duplicates the door and its shades
        /// onto the new room and deletes the original.
        /// </summary>
        private static ObjRef MoveDoorOver(RhinoDoc doc, ObjRef newHostRoom, DoorObject door)
        {
            //move the door over to a new objref also clear indoor/outdoor shades
            var newDr = door.DuplicateDoorObject();
            newDr.Id = Guid.NewGuid();
            newDr.SetDirectHost(newHostRoom);
            doc.Objects.AddRhinoObject(newDr);
            newDr.Data.ClearAllShades();
            //move shades over
            var indoorShades = door.IndoorShadeObjects.ToList();
            var oldIndoorShds = MoveShdOver(doc, newHostRoom, newDr, indoorShades);
            newDr.Data.AddShades(oldIndoorShds, true);
            var outdoorShades = door.OutdoorShadeObjects.ToList();
            var oldOutdoorShds = MoveShdOver(doc, newHostRoom, newDr, outdoorShades);
            newDr.Data.AddShades(oldOutdoorShds, false);

            newDr.Attributes = door.Attributes.Duplicate();
            newDr.CommitChanges();
            //purge the old object
            doc.Objects.Delete(door, true, true);
            return new ObjRef(newDr.Id);
        }

        /// <summary>
        /// Moves shades that belong to an aperture or door: each duplicate points to that object as
        /// its direct host and to the room as its top host.
        /// </summary>
        private static List<ShadeObject> MoveShdOver(RhinoDoc doc, ObjRef newRoomHost,HoneybeeBrepObject directHost,List<ShadeObject> shades)
        {
            //move the shade to a new objref
            List<ShadeObject> newShades = new List<ShadeObject>();
            foreach(var shd in shades)
            {
                var newShd = shd.DuplicateShadeObject();
                newShd.Id = Guid.NewGuid();
                newShd.Data.SetDirectHost(new ObjRef(directHost.Id));
                newShd.Data.SetTopHostRef(newRoomHost);
                newShades.Add(newShd);
                doc.Objects.AddRhinoObject(newShd);
                newShd.Attributes = shd.Attributes.Duplicate();
                newShd.CommitChanges();
                //delete the old
                doc.Objects.Delete(shd, true, true);
            }
            return newShades;
        }

        /// <summary>
        /// Moves room-level or face-level shades: each duplicate's direct host is the new room, and
        /// no top host is set.
        /// </summary>
        private static List<ShadeObject> MoveShdOver(RhinoDoc doc, ObjRef newHostRoom, List<ShadeObject> shades)
        {
            //move the shade to a new objref
            List<ShadeObject> newShades = new List<ShadeObject>();
            foreach (var shd in shades)
            {
                var newShd = shd.DuplicateShadeObject();
                newShd.Id = Guid.NewGuid();
                newShd.Data.SetDirectHost(newHostRoom);
                newShades.Add(newShd);
                doc.Objects.AddRhinoObject(newShd);
                newShd.Attributes = shd.Attributes.Duplicate();
                newShd.CommitChanges();
                //delete the old
                doc.Objects.Delete(shd, true, true);
            }
            return newShades;
        }
    }
}
