/*
 * Lets a Grasshopper component pick or edit Honeybee energy constructions from the current Rhino
 * model. GetRhinoModel loads a properties-only Honeybee model and removes resource groups the
 * construction dialogs do not use. GetObjectFromRhino passes that model's energy properties to the
 * construction manager dialog and keeps what it returns. EditObject merges an incoming model into
 * the Rhino one and edits the incoming model's first construction. Both overrides return null when
 * the dialog is cancelled, and GetObjectFromRhino also returns null when the document has no
 * model.
 */
using Grasshopper.Kernel;
using HoneybeeSchema.Energy;
using HoneybeeSchema;
using Core;
using Rhino.UI;
using Eto.Forms;
using System.Drawing;
using System;
using System.Linq;

namespace Zaldetec.HB.GH
{
    public class PO_Construction : PO_BaseResourceComponent
    {
        protected override Bitmap Icon => Resource.OpaqueConstruction;
        public override Guid ComponentGuid => new Guid("DB8CBAC6-F7F5-4762-BCAC-CF680F3D70E3");
        public PO_Construction() : base("PO Construction", "Construction", "Contains a collection of Honeybee construction")
        {
        }


        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.Construction;
        /// <summary>
        /// A new delegate is built each time this property is read; it resolves an identifier
        /// through PythonObjectHelper.GetConstructionByIdentifier.
        /// </summary>
        internal override Func<string, object> _action_object_by_id => new Func<string, object>(PythonObjectHelper.GetConstructionByIdentifier);
        internal override string _python_model_path => "model.properties.energy.constructions";

        /// <summary>
        /// Returns null, after telling the user, when there is no current model. Radiance and
        /// several energy groups are set to null, but Constructions and Materials are left in
        /// place, so the dialogs still see the document's constructions and the materials they may
        /// use.
        /// </summary>
        private Model GetRhinoModel()
        {
            var model = ModelEntity.CurrentModel?.GetHBModelWithPropertiesOnly(true, false);
            if (model == null)
            {
                Dialogs.ShowTextDialog("No valid model in the current Rhino document!", "Pollination");
                return null;
            }

            model.Properties.Radiance = null;
            model.Properties.Energy.ConstructionSets = null;
            model.Properties.Energy.ProgramTypes = null;
            model.Properties.Energy.Schedules = null;
            model.Properties.Energy.ScheduleTypeLimits = null;
            model.Properties.Energy.Hvacs = null;
            model.Properties.Energy.Shws = null;

            return model;
        }

        protected override Model GetObjectFromRhino()
        {
            var model = GetRhinoModel();
            if (model == null)
            {
                return null;
            }

            var energyProperties = model.Properties.Energy;
            var dialog = new Honeybee.UI.Dialog_ConstructionManager(ref energyProperties, true);
            var props = dialog.ShowModal(RhinoEtoApp.MainWindow);

            // if escaped dialog manually
            if (props == null)
            {
                return null;
            }

            // Emptying the list first means the output model carries only the constructions the
            // dialog returned, not every construction from the document.
            model.Properties.Energy.Constructions.Clear();
            model.Properties.Energy.AddConstructions(props);

            return model;
        }

        protected override Model EditObject(Model model)
        {
            var currentModel = GetRhinoModel();
            // From here on the caller's model is only read; merging and editing act on outputModel
            // and currentModel.
            var outputModel = model.DuplicateModel();
            if (currentModel != null)
            {
                currentModel.MergeModelProperties(outputModel);
            }
            else
            {
                // With no Rhino model, the duplicate becomes the model that is edited and
                // returned.
                currentModel = outputModel;
            }

            // create the dialog
            var energyProperties = currentModel.Properties.Energy;
            // FirstOrDefault gives null when the incoming model has no constructions, and that
            // null goes to the dialog as is; any further constructions are ignored.
            var con = outputModel.Properties.Energy.ConstructionList.FirstOrDefault();
            var dialog = new Honeybee.UI.Dialog_Construction(energyProperties, con, false);
            var result = dialog.ShowModal();

            // if escaped dialog manually
            if (result == null)
            {
                return null;
            }

            // Clearing before adding leaves the edited construction as the only construction in
            // the returned model.
            currentModel.Properties.Energy.Constructions.Clear();
            currentModel.Properties.Energy.AddConstruction(result);
            return currentModel;
        }
    }
}
