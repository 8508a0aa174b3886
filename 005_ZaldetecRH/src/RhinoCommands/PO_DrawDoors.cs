/*
 * Lets the user pick surface faces, draws planar outlines on them, turns the outlines into planar
 * breps added to the document, and then attaches those breps as doors to the selected rooms and
 * orphaned faces. The selection is split into three LINQ queries: room objects, orphaned-face
 * objects and the face geometry. The face geometry feeds the drawing step, and the two object
 * queries decide which attach calls run. Any exception is printed to the command line and reported
 * as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Objects;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_DrawDoors : Command
    {
        public PO_DrawDoors()
        {
            // Stores the instance Rhino creates when it registers the command, so other code can
            // reach it through Instance.
            Instance = this;
        }

        public static PO_DrawDoors Instance { get; private set; }

        public override string EnglishName => nameof(PO_DrawDoors);

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            List<PolylineCurve> polylines;

            if (!Utility.CheckIfLicensed(out var licenseMessage))
            {
                RhinoApp.WriteLine(licenseMessage);
                return Result.Failure;
            }

            var tol = doc.ModelAbsoluteTolerance;

            try
            {
                IEnumerable<RoomObject> rooms = new List<RoomObject>();
                IEnumerable<OrphanedFaceObject> orphanedFaces = new List<OrphanedFaceObject>();
                IEnumerable<Brep> faces = new List<Brep>();

                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select room faces or orphaned faces for drawing a door on to");
                    go.GeometryFilter = ObjectType.Surface;
                    go.GroupSelect = false;
                    // Sub-object selection lets the user pick a single face of a polysurface
                    // rather than the whole object.
                    go.SubObjectSelect = true;
                    go.AcceptNothing(false);
                    go.GetMultiple(1, 0);

                    // Any outcome other than success, including an escape, is reported as a cancel
                    // rather than passed through.
                    if (go.CommandResult() is var rc && rc != Result.Success)
                        return Result.Cancel;

                    // These are deferred LINQ queries over the selection array, so the OfType
                    // filters and IsValid checks run again each time rooms or orphanedFaces are
                    // enumerated.
                    var trackedObjects = go.Objects().Select(c => c.Object());
                    rooms = trackedObjects.OfType<RoomObject>().Where(c => c.IsValid);
                    orphanedFaces = trackedObjects.OfType<OrphanedFaceObject>().Where(c => c.IsValid);
                    // Geometry that cannot be converted to a Brep yields null and is dropped, so
                    // faces may hold fewer items than were picked.
                    faces = go.Objects().Select(c => Brep.TryConvertBrep(c.Geometry())).Where(c => c != null);

                    RhinoApp.WriteLine($"{rooms.Count()} rooms and {orphanedFaces.Count()} orphaned faces are selected.");
                }

                var rs = CustomDraw.DrawPlanarPolylines(faces, out polylines);
                if (rs != Result.Success) return rs;

                var multiBreps = Brep.CreatePlanarBreps(polylines, tol);
                // A null result means no planar brep could be built from the drawn outlines, so no
                // door is added or attached.
                if (multiBreps == null) return Result.Nothing;

                var doorObjRefs = new List<ObjRef>();
                foreach (var brep in multiBreps)
                {
                    var id = doc.Objects.AddBrep(brep);
                    doorObjRefs.Add(new ObjRef(id));
                }

                // Only added objects that resolve to a BrepObject are passed on as doors.
                var addedDoors = doorObjRefs.Select(c => c.Object()).OfType<BrepObject>();

                // Both attach calls can run in one command when the selection mixes rooms and
                // orphaned faces, and each receives the same set of new door breps.
                if (rooms.Any()) PO_AddDoors.AddDoorToRoom(doc, rooms, addedDoors, false);

                if (orphanedFaces.Any()) PO_AddDoors.AddDoorToOrphanedFaces(doc, orphanedFaces, addedDoors, false);

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(ex.ToString());
                return Result.Failure;
            }
        }
    }
}
