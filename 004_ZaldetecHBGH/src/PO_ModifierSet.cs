/*
 * Lets a user pick or edit Honeybee radiance modifier sets in modal dialogs, and fills in the
 * resource type, identifier lookup and Python path that PO_BaseResourceComponent asks for.
 * GetObjectFromRhino and EditObject both start from GetRhinoModel, a properties-only model of the
 * current Rhino document. Each opens a dialog on that model's radiance properties. A non-null
 * result replaces the model's modifier sets, and a null one makes the method return null.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Honeybee.UI;
using Eto.Forms;
using HoneybeeSchema;
using Core;
using Rhino.UI;

namespace Zaldetec.HB.GH
{
    public class PO_ModifierSet : PO_BaseResourceComponent
    {
        public override Guid ComponentGuid => new Guid("74D262B3-7E46-4B6F-89D9-DA2DA69A4051");
        protected override Bitmap Icon => Resource.ModifierSet;

        public PO_ModifierSet()
            : base("PO ModifierSet", "ModifierSet", "Contains a collection of Honeybee modifier sets") { }

        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.ModifierSet;
        internal override Func<string, object> _action_object_by_id => PythonObjectHelper.GetModifierSetByIdentifier;
        internal override string _python_model_path => "model.properties.radiance.modifier_sets";

        /// <summary>
        /// Shows a message and returns null when the document has no current model; otherwise
        /// Energy is nulled so only radiance properties remain.
        /// </summary>
        private Model GetRhinoModel()
        {
            var entity = ModelEntity.CurrentModel;
            if (entity == null)
            {
                Dialogs.ShowTextDialog("No valid model in the current Rhino document!", "Pollination");
                return null;
            }
            var hbmodel = entity.GetHBModelWithPropertiesOnly(includeEnergyOutside: false, includeRadOutside: true);
            hbmodel.Properties.Energy = null;
            return hbmodel;
        }

        protected override Model GetObjectFromRhino()
        {
            var hbmodel = GetRhinoModel();
            if (hbmodel == null) return null;

            var prop = hbmodel.Properties.Radiance;

            Dialog_ModifierSetManager mgr = new Dialog_ModifierSetManager(ref prop, true);

            var modifierSets = mgr.ShowModal(RhinoEtoApp.MainWindow);
            if (modifierSets == null) { return null; }

            // Clearing first leaves exactly the sets returned by the manager dialog.
            hbmodel.Properties.Radiance.ModifierSets.Clear();
            hbmodel.Properties.Radiance.AddModifierSets(modifierSets);
            return hbmodel;
        }

        protected override Model EditObject(Model model)
        {
            // With no document model, GetRhinoModel has already shown its message and the
            // duplicate is used alone.
            var hbmodel = GetRhinoModel();
            var inputModel = model.DuplicateModel();

            if (hbmodel != null) hbmodel.MergeModelProperties(inputModel);
            else hbmodel = inputModel;

            var prop = hbmodel.Properties.Radiance;

            // Only the first modifier set is edited; ms is null when the list is empty or its
            // first entry is not a ModifierSetAbridged.
            ModifierSetAbridged ms = inputModel.Properties.Radiance.ModifierSetList.FirstOrDefault() as ModifierSetAbridged;

            Dialog_ModifierSet dialog =
                new Dialog_ModifierSet(ref prop, ms, false);

            var radiance_ms = dialog.ShowModal(RhinoEtoApp.MainWindow);

            if (radiance_ms == null) { return null; }

            hbmodel.Properties.Radiance.ModifierSets.Clear();
            hbmodel.Properties.Radiance.AddModifierSet(radiance_ms);

            return hbmodel;
        }

    }
}
