/*
 * Lets a Grasshopper component pick or edit Honeybee construction sets from the current Rhino
 * model. GetRhinoModel loads a properties-only Honeybee model and strips radiance data, program
 * types, HVAC and service hot water groups. GetObjectFromRhino runs the construction set manager
 * on that model and keeps its selection. EditObject merges an incoming model into it and edits the
 * first abridged construction set. A cancelled dialog makes either override return null.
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
    public class PO_ConstructionSet : PO_BaseResourceComponent
    {
        protected override Bitmap Icon => Resource.ConstructionSet;
        public override Guid ComponentGuid => new Guid("ECE9EC94-0DB1-4BE4-B212-A6EB909F50BE");
        public PO_ConstructionSet() : base("PO ConstructionSet", "ConstructionSet", "Contains a collection of Honeybee construction sets")
        {
        }

        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.ConstructionSet;
        internal override Func<string, object> _action_object_by_id => new Func<string, object>(PythonObjectHelper.GetConstructionSetByIdentifier);
        internal override string _python_model_path => "model.properties.energy.construction_sets";

        /// <summary>
        /// Fewer groups are removed than for constructions: schedules, constructions and materials
        /// are not nulled, so the set dialogs can still reach them. Returns null, after a message,
        /// when the document has no model.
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
            model.Properties.Energy.ProgramTypes = null;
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
            var dialog = new Honeybee.UI.Dialog_ConstructionSetManager(ref energyProperties, true);
            var props = dialog.ShowModal(RhinoEtoApp.MainWindow);

            // if escaped dialog manually
            if (props == null)
            {
                return null;
            }

            // The document's sets are dropped before the chosen ones are added, so the output
            // holds only the dialog's selection.
            model.Properties.Energy.ConstructionSets.Clear();
            model.Properties.Energy.AddConstructionSets(props);

            return model;
        }

        protected override Model EditObject(Model model)
        {
            var currentModel = GetRhinoModel();
            // The caller's model is only read through this duplicate; merging and editing act on
            // outputModel and currentModel.
            var outputModel = model.DuplicateModel();
            if (currentModel != null)
            {
                currentModel.MergeModelProperties(outputModel);
            }
            else
            {
                currentModel = outputModel;
            }

            // create the dialog
            var energyProperties = currentModel.Properties.Energy;
            // OfType skips any entry that is not a ConstructionSetAbridged; if none is found, con
            // is null and is passed to the dialog as is.
            var con = outputModel.Properties.Energy.ConstructionSetList
                .OfType<ConstructionSetAbridged>().FirstOrDefault();
            var dialog = new Honeybee.UI.Dialog_ConstructionSet(ref energyProperties, con, false);
            var result = dialog.ShowModal();

            // if escaped dialog manually
            if (result == null)
            {
                return null;
            }

            // Clearing first leaves the edited set as the only construction set in the returned
            // model.
            currentModel.Properties.Energy.ConstructionSets.Clear();
            currentModel.Properties.Energy.AddConstructionSet(result);
            return currentModel;
        }
    }
}
