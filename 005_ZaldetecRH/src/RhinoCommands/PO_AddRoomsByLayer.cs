/*
 * Runs a licensed Rhino command that opens the add-rooms-by-layer dialog over the main window and
 * redraws the views once the dialog returns. The license check comes first; if it fails, its
 * message is printed and the command fails without opening anything. Any exception thrown while
 * building or showing the dialog is reported through Utility.ShowMessage and turns into
 * Result.Failure.
 */
using System;
using Eto.Forms;
using Core;
using Zaldetec.RH.UI;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddRoomsByLayer : Rhino.Commands.Command
    {
        private static PO_AddRoomsByLayer _instance;
        public PO_AddRoomsByLayer()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_AddRoomsByLayer command.</summary>
        public static PO_AddRoomsByLayer Instance => _instance;

        public override string EnglishName => "PO_AddRoomsByLayer";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //Call Check Licence here
            if (!Utility.CheckIfLicensed(out string license))
            {
                RhinoApp.WriteLine(license);
                return Result.Failure;
            }

            try
            {
                //Call up the dialog
                Dialog_AddRoomsByLayer dialog = new Dialog_AddRoomsByLayer(doc);
                // The handler disposes the dialog as soon as it closes, so nothing after ShowModal
                // should touch the dialog object.
                dialog.Closed += (s, e) => { dialog.Dispose(); };
                dialog.ShowModal(RhinoEtoApp.MainWindow);

                // ShowModal blocks until the dialog closes, so this redraw shows whatever the
                // dialog changed in the document.
                doc.Views.Redraw();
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
