/*
 * Compares the plugin assembly's version with the latest "rhino" version reported by the
 * Pollination SDK. If a newer version exists and the user agrees, it opens the download link. The
 * result codes separate the outcomes: Nothing when the server gives no answer or the plugin is
 * current, Cancel when the user declines, Success after the link is launched, and Failure on any
 * exception.
 */
using System;
using Core;
using Eto.Forms;
using PollinationSDK;
using Rhino;
using Rhino.Commands;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_CheckUpdates : Rhino.Commands.Command
    {
        public PO_CheckUpdates()
        {
            _instance = this;
        }

        ///<summary>The only instance of this command.</summary>
        static PO_CheckUpdates _instance;
        public static PO_CheckUpdates Instance => _instance;

        /// <returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_CheckUpdates";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // A null result is treated as a connection failure, not as there being no newer
                // version.
                var latest = Utilities.GetLatestVersion("rhino");
                if (latest == null)
                {
                    Utility.ShowMessage("Failed to connect to the Pollination server, please check it again later!");
                    return Result.Nothing;
                }

                var current = Utility.GetRhinoPluginAssembly().GetName().Version;
                // System.Version compares component by component, so 1.2.10 counts as newer than
                // 1.2.9; an equal or higher current version falls to the else branch.
                if (current < latest)
                {
                    var msg = $"Found a new version {latest} and your current version is {current}!" +
                              Environment.NewLine + 
                              "Do you want to download the new plugin?";

                    var q = MessageBox.Show(msg, MessageBoxButtons.YesNo, MessageBoxType.Question);
                    if (q != DialogResult.Yes)
                        return Result.Cancel;

                    var url = Utilities.GetDownloadTheLatestVersionUrl("rhino");
                    RhinoApp.WriteLine("Opening " + url);
                    // Hands the URL to the operating system to open; nothing is downloaded inside
                    // Rhino.
                    System.Diagnostics.Process.Start(url);
                }
                else
                {
                    Utility.ShowMessage("Your current version is the most updated version!");
                    return Result.Nothing;
                }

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
