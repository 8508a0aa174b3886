/*
 * Outputs a whole Honeybee model taken from the active Rhino document, either on demand or kept in
 * sync. Adding the component to a Grasshopper document subscribes it to model and document events,
 * and removing it unsubscribes them. Each event ends in ModelUpdated, which either reloads the
 * model or marks the component as outdated, depending on the auto-sync flag. The flag and the
 * document path are saved with the component.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Core;
using Rhino;
using System;
using System.Linq;
using System.Windows.Forms;
using Rhino.UI;
using System.Drawing;
using Core.Objects;

namespace Zaldetec.HB.GH
{
    public class PO_Model : PO_BaseComponent
    {
        /// <summary>
        /// Path of the Rhino document the model was last read from; it is written only when set.
        /// </summary>
        private string _path;
       
        protected override Bitmap Icon => Resource.Model;
        public override Guid ComponentGuid => new Guid("d0b5cc09-adca-44a8-8439-8c302345765e");

        /// <summary>
        /// When true, model and document events reload the model; when false, they only flag the
        /// output as outdated.
        /// </summary>
        private bool _autoSync = false;

        public PO_Model() : base("PO Model", "Model", "Contains a Honeybee Model")
        {
        }

        internal override string _python_model_path => "model";
        internal override ModelEntity.ObjectType _objectType => ModelEntity.ObjectType.Model;


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            base.SolveInstance(DA);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            var item = Menu_AppendItem(menu, "Get Model", GetCommand);
            item.ToolTipText = "Get the most updated model from the current Rhino document";

            // The menu item is checkable, and its tick shows the current _autoSync value.
            var toggleAutoSync = Menu_AppendItem(menu, "Auto Sync", SyncCommand, true, _autoSync);
            toggleAutoSync.ToolTipText = "Always sync the most updated model from the current Rhino document";
        }

        private void GetCommand(object sender, EventArgs e)
        {
            GetRhinoModel();
        }

        /// <summary>
        /// Turning auto-sync on loads the model at once, so the output does not wait for the next
        /// event to be current.
        /// </summary>
        private void SyncCommand(object sender, EventArgs e)
        {
            _autoSync = !_autoSync;
            if (_autoSync)
            {
                GetRhinoModel();
            }
        }


        /// <summary>
        /// Stores the freshly read model in _hbModel and the active document path in _path, then
        /// expires the solution so the output is recomputed.
        /// </summary>
        private void GetRhinoModel()
        {
            _hbModel = ModelEntity.CurrentModel.GetHBModel(false);
            _path = RhinoDoc.ActiveDoc.Path;
            ExpireSolution(true);
        }

        /// <summary>
        /// Unhooking first keeps repeated calls from attaching each handler twice, because removing
        /// a handler that was never attached does nothing.
        /// </summary>
        private void HookupEvents()
        {
            UnhookEvents();
            
            ModelEntity.EndDeletingObjects += ModelUpdated;
            ModelEntity.EndAddingObjects += ModelUpdated;
            ModelEntity.EndUpdatingObjects += ModelUpdated;
            ModelEntity.EndTransformObjects += ModelUpdated;
            RhinoDoc.ActiveDocumentChanged += RhinoDoc_ActiveDocumentChanged;
            RhinoDoc.EndOpenDocument += RhinoDoc_EndOpenDocument;
            // A new document is handled the same way as a change of active document.
            RhinoDoc.NewDocument += RhinoDoc_ActiveDocumentChanged;
        }

        private void UnhookEvents()
        {
            ModelEntity.EndDeletingObjects -= ModelUpdated;
            ModelEntity.EndAddingObjects -= ModelUpdated;
            ModelEntity.EndUpdatingObjects -= ModelUpdated;
            ModelEntity.EndTransformObjects -= ModelUpdated;
            RhinoDoc.ActiveDocumentChanged -= RhinoDoc_ActiveDocumentChanged;
            RhinoDoc.EndOpenDocument -= RhinoDoc_EndOpenDocument;
            RhinoDoc.NewDocument -= RhinoDoc_ActiveDocumentChanged;
        }

        /// <summary>
        /// Merges from a file ending in .tmp are ignored. Any other opened document is treated as a
        /// model update.
        /// </summary>
        private void RhinoDoc_EndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            if (e.Merge && e.FileName.EndsWith(".tmp"))
                return;
            ModelUpdated(sender, null);
        }

        private void RhinoDoc_ActiveDocumentChanged(object sender, DocumentEventArgs e)
        {
            ModelUpdated(sender, null);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            UnhookEvents();
            base.RemovedFromDocument(document);
        }

        public override void AddedToDocument(GH_Document document)
        {
            HookupEvents();
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Returns early unless HasRHInputs holds. Otherwise auto-sync reloads the model; without
        /// it the component is expired when it is visible, and it is marked with an "outdated"
        /// remark and redrawn.
        /// </summary>
        private void ModelUpdated(object sender, HBObjsEventArgs e)
        {
            if (!HasRHInputs)
                return;

            // update the model
            if (_autoSync)
            {
                GetRhinoModel();
            }
            else
            {
                if (!Hidden) ExpireSolution(true);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Model outdated!");
                OnDisplayExpired(true);
            }
        }

        /// <summary>
        /// TryGet leaves a field unchanged when its key is absent, so older files keep the
        /// defaults.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            reader.TryGetBoolean("_autoSync", ref _autoSync);
            reader.TryGetString("_path", ref _path);
            return base.Read(reader);
        }

        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("_autoSync", _autoSync);
            // A null path is skipped, so Read finds no key and leaves _path unchanged.
            if (_path != null)
                writer.SetString("_path", _path);
            return base.Write(writer);
        }
    }
}
