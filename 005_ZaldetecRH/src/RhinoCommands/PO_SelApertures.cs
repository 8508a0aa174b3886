/*
 * Selects every Aperture object in the document that is neither deleted nor hidden, once the
 * license check passes; a failed check prints its message and returns Cancel. The scan runs
 * between SetSingleSelectMode(true) and RestateSelectMode, and nothing is deselected first, so the
 * matches are added to whatever was already selected.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelApertures : Command
    {
        static PO_SelApertures _instance;
        public PO_SelApertures()
        {
            _instance = this;
        }

        public static PO_SelApertures Instance => _instance;

        public override string EnglishName => "PO_SelApertures";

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
                    if (rhinoObject is Core.Objects.ApertureObject apertureObject)
                    {
                        if (apertureObject.IsDeleted || apertureObject.IsHidden) { continue; }
                        // Select(true, true) turns selection on and keeps the highlight in step in
                        // the same call.
                        apertureObject.Select(true, true);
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
