/*
 * Tests Core through the calls the plug-in makes: building rooms from box breps, the model table
 * with undo, redo and merge, the round trip through the model's JSON, and the licence check.
 * NewDoc, Box, AddRoom, SolveAdjacency and Told are shared helpers, and the other test classes use
 * them too. Each test begins with NewDoc, which replaces the static current model, so tests share
 * static state. The assembly attribute runs the tests one at a time so that this shared model and
 * a redirected console are never used by two tests at once.
 */
using Core;
using Core.Entity;
using Core.Objects;
using HoneybeeSchema;
using Rhino;
using Rhino.Geometry;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zaldetec.Tests
{
    /// <summary>
    /// Core as the plug-in calls it: rooms from breps, the model table with undo, the model's JSON, the licence check.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Gives a test a document and a fresh current model; every test that reads
        /// ModelEntity.CurrentModel should call this first.
        /// </summary>
        internal static RhinoDoc NewDoc()
        {
            // The Eto platform is set up before anything else, since later steps can create Eto
            // forms or dialogs, which need a platform.
            Eto.StandIn.HeadlessPlatform.EnsureInitialized();
            var doc = RhinoDoc.Create(null);
            // Replaces the current model, so rooms added by an earlier test are no longer in
            // ModelEntity.CurrentModel.
            ModelEntityTable.Instance.New();
            return doc;
        }

        internal static Brep Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            // The two points are opposite corners, so Box(0, 0, 0, 4, 3, 3) is a 4 by 3 by 3 solid
            // with six faces.
            return Brep.CreateFromBox(new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)));
        }

        /// <summary>A room of a box from x0 to x1 (3 deep, 3 high), added to the current model.</summary>
        internal static RoomObject AddRoom(RhinoDoc doc, double x0, double x1)
        {
            // The Id is set before Add because the model table records each room under its object
            // id; AddRoom(doc, 0, 4) and AddRoom(doc, 4, 8) share the wall at x = 4.
            var room = new RoomObject(Box(x0, 0, 0, x1, 3, 3), doc.ModelAbsoluteTolerance) { Id = System.Guid.NewGuid() };
            ModelEntity.CurrentModel.Add(doc, new[] { room });
            return room;
        }

        /// <summary>Solves the adjacency of the rooms as PO_SolveAdjacency does with no interior constructions chosen.</summary>
        internal static void SolveAdjacency(RhinoDoc doc, params RoomObject[] rooms)
        {
            // One empty set is passed for all three construction arguments of the solver.
            var none = new Honeybee.UI.InteriorSet();
            var refs = rooms.Select(r => new Rhino.DocObjects.ObjRef(r.Id)).ToList();
            // Matching uses twice the model tolerance. Only outputs that are rooms are turned back
            // into room objects and written to the model.
            var outputs = new AdjacencySolver(false, none, none, none).Execute(refs, true, true, doc.ModelAbsoluteTolerance * 2);
            ModelEntity.CurrentModel.Update(doc, outputs.Where(o => o.IsRoom).Select(o => o.ToRoomObject()), null, null);
        }

        /// <summary>Runs the action and returns what it wrote on the console (command line and message boxes).</summary>
        internal static string Told(System.Action action)
        {
            var old = System.Console.Out;
            var text = new System.IO.StringWriter();
            System.Console.SetOut(text);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so an exception from the action does not leave later tests
                // writing into this writer.
                System.Console.SetOut(old);
            }
            return text.ToString();
        }

        [Fact]
        public void ClosedBoxBecomesRoomWithFacesTypedByNormal()
        {
            var doc = NewDoc();
            var room = new RoomObject(Box(0, 0, 0, 4, 3, 3), doc.ModelAbsoluteTolerance);

            var hbRoom = room.ToHBObject();
            Assert.Equal(6, hbRoom.Faces.Count);
            var types = hbRoom.Faces.Select(f => f.FaceType).ToList();
            Assert.Equal(1, types.Count(t => t == FaceType.Floor));
            Assert.Equal(1, types.Count(t => t == FaceType.RoofCeiling));
            Assert.Equal(4, types.Count(t => t == FaceType.Wall));
            var floor = hbRoom.Faces.Single(f => f.FaceType == FaceType.Floor);
            // The floor lies on the box's bottom at z = 0; coordinates are compared to six decimal
            // places.
            Assert.All(floor.Geometry.Boundary, p => Assert.Equal(0, p[2], 6));
        }

        [Fact]
        public void OpenBrepIsNotARoom()
        {
            var doc = NewDoc();
            var box = Box(0, 0, 0, 1, 1, 1);
            // Five of the box's six faces joined give an open shell with one side missing.
            var openBrep = Brep.JoinBreps(box.Faces.Take(5).Select(f => f.DuplicateFace(false)), doc.ModelAbsoluteTolerance).First();

            Assert.Throws<InValidHBObj>(() => new RoomObject(openBrep, doc.ModelAbsoluteTolerance));
        }

        [Fact]
        public void RoomIsAddedFoundAndRemovedWithUndo()
        {
            var doc = NewDoc();
            var model = ModelEntity.CurrentModel;
            var room = new RoomObject(Box(0, 0, 0, 4, 3, 3), doc.ModelAbsoluteTolerance);
            room.Id = System.Guid.NewGuid();

            model.Add(doc, new[] { room });
            Assert.Equal(room.Id, Assert.Single(model.Rooms).ObjectId);
            Assert.Single(model.GetHBModel().Rooms);

            // The plug-in finishes an undo or redo after the host's Undo/Redo command ends.
            Assert.True(doc.Undo());
            ModelEntity.AwaitingUndoAction.Invoke();
            Assert.Empty(model.Rooms);
            // After the undo, the document's object is either gone (null) or marked deleted; both
            // count as removed.
            Assert.True(doc.Objects.FindId(room.Id)?.IsDeleted ?? true);

            Assert.True(doc.Redo());
            ModelEntity.AwaitingRedoAction.Invoke();
            Assert.Single(model.Rooms);

            model.Delete(doc, model.RoomObjects.ToList());
            Assert.Empty(model.Rooms);

            // A model merged into one that has a room: undoing the merge keeps that room's identifier found.
            AddRoom(NewDoc(), 8, 12);
            // This model holds the one room from x = 8 to 12. The NewDoc that follows replaces it,
            // so the merge below adds to a separate model that holds only the room from x = 0 to
            // 4.
            var merged = ModelEntity.CurrentModel.GetHBModel();
            doc = NewDoc();
            model = ModelEntity.CurrentModel;
            var kept = AddRoom(doc, 0, 4);
            model.Merge(doc, merged, null, out _);
            Assert.Equal(2, model.Rooms.Count);
            Assert.True(doc.Undo());
            // The undo of the merge must leave the kept room's Honeybee identifier still mapped to
            // its document object id.
            Assert.Equal(kept.Id, model.HBIDGuidMap[kept.Data.Identifier]);
        }

        [Fact]
        public void ModelWrittenToJsonReadsBackEqual()
        {
            var doc = NewDoc();
            var model = ModelEntity.CurrentModel;
            var room = new RoomObject(Box(0, 0, 0, 4, 3, 3), doc.ModelAbsoluteTolerance);
            room.Id = System.Guid.NewGuid();
            model.Add(doc, new[] { room });

            var hbModel = model.GetHBModel();
            var json = hbModel.ToJson();
            var readBack = Model.FromJson(json);

            // Comparing the re-written JSON with the first JSON as strings shows that reading and
            // writing lose nothing.
            Assert.Equal(json, readBack.ToJson());
            Assert.Equal(hbModel.Rooms[0].Identifier, readBack.Rooms[0].Identifier);
            Assert.Equal(6, readBack.Rooms[0].Faces.Count);
            Assert.Equal(Units.Meters, readBack.Units);
        }

        [Fact]
        public void LicenceCheckAnswersNotLicensedWithMessage()
        {
            // No licence is present in the test run, so the check answers false and gives a
            // message that names the licence.
            var licensed = Utility.CheckIfLicensed(out var message);

            Assert.False(licensed);
            Assert.Contains("licence", message);
        }
    }
}
