/*
 * Drives, past their licence checks, the colour-by render modes, loading a local run's results,
 * syncing the model from a file, the exporters, the library managers and the main panel's
 * commands. Static state is shared across tests: ModelEntity.CurrentModel (replaced by
 * CoreTests.NewDoc), ObjectRenderer's render mode and filter, HBMainPanelViewModel.Instance and
 * the DialogUser hook. Each test that changes one of these restores it in a finally block. Dialogs
 * get no real user here. The static constructor makes every Dialog call DialogUser once it shows,
 * so a test sets DialogUser before the step that opens a dialog and clears it afterwards.
 */
using Core;
using Core.Objects;
using Core.Render;
using Core.Runner;
using Eto.Forms;
using Honeybee.UI;
using HoneybeeSchema;
using PollinationSDK.Wrapper;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;
using Zaldetec.RH.UI;

namespace Zaldetec.Tests
{
    /// <summary>
    /// The work behind the licence check of the display, results, model and library commands, and the main panel's jobs.
    /// </summary>
    public class JobsDisplayModelTests
    {
        /// <summary>Triangles of the room's render meshes per colour, in the current render mode.</summary>
        private static Dictionary<Color, int> Triangles(RoomObject room)
        {
            // Empty meshes are dropped first, so a colour with no faces never appears as a key.
            // Face counts are summed per diffuse colour: four walls, each drawn as two triangles,
            // give 8 under the exterior wall colour.
            return room.GetRenderItems().OfType<RenderMesh>().Where(m => m.Mesh.Faces.Count > 0)
                .GroupBy(m => m.MeshMaterial.Diffuse).ToDictionary(g => g.Key, g => g.Sum(m => m.Mesh.Faces.Count));
        }

        [Fact]
        public void ColourByFaceTypeBoundaryConditionAndNormalDrawEachFaceThroughTheFilters()
        {
            var doc = CoreTests.NewDoc();
            _ = PluginTests.PlugIn;
            var room = CoreTests.AddRoom(doc, 0, 4);
            try
            {
                // As PO_ColorByFaceType: the mode turns on when it is not the current one.
                GlobalRenderer.ClearMeshCache();
                // The second argument is true only when the mode is not the current one, so this
                // call toggles. From the default view it turns ByFaceType on; the same call made
                // again turns it off, as shown further down for ByFaceNormal.
                ObjectRenderer.RenderBy(RenderMode.ByFaceType, ObjectRenderer.RenderType != RenderMode.ByFaceType);
                var byType = Triangles(room);
                // The floor, four walls and roof give 2 + 8 + 2 = 12 triangles, one colour per
                // face type.
                Assert.Equal(2, byType[ObjectRenderer.GroundFloorMat.Diffuse]);
                Assert.Equal(8, byType[ObjectRenderer.ExteriorWallMat.Diffuse]);
                Assert.Equal(2, byType[ObjectRenderer.RoofMat.Diffuse]);

                // Its redraw draws through the plug-in's display handler: one cached mesh for each face type's colour.
                doc.Views.Redraw();
                // Reads GlobalRenderer's private static _cache and its private _meshCaches
                // dictionary by reflection. Renaming either field breaks this test, not the code
                // under test.
                var cache = typeof(GlobalRenderer).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var meshes = (Dictionary<Color, RenderMesh>)cache.GetType().GetField("_meshCaches", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cache);
                // After the redraw, the merged per-colour meshes must match the room's own counts,
                // colour for colour.
                Assert.Equal(byType, meshes.Where(m => m.Value.Mesh.Faces.Count > 0).ToDictionary(m => m.Key, m => m.Value.Mesh.Faces.Count));

                // As PO_ColorByBoundaryCondition, with walls left out in the filter dialog it offers.
                var turnOn = ObjectRenderer.RenderType != RenderMode.ByFaceBoundaryCondition;
                // The filter is stored in the renderer settings before RenderBy runs. With walls
                // left out, only the floor (ground) and roof (outdoors) are coloured, 2 triangles
                // each.
                new RenderFilterViewModel(RenderMode.ByFaceBoundaryCondition) { Wall = false }.SetRendererSettingsCommand.Execute(null);
                ObjectRenderer.RenderBy(RenderMode.ByFaceBoundaryCondition, turnOn);
                var byBc = Triangles(room);
                Assert.Equal(2, byBc[ObjectRenderer.GroundMat.Diffuse]);
                Assert.Equal(2, byBc[ObjectRenderer.OutdoorsMat.Diffuse]);

                ObjectRenderer.RenderBy(RenderMode.ByFaceNormal, ObjectRenderer.RenderType != RenderMode.ByFaceNormal);
                // The wall filter still applies in the normal mode, so only floor and roof give a
                // normal vector. One of them points up from the roof at z = 3.
                var normals = room.GetRenderItems().OfType<RenderVector>().ToList();
                Assert.Equal(2, normals.Count);
                Assert.Contains(normals, v => v.Vector.Z > 0.99 && Math.Abs(v.Location.Location.Z - 3) < 1e-9);
                // Floor and roof, at 2 triangles each, give the 4 triangles under the front/back
                // colour.
                Assert.Equal(4, Triangles(room)[ObjectRenderer.FrontBackMat.Diffuse]);

                // A second run of the same command turns the colouring off.
                ObjectRenderer.RenderBy(RenderMode.ByFaceNormal, ObjectRenderer.RenderType != RenderMode.ByFaceNormal);
                // The toggle leaves the renderer in the plain view mode.
                Assert.Equal(RenderMode.DefaultRhinoView, ObjectRenderer.RenderType);
            }
            finally
            {
                // Puts walls back into the filter and resets the renderer's static state, so later
                // tests start in the default view.
                new RenderFilterViewModel(RenderMode.DefaultRhinoView) { Wall = true }.SetRendererSettingsCommand.Execute(null);
                ObjectRenderer.Reset();
            }
        }

        [Fact]
        public void LocalRunLoadsItsModelAndGridResultsAsMeshesWhoseLegendsReset()
        {
            // A run folder: the model sent to the run (a room and a 2 x 1 sensor grid) and one result per sensor.
            var doc = CoreTests.NewDoc();
            CoreTests.AddRoom(doc, 0, 4);
            // A 2 by 1 floor with a grid spacing of 1 gives the two sensors whose results are
            // written below.
            var floor = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 1, 0), new Point3d(0, 1, 0), doc.ModelAbsoluteTolerance);
            var grid = new SensorGridObject(floor, 1, 0.8, doc.ModelAbsoluteTolerance) { Id = Guid.NewGuid() };
            ModelEntity.CurrentModel.Add(doc, new[] { grid });
            // The grid's identifier names the result file and later comes back as the legend
            // title.
            var gridId = grid.HBObjectCopy.Identifier;
            // A random parent folder keeps runs from different test runs apart; the run folder
            // itself is named run1.
            var run = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "run1")).FullName;
            File.WriteAllText(Path.Combine(run, "model.hbjson"), ModelEntity.CurrentModel.GetHBModel().ToJson());
            Directory.CreateDirectory(Path.Combine(run, "results"));
            // One value per line, in sensor order.
            File.WriteAllLines(Path.Combine(run, "results", gridId + ".res"), new[] { "120.5", "300" });

            // The run added as a local job in a new document, then loaded with its input, as the results dialog does it.
            doc = CoreTests.NewDoc();
            var model = ModelEntity.CurrentModel;
            // The package is attached to the new document's model, which starts empty, so
            // everything asserted below comes from the run folder.
            model.ResultPackages = new List<JobResultPackage> { new JobResultPackage(new ScheduledJobInfo(RunInfo.LoadFromLocalFolder(run))) };
            var dialog = new LoadResultDialog(model.ResultPackages);
            // Controls are found by their text, so relabelling the Input Asset check box or the
            // Load button breaks this test. Ticking the check box also loads the model sent to the
            // run.
            dialog.GridView.SelectedRows = new[] { 0 };
            dialog.Children.OfType<CheckBox>().Single(c => c.Text == "Input Asset:").Checked = true;
            dialog.Children.OfType<Button>().Single(b => b.Text == "Load").Command.Execute(null);

            // The input model brings back the room, and the grid under its original identifier.
            Assert.Single(model.RoomObjects);
            Assert.Equal(gridId, Assert.Single(model.SensorGridObjects).HBObjectCopy.Identifier);
            var result = Assert.Single(model.AnalyticalMeshObjects);
            Assert.Equal(new[] { 120.5, 300 }, result.Data.ResultValues);
            // The legend spans the lowest to the highest result, 120.5 to 300, and is titled with
            // the grid's identifier.
            Assert.Equal((120.5, 300.0, gridId), (result.Data.LegendParameter.Min, result.Data.LegendParameter.Max, result.Data.LegendParameter.Title));
            // Each of the two sensor values gets its own vertex colour, and 300 takes the colour
            // the legend gives its maximum.
            var colors = result.MeshGeometry.VertexColors.Distinct().ToList();
            Assert.Equal(2, colors.Count);
            Assert.Contains(result.Data.LegendParameter.CalColor(300).ToColor(), colors);
            // Loaded result meshes go onto a layer named results.
            Assert.Equal("results", doc.Layers[result.Attributes.LayerIndex].Name);

            // As PO_ResetLegendLocation, after both legends were moved.
            result.LegendScreen.Relocate(400, 300);
            model.SetLegendParameter("moved", new LegendParameter(0, 1) { X = 500 });
            // Both resets are needed: the first moves the named legend parameters, the second the
            // legends of the analytical meshes.
            model.ResetLegendLocation();
            model.ResetAnalyticalObjectsLegendLocation();
            GlobalRenderer.ClearMeshCache();
            // After the reset, the moved legend sits at (10, 100), overriding both the relocation
            // and X = 500.
            Assert.Equal((10, 100), (model.TryGetLegendParameter("moved").X, model.TryGetLegendParameter("moved").Y));
            Assert.Equal(new Rectangle(10, 100, 25, 400), result.LegendScreen.Boundary);
            // The title label moves with the legend to x = 10.
            var title = RenderTests.Labels(result.LegendScreen).Single(l => l.label == gridId);
            Assert.Equal(10, title.x);
        }

        [Fact]
        public void SyncModelListsTheChangesAndMergesTheAcceptedOnes()
        {
            var doc = CoreTests.NewDoc();
            // Points the tools folder at the test tools root before the sync reads the file.
            Utility.LadybugToolsFolder = PluginTests.ToolsRoot();
            var kept = CoreTests.AddRoom(doc, 0, 4).ToHBObject().Identifier;
            // The incoming file drops the second room, renames the first and adds a third at x 8
            // to 12, so one diff of each kind is expected.
            var removed = CoreTests.AddRoom(doc, 4, 8).ToHBObject().Identifier;
            var incoming = ModelEntity.CurrentModel.GetHBModel();
            incoming.Rooms.RemoveAll(r => r.Identifier == removed);
            incoming.Rooms.Single().DisplayName = "Renamed";
            var added = new RoomObject(CoreTests.Box(8, 0, 0, 12, 3, 3), doc.ModelAbsoluteTolerance).ToHBObject();
            incoming.Rooms.Add(added);
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hbjson");
            File.WriteAllText(path, incoming.ToJson());

            // The user looks at the differences and presses Sync.
            List<Diff> diffs = null;
            // Runs when the sync dialog shows, inside SyncModel. It copies the listed differences,
            // then presses Sync, which accepts every row.
            DialogUser = d =>
            {
                diffs = ((Dialog_SyncModel)d).GridView.DataStore.Cast<Diff>().ToList();
                d.Children.OfType<Button>().Single(b => b.Text == "Sync").Command.Execute(null);
            };
            // The undo record wraps the whole sync, so one Undo reverts it.
            var record = doc.BeginUndoRecord("PO_SyncModel");
            try
            {
                Assert.Equal(Rhino.Commands.Result.Success, RH.RhinoCommands.PO_SyncModel.SyncModel(doc, path));
            }
            finally
            {
                DialogUser = null;
                doc.EndUndoRecord(record);
            }

            // The dialog lists removals first, then additions, then updates.
            Assert.Equal(new[] { (DiffEnum.Removed, removed), (DiffEnum.Added, added.Identifier), (DiffEnum.Updated, kept) },
                diffs.Select(d => (d.DiffType, d.ID)));
            var rooms = ModelEntity.CurrentModel.GetHBModel().Rooms;
            // The rooms are ordered kept first, so the assertion does not depend on the order the
            // merge leaves them in.
            Assert.Equal(new[] { (kept, "Renamed"), (added.Identifier, added.DisplayName) },
                rooms.Select(r => (r.Identifier, r.DisplayName)).OrderBy(r => r.Item1 == kept ? 0 : 1));

            // Undo, finished as the plug-in does after the host's Undo, puts the model back as it was.
            Assert.True(doc.Undo());
            // The host's Undo alone leaves the model's rollback pending; invoking
            // AwaitingUndoAction completes it.
            ModelEntity.AwaitingUndoAction.Invoke();
            var back = ModelEntity.CurrentModel.GetHBModel().Rooms;
            // The removed room is back and the renamed one has its old name, whatever order the
            // rooms come in.
            Assert.Equal(new[] { kept, removed }.OrderBy(id => id), back.Select(r => r.Identifier).OrderBy(id => id));
            Assert.DoesNotContain(back, r => r.DisplayName == "Renamed");
        }

        [Fact]
        public void SyncModelTellsWhichAcceptedRowsCouldNotBeMerged()
        {
            var doc = CoreTests.NewDoc();
            Utility.LadybugToolsFolder = PluginTests.ToolsRoot();
            var kept = CoreTests.AddRoom(doc, 0, 4).ToHBObject().Identifier;
            var incoming = ModelEntity.CurrentModel.GetHBModel();
            // A room with no faces is accepted in the dialog but cannot be merged.
            incoming.Rooms.Add(new Room("NoFaces", new List<Face>(), new RoomPropertiesAbridged()));
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hbjson");
            File.WriteAllText(path, incoming.ToJson());

            DialogUser = d => d.Children.OfType<Button>().Single(b => b.Text == "Sync").Command.Execute(null);
            try
            {
                // Told collects the messages shown during the call. The invalid room is named with
                // its reason, and only the original room remains in the model.
                var told = CoreTests.Told(() => RH.RhinoCommands.PO_SyncModel.SyncModel(doc, path));
                Assert.Contains("Invalid Room: Room [NoFaces]: the room has no faces.", told);
            }
            finally
            {
                DialogUser = null;
            }
            Assert.Equal(new[] { kept }, ModelEntity.CurrentModel.GetHBModel().Rooms.Select(r => r.Identifier));
        }

        [Fact]
        public void ExportersWriteTheHbjsonAndStopAtTheTranslationTools()
        {
            var doc = CoreTests.NewDoc();
            Utility.LadybugToolsFolder = PluginTests.ToolsRoot();
            var room = CoreTests.AddRoom(doc, 0, 4).ToHBObject().Identifier;
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var output = new StringWriter();
            var console = Console.Out;
            // Captures the console so the translation tools' output can be checked; the finally
            // block restores it for later tests.
            Console.SetOut(output);
            try
            {
                // Writing the hbjson also writes a <name>_simu_param.json file beside it, as
                // checked below.
                Assert.True(Exporters.ToHBJson(Path.Combine(folder, "tower.hbjson")));
                Assert.True(Exporters.ToHBJson(Path.Combine(folder, "copy.HBJSON")));
                // Both translations report failure, while the hbjson exports above succeed.
                Assert.False(Exporters.ToGbxml(Path.Combine(folder, "tower.xml"), true));
                Assert.False(Exporters.ToRad(Path.Combine(folder, "tower.rad"), true));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(room, Model.FromJson(File.ReadAllText(Path.Combine(folder, "tower.hbjson"))).Rooms.Single().Identifier);
            Assert.NotNull(SimulationParameter.FromJson(File.ReadAllText(Path.Combine(folder, "tower_simu_param.json"))));
            // Another letter case of the extension keeps the model apart from its parameters.
            Assert.Equal(room, Model.FromJson(File.ReadAllText(Path.Combine(folder, "copy.HBJSON"))).Rooms.Single().Identifier);
            Assert.True(File.Exists(Path.Combine(folder, "copy_simu_param.json")));
            // The energy tool's stand-in refuses the translation; the radiance tool is not installed.
            Assert.Contains("translate model-to-gbxml", output.ToString());
            Assert.Contains("is not available in this stand-in", output.ToString());
            Assert.Contains("The command-line tool is not installed", output.ToString());
        }

        [Fact]
        public void LibraryManagersEditACopyOfTheModelsLibraryWithUndo()
        {
            var doc = CoreTests.NewDoc();
            _ = PluginTests.PlugIn;
            var properties = ModelEntity.CurrentModel.HBModelProperties;
            // Eight commands: seven energy library managers and the radiance modifier sets.
            var names = new[] { "Materials", "Constructions", "ConstructionSets", "Schedules", "ProgramTypes", "HVACs", "SHWs" }
                .Select(n => "PO_Energy" + n).Concat(new[] { "PO_RadianceModifierSets" });
            foreach (var name in names)
            {
                // What each command does behind its licence check.
                var command = Rhino.Commands.Command.Registered[name];
                // Calls the command's private instance ResourceManager with the document, by
                // reflection, as the command does after its licence check.
                void Manage() => command.GetType().GetMethod("ResourceManager", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, new object[] { doc });
                // The radiance command edits the radiance properties, all the others the energy
                // properties.
                object Library() => name.Contains("Radiance") ? (object)properties.Radiance : properties.Energy;
                var original = Library();

                // Closed unanswered: the model keeps its library.
                Manage();
                // With no answer the model keeps the very same library instance.
                Assert.Same(original, Library());

                // Answered with OK: the edited copy replaces it, undone and redone as one step.
                DialogUser = d => d.DefaultButton.PerformClick();
                try
                {
                    // DialogUser presses the default button, which answers OK.
                    Manage();
                }
                finally
                {
                    DialogUser = null;
                }
                var edited = Library();
                Assert.NotSame(original, edited);
                // Undo and Redo swap the same two instances, so the assertions compare references,
                // not contents.
                Assert.True(doc.Undo());
                Assert.Same(original, Library());
                Assert.True(doc.Redo());
                Assert.Same(edited, Library());
            }
        }

        [Fact]
        public async Task MainPanelRenamesFiltersIsolatesDeletesAndSwitchesTheSelectMode()
        {
            var doc = CoreTests.NewDoc();
            _ = PluginTests.PlugIn;
            // The host opens a main panel for each document; the one the plug-in load opened stays with its own.
            var loaded = HBMainPanelViewModel.Instance;
            // Showing a panel for this document makes Instance point at the new panel's view
            // model.
            var window = new Form { Content = new HBMainPanel(doc.RuntimeSerialNumber) };
            window.Show();
            var panel = HBMainPanelViewModel.Instance;
            try
            {
                var rooms = new[] { "Level 1", "Level 2" }.Select((story, i) =>
                {
                    // Two 4 m boxes side by side, from x 0 to 4 and 4 to 8, on stories Level 1 and
                    // Level 2. The story is set on the Honeybee copy and written back to the
                    // object.
                    var room = new RoomObject(CoreTests.Box(i * 4, 0, 0, i * 4 + 4, 3, 3), doc.ModelAbsoluteTolerance) { Id = Guid.NewGuid() };
                    var hbRoom = room.ToHBObject();
                    hbRoom.Story = story;
                    room.UpdateHBObjectProperty(hbRoom);
                    return room;
                }).ToList();
                ModelEntity.CurrentModel.Add(doc, rooms);
                // Listed orders the panel's rows by the rooms' creation order, so comparisons do
                // not depend on the grid's order.
                Guid[] Listed() => panel.GridViewRoomViewData.OfType<BaseViewData>().Select(r => r.Id).OrderBy(id => rooms.FindIndex(r => r.Id == id)).ToArray();
                Assert.Equal(rooms.Select(r => r.Id), Listed());

                panel.ModelDisplayName = "Tower";
                // Renaming in the panel writes through to the model's display name.
                Assert.Equal("Tower", ModelEntity.CurrentModel.ModelDisplayName);

                // Loaded (as by the refresh button), filtered by the second story from the filter menu, and isolated.
                await HBMainPanelViewModel.LoadDataAfterFileOpenedAsync();
                // The filter string picks the rooms whose story is Level 2, leaving only the
                // second room listed.
                panel.FilterByCommand.Execute("FL=[Level 2]");
                Assert.Equal(new[] { rooms[1].Id }, Listed());
                panel.IsolateShowCommand.Execute(null);
                Assert.Equal(new[] { true, false }, rooms.Select(r => r.IsHidden));
                panel.FilterByCommand.Execute("All Items");
                // Isolating with every item listed shows all the rooms again.
                panel.IsolateShowCommand.Execute(null);
                Assert.Equal(rooms.Select(r => r.Id), Listed());
                Assert.DoesNotContain(rooms, r => r.IsHidden);

                // Isolated through the host's SelAll and Zoom: the rooms shown end selected. Deleted from the panel: the
                // selected room leaves the document and the model; the host's Undo brings it back.
                Assert.All(rooms, r => Assert.NotEqual(0, r.IsSelected(false)));
                doc.Objects.UnselectAll();
                // Only the first room is selected, so the delete command removes it alone.
                doc.Objects.Select(rooms[0].Id);
                panel.DeleteObjectCommand.Execute(null);
                Assert.True(rooms[0].IsDeleted);
                Assert.Equal(new[] { rooms[1].Id }, ModelEntity.CurrentModel.RoomObjects.Select(r => r.Id));
                // The host's Undo restores the room both to the document and to the model.
                PluginTests.Run("Undo");
                Assert.False(rooms[0].IsDeleted);
                Assert.Equal(2, ModelEntity.CurrentModel.RoomObjects.Count());

                // The selection mode button switches between room and single-object selection.
                var roomMode = Setting.IsRoomSelectionMode;
                // The command toggles the setting, so two runs bring it back to where it started.
                panel.RoomSelCommand.Execute(null);
                Assert.NotEqual(roomMode, Setting.IsRoomSelectionMode);
                panel.RoomSelCommand.Execute(null);
                Assert.Equal(roomMode, Setting.IsRoomSelectionMode);
            }
            finally
            {
                window.Close();
                // Closes the extra panel and puts the earlier instance back for later tests.
                HBMainPanelViewModel.Instance = loaded;
            }
        }

        /// <summary>What the test's user does in a dialog once it shows; null leaves it to close unanswered.</summary>
        internal static Action<Dialog> DialogUser;

        /// <summary>
        /// Runs once, before any test in this class opens a dialog. It sets up the headless Eto
        /// platform the dialogs and panels need.
        /// </summary>
        static JobsDisplayModelTests()
        {
            Eto.StandIn.HeadlessPlatform.EnsureInitialized();
            // The style adds a Shown handler to every Dialog. The handler reads DialogUser when
            // the dialog shows, so the value a test sets just before the call is the one that
            // acts.
            Eto.Style.Add<Dialog>(null, d => d.Shown += (s, e) => DialogUser?.Invoke(d));
        }

    }
}
