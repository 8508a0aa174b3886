/*
 * Opens a fixed user manual web page through the shell and echoes the address to the command line.
 * Any failure is shown as a message and fails the command.
 */
using Core;
using Rhino;
using Rhino.Commands;
using System;
using System.Diagnostics;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_UserManual : Command
    {
        public PO_UserManual()
        {
            Instance = this;
        }

        public static PO_UserManual Instance { get; private set; }

        public override string EnglishName => "PO_UserManual";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                var url = "https://docs.plugin-guide.example/user-manual/rhino-plugin/getting-started";
                RhinoApp.WriteLine($"Opening {url} in the browser");

                // Hands the URL to the operating system's registered handler. An exception from a
                // missing handler ends in the catch below.
                System.Diagnostics.Process.Start(url);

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
