/*
 * Inherits PO_EditShadeProperties under an older command name, but replaces RunCommand so that it
 * only shows a message naming the newer command.
 */
using Rhino;
using Rhino.UI;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input.Custom;

using Core;
using Core.Objects;
using Honeybee.UI;
using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SetShadeProperties : PO_EditShadeProperties
    {
        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_SetShadeProperties";

        /// <summary>
        /// Skips the license check, selection and editing entirely, and returns Result.Nothing once
        /// the message is closed.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Dialogs.ShowMessage($"{EnglishName} is deprecated, please use {nameof(PO_EditShadeProperties)} instead.", "Pollination");
            return Result.Nothing;
        }
    }
}
