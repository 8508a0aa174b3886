/*
 * Opens the license manager dialog modally over the Rhino main window, passing "rhino_plugin". Any
 * exception is shown and reported as Failure. This command does not call the license check the
 * other commands run, so it works without a license.
 */
using System;

using Rhino;
using Rhino.Commands;

using Core;
using Zaldetec.UI;

using Result = Rhino.Commands.Result;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_LicenseManager : Command
    {
        public PO_LicenseManager() => Instance = this;

        public static PO_LicenseManager Instance { get; private set; }

        public override string EnglishName => "PO_LicenseManager";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                var lm = new Dialog_LicenseManager("rhino_plugin");
                lm.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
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
