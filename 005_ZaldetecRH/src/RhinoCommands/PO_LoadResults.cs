/*
 * Shows a dialog for loading results from the current model's result packages. The constructor
 * also turns off OLE alerts through HostUtils when the command is created. Interactive runs open
 * the dialog modally. Scripted runs only print a message.
 */
using System;

using Rhino;
using Rhino.Commands;

using Core;
using Zaldetec.RH.UI;
using Eto.Forms;
using Rhino.UI;
using System.Collections.Generic;
using Core.Runner;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_LoadResults : Rhino.Commands.Command
    {
        public PO_LoadResults()
        {
            Instance = this;
            // Runs once when the command object is constructed, not on each run.
            Rhino.Runtime.HostUtils.DisplayOleAlerts(false);
        }

        public static PO_LoadResults Instance { get; private set; }

        public override string EnglishName => "PO_LoadResults";

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out string m))
            {
                RhinoApp.WriteLine(m);
                return Rhino.Commands.Result.Failure;
            }

            try
            {
                List<JobResultPackage> resultPackages = ModelEntity.CurrentModel.ResultPackages;

                // rc is never reassigned, so both the interactive and scripted paths return
                // Cancel.
                Rhino.Commands.Result rc = Rhino.Commands.Result.Cancel;
                if (mode == RunMode.Interactive)
                {
                    var loadResultDialog = new LoadResultDialog(resultPackages);
                    loadResultDialog.ShowModal(RhinoEtoApp.MainWindow);
                }
                else
                {
                    // string.Format is given a finished string with no placeholders, so it returns
                    // the text unchanged.
                    string msg = string.Format("Scriptable version of " + EnglishName + " command not implemented.");
                    RhinoApp.WriteLine(msg);
                }

                return rc;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Rhino.Commands.Result.Failure;
            }
        }
    }
}
