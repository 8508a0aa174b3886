/*
 * Lets the user pick faces of rooms or orphaned faces and draw planar polylines on them. The drawn
 * curves become planar Breps that are added to the document and then handed to PO_AddApertures for
 * the rooms and orphaned faces that were picked. The selection fills three lists: room objects,
 * orphaned-face objects and the Brep geometry of each picked face, which serves as the drawing
 * base. A cancelled drawing returns its own result, and curves that yield no Brep end as Nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Objects;
using Zaldetec.RH.UI;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_DrawApertures : Command
    {
        public static PO_DrawApertures Instance { get; private set; }

        public PO_DrawApertures()
        {
            Instance = this;
        }

        public override string EnglishName => "PO_DrawApertures";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Declared up here so DrawPlanarPolylines can fill it through its out parameter after
            // the selection block has closed.
            List<PolylineCurve> tempCurves;
            if (!Utility.CheckIfLicensed(out var m))
            {
                RhinoApp.WriteLine(m);
                return Result.Failure;
            }

            // The model absolute tolerance is used when building planar Breps from the drawn
            // curves.
            var tol = doc.ModelAbsoluteTolerance;
            try
            {
                {
                    var rooms = new List<RoomObject>();
                    var orphanedFaces = new List<OrphanedFaceObject>();
                    var selected = new List<Brep>();

                    using (GetObject gObj = new GetObject())
                    {

                        gObj.SetCommandPrompt("Select room faces or orphaned faces for drawing an aperture on to");
                        gObj.GeometryFilter = ObjectType.Surface;
                        gObj.GroupSelect = false;
                        // With sub-object selection on and group selection off, single faces of a
                        // polysurface can be picked instead of whole objects or groups.
                        gObj.SubObjectSelect = true;
                        gObj.AcceptNothing(false);

                        gObj.GetMultiple(1, 0);
                        // Any result other than success, a cancel included, is reported as
                        // Failure.
                        if (gObj.CommandResult() != Result.Success)
                            return Result.Failure;

                        var objs = gObj.Objects().Select(c => c.Object());
                        // A picked object that is neither a RoomObject nor an OrphanedFaceObject
                        // lands in neither list, but its geometry still goes into selected.
                        rooms = objs.OfType<RoomObject>().Where(c => c.IsValid).ToList();
                        orphanedFaces = objs.OfType<OrphanedFaceObject>().Where(c => c.IsValid).ToList();
                        // For a sub-object pick, Geometry() gives the picked face; faces that
                        // cannot be converted to a Brep are dropped.
                        selected = gObj.Objects()
                            .Select(c => Brep.TryConvertBrep(c.Geometry()))
                            .Where(c => c != null).ToList();

                        RhinoApp.WriteLine(
                            $"{rooms.Count()} rooms and {orphanedFaces.Count()} orphaned faces are selected.");
                    }

                    var res = CustomDraw.DrawPlanarPolylines(selected, out tempCurves);
                    if (res != Result.Success)
                        return res;

                    // CreatePlanarBreps returns null when no Brep can be made from the curves;
                    // nested closed curves become holes rather than separate Breps.
                    var breps = Brep.CreatePlanarBreps(tempCurves, tol);
                    if (breps == null)
                        return Result.Nothing;

                    var guids = new List<ObjRef>();

                    foreach (var brep in breps)
                    {
                        // Each new Brep becomes a document object, and its id is wrapped in an
                        // ObjRef so it can be looked up again as a BrepObject.
                        var g = doc.Objects.AddBrep(brep);
                        guids.Add(new ObjRef(g));
                    }

                    var objRefs = guids.Select(c => c.Object()).OfType<BrepObject>();

                    // Both routines run when both kinds were picked, each receiving the same set
                    // of new Breps.
                    if (rooms.Any()) PO_AddApertures.AddAperturesToRoom(doc, rooms, objRefs, false);
                    if (orphanedFaces.Any()) PO_AddApertures.AddAperturesToOrphanedFaces(doc, orphanedFaces, objRefs, false);

                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                // The full exception text goes to the command line instead of a dialog.
                RhinoApp.WriteLine(ex.ToString());
                return Result.Failure;
            }
        }
    }


}
