using System;
using System.Linq;

using Rhino;
using Rhino.Commands;
using HostUtils = Rhino.Runtime.HostUtils;

using System.Collections.Generic;

using Zaldetec.UI;

using Rhino.UI;

using Eto.Forms;
using PollinationSDK.Wrapper;
using Core.Runner;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_RunSimulation : Rhino.Commands.Command
    {
        public PO_RunSimulation()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            Instance = this;
            // Suppresses OLE busy/not-responding alerts while the plug-in runs long work such as
            // the modal simulation dialog.
            HostUtils.DisplayOleAlerts(false);
        }

        ///<summary>The only instance of this command.</summary>
        public static PO_RunSimulation Instance
        {
            get; private set;
        }

        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName
        {
            get { return "PO_RunSimulation"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Every command checks the licence first and cancels with the reason printed, before
            // touching the document.
            if (!Core.Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Cancel;
            }

            try
            {
                var rc = Result.Cancel;
                // Only interactive runs are supported; a scripted run prints a notice and returns
                // Cancel.
                if (mode == RunMode.Interactive)
                {
                    RunSetting runSetting = new RunSetting();
                    runSetting.LBTFolder = Core.Utility.LadybugToolsFolder;
                    runSetting.RunFolder = Core.Utility.SimulaitonFolder();
                    // pop up run simulation dialog
                    Dialog_RunSimulation dialog_RunSimulation =
                        new Dialog_RunSimulation("rhino", "csharp",
                            runSetting);

                    // A null or empty list means the dialog was closed without scheduling any job,
                    // and nothing is recorded.
                    List<ScheduledJobInfo> infos =
                        dialog_RunSimulation.ShowModal(RhinoEtoApp.MainWindow);
                    if (infos != null && infos.Any())
                    {
                        var simInfo = infos;
                        // Each scheduled job becomes one result package on the current model, so
                        // results can be reopened later.
                        var resultPackages = simInfo.Select(c => new JobResultPackage(c));
                        Core.ModelEntity.CurrentModel.ResultPackages.AddRange(resultPackages);
                    }
                }
                else
                {
                    // find the name of the method
                    string noImplementation = string.Format($"Scriptable version of {EnglishName} command not implemented.");
                    RhinoApp.WriteLine(noImplementation);
                    return rc;
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                Core.Utility.ShowMessage(e);
                RhinoApp.WriteLine(e.Message);
                return Result.Cancel;
            }
        }
    }
}
