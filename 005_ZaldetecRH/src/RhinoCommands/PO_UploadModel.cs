/*
 * Checks the license first and stops with a command-line message if it fails. It then serializes
 * the current Honeybee model to JSON in a temporary .hbjson file named after the document. That
 * file path is passed to a modal upload dialog. Exceptions are shown to the user and fail the
 * command.
 */
using System;
using Rhino;
using Rhino.UI;

using Rhino.Commands;
using Core;
using System.IO;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_UploadModel : Command
    {
        public PO_UploadModel()
        {
            Instance = this;
        }

        public static PO_UploadModel Instance { get; private set; }

        public override string EnglishName => "PO_UploadModel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if(!Utility.CheckIfLicensed(out string msg)) 
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            try
            {
                var model = ModelEntity.CurrentModel;
                var hbmodel = model.GetHBModel();
                if (hbmodel == null) throw new ArgumentNullException("Input model");

                // GetFileNameWithoutExtension returns null only for a null input, so a document
                // with a null Name gets a random file name instead.
                var name = Path.GetFileNameWithoutExtension(doc.Name) ?? Path.GetRandomFileName();
                var fn = Path.Combine(Path.GetTempPath(), name + ".hbjson");

                if (File.Exists(fn))
                    File.Delete(fn);

                // The using block closes and flushes the file before the upload dialog is given
                // its path.
                using (StreamWriter outputFile = new StreamWriter(fn))
                {
                    string json = hbmodel.ToJson();
                    outputFile.Write(json);
                }

                var dlg = new Zaldetec.UI.Dialog_Upload(fn);
                dlg.ShowModal(RhinoEtoApp.MainWindow);

                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }
    }
}
