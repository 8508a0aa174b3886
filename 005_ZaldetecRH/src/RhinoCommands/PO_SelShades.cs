/*
 * Selects the visible, undeleted ShadeObjects whose HBObjectCopy is not detached, after the
 * license check passes. PO_SelSiteContexts takes the detached ones, so between them the two
 * commands split the document's visible shades by that one flag.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelShades : Command
    {
        private static PO_SelShades _instance;
        public PO_SelShades()
        {
            _instance = this;
        }

        public static PO_SelShades Instance => _instance;

        public override string EnglishName => "PO_SelShades";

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
                    if (rhinoObject is Core.Objects.ShadeObject shadeObject)
                    {
                        // A detached shade is skipped here; that is the only test that differs
                        // from PO_SelSiteContexts.
                        if (shadeObject.IsDeleted || shadeObject.IsHidden || shadeObject.HBObjectCopy.IsDetached) { continue; }
                        // Select(true, true) turns selection on and keeps the highlight in step.
                        shadeObject.Select(true, true);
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
