/*
 * Calls SelectAndHighlight on each RoomObject in the document that is neither deleted nor hidden,
 * once the license check passes; a failed check prints its message and returns Cancel. Earlier
 * selections are kept, and no select-mode switch surrounds the loop.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelRooms : Command
    {
        static PO_SelRooms _instance;
        public PO_SelRooms()
        {
            _instance = this;
        }

        public static PO_SelRooms Instance => _instance;

        public override string EnglishName => "PO_SelRooms";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Core.Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Cancel;
            }

            try
            {
                foreach (RhinoObject rhinoObject in doc.Objects)
                {
                    if (rhinoObject is Core.Objects.RoomObject roomObject)
                    {
                        // Deleted and hidden rooms are passed over.
                        if (roomObject.IsDeleted || roomObject.IsHidden) { continue; }
                        roomObject.SelectAndHighlight();
                    }
                }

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
