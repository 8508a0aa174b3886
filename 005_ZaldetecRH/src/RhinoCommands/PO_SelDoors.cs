/*
 * Selects every Door object in the document that is neither deleted nor hidden, once the license
 * check passes; a failed check prints its message and returns Cancel. The scan runs between
 * SetSingleSelectMode(true) and RestateSelectMode, and nothing is deselected first, so the doors
 * are added to the current selection.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelDoors : Command
    {
        private static PO_SelDoors _instance;
        public PO_SelDoors()
        {
            _instance = this;
        }

        public static PO_SelDoors Instance => _instance;

        public override string EnglishName => "PO_SelDoors";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Core.Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Cancel;
            }

            try
            {
                Core.Setting.SetSingleSelectMode(true);

                foreach (RhinoObject rhinoObject in doc.Objects)
                {
                    if (rhinoObject is Core.Objects.DoorObject doorObject)
                    {
                        if (doorObject.IsDeleted || doorObject.IsHidden) { continue; }
                        // Select(true, true) turns selection on and keeps the highlight in step in
                        // the same call.
                        doorObject.Select(true, true);
                    }
                }

                Core.Setting.RestateSelectMode();

                return Result.Success;
            }
            catch (System.Exception ex)
            {
                // Any exception is shown to the user and the command ends as cancelled.
                Core.Utility.ShowMessage(ex);
                return Result.Cancel;
            }
        }
    }
}
