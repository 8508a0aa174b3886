using Core;
using Core.Objects;
using Core.Runner;
using PollinationSDK.Wrapper;
using Rhino;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoHandlers
{
    /// <summary>
    /// Loads the inputs and results of a simulation run into the Rhino document.
    /// </summary>
    public static class HandlerHelper
    {
        /// <summary>
        /// Loads a run's input (a hbjson model is merged into the current model) and/or its result (a folder or file of
        /// sensor grid results, one value per line in a file named after the grid, shown as analytical meshes on the
        /// model's sensor grids). A cloud job's run folder is not on this machine, so it has to be downloaded first.
        /// </summary>
        public static async Task LoadResult(JobResultPackage resultPackage, RunInfo runInfo, RunInputAsset inputAsset, RunOutputAsset outputAsset,
            string runID, Action<string> reportMessage)
        {
            var runFolder = runInfo?.LocalRunFolder ?? resultPackage.SavedLocalPath;
            if (resultPackage.IsCloudJob || !Directory.Exists(runFolder))
                throw new ArgumentException($"The files of run {runID} are not on this machine; download the run first.");

            var doc = RhinoDoc.ActiveDoc;
            if (inputAsset != null)
                LoadInput(doc, Path.Combine(runFolder, inputAsset.Name), reportMessage);
            if (outputAsset != null)
                LoadOutput(doc, Path.Combine(runFolder, outputAsset.AliasName), reportMessage);
        }

        private static void LoadInput(RhinoDoc doc, string path, Action<string> reportMessage)
        {
            if (!string.Equals(Path.GetExtension(path), ".hbjson", StringComparison.OrdinalIgnoreCase) || !File.Exists(path))
                throw new ArgumentException($"Only a hbjson model input can be loaded: {path}");

            var model = HoneybeeSchema.Model.FromJson(File.ReadAllText(path));
            ModelEntity.CurrentModel.Merge(doc, model, null, out var errors);
            if (errors.Any())
                Utility.LabelInValid(doc, errors);
            reportMessage?.Invoke($"Loaded input model {model.DisplayName ?? model.Identifier} ({errors.Count} invalid objects)");
        }

        private static void LoadOutput(RhinoDoc doc, string path, Action<string> reportMessage)
        {
            var files = Directory.Exists(path) ? Directory.GetFiles(path) : File.Exists(path) ? new[] { path } : new string[0];
            var grids = ModelEntity.CurrentModel.SensorGridObjects;
            var loaded = 0;
            foreach (var file in files)
            {
                var gridId = Path.GetFileNameWithoutExtension(file);
                var grid = grids.FirstOrDefault(g => g.HBObjectCopy.Identifier == gridId);
                if (grid == null)
                    continue;

                var values = File.ReadAllLines(file).Where(l => !string.IsNullOrWhiteSpace(l))
                    .Select(l => double.Parse(l.Trim(), CultureInfo.InvariantCulture)).ToList();
                var legend = new Honeybee.UI.LegendParameter(values.Min(), values.Max()) { Title = gridId };
                var meshObj = new AnalyticalMeshObject(grid.MeshGeometry.DuplicateMesh(), values, legend);
                meshObj.AddToRhino(doc, Path.GetFileName(path));
                loaded++;
            }

            if (loaded == 0)
                throw new ArgumentException($"No result of a sensor grid in the model was found in {path}");
            doc.Views.Redraw();
            reportMessage?.Invoke($"Loaded {loaded} result(s) from {path}");
        }
    }
}
