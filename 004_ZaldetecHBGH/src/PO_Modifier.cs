/*
 * Lets a Grasshopper component pick or edit Honeybee radiance modifiers from the current Rhino
 * model. GetRhinoModel drops the energy data and rebuilds the radiance properties so that they
 * hold modifiers alone. GetObjectFromRhino shows the modifier manager and keeps its selection.
 * EditObject merges an incoming model into the Rhino one and edits its first modifier through a
 * helper. A cancelled dialog makes either override return null.
 */
using Grasshopper.Kernel;
using HoneybeeSchema.Radiance;
using HoneybeeSchema;
using Core;
using Rhino.UI;
using Eto.Forms;
using System.Drawing;
using System;
using System.Linq;

namespace Zaldetec.HB.GH
{
    public class PO_Modifier : PO_BaseResourceComponent
    {
        public override Guid ComponentGuid => new Guid("ED4D6A9B-DD16-4CDE-8236-8318B974F3FB");
        protected override Bitmap Icon => Resource.MetalMaterial;
        public PO_Modifier() : base("PO Modifier", "Modifier", "Contains a collection of Honeybee modifiers")
        {
        }

        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.Modifier;
        internal override Func<string, object> _action_object_by_id => new Func<string, object>(PythonObjectHelper.GetModifierByIdentifier);
        internal override string _python_model_path => "model.properties.radiance.modifiers";

        /// <summary>
        /// The flags passed here are reversed from the energy components, and the energy properties
        /// are nulled below. Returns null, after a message, when the document has no model.
        /// </summary>
        private Model GetRhinoModel()
        {
            var model = ModelEntity.CurrentModel?.GetHBModelWithPropertiesOnly(false, true);
            if (model == null)
            {
                Dialogs.ShowTextDialog("No valid model in the current Rhino document!", "Pollination");
                return null;
            }

            // The modifiers are copied into a list before the radiance properties are replaced,
            // then added back to a radiance object built with all four arguments null.
            var modifiers = model.Properties.Radiance.ModifierList.ToList();
            model.Properties.Energy = null;
            model.Properties.Radiance = new ModelRadianceProperties(null, null, null, null);
            model.AddModifiers(modifiers);

            return model;
        }

        protected override Model GetObjectFromRhino()
        {
            var model = GetRhinoModel();
            if (model == null)
            {
                return null;
            }
           
            var radProperties = model.Properties.Radiance;
            var dialog = new Honeybee.UI.Dialog_ModifierManager(ref radProperties, true);
            var props = dialog.ShowModal(RhinoEtoApp.MainWindow);

            // if escaped dialog manually
            if (props == null)
            {
                return null;
            }

            // Clearing before adding makes the output hold only the modifiers the manager
            // returned.
            model.Properties.Radiance.Modifiers.Clear();
            model.Properties.Radiance.AddModifiers(props);

            return model;
        }

        protected override Model EditObject(Model model)
        {
            var currentModel = GetRhinoModel();
            // The caller's model is only read through this duplicate; without a Rhino model, the
            // duplicate itself is edited and returned.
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
            var mod = outputModel.Properties.Radiance.ModifierList.FirstOrDefault();
            // EditModifier returns the edited modifier directly, or null when cancelled. When the
            // incoming model has no modifiers, mod is null and is passed on as is.
            var dialog = Honeybee.UI.DialogHelper.EditModifier(mod, false, RhinoEtoApp.MainWindow);
            var result = dialog;

            // if escaped dialog manually
            if (result == null)
            {
                return null;
            }

            // Clearing first leaves the edited modifier as the only modifier in the returned
            // model.
            currentModel.Properties.Radiance.Modifiers.Clear();
            currentModel.Properties.Radiance.AddModifier(result);
            return currentModel;
        }
    }
}
