/*
 * Syncs the current model with an external model file. RunCommand checks the license and then
 * calls SyncModel. SyncModel takes a file path, or asks for one in a dialog, and converts dfjson
 * or osm files to hbjson. It then validates and parses the model and requires its units to match
 * the document's units. MergeModel takes a snapshot of the current model, merges the new model's
 * properties into it, and shows Dialog_SyncModel with the old and new models.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using HoneybeeSchema;
using Zaldetec.RH.UI;
using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SyncModel : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the PO_SyncModel object constructed last.
        /// </summary>
        private static PO_SyncModel _instance;
        public PO_SyncModel()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_SyncModel command.</summary>
        public static PO_SyncModel Instance => _instance;

        public override string EnglishName => "PO_SyncModel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            if (!Utility.CheckIfLicensed(out string message2))
            {
                RhinoApp.WriteLine(message2);
                return Result.Failure;
            }


            // No path is passed, so SyncModel asks for the file in a dialog.
            return SyncModel(doc);
        }

        /// <summary>
        /// Sync current model(from inside) with a new model
        /// </summary>
        /// <param name="doc">current document</param>
        public static Result SyncModel(RhinoDoc doc,string newModelPath = null)
        {
            try
            {
                string hbJsonPath = newModelPath;
                // When no path is given, a file dialog asks for one; closing it with anything but
                // Ok returns Cancel.
                if(newModelPath == null)
                {
                    //show a file dialog          
                    var filePath = new Eto.Forms.OpenFileDialog();
                    filePath.CheckFileExists = true;
                    filePath.Filters.Add(new Eto.Forms.FileFilter("Model", new string[] { "hbjson", "dfjson", "osm" }));
                    filePath.MultiSelect = false;
                    filePath.Title = "Select a file to sync with the current model";

                    var result = filePath.ShowDialog(Rhino.UI.RhinoEtoApp.MainWindow);
                    if (result != Eto.Forms.DialogResult.Ok) return Result.Cancel;

                    //get an honeybee model
                    hbJsonPath = filePath.FileName;
                }

                // The extension is lowercased so ".DFJSON" also matches; any other extension,
                // hbjson included, is read as it is.
                string ext = Path.GetExtension(hbJsonPath).ToLower();
                if (ext == ".dfjson") hbJsonPath = Utility.DFJsonToHBJson(hbJsonPath);
                else if (ext == ".osm")
                {
                    // An osm file is converted into a randomly named hbjson file in the temp
                    // folder.
                    var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hbjson");
                    Utility.OSMToHBJson(hbJsonPath, tempFilePath);
                    hbJsonPath = tempFilePath;
                }

                // If the file is missing after conversion, the method returns Failure without a
                // message.
                if (!File.Exists(hbJsonPath)) return Result.Failure;

                Utility.ValidateModel(hbJsonPath);

                var jsonFile = File.ReadAllText(hbJsonPath);
                var model = Model.FromJson(jsonFile);

                // The Honeybee unit name is parsed by name into Rhino's UnitSystem; for example,
                // "Meters" becomes UnitSystem.Meters.
                var unit = model.Units.ToString();
                var valid = Enum.TryParse(unit, out UnitSystem unitSystem);

                if (!valid)
                    throw new ArgumentException("Failed to load Honeybee model with unit " + unit + ".");

                // Models in different units are rejected rather than converted.
                if (doc.ModelUnitSystem != unitSystem)
                    throw new ArgumentException($"Cannot merge a model with unit {unit} " +
                        $"which is different than current document's unit {doc.ModelUnitSystem}.");


                MergeModel(doc, model);
                return Result.Success;
            }
            catch(Exception ex) 
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }



        private static void MergeModel(RhinoDoc doc,Model newModel)
        {
            //get current model
            var curModel = ModelEntity.CurrentModel;
            // The snapshot is taken before the properties are merged, so the dialog receives the
            // model as it was.
            var oldModel = curModel.GetHBModel(false);

            //set the model properties -> use the latest one
            curModel.MergeModelProperties(newModel);

            //get compare results
            var win = new Dialog_SyncModel(doc,oldModel,newModel);

            // Blocks until the comparison dialog closes.
            win.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
        }
    }
}
