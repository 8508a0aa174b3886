/*
 * Lets a Grasshopper component pick or edit Honeybee energy materials from the current Rhino
 * model. GetRhinoModel rebuilds the model's energy properties so that they hold materials alone.
 * GetObjectFromRhino shows the material manager and keeps the chosen materials. EditObject merges
 * an incoming model into the Rhino one and edits only the incoming model's first material. A
 * cancelled dialog makes either override return null.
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
    public class PO_Material : PO_BaseResourceComponent
    {
        protected override Bitmap Icon => Resource.EnergyMaterial;
        public override Guid ComponentGuid => new Guid("2A06786A-F9D5-4D1D-AAEF-07584A40BFA4");
        public PO_Material() : base("PO Material", "Material", "Contains a collection of Honeybee materials")
        {
        }

        internal override ModelEntity.ResourceObjectType _objectType => ModelEntity.ResourceObjectType.Material;
        internal override Func<string, object> _action_object_by_id => new Func<string, object>(PythonObjectHelper.GetMaterialByIdentifier);
        internal override string _python_model_path => "model.properties.energy.materials";

        /// <summary>
        /// Returns null, after a message, when the document has no model.
        /// </summary>
        private Model GetRhinoModel()
        {
            var model = ModelEntity.CurrentModel?.GetHBModelWithPropertiesOnly(true, false);
            if (model == null)
            {
                Dialogs.ShowTextDialog("No valid model in the current Rhino document!", "Pollination");
                return null;
            }

            // ToList snapshots the materials before the energy properties they belong to are
            // replaced on the next line.
            var materials = model.Properties.Energy.MaterialList.ToList();
            // Every group is reset to null, and the saved materials are then added back, so the
            // model's energy data is reduced to materials.
            model.Properties.Energy = new ModelEnergyProperties(null, null, null, null, null, null, null, null, null);
            model.Properties.Radiance = null;
            model.AddMaterials(materials);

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
            var dialog = new Honeybee.UI.Dialog_MaterialManager(ref energyProperties, true);
            var props = dialog.ShowModal(RhinoEtoApp.MainWindow);

            // if escaped dialog manually
            if (props == null)
            {
                return null;
            }

            // Clearing before adding makes the output hold only the materials the manager
            // returned.
            model.Properties.Energy.Materials.Clear();
            model.Properties.Energy.AddMaterials(props);

            return model;
        }

        protected override Model EditObject(Model model)
        {
            var currentModel = GetRhinoModel();
            // The caller's model is only read through this duplicate; when there is no Rhino
            // model, the duplicate itself is edited and returned.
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
            var mat = outputModel.Properties.Energy.MaterialList.FirstOrDefault();
            // Unlike the construction dialogs, this dialog receives only the material, not the
            // energy properties.
            var dialog = new Honeybee.UI.Dialog_Material(mat, false);
            var result = dialog.ShowModal();

            // if escaped dialog manually
            if (result == null)
            {
                return null;
            }

            // Clearing first leaves the edited material as the only material in the returned
            // model.
            currentModel.Properties.Energy.Materials.Clear();
            currentModel.Properties.Energy.AddMaterial(result);
            return currentModel;
        }
    }
}
