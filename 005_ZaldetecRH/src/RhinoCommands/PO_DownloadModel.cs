/*
 * Fetches a model file through a download dialog, then asks whether to open it, sync it into the
 * current document or import it. The license check comes before both dialogs. A missing file ends
 * the command as Failure, and dismissing the load options dialog ends it as Cancel.
 */
using System;
using System.IO;
using Core;
using Zaldetec.RH.UI;
using Zaldetec.UI;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_DownloadModel : Command
    {
        /// <summary>
        /// Set by the constructor; the private setter keeps other code from replacing it.
        /// </summary>
        public static PO_DownloadModel Instance { get; private set; }

        public PO_DownloadModel()
        {
            Instance = this;
        }

        public override string EnglishName => "PO_DownloadModel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out var m))
            {
                RhinoApp.WriteLine(m);
                return Result.Failure;
            }

            try
            {
                var getModel = new Dialog_Download();
                var hbjsonFile = getModel.ShowModal(RhinoEtoApp.MainWindow);
                // File.Exists returns false for a null or empty path, so a dismissed download
                // dialog also ends as Failure.
                if (!File.Exists(hbjsonFile))
                    return Result.Failure;


                var dialog = new Dialog_LoadModel();
                var loadOption = dialog.ShowModal(RhinoEtoApp.MainWindow);
                if (loadOption == null)
                    return Result.Cancel;

                switch (loadOption)
                {
                    case FileOption.OpenModel:

                        // The out value, which reports whether the file was already open, is
                        // discarded.
                        RhinoDoc.Open(hbjsonFile, out _);
                        return Result.Success;

                    case FileOption.SyncModel:
                        // The sync itself is delegated, and its result is returned unchanged.
                        return PO_SyncModel.SyncModel(doc, hbjsonFile);

                    case FileOption.ImportModel:
                        // Import mode merges the file into the current document instead of opening
                        // it, and scales its geometry to the document's units.
                        var rdOption = new FileReadOptions
                        {
                            ImportMode = true,
                            OpenMode = false,
                            NewMode = false,
                            ScaleGeometry = true,
                            UseScaleGeometry = true
                        };
                        RhinoDoc.ReadFile(hbjsonFile, rdOption);
                        return Result.Success;

                }

                // Reached only when the chosen option matches no case above.
                return Result.Failure;
            }
            catch (Exception ex)
            {
                ex.ShowMessage();
                return Result.Failure;
            }
        }
    }
}
