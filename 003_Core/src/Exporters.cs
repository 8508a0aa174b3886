/*
 * Exports the current Rhino model to Honeybee and simulation formats. It first writes the model as
 * an HBJSON file plus a companion simulation-parameter JSON, then hands those paths to a Utility
 * converter for the requested format. Every public To* method follows the same shape: derive an
 * HBJSON path from the target file name, call SaveModelToHBJson, pass the result to one converter
 * and return its success flag. Any exception, including one thrown while saving, is caught, shown
 * in a text dialog and turned into a false return, so callers only ever see a bool.
 */
using HoneybeeSchema;
using Newtonsoft.Json;
using Rhino;
using Rhino.UI;
using System;
using System.Dynamic;
using System.IO;
namespace Core
{
    //Save as for Honeybee.Rhino model
    public static class Exporters
    {
        /// <summary>
        /// Writes the model and its simulation parameters side by side and returns the HBJSON path
        /// actually used. simuParamPath is set only after the HBJSON write succeeds, because any
        /// earlier failure throws. A null saveAsFilePath falls back to a random file name in the
        /// temp folder.
        /// </summary>
        private static string SaveModelToHBJson(
            string saveAsFilePath,out string simuParamPath, bool selectedOnly = false)
        {
            ModelEntity modelGeo = ModelEntity.CurrentModel;
            Model model = modelGeo.GetHBModel(selectedOnly);
            // A null model aborts before any file is written; the public callers catch the
            // exception and report it in a dialog.
            if (model == null)
                throw new ArgumentNullException("Input model");
            string hbJsonSaveAs = saveAsFilePath ??
                Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hbjson");

            // 1. save the hbjson file
            if (File.Exists(hbJsonSaveAs))
                File.Delete(hbJsonSaveAs);
            var json = model.ToJson(false);

            File.WriteAllText(hbJsonSaveAs, json);
            // Checking for the file after writing turns a write that silently produced nothing
            // into an exception that names the target path.
            if (!File.Exists(hbJsonSaveAs))
                throw new ArgumentException($"Failed to save the model to {hbJsonSaveAs}");

            // 2. save a simulation parameters json file
            var simuParams = modelGeo.GetSimulationParameter();
            var json1 = simuParams.ToJson(false);
            // ChangeExtension with null strips the extension, so /tmp/Office.hbjson yields
            // /tmp/Office_simu_param.json in the same folder as the model file.
            simuParamPath = Path.ChangeExtension(hbJsonSaveAs, null) + "_simu_param.json";
            File.WriteAllText(simuParamPath, json1);
            if (!File.Exists(simuParamPath))
                throw new ArgumentException(
                    $"Failed to save the simulation parameter to {simuParamPath}");
            return hbJsonSaveAs;
        }

        /// <summary>
        /// fullGeometry is optional; null is treated as false before it reaches the converter.
        /// </summary>
        public static bool ToGbxml(
            string gbxmlFilePath, bool? fullGeometry, bool selectedOnly = false)
        {
            try
            {
                string modelName = Path.GetFileNameWithoutExtension(gbxmlFilePath);
                // The intermediate HBJSON is named after the target file but always placed in the
                // temp folder. Exporting Office.xml therefore writes Office.hbjson there, deleting
                // any earlier file with that name first.
                string hbJsonfilePath = Path.Combine(
                    Path.GetTempPath(), modelName + ".hbjson");
                // The simulation parameter file is still written, but its path is discarded
                // because the gbXML converter only takes the model.
                hbJsonfilePath = SaveModelToHBJson(hbJsonfilePath, out string _, selectedOnly);

                return Utility.HBJsonToGBXML(
                    hbJsonfilePath, gbxmlFilePath, fullGeometry ?? false);
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                    "Error");
                return false;
            }
        }

        /// <summary>
        /// The caller's path is passed straight through, so the HBJSON lands at the chosen
        /// location, or in a random temp file when the path is null. The return value is the result
        /// of validating that written file, not of a conversion.
        /// </summary>
        public static bool ToHBJson(string HbJsonFilePath,  bool selectedOnly = false)
        {
            try
            {

                var hbJsonFilePath = SaveModelToHBJson(HbJsonFilePath, out string _, selectedOnly);
                return Utility.ValidateModel(hbJsonFilePath);
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                   "Error");
                return false;
            }
        }

        public static bool ToOSM(
            string osmFilePath, bool selectedOnly = false)
        {
            try
            {
                string modelName = Path.GetFileNameWithoutExtension(osmFilePath);
                string hbJsonfilePath = Path.Combine(
                    Path.GetTempPath(), modelName + ".hbjson");
                // The OSM target goes in the third argument with null in the fourth; ToIdf calls
                // the same converter with these two swapped.
                hbJsonfilePath = SaveModelToHBJson(hbJsonfilePath, out string simuParamfilePath, selectedOnly);
                var targetFilePath = osmFilePath;
                return Utility.HBJsonToOSM(
                    hbJsonfilePath, simuParamfilePath, targetFilePath, null);
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                    "Error");
                return false;
            }
        }

        public static bool ToGem(string gemFilePath, bool selectedOnly = false)
        {
            try
            {
                // The converter receives only the folder of the chosen path; the file name is used
                // only to name the temp HBJSON.
                string targetFolder = Path.GetDirectoryName(gemFilePath);
                string modelName = Path.GetFileNameWithoutExtension(gemFilePath);
                string hbJsonfilePath = Path.Combine(
                    Path.GetTempPath(), modelName + ".hbjson");
                hbJsonfilePath = SaveModelToHBJson(hbJsonfilePath, out string _, selectedOnly);
                var success = Utility.HBJsonToGem(hbJsonfilePath, targetFolder);
                return success;
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                    "Error");
                return false;
            }
        }

        public static bool ToInp(string inpFilePath, bool selectedOnly = false)
        {
            try
            {
                string targetFolder = Path.GetDirectoryName(inpFilePath);
                string modelName = Path.GetFileNameWithoutExtension(inpFilePath);
                string hbJsonfilePath = Path.Combine(
                    Path.GetTempPath(), modelName + ".hbjson");
                hbJsonfilePath = SaveModelToHBJson(hbJsonfilePath, out string _, selectedOnly);

                // Same folder-only hand-off as ToGem.
                var success = Utility.HBJsonToInp(hbJsonfilePath, targetFolder);
                return success;
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                    "Error");
                return false;
            }
        }

        public static bool ToIdf(
            string saveAsFilePath, bool simplified, bool selectedOnly = false)
        {
            try
            {
                string modelName = Path.GetFileNameWithoutExtension(saveAsFilePath);
                string hbJsonfilePath = Path.Combine(
                     Path.GetTempPath(), modelName + ".hbjson");

                hbJsonfilePath = SaveModelToHBJson(hbJsonfilePath, out string simuParamfilePath, selectedOnly);

                bool success = false;
                // When simplified is true, the simple IDF converter is used with the simulation
                // parameters. Otherwise the OSM converter is given no OSM path and the IDF path as
                // its last argument.
                if (simplified)
                    success = Utility.HBJsonToSimpleIdf(hbJsonfilePath, simuParamfilePath, saveAsFilePath);
                else
                    success = Utility.HBJsonToOSM(
                           hbJsonfilePath, simuParamfilePath, null, saveAsFilePath);

                return success;
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                    "Error");
                return false;
            }
        }

        public static bool ToRad(string saveAsFilePath, bool exportFolder, bool selectedOnly = false)
        {
            try
            {
                // The output goes to the folder of the chosen path. exportFolder chooses between
                // the folder-producing converter, whose result folder is echoed to the Rhino
                // command line on success, and the plain Rad converter.
                string targetFolder = Path.GetDirectoryName(saveAsFilePath);
                string modelName = Path.GetFileNameWithoutExtension(saveAsFilePath);
                string hbJsonfilePath = Path.Combine(
                     Path.GetTempPath(), modelName + ".hbjson");
                hbJsonfilePath = SaveModelToHBJson(hbJsonfilePath, out string _, selectedOnly);
                bool success = false;
                if (exportFolder)
                {
                    success = Utility.HBJsonToHbRad(hbJsonfilePath,
                        targetFolder, out string resultFolder);
                    if (success)
                        RhinoApp.WriteLine("Radiance Folder has been saved to: "+ resultFolder);
                }
                else
                    success = Utility.HBJsonToRad(hbJsonfilePath, targetFolder);

                return success;
            }
            catch (Exception e)
            {
                Dialogs.ShowTextDialog(e.ToString(),
                    "Error");
                return false;
            }
        }
    }
}
