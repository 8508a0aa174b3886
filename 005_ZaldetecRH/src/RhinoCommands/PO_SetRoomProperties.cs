/*
 * Inherits PO_EditRoomProperties under the old name, but its RunCommand only shows a message
 * pointing to the newer command.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;

using Core.Objects;
using HoneybeeSchema;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SetRoomProperties : PO_EditRoomProperties
    {
        ///<returns>The command name as it appears on the Rhino command line.</returns>
        public override string EnglishName => "PO_SetRoomProperties";

        /// <summary>
        /// No license check or selection happens; Result.Nothing is returned after the message.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Dialogs.ShowMessage($"{EnglishName} is deprecated, please use {nameof(PO_EditRoomProperties)} instead.", "Pollination");
            return Result.Nothing;
            
        }
    }
}
