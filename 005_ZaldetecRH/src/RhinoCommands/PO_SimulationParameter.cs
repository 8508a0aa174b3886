/*
 * Lets the user edit the current model's simulation parameter in a dialog. A successful edit is
 * written back to the model. After the license check, RunCommand reads the existing value and
 * passes it to getPropFromUser. That method returns an edited copy, or null when nothing valid
 * comes back.
 */
using System;

using Rhino;
using Rhino.Commands;
using HoneybeeSchema;
using Rhino.UI;

using Honeybee.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_SimulationParameter : Command
    {
        static PO_SimulationParameter _instance;
        public PO_SimulationParameter()
        {
            _instance = this;
        }

        /// <summary>The only instance of the PO_SimulationParameter command.</summary>
        public static PO_SimulationParameter Instance
        {
            get { return _instance; }
        }

        public override string EnglishName => "PO_SimulationParameter";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Core.Utility.CheckIfLicensed(out string info))
            {
                RhinoApp.WriteLine(info);
                return Result.Cancel;
            }

            try
            {
                //check to see if the current prop exists
                var model = Core.ModelEntity.CurrentModel;
                var cp = model.GetSimulationParameter();
                var prop = getPropFromUser(doc, mode, cp);

                // A null result leaves the model's simulation parameter as it was, and the command
                // still reports success.
                if (prop != null) { model.SetSimulationParameter(prop); }

                return Result.Success;
            }
            catch (Exception e)
            {
                Core.Utility.ShowMessage(e);
                return Result.Cancel;
            }
        }

        /// <summary>
        /// The result is built from the JSON text of the given parameter, or of a new
        /// SimulationParameter when none is given. That keeps the dialog's edits off the model's
        /// object until the caller sets the result.
        /// </summary>
        private SimulationParameter getPropFromUser(RhinoDoc doc, RunMode mode, SimulationParameter prop = null)
        {
            // copy
            var cProp = prop ?? new SimulationParameter();
            cProp = SimulationParameter.FromJson(cProp.ToJson());

            if (mode == RunMode.Interactive)
            {
                // pop up simulation parameter dialog
                var dialog = new Dialog_SimulationParameter(cProp);
                // The dialog's return value replaces the copy. A null return falls through to the
                // null check below.
                var newProp = dialog.ShowModal(RhinoEtoApp.MainWindow);
                cProp = newProp;
            }
            else
            {
                // find the name of the method
                string noImplementation = string.Format($"Scriptable version of {EnglishName} command not implemented.");
                // In a scripted run the copy is left as it was and is still returned, so the
                // caller sets it back on the model unchanged.
                RhinoApp.WriteLine(noImplementation);
            }

            // Only a null result from the dialog reaches this branch. It prints a notice and
            // returns null, so the model is not updated.
            if (cProp == null)
            {
                // user didn't change any process 
                RhinoApp.WriteLine("No valid room energy property was set!");
                return null;
            }

            return cProp;
        }
    }
}
