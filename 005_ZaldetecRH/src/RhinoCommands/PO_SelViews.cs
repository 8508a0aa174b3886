/*
 * Selects every ViewObject in the document that is neither deleted nor hidden, once the license
 * check passes; a failed check prints its message and returns Cancel. Earlier selections are kept.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelViews : Command
    {
        private static PO_SelViews _instance;
        public PO_SelViews()
        {
            _instance = this;
        }

        public static PO_SelViews Instance => _instance;

        public override string EnglishName => "PO_SelViews";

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
                    if (rhinoObject is Core.Objects.ViewObject viewObject)
                    {
                        if (viewObject.IsDeleted || viewObject.IsHidden) { continue; }
                        // Selection goes through the document's object table by Id rather than
                        // through a call on the object itself.
                        doc.Objects.Select(viewObject.Id);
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
