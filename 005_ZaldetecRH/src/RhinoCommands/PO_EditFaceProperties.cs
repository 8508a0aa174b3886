/*
 * Lets the user pick Honeybee faces and edit their properties in one modal dialog. A face can be a
 * standalone orphaned face object or a single face of a room brep picked as a sub-object.
 * RunCommand checks the licence, splits the selection into these two kinds and sends each kind to
 * its own editor, so picking both kinds opens the dialog twice. Each editor gives
 * Dialog_FaceProperty copies of the face data and a duplicate of the current model property
 * library. If the dialog returns a result, the editor builds replacement objects that keep the
 * original ids and submits them through ModelEntity.CurrentModel.Update, with undo and redo
 * actions that swap the library.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;

using Core.Objects;
using Core;
using Honeybee.UI;
using HoneybeeSchema;
using Core.Data;
using Rhino.Geometry;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_EditFaceProperties : Command
    {
        /// <summary>
        /// Holds the object most recently created by the constructor, which Instance returns.
        /// </summary>
        static PO_EditFaceProperties _instance;
        public PO_EditFaceProperties()
        {
            _instance = this;
        }
        public static PO_EditFaceProperties Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "PO_EditFaceProperties"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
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
                    go.SetCommandPrompt("Select faces to set their properties");
                    go.GeometryFilter = ObjectType.Brep;
                    // Brep filtering with sub-object selection lets a single face of a room brep
                    // be clicked, and such a pick carries the BrepFace component index read below.
                    go.SubObjectSelect = true;
                    // Asks for at least one object with no upper limit, since a maximum of 0 means
                    // any number.
                    go.GetMultiple(1, 0);
                    if (go.CommandResult() != Result.Success)
                    {
                        return go.CommandResult();
                    }
                    if (go.ObjectCount == 0)
                    {
                        return Result.Nothing;
                    }
                    var selObjs = go.Objects().Select(c => c.Object());
                    var orphanedFaceObjs = selObjs.OfType<OrphanedFaceObject>().ToList();
                    // Room picks stay as ObjRefs because the face index is needed, and a room
                    // picked as a whole has no BrepFace component, so it is left out.
                    var roomSrfObjs = go.Objects().Where(c => c.Object() is RoomObject && c.GeometryComponentIndex.ComponentIndexType == ComponentIndexType.BrepFace);
                    if (!orphanedFaceObjs.Any() && !roomSrfObjs.Any())
                    {
                        RhinoApp.WriteLine("No Face was selected!");
                        return Result.Failure;
                    }
                    if (orphanedFaceObjs.Any())
                    {
                        SetProperties(doc, orphanedFaceObjs);
                    }
                    if (roomSrfObjs.Any())
                    {
                        SetRoomFaceProperties(doc, roomSrfObjs);
                    }
                }
                doc.Views.Redraw();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        public static void SetProperties(RhinoDoc doc, List<OrphanedFaceObject> faceObjs)
        {
            List<Face> hbFaces = faceObjs.Select(c => c.Data.HBObjectCopy).ToList();

            var modelEntity = ModelEntity.CurrentModel;
            // The dialog works on these duplicates, and only its returned result is written back.
            hbFaces = hbFaces.Select(c => c.DuplicateFace()).ToList();
            // try to get latest lib
            var lib = modelEntity.HBModelProperties;
            // Create a copy of the library so we don't mess up the library before approving the changes
            var libDup = lib.DuplicateModelProperties();

            var dlg = new Dialog_FaceProperty(libDup, hbFaces);
            var result = dlg.ShowModal(RhinoEtoApp.MainWindow); 
            // A null result means the dialog was closed without accepting, so neither the objects
            // nor the library change.
            if (result == null) return;

            // Zip pairs objects and results by position, so the dialog must return faces in the
            // same order as faceObjs, and unmatched items on the longer side are dropped.
            var pairedTuples = faceObjs.Zip(result, (rm, hb) => new { rm, hb });
            List<RhinoObject> rhinoObjs = new List<RhinoObject>();
            foreach (var pairedTuple in pairedTuples)
            {
                var new_rhinoObj = pairedTuple.rm.DuplicateOrphanedFaceObject();
                new_rhinoObj.UpdateHBObjectProperty(pairedTuple.hb);
                // The replacement takes the selected object's id, so the objects passed to Update
                // carry the same ids as the selection.
                new_rhinoObj.Id = pairedTuple.rm.Id;
                rhinoObjs.Add(new_rhinoObj);
            }
            // Redo restores the duplicated library the dialog worked on, and undo restores the
            // library read before the dialog opened.
            System.Action redoAction = () => { modelEntity.SetModelProperty(libDup); };
            System.Action undoAction = () => { modelEntity.SetModelProperty(lib); };
            ModelEntity.CurrentModel.Update(doc, rhinoObjs,redoAction, undoAction);
        }

        /// <summary>
        /// Set properties for Room Face 
        /// </summary>
        void SetRoomFaceProperties(RhinoDoc doc, IEnumerable<ObjRef> faceObjs)
        {
            // Each pick becomes its room object, the picked face index and a copy of the Honeybee
            // data stored on the room brep's face at that index.
            var rmFaceDatas = faceObjs
                .Select(c => new { RoomObj = c.Object() as RoomObject, FaceIndex = c.GeometryComponentIndex.Index })
                .Select(c => new { RoomObj = c.RoomObj, FaceIndex = c.FaceIndex, HBData = c.RoomObj.BrepGeometry.Faces[c.FaceIndex].TryGetFaceDataCopy() });
            List<Face> hbFaces = rmFaceDatas.Select(c => c.HBData.HBObjectCopy).ToList();
            var modelEntity = ModelEntity.CurrentModel;

            // try to get latest lib
            var lib = modelEntity.HBModelProperties;
            var libDup = lib.DuplicateModelProperties();
            var dlg = new Dialog_FaceProperty(libDup, hbFaces);
            var result = dlg.ShowModal(RhinoEtoApp.MainWindow);
            if (result == null) return;

            var pairedTuples = rmFaceDatas.Zip(result, (rm, hb) => new { rm.RoomObj, rm.FaceIndex, hb });

            // Grouping by room id means each room is duplicated once and all its edited faces are
            // applied to that one duplicate; for example, faces 0 and 3 of room A plus face 1 of
            // room B give two replacement objects.
            var query = pairedTuples.GroupBy(c => c.RoomObj.Id);
            List<RhinoObject> rhinoObjs = new List<RhinoObject>();
            foreach (var group in query)
            {
                var rhinoObjId = group.Key;
                // The room is found again in the document by id rather than taken from the pick.
                var room = doc.Objects.FindId(rhinoObjId) as RoomObject;

                var newRoomObj = room.DuplicateRoomObject();
                foreach (var tuple in group)
                {      
                    newRoomObj.UpdateHBObjectProperty(tuple.hb, tuple.FaceIndex);
                }
                newRoomObj.Id = rhinoObjId;
                rhinoObjs.Add(newRoomObj);
            }
            System.Action redoAction = () => { modelEntity.SetModelProperty(libDup); };
            System.Action undoAction = () => { modelEntity.SetModelProperty(lib); };
            ModelEntity.CurrentModel.Update(doc, rhinoObjs, redoAction, undoAction);

        }

        
    }
}
