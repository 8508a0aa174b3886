using Core;
using Core.Entity;
using Core.Objects;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.PlugIns;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Zaldetec.Tests
{
    /// <summary>
    /// The Rhino plug-in loaded and its commands run as the example host does it.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The plug-in is loaded once for all tests in the run, so what the load printed is
        /// captured only here and kept for the test that checks it.
        /// </summary>
        private static readonly Lazy<(PlugIn plugIn, string loadOutput)> _loaded = new Lazy<(PlugIn, string)>(() =>
        {
            Eto.StandIn.HeadlessPlatform.EnsureInitialized();
            PlugIn plugIn = null;
            // Told captures everything printed while the load runs; the out value from the load is
            // not used.
            var output = CoreTests.Told(() => plugIn = Example.Program.LoadRhinoPlugIn(out _));
            return (plugIn, output);
        });

        internal static PlugIn PlugIn => _loaded.Value.plugIn;

        /// <summary>
        /// Runs a script on the loaded plug-in's command line and returns what it printed and each command's result.
        /// </summary>
        internal static string Run(string script, List<Result> results = null)
        {
            // Forces the one-time load first, so the script's commands exist and the load's own
            // output is not part of what Run returns.
            _ = PlugIn;
            // Every command that ends adds one result, including commands started by another
            // command. results may be null, and then nothing is collected.
            EventHandler<CommandEventArgs> onEnd = (s, e) => results?.Add(e.CommandResult);
            Command.EndCommand += onEnd;
            try
            {
                return CoreTests.Told(() => Example.Program.RunScript(new StringReader(script)));
            }
            finally
            {
                // EndCommand is static, so the handler is removed even when the script throws.
                // Otherwise a later Run would also add to this test's list.
                Command.EndCommand -= onEnd;
            }
        }

        [Fact]
        public void PlugInLoadsWithEveryCommandAndItsPanel()
        {
            var loaded = _loaded.Value;
            var commandTypes = loaded.plugIn.GetType().Assembly.GetTypes()
                .Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract).ToList();

            Assert.Equal("PollinationRhinoPlugIn", loaded.plugIn.GetType().Name);
            Assert.NotEmpty(commandTypes);
            // Every concrete Command type in the plug-in's assembly must be among the registered
            // commands.
            Assert.All(commandTypes, t => Assert.Contains(Command.Registered.Values, c => c.GetType() == t));
            Assert.Contains(Rhino.UI.Panels.Registered.Keys, t => t.Name == "HBMainPanel");
            Assert.True(Rhino.UI.Panels.IsPanelVisible(Rhino.UI.Panels.Registered.Keys.Single(t => t.Name == "HBMainPanel"), true));
            // The first idle after the load tells the user that there is no licence.
            Assert.Contains("No valid licence", loaded.loadOutput);
        }

        [Fact]
        public void MainPanelListsTheModelsRooms()
        {
            var doc = CoreTests.NewDoc();
            _ = PlugIn;
            var room = CoreTests.AddRoom(doc, 0, 4);

            var rows = Zaldetec.RH.UI.HBMainPanelViewModel.Instance.GridViewRoomViewData.OfType<Zaldetec.RH.UI.BaseViewData>();
            Assert.Equal(room.Id, Assert.Single(rows).Id);
        }

        [Fact]
        public void GatedCommandRefusesWithTheLicenceMessage()
        {
            var doc = CoreTests.NewDoc();
            doc.Objects.AddBrep(CoreTests.Box(0, 0, 0, 1, 1, 1));
            var results = new List<Result>();

            var output = Run("PO_AddRooms", results);

            // With no licence the gated command fails before it adds anything, so the model keeps
            // no rooms.
            Assert.Contains("No valid licence: the licence server cannot be reached.", output);
            Assert.Equal(Result.Failure, Assert.Single(results));
            Assert.Empty(ModelEntity.CurrentModel.Rooms);
        }

        [Fact]
        public void ValidateModelGivesTheToolsVerdict()
        {
            var doc = CoreTests.NewDoc();
            // Points the validation at the stub CLI that ToolsRoot finds.
            Utility.LadybugToolsFolder = ToolsRoot();
            var first = CoreTests.AddRoom(doc, 0, 4);
            var results = new List<Result>();

            var output = Run("PO_ValidateModel No", results);
            Assert.Contains("Congratulations, your model is valid!", output);

            // A second room under the first one's identifier makes the model invalid.
            var second = CoreTests.AddRoom(doc, 4, 8);
            var hbRoom = second.ToHBObject();
            // Copies the first room's identifier onto the second, which produces the duplicate.
            hbRoom.Identifier = first.ToHBObject().Identifier;
            second.UpdateHBObjectProperty(hbRoom);
            output = Run("PO_ValidateModel No", results);

            Assert.DoesNotContain("Congratulations", output);
            var report = Honeybee.UI.Dialog_Error.Instance.Children.OfType<Eto.Forms.Label>().Select(l => l.Text).ToList();
            Assert.Contains(report, l => l.Contains("identifier is duplicated"));
            // The list collects across both runs, and each validation ends in Success even when
            // the model is invalid, so the count is 2.
            Assert.Equal(2, results.Count(r => r == Result.Success));
        }

        internal static string ToolsRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder to the folder that holds Zaldetec.sln. If no
            // parent has it, dir becomes null and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "Zaldetec.sln")))
                dir = dir.Parent;
            // First throws if no file named honeybee-energy exists anywhere under
            // stubs/HoneybeeEnergyCLI/bin.
            var tool = Directory.GetFiles(Path.Combine(dir.FullName, "stubs", "HoneybeeEnergyCLI", "bin"), "honeybee-energy", SearchOption.AllDirectories).First();
            // Two levels above the tool's folder: for stubs/HoneybeeEnergyCLI/bin/honeybee-energy
            // this gives stubs.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(tool), "..", ".."));
        }

        [Fact]
        public void UnitsSettingTakesTheDocumentUnits()
        {
            var doc = CoreTests.NewDoc();
            doc.ModelUnitSystem = UnitSystem.Feet;

            var results = new List<Result>();
            Run("PO_UnitsSetting", results);

            Assert.Equal(Result.Success, Assert.Single(results));
            Assert.Equal(Honeybee.UI.Units.LengthUnit.Feet, Honeybee.UI.Units.CustomUnitSettings[Honeybee.UI.Units.UnitType.Length]);
            Assert.Equal(Honeybee.UI.Units.AreaUnit.SquareFeet, Honeybee.UI.Units.CustomUnitSettings[Honeybee.UI.Units.UnitType.Area]);
        }

        [Fact]
        public void IsolateAdjacenciesWithNothingSelectedHidesNothing()
        {
            var doc = CoreTests.NewDoc();
            CoreTests.AddRoom(doc, 0, 4);
            var results = new List<Result>();

            Run("PO_IsolateAdjacencies", results);

            // With nothing selected the command cancels, and no object gets hidden.
            Assert.Equal(Result.Cancel, Assert.Single(results));
            Assert.DoesNotContain(doc.Objects, o => o.IsHidden);
        }

        [Fact]
        public void IsolateAdjacenciesKeepsTheRoomAndItsNeighbourSelected()
        {
            _ = PlugIn;
            var doc = CoreTests.NewDoc();
            var (a, b, apart) = (CoreTests.AddRoom(doc, 0, 4), CoreTests.AddRoom(doc, 4, 8), CoreTests.AddRoom(doc, 20, 24));
            CoreTests.SolveAdjacency(doc, a, b);
            var results = new List<Result>();

            Run($"PO_IsolateAdjacencies {a.Id}", results);

            // The one command on the script line yields three results, so the commands it runs
            // itself are counted too.
            Assert.Equal(Enumerable.Repeat(Result.Success, 3), results);
            Assert.True(doc.Objects.FindId(apart.Id).IsHidden);
            // IsSelected returns non-zero for a selected object.
            Assert.All(new[] { a.Id, b.Id }.Select(doc.Objects.FindId), o => Assert.True(!o.IsHidden && o.IsSelected(false) != 0));
        }

        [Fact]
        public void CheckUpdatesFindsNoVersionOffline()
        {
            CoreTests.NewDoc();
            var results = new List<Result>();

            var output = Run("PO_CheckUpdates", results);

            Assert.Contains("Failed to connect", output);
            // Without a connection no version is found, and the command ends with Nothing rather
            // than Failure.
            Assert.Equal(Result.Nothing, Assert.Single(results));
        }

        [Fact]
        public void DocumentWrittenAndReadBackKeepsItsModel()
        {
            var doc = CoreTests.NewDoc();
            var room = CoreTests.AddRoom(doc, 0, 4);
            ModelEntity.CurrentModel.SetModelDisplayName("Written model");
            var writer = new BinaryArchiveWriter();
            Assert.True(PlugIn.SaveDocumentData(doc, writer, new FileWriteOptions()));

            // Starts an empty model, so the rooms that appear afterwards can only come from the
            // archive.
            ModelEntityTable.Instance.New();
            Assert.Empty(ModelEntity.CurrentModel.Rooms);
            // The reader reads back what the writer holds, in the order it was written.
            PlugIn.LoadDocumentData(doc, new BinaryArchiveReader(writer), new FileReadOptions());

            var model = ModelEntity.CurrentModel;
            Assert.Equal("Written model", model.ModelDisplayName);
            Assert.Equal(room.Id, Assert.Single(model.Rooms).ObjectId);
            Assert.Equal(room.ToHBObject().Identifier, model.GetHBModel().Rooms.Single().Identifier);
        }
    }
}
