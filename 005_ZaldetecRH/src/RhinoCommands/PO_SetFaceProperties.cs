/*
 * Keeps the command name PO_SetFaceProperties but only shows a message pointing to
 * PO_EditFaceProperties and returns Cancel, so nothing is selected or changed.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;

using Core.Objects;
using HoneybeeSchema;
using Core;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SetFaceProperties : PO_EditFaceProperties
    {
        public override string EnglishName
        {
            get { return "PO_SetFaceProperties"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Dialogs.ShowMessage("PO_SetFaceProperties is deprecated, please use PO_EditFaceProperties instead.","Zaldetec");
            return Result.Cancel;
        }
    }
}
