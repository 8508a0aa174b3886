using Core;
using Core.Objects;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using Zaldetec.RH.RhinoCommands;
using Zaldetec.RH.UI;

namespace Zaldetec.Tests
{
    /// <summary>
    /// The work behind the licence check of the room, aperture and property commands, called as the commands call it.
    /// </summary>
    public class JobsRoomsTests
    {
        /// <summary>Runs a command's job past its licence check, so a script answers its drawing prompts.</summary>
        private class ScriptedJob : Command
        {
            public static Func<RhinoDoc, Result> Job;

            public override string EnglishName => "Test_Job";

            protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Job(doc);
        }

        /// <summary>Created once, which registers the command.</summary>
        private static readonly ScriptedJob _job = new ScriptedJob();

        /// <summary>Titles of the dialogs shown (and closed at once, as no one answers them here).</summary>
        private static readonly List<string> _shown = new List<string>();

        static JobsRoomsTests()
        {
            Eto.StandIn.HeadlessPlatform.EnsureInitialized();
            Eto.Style.Add<Eto.Forms.Dialog>(null, d => d.Shown += (s, e) => _shown.Add(d.Title));
        }

        /// <summary>Runs the job with the answers given on the command line.</summary>
        internal static void RunJob(string answers, Func<RhinoDoc, Result> job)
        {
            var results = new List<Result>();
            ScriptedJob.Job = job;
            PluginTests.Run("Test_Job " + answers, results);
            Assert.Equal(Result.Success, Assert.Single(results));
        }

        /// <summary>Calls a command's private helper (static when target is null) as its RunCommand does.</summary>
        internal static object Call(Type command, object target, string name, params object[] args)
        {
            var flags = BindingFlags.NonPublic | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            try
            {
                return command.GetMethod(name, flags, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static Brep Quad(Point3d a, Point3d b, Point3d c, Point3d d) => Brep.CreateFromCornerPoints(a, b, c, d, 0.001);

        /// <summary>A vertical rectangle on the plane x = at (from y = u0 to u1) or y = at (from x = u0 to u1), from z0 to z1.</summary>
        private static Brep Wall(char axis, double at, double u0, double z0, double u1, double z1)
        {
            Point3d P(double u, double z) => axis == 'x' ? new Point3d(at, u, z) : new Point3d(u, at, z);
            return Quad(P(u0, z0), P(u1, z0), P(u1, z1), P(u0, z1));
        }

        private static BrepObject AddBrep(RhinoDoc doc, Brep brep) => (BrepObject)doc.Objects.FindId(doc.Objects.AddBrep(brep));

        [Fact]
        public void RoomsFromClosedBrepsAreAddedRebuiltSplitAndRelinked()
        {
            _ = PluginTests.PlugIn;
            var doc = CoreTests.NewDoc();
            var model = ModelEntity.CurrentModel;

            // PO_AddRooms: each closed solid becomes a room under the solid's own id.
            var boxId = doc.Objects.AddBrep(CoreTests.Box(0, 0, 0, 4, 3, 3));
            PO_AddRooms.ConvertToRoom(doc, new[] { new ObjRef(boxId) }, false, 30, out var errs);
            Assert.Empty(errs);
            var room = Assert.Single(model.RoomObjects);
            Assert.Equal(boxId, room.Id);
            Assert.Equal(6, room.ToHBObject().Faces.Count);

            // PO_DrawRoom: two corners and a height give a box room.
            RunJob("Height=2.5 5,0,0 9,3,0", d =>
            {
                var rs = CustomDraw.DrawSolidOnPlane(Plane.WorldXY, out var brep);
                PO_AddRooms.ConvertToRoom(d, new List<ObjRef> { new ObjRef(d.Objects.AddBrep(brep)) }, false, 30, out _);
                return rs;
            });
            var drawn = model.RoomObjects.Single(r => r.Id != boxId);
            var box = drawn.BrepGeometry.GetBoundingBox(true);
            Assert.Equal(new Point3d(5, 0, 0), box.Min);
            Assert.Equal(new Point3d(9, 3, 2.5), box.Max);

            // PO_AddRoomsByLayer: the checked layer's solid becomes a room named after the layer.
            var layerIndex = doc.Layers.Add(new Layer { Name = "Level 1" });
            var onLayer = doc.Objects.AddBrep(CoreTests.Box(0, 5, 0, 4, 8, 3), new ObjectAttributes { LayerIndex = layerIndex });
            var vm = new AddRoomsByLayerViewModel(doc, null);
            vm.Data.Single(l => l.LayerName == "Level 1").Checked = true;
            vm.ConvertCommand.Execute(null);
            var layerRoom = model.RoomObjects.Single(r => r.Id == onLayer);
            Assert.Equal("Level 1", layerRoom.ToHBObject().DisplayName);
            Assert.Equal(3, model.RoomObjects.Count);

            // PO_FixRoomChildrenLinks: a window hosted by the room but listed by none of its faces is linked to its wall.
            var window = new ApertureObject(Wall('y', 0, 1, 1, 2, 2)) { Id = Guid.NewGuid() };
            window.Data.SetDirectHost(new ObjRef(boxId));
            doc.Objects.AddRhinoObject(window);
            var settings = new ObjectEnumeratorSettings { NormalObjects = true };
            var log = PO_FixRoomChildrenLinks.RelinkChildrenToRoom(doc, model.RoomObjects, doc.Objects.GetObjectsByType<DoorObject>(settings), doc.Objects.GetObjectsByType<ApertureObject>(settings));
            Assert.StartsWith("1 aperture(s) are relinked to room", Assert.Single(log));
            var relinked = model.RoomObjects.Single(r => r.Id == boxId);
            Assert.Equal(window.Id, Assert.Single(relinked.Apertures).ObjectId);
            var wall = relinked.ToHBObject().Faces.Single(f => f.Apertures?.Count > 0);
            Assert.All(wall.Geometry.Boundary, p => Assert.Equal(0, p[1], 6));

            // PO_RebuildRooms: the room is rebuilt from its faces' edges, keeping their identifiers and its window.
            var faceIds = relinked.ToHBObject().Faces.Select(f => f.Identifier).ToList();
            Call(typeof(PO_RebuildRooms), null, "RebuildRooms", doc, new List<RoomObject> { relinked }, true, true, true);
            var rebuilt = model.RoomObjects.Single(r => r.Id == boxId);
            Assert.NotSame(relinked, rebuilt);
            var faces = rebuilt.ToHBObject().Faces;
            Assert.Equal(faceIds, faces.Select(f => f.Identifier));
            Assert.Single(faces, f => f.BoundaryCondition.Obj is HoneybeeSchema.Ground);
            Assert.Equal(window.Id, Assert.Single(rebuilt.Apertures).ObjectId);

            // PO_SplitRoom: the cutter is valid, but the split is a kernel operation the stand-in does not do.
            var cutter = Wall('x', 2, -1, -1, 4, 4);
            Assert.True(cutter.IsValid);
            var split = Assert.Throws<ArgumentException>(() => Call(typeof(PO_SplitRoom), null, "SplitRoom", doc, rebuilt, cutter));
            Assert.Contains("Failed to split room", split.Message);
            Assert.Equal(3, model.RoomObjects.Count);
        }

        [Fact]
        public void AperturesDoorsAndOpaqueFacesGoOntoTheirHosts()
        {
            _ = PluginTests.PlugIn;
            var doc = CoreTests.NewDoc();
            var model = ModelEntity.CurrentModel;
            var tol = doc.ModelAbsoluteTolerance;
            var boxId = doc.Objects.AddBrep(CoreTests.Box(0, 0, 0, 4, 3, 3));
            PO_AddRooms.ConvertToRoom(doc, new[] { new ObjRef(boxId) }, false, 30, out _);
            RoomObject Room() => model.RoomObjects.Single();
            int Count(Func<HoneybeeSchema.Face, int> children, double y) => Room().ToHBObject().Faces.Where(f => f.Geometry.Boundary.All(p => Math.Abs(p[1] - y) < 1e-6)).Sum(children);

            // PO_AddApertures and PO_AddDoors on a room: a window on the south wall, a door on the east wall.
            var window = AddBrep(doc, Wall('y', 0, 1, 1, 2, 2));
            PO_AddApertures.AddAperturesToRoom(doc, new[] { Room() }, new[] { window }, false);
            Assert.IsType<ApertureObject>(doc.Objects.FindId(window.Id));
            Assert.Equal(1, Count(f => f.Apertures?.Count ?? 0, 0));
            PO_AddDoors.AddDoorToRoom(doc, new[] { Room() }, new[] { AddBrep(doc, Wall('x', 4, 1, 0, 2, 2)) }, false);
            Assert.Equal(1, Room().ToHBObject().Faces.Sum(f => f.Doors?.Count ?? 0));

            // PO_DrawApertures and PO_DrawDoors: rectangles drawn on the north and west walls.
            Func<RhinoDoc, Result> Draw(Point3d p, Action<RhinoDoc, IEnumerable<BrepObject>> add) => d =>
            {
                var face = Room().BrepGeometry.Faces.Select(f => f.DuplicateFace(false)).Single(f => f.ClosestPoint(p).DistanceTo(p) < tol);
                var rs = CustomDraw.DrawPlanarPolylines(new[] { face }, out var curves);
                add(d, Brep.CreatePlanarBreps(curves, tol).Select(b => AddBrep(d, b)).ToList());
                return rs;
            };
            RunJob("1,3,1 3,3,2", Draw(new Point3d(2, 3, 1.5), (d, b) => PO_AddApertures.AddAperturesToRoom(d, new[] { Room() }, b, false)));
            Assert.Equal(1, Count(f => f.Apertures?.Count ?? 0, 3));
            RunJob("0,1,0 0,2,2", Draw(new Point3d(0, 1.5, 1.5), (d, b) => PO_AddDoors.AddDoorToRoom(d, new[] { Room() }, b, false)));
            Assert.Equal(2, Room().ToHBObject().Faces.Sum(f => f.Doors?.Count ?? 0));
            Assert.Equal(2, Room().Apertures.Count);

            // A face's doors given a new host, as exploding a room does: the document's doors carry it.
            var newHost = new ObjRef(Guid.NewGuid());
            var hosted = Room().BrepGeometry.Faces.Select(f => f.TryGetFaceDataCopy()).First(d => d.DoorObjRefsWithoutHistory.Any()).UpdateDoorHost(newHost);
            Assert.All(hosted, d => Assert.Equal(newHost.ObjectId, ((DoorObject)doc.Objects.FindId(d.Id)).Data.DirectHostRef.ObjectId));

            // PO_AddAperturesByWWR: the two walls left without windows go to the host's Python engine, which cannot run here.
            var wwr = PO_AddAperturesByWWR.Instance;
            Assert.Throws<NotSupportedException>(() => Call(typeof(PO_AddAperturesByWWR), wwr, "AddApertures", doc, new List<ObjRef> { new ObjRef(Room().Id) }));
            var python = (Rhino.Runtime.PythonScript)typeof(PO_AddAperturesByWWR).GetField("m_python", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(2, ((IEnumerable<Brep>)python.GetVariable("_geos")).Count());

            // PO_AddSkylightsByRatio: the room goes to the Python engine as JSON; its error is shown and nothing changes.
            var before = Room().ToHBObject().ToJson();
            var told = CoreTests.Told(() => Assert.Equal(Result.Failure, Call(typeof(PO_AddSkylightsByRatio), PO_AddSkylightsByRatio.Instance, "AddSkylightFromScript", doc, Result.Failure, new List<RoomObject> { Room() })));
            Assert.Contains("Python engine is not available", told);
            Assert.Equal(before, Room().ToHBObject().ToJson());

            // PO_AddOpaqueFaces: a planar surface becomes an orphaned face, which then takes a window and a door.
            var surface = doc.Objects.AddBrep(Wall('x', 10, 0, 0, 3, 3));
            Call(typeof(PO_AddOpaqueFaces), null, "ConvertToOrphanedFaces", doc, new List<ObjRef> { new ObjRef(surface) }, false);
            var face = Assert.Single(model.OrphanedFaceObjects);
            Assert.Equal(HoneybeeSchema.FaceType.Wall, face.HBObjectCopy.FaceType);
            PO_AddApertures.AddAperturesToOrphanedFaces(doc, new[] { face }, new[] { AddBrep(doc, Wall('x', 10, 1, 1, 2, 2)) }, false);
            PO_AddDoors.AddDoorToOrphanedFaces(doc, model.OrphanedFaceObjects, new[] { AddBrep(doc, Wall('x', 10, 2.2, 0, 2.8, 2)) }, false);
            face = Assert.Single(model.OrphanedFaceObjects);
            Assert.Equal(1, face.ApertureCount);
            Assert.Equal(1, face.DoorCount);

            // PO_AddApertures with no host: the surface becomes an orphaned window.
            var lone = AddBrep(doc, Wall('y', 20, 0, 0, 1, 1));
            Call(typeof(PO_AddApertures), null, "AddOrphanedApertures", doc, new List<BrepObject> { lone }, false);
            Assert.Equal(lone.Id, Assert.Single(model.OrphanedApertureObjects).Id);

            // PO_DrawPlanarSurface: no host, one rectangle drawn on the world XY plane becomes a plain surface.
            var count = doc.Objects.Count();
            RunJob("_Enter 30,0,0 32,1,0", d =>
            {
                var rs = CustomDraw.DrawPlanarSurfaces(out var breps);
                breps.ForEach(b => d.Objects.AddBrep(b));
                return rs;
            });
            var drawn = (BrepObject)doc.Objects.Skip(count).Single();
            Assert.Equal(2, drawn.BrepGeometry.GetArea(), 6);
            Assert.False(EntityHelper.IsHBObj(drawn));
        }

        [Fact]
        public void OpeningsOnASharedWallKeepTheNeighboursOwnOpenings()
        {
            _ = PluginTests.PlugIn;
            var doc = CoreTests.NewDoc();
            var model = ModelEntity.CurrentModel;
            var (a, b) = (CoreTests.AddRoom(doc, 0, 4), CoreTests.AddRoom(doc, 4, 8));
            CoreTests.SolveAdjacency(doc, a, b);
            int Count(RoomObject room, Func<HoneybeeSchema.Face, int> children) => ((RoomObject)doc.Objects.FindId(room.Id)).ToHBObject().Faces.Sum(children);

            // PO_AddApertures and PO_AddDoors on both rooms: one on the shared wall, one on B's east wall.
            PO_AddApertures.AddAperturesToRoom(doc, model.RoomObjects, new[] { AddBrep(doc, Wall('x', 4, 1, 1, 2, 2)), AddBrep(doc, Wall('x', 8, 1, 1, 2, 2)) }, false);
            Assert.Equal(1, Count(a, f => f.Apertures?.Count ?? 0));
            Assert.Equal(2, Count(b, f => f.Apertures?.Count ?? 0));
            PO_AddDoors.AddDoorToRoom(doc, model.RoomObjects, new[] { AddBrep(doc, Wall('x', 4, 2.2, 0, 2.8, 2)), AddBrep(doc, Wall('x', 8, 2.2, 0, 2.8, 2)) }, false);
            Assert.Equal(1, Count(a, f => f.Doors?.Count ?? 0));
            Assert.Equal(2, Count(b, f => f.Doors?.Count ?? 0));
        }

        [Fact]
        public void IdentifiersAreResetPropertiesRemovedAndClosedEditDialogsChangeNothing()
        {
            _ = PluginTests.PlugIn;
            var doc = CoreTests.NewDoc();
            var model = ModelEntity.CurrentModel;
            var tol = doc.ModelAbsoluteTolerance;
            var boxId = doc.Objects.AddBrep(CoreTests.Box(0, 0, 0, 4, 3, 3));
            PO_AddRooms.ConvertToRoom(doc, new[] { new ObjRef(boxId) }, false, 30, out _);
            PO_AddApertures.AddAperturesToRoom(doc, model.RoomObjects, new[] { AddBrep(doc, Wall('y', 0, 1, 1, 2, 2)) }, false);
            PO_AddDoors.AddDoorToRoom(doc, model.RoomObjects, new[] { AddBrep(doc, Wall('x', 4, 1, 0, 2, 2)) }, false);
            var others = new RhinoObject[]
            {
                new OrphanedFaceObject(Wall('x', 10, 0, 0, 3, 3)),
                new ShadeObject(Wall('y', -2, 0, 2, 4, 2.5)),
                new SensorGridObject(Quad(new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0), new Point3d(0, 3, 0)), 1, 0.8, tol),
                new ViewObject(new Point(new Point3d(2, -5, 1.5)), Vector3d.YAxis),
            };
            foreach (var o in others)
                o.Id = Guid.NewGuid();
            model.Add(doc, others);
            List<ObjRef> All() => model.RoomObjects.Cast<RhinoObject>().Concat(model.RoomObjects.Single().ApertureObjects).Concat(model.RoomObjects.Single().DoorObjects)
                .Concat(model.OrphanedFaceObjects).Concat(model.OrphanedShadeObjects).Concat(model.SensorGridObjects).Concat(model.ViewObjects).Select(o => new ObjRef(o.Id)).ToList();
            List<string> Ids()
            {
                var m = model.GetHBModel();
                var faces = m.Rooms.SelectMany(r => r.Faces).Concat(m.OrphanedFaces).ToList();
                return m.Rooms.Select(r => r.Identifier).Concat(faces.Select(f => f.Identifier))
                    .Concat(faces.SelectMany(f => f.Apertures ?? new List<HoneybeeSchema.Aperture>()).Select(a => a.Identifier))
                    .Concat(faces.SelectMany(f => f.Doors ?? new List<HoneybeeSchema.Door>()).Select(d => d.Identifier))
                    .Concat(m.OrphanedShades.Select(x => x.Identifier))
                    .Concat(m.Properties.Radiance.SensorGrids.Select(x => x.Identifier)).Concat(m.Properties.Radiance.Views.Select(x => x.Identifier)).ToList();
            }

            // PO_ResetIdentifier: each option gives every object, and the room's faces, a new identifier of its own form.
            var room = model.RoomObjects.Single().ToHBObject();
            foreach (Core.Data.NewIdOption option in Enum.GetValues(typeof(Core.Data.NewIdOption)))
            {
                var before = Ids();
                Assert.Equal(13, before.Count);
                Call(typeof(PO_ResetIdentifier), null, "ResetID", doc, All(), option, true, true, true);
                Assert.Empty(before.Intersect(Ids()));
                var after = model.RoomObjects.Single().ToHBObject();
                var name = room.DisplayName.Replace(' ', '_');
                switch (option)
                {
                    case Core.Data.NewIdOption.ByDisplayName:
                        Assert.Equal(name, after.Identifier);
                        break;
                    case Core.Data.NewIdOption.ByDisplayNameAndID:
                        Assert.Matches($"^{name}_[0-9a-f]{{8}}$", after.Identifier);
                        break;
                    case Core.Data.NewIdOption.AnotherNewId:
                        Assert.Matches($"^{room.Identifier.Substring(0, room.Identifier.LastIndexOf('_'))}_[0-9a-f]{{8}}$", after.Identifier);
                        break;
                    default:
                        Assert.Matches("^Room_[0-9a-f-]{36}$", after.Identifier);
                        break;
                }
                Assert.Equal(option == Core.Data.NewIdOption.ForceNew, after.DisplayName != room.DisplayName);
                Assert.Single(after.Faces, f => f.BoundaryCondition.Obj is HoneybeeSchema.Ground);
                room = after;
            }

            // The Edit*Properties commands (and PO_EditProperties, which routes to them) show their dialog; closed, it changes nothing.
            var json = model.GetHBModel().ToJson();
            _shown.Clear();
            PO_EditRoomProperties.SetProperties(doc, model.RoomObjects.ToList());
            PO_EditFaceProperties.SetProperties(doc, model.OrphanedFaceObjects.ToList());
            PO_EditApertureProperties.SetProperties(doc, model.RoomObjects.Single().ApertureObjects);
            PO_EditDoorProperties.SetProperties(doc, model.RoomObjects.Single().DoorObjects);
            PO_EditShadeProperties.SetProperties(doc, model.OrphanedShadeObjects.ToList());
            PO_EditSensorGridProperties.SetProperties(doc, model.SensorGridObjects.ToList());
            PO_EditViewProperties.SetProperties(doc, model.ViewObjects.ToList());
            Assert.Equal(json, model.GetHBModel().ToJson());
            Assert.Equal(new[] { "Room", "Face", "Aperture", "Door", "Shade", "Sensor", "View" }, _shown.Select(t => t.Split(' ')[0]));

            // PO_RemoveProperties: the view and the window become plain geometry; the room no longer lists the window.
            var view = model.ViewObjects.Single();
            var window = model.RoomObjects.Single().ApertureObjects.Single();
            doc.Objects.Delete(window, true);
            var plainWindow = doc.Objects.AddBrep(window.BrepGeometry.DeleteHBEntity(true), window.Attributes.Duplicate());
            var plainView = doc.Objects.AddPoint(view.PointGeometry.DeleteHBEntity().Location, view.Attributes.Duplicate());
            var hosts = new List<RhinoObject> { model.RoomObjects.Single() };
            Action update = () => model.Update(hosts);
            update();
            model.Delete(doc, new List<RhinoObject> { view }, update, update);
            Assert.Empty(model.ViewObjects);
            Assert.Empty(model.RoomObjects.Single().Apertures);
            Assert.DoesNotContain(model.GetHBModel().Rooms.Single().Faces, f => f.Apertures?.Count > 0);
            Assert.False(EntityHelper.IsHBObj(doc.Objects.FindId(plainWindow)));
            Assert.False(EntityHelper.IsHBObj(doc.Objects.FindId(plainView)));
        }
    }
}
