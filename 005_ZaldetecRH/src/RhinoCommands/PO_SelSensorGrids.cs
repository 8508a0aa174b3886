/*
 * Selects every SensorGridObject in the document that is neither deleted nor hidden, once the
 * license check passes; a failed check prints its message and returns Cancel. Earlier selections
 * are kept, and no select-mode switch surrounds the loop.
 */
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SelSensorGrids : Command
    {
        private static PO_SelSensorGrids _instance;
        public PO_SelSensorGrids()
        {
            _instance = this;
        }

        public static PO_SelSensorGrids Instance => _instance;

        public override string EnglishName => "PO_SelSensorGrids";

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
                    if (rhinoObject is Core.Objects.SensorGridObject sensorGridObject)
                    {
                        if (sensorGridObject.IsDeleted || sensorGridObject.IsHidden) { continue; }
                        // Selection goes through the document's object table by Id rather than
                        // through a call on the object itself.
                        doc.Objects.Select(sensorGridObject.Id);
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
