/*
 * Resets the boundary conditions of chosen room faces in the Rhino document. RunCommand checks the
 * license and lets the user pick Breps, either whole rooms or single faces. It keeps only room
 * objects and passes them to SetRoomProperties. That method works on a duplicate of each room and
 * sets each targeted face to Outdoors, or to Ground when the face lies at or below ground level.
 * It then puts the duplicate in place of the document object and keeps the object's attributes,
 * all inside one undo record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using HB = HoneybeeSchema;
using P = Core;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_ResetBoundaryCondition : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command.
        /// </summary>
        private static PO_ResetBoundaryCondition _instance = null;
        public PO_ResetBoundaryCondition()
            : base()
        {
            _instance = this;
        }
        ///<summary>The only instance of the PO_ResetBoundaryCondition command.</summary>
        public static PO_ResetBoundaryCondition Instance => _instance;
        public override string EnglishName => "PO_ResetBoundaryCondition";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!P.Utility.CheckIfLicensed(out string message))
            {
                RhinoApp.WriteLine(message);
                return Result.Failure;
            }

            try
            {

                // select objects
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select Rooms or room faces to reset their boundary conditions");
                    go.GeometryFilter = ObjectType.Brep;
                    // Sub-object selection lets a single face be picked; its ObjRef then carries
                    // that face's component index, which SetRoomProperties reads.
                    go.SubObjectSelect = true;
                    // At least one object is required, and a maximum of 0 means there is no upper
                    // limit.
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.ObjectCount == 0)
                        return Result.Nothing;

                    // The mode is checked only after selection, so a scripted run still prompts
                    // before it fails.
                    if (mode != RunMode.Interactive)
                    {
                        string text = string.Format($"Scriptable version of {EnglishName} command not implemented.");
                        RhinoApp.WriteLine(text);
                        return Result.Failure;
                    }

                    // Insert selected object into the list
                    List<ObjRef> roomObjs = go.Objects().Where(c => c.Object() is P.Objects.RoomObject).ToList();

                    if (!roomObjs.Any())
                    {
                        RhinoApp.WriteLine("No room was selected!");
                        return Result.Failure;
                    }

                    // update objects
                    SetRoomProperties(doc, roomObjs);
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
        private void SetRoomProperties(RhinoDoc doc, List<ObjRef> roomObjs)
        {
            double tol = doc.ModelAbsoluteTolerance;
            // Every room replacement goes into one undo record, so a single undo reverts the whole
            // command.
            uint sn = doc.BeginUndoRecord("set room boundary condition");
            
            // Several face picks on the same room share one ObjectId, so each room is duplicated
            // and replaced exactly once.
            var modelObjGroup = roomObjs.GroupBy(c => c.ObjectId);
            foreach (var rmRefg in modelObjGroup)
            {
                ObjRef rmRef = rmRefg.FirstOrDefault();
                P.Objects.RoomObject preDupRoomObj = rmRef.Object() as P.Objects.RoomObject;
                P.Objects.RoomObject roomObjOrg = preDupRoomObj.DuplicateRoomObject();

                // Only non-negative component indices name a face. If none remain because the room
                // was picked whole, every face is targeted. Example: picks of faces 2 and 5 reset
                // only those two faces.
                IEnumerable<int> selFaceIndices = rmRefg.Select(c => c.GeometryComponentIndex.Index).Where(c => c >= 0);
                if (!selFaceIndices.Any())
                    selFaceIndices = roomObjOrg.BrepGeometry.Faces.Select(c => c.ComponentIndex().Index);

                foreach (var face in roomObjOrg.BrepGeometry.Faces)
                {
                    if (!selFaceIndices.Contains(face.ComponentIndex().Index))
                        continue;

                    P.Data.FaceData faceData = P.EntityHelper.TryGetFaceDataCopy(face);

                    HB.Face hbFace = faceData.HBObjectCopy;
                    hbFace.BoundaryCondition = new HB.Outdoors();
                    // Ground means that every boundary vertex has a Z at or below the model
                    // tolerance. Example with tol 0.01: vertices at z 0 and 0.005 give Ground,
                    // while any vertex at z 3.0 keeps Outdoors.
                    bool isGround = P.Convert.ToHBFace3D(face, tol).Boundary
                        .Select(c => c[2]).All(c => c <= tol);

                    if (isGround)
                        hbFace.BoundaryCondition = new HB.Ground();

                    // update the model
                    faceData.UpdateHBObjectProperty(hbFace);
                    // The edited data is written back onto the face of the duplicate, not onto the
                    // live document object.
                    P.Data.FaceData.SetData(face, faceData);
                }

                // restore attributes
                var objAttr = preDupRoomObj.Attributes.Duplicate();

                // replace the current objet
                doc.Objects.Replace(new ObjRef(preDupRoomObj.Id), roomObjOrg);
                // The attributes were copied from the old object before Replace. Assigning them
                // here and committing keeps the layer, name and other settings on the new object.
                roomObjOrg.Attributes = objAttr;
                roomObjOrg.CommitChanges();
            }
            doc.EndUndoRecord(sn);
        }
    }
}
