/*
 * Turns room faces that touch user-picked guide surfaces into air boundaries. RunCommand asks for
 * rooms, then for guides, and passes both to CheckRooms. CheckRooms merges the guides into one
 * mesh and tests a single point on each room face against it. Only faces whose boundary condition
 * is Surface and which have no apertures or doors are changed, and the changes are made on
 * duplicated rooms that are then handed to the current model's Update. Warnings are printed first
 * and a count of changed faces last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core;
using Core.Data;
using Core.Objects;

using HoneybeeSchema;


using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SetAirBoundariesByGuides : Command
    {
        static PO_SetAirBoundariesByGuides _instance;
        public PO_SetAirBoundariesByGuides()
        {
            _instance = this;
        }

        public static PO_SetAirBoundariesByGuides Instance => _instance;

        public override string EnglishName => "PO_SetAirBoundariesByGuides";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Cancel;
            }

            try
            {

                List<RoomObject> rooms;
                List<Brep> guides;

                // Only interactive runs are supported. A scripted run prints a notice and cancels
                // before any prompt is shown.
                if (mode != RunMode.Interactive)
                {
                    // find the name of the method
                    string noImplementation = string.Format($"Scriptable version of {EnglishName} command not implemented.");
                    RhinoApp.WriteLine(noImplementation);
                    return Result.Cancel;
                }


                // select rooms
                rooms = new List<RoomObject>();
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select rooms to set air boundaries");
                    go.GeometryFilter = ObjectType.Brep;
                    // GetMultiple(1, 0) needs at least one object and sets no upper limit.
                    // Preselection is not disabled here, so objects that are already selected can
                    // be used.
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success) { return go.CommandResult(); }
                    if (go.ObjectCount == 0) { return Result.Nothing; }
                    // The filter admits any Brep. Picked breps that are not RoomObjects are
                    // dropped silently, and if none remain the command cancels with a message.
                    rooms = go.Objects().Select(c => c.Object()).OfType<RoomObject>().ToList();
                    if (!rooms.Any()) { RhinoApp.WriteLine("No room was selected!"); return Result.Cancel; }
                }

                // select guide surfaces
                guides = new List<Brep>();
                using (GetObject go = new GetObject())
                {
                    // Clearing on entry and disabling preselection stop the room picks from being
                    // taken as guides.
                    go.EnableClearObjectsOnEntry(true);
                    go.DisablePreSelect();
                    go.SetCommandPrompt("Select guide surfaces");
                    go.GeometryFilter = ObjectType.Brep | ObjectType.Extrusion;
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success) { return go.CommandResult(); }
                    if (go.ObjectCount == 0) { return Result.Nothing; }
                    // Picks whose geometry cannot be converted to a Brep give null and are
                    // removed. Extrusions are accepted by the filter and converted here.
                    guides = go.Objects().Select(c => Brep.TryConvertBrep(c.Object().Geometry)).Where(c => c != null).ToList();
                    if (!guides.Any()) { RhinoApp.WriteLine("No guide surface was selected!"); return Result.Cancel; }
                }

                CheckRooms(doc, rooms, guides);

                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Cancel;
            }
        }

        private void CheckRooms(RhinoDoc doc, 
            List<RoomObject> rooms, 
            List<Brep> guides)
        {
            // Twice the model tolerance; for example, 0.01 becomes 0.02. The same value is used
            // for the bounding-box test and for the closest-point distance limit.
            double tol = doc.ModelAbsoluteTolerance * 2;
            var roomsToChange = new List<RoomObject>();

            List<string> messages = new List<string>();

            Mesh guideMesh = new Mesh();
            // All guides are meshed with fast render settings and merged, so each face needs only
            // one closest-point query against a single mesh.
            guideMesh.Append(guides.SelectMany(c => Mesh.CreateFromBrep(c, MeshingParameters.FastRenderMesh)));
            BoundingBox gmBBox = guideMesh.GetBoundingBox(true);

            int count = 0;
            foreach (var ro in rooms)
            {
                // A cheap bounding-box check against the guide mesh's box skips rooms that are too
                // far away before any face is tested.
                if (!ro.Geometry.GetBoundingBox(false).isIntersected(gmBBox, tol)) { continue; }
                
                // Edits are made on a duplicate, so the document room is changed only through
                // Update at the end.
                var roCopy = ro.DuplicateRoomObject();
                var roHB = roCopy.Data.HBObjectCopy;

                bool setRoom = false;

                // test each face to see if they are attached to any of the guide mesh
                foreach (var f in roCopy.BrepGeometry.Faces)
                {
                    Point3d faceTestPt = f.GetOnePointOnFace();

                    // get closest point
                    int ri = guideMesh.ClosestPoint(faceTestPt, out var ePt, tol);

                    // ClosestPoint returns -1 when no mesh point lies within tol of the test
                    // point. Only that one point per face is tested, so a face counts as attached
                    // only if this point lies within tol of the guides.
                    if (ri == -1) { continue; }

                    // Faces whose boundary condition is not a HoneybeeSchema.Surface are skipped
                    // on the next line. Faces with apertures or doors get a warning and are left
                    // unchanged.
                    var fd = EntityHelper.TryGetFaceDataCopy(f);
                    var fHB = fd.HBObjectCopy;
                    
                    // if its boundary is not a surface boundary, skip it
                    if (!(fHB.BoundaryCondition.Obj is HoneybeeSchema.Surface)) { continue; }

                    // if there is any apertures they need to be deleted
                    if (fd.ApertureObjRefsWithoutHistory.Any())
                    {
                        messages.Add($"Face {fd.DisplayName}[{fd.Identifier}] from the room {roHB.DisplayName}[{roHB.Identifier}] has apertures, it cannot be set to air boundary");
                        continue;
                    }

                    // if there is any doors they need to be deleted
                    if (fd.DoorObjRefsWithoutHistory.Any())
                    {
                        messages.Add($"Face {fd.DisplayName}[{fd.Identifier}] from the room {roHB.DisplayName}[{roHB.Identifier}] has doors, it cannot be set to air boundary");
                        continue;
                    }

                    // since it has a intersections, the boundary condition needs to be set to air boundary
                    setRoom = true;

                    // The new face type is written into the face's data copy, and SetData then
                    // stores it back on the duplicated brep face.
                    fHB.FaceType = FaceType.AirBoundary;
                    fd.UpdateHBObjectProperty(fHB);
                    FaceData.SetData(f, fd);
                    // Counts each changed face across all rooms, not the rooms themselves.
                    count += 1;

                }

                // Rooms with no changed face are not sent to Update.
                if (!setRoom) { continue; }

                // The copy takes the original room's Id before it is queued for Update.
                roCopy.Id = ro.Id;

                roomsToChange.Add(roCopy);
            }

            // Update is called even when the list is empty. In that case the summary reports 0
            // faces.
            ModelEntity.CurrentModel.Update(doc, roomsToChange);
            string message2 = $"{count} faces are changed to air boundary";

            // print warnings
            foreach (var m in messages) { RhinoApp.WriteLine(m); }

            // print message
            RhinoApp.WriteLine(message2);
        }
    }
}
