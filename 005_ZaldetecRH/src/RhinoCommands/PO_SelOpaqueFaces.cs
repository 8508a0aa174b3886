/*
 * Calls SelectAndHighlight on each OrphanedFaceObject in the document that is neither deleted nor
 * hidden, once the license check passes; a failed check prints its message and returns Cancel. No
 * select-mode switch surrounds the loop, and earlier selections are left in place.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelOpaqueFaces : Command
    {
        private static PO_SelOpaqueFaces _instance;
        public PO_SelOpaqueFaces()
        {
            _instance = this;
        }

        public static PO_SelOpaqueFaces Instance => _instance;

        public override string EnglishName => "PO_SelOpaqueFaces";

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
                    if (rhinoObject is Core.Objects.OrphanedFaceObject opaqueFaceObject)
                    {
                        // Deleted and hidden objects are passed over, so only visible geometry
                        // ends up selected.
                        if (opaqueFaceObject.IsDeleted || opaqueFaceObject.IsHidden) { continue; }
                        opaqueFaceObject.SelectAndHighlight();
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
