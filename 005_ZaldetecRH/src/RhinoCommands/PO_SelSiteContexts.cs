/*
 * Selects the visible, undeleted ShadeObjects whose HBObjectCopy is detached, after the license
 * check passes. PO_SelShades takes the shades that are not detached, so the two commands split the
 * document's visible shades by that one flag.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelSiteContexts : Command
    {
        private static PO_SelSiteContexts _instance;
        public PO_SelSiteContexts()
        {
            _instance = this;
        }

        public static PO_SelSiteContexts Instance => _instance;

        public override string EnglishName => "PO_SelSiteContexts";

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
                        // The negated IsDetached test keeps only the detached shades, the reverse
                        // of PO_SelShades.
                        if (shadeObject.IsDeleted || shadeObject.IsHidden || !shadeObject.HBObjectCopy.IsDetached) { continue; }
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
