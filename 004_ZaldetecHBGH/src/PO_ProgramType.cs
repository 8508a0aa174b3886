/*
 * Lets a user pick or edit Honeybee energy program types in modal dialogs, and supplies the
 * resource type, identifier lookup and Python path that PO_BaseResourceComponent needs.
 * GetObjectFromRhino and EditObject both start from GetRhinoModel, which builds a properties-only
 * model of the current Rhino document. Each hands the whole ModelProperties to a dialog. On a
 * non-null result it replaces the model's program types with that result; otherwise it returns
 * null.
 */
using System;
using System.Drawing;
using Honeybee.UI;
using Grasshopper.Kernel;
using Eto.Forms;
using HoneybeeSchema;
using Core;
using Rhino.UI;
using System.Linq;

namespace Zaldetec.HB.GH
{
    public class PO_ProgramType : PO_BaseResourceComponent
    {
        protected override Bitmap Icon => Resource.ProgramType;
        public override Guid ComponentGuid => new Guid("94160889-E80E-4110-B900-B2EA0C544C5B");
        public PO_ProgramType()
            : base("PO ProgramType", "ProgramType", "Contains a collection of Honeybee program types") { }

        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.ProgramType;
        internal override Func<string, object> _action_object_by_id => PythonObjectHelper.GetProgramByIdentifier;
        internal override string _python_model_path => "model.properties.energy.program_types";

        /// <summary>
        /// Returns null after a message when there is no current model; otherwise radiance,
        /// construction sets, HVACs and SHWs are nulled, which leaves program types and the other
        /// energy resources.
        /// </summary>
        private Model GetRhinoModel()
        {
            var entity = ModelEntity.CurrentModel;
            if (entity == null)
            {
                Dialogs.ShowTextDialog("No valid model in the current Rhino document!", "Pollination");
                return null;
            }
            var hbmodel = entity.GetHBModelWithPropertiesOnly(includeEnergyOutside: true, includeRadOutside: false);
            hbmodel.Properties.Radiance = null;
            hbmodel.Properties.Energy.ConstructionSets = null;
            hbmodel.Properties.Energy.Hvacs = null;
            hbmodel.Properties.Energy.Shws = null;
            return hbmodel;
        }

        protected override Model GetObjectFromRhino()
        {
            var hbmodel = GetRhinoModel();
            if (hbmodel == null) return null;

            ModelProperties prop = hbmodel.Properties;

            Dialog_ProgramTypeManager mgr = new Dialog_ProgramTypeManager(ref prop, true);

            var programs = mgr.ShowModal(RhinoEtoApp.MainWindow);
            if (programs == null) { return null; }

            // Clear before adding so the output holds only the programs the manager dialog
            // returned.
            hbmodel.Properties.Energy.ProgramTypes.Clear();
            hbmodel.Properties.Energy.AddProgramTypes(programs);
            return hbmodel;
        }

        protected override Model EditObject(Model model)
        {
            var hbmodel = GetRhinoModel();
            var inputModel = model.DuplicateModel();

            // Falls back to the duplicate of the input when GetRhinoModel found no document model.
            if (hbmodel != null) hbmodel.MergeModelProperties(inputModel);
            else hbmodel = inputModel;

            ModelProperties prop = hbmodel.Properties;

            // OfType skips entries that are not ProgramTypeAbridged, so the first matching entry
            // is edited; program is null if there is none.
            var program = inputModel.Properties.Energy.ProgramTypeList
                .OfType<ProgramTypeAbridged>()
                .FirstOrDefault();

            Dialog_ProgramType dialog =
                new Dialog_ProgramType(ref prop, program, false);

            // Unlike the other dialogs here, this one is shown without the Rhino main window as
            // owner.
            var result = dialog.ShowModal();
            if (result == null) { return null; }

            hbmodel.Properties.Energy.ProgramTypes.Clear();
            hbmodel.Properties.Energy.AddProgramType(result);

            return hbmodel;
        }
    }
}
