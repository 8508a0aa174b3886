/*
 * Provides an abstract Grasshopper component that gathers Honeybee objects from Rhino references,
 * from upstream Python objects or from a model stored on the component, and outputs them as a list
 * of Python objects. Each solve first resets the reference flags in BeforeSolveInstance.
 * SolveInstance then fills _pythonObjs, and for Rhino references also _hbModel. The context-menu
 * commands read the same fields to internalize, clear or bake. Only _hbModel persists: Write
 * stores it as JSON and Read restores it, so a saved file with no wires can still produce output.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using HoneybeeSchema;
using Core;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Label = System.Windows.Forms.Label;

namespace Zaldetec.HB.GH
{
    /// <summary>
    /// The constructor sets Hidden, so the component previews nothing until the user turns Preview
    /// on.
    /// </summary>
    public abstract class PO_BaseComponent : GH_Component
    {
        /// <summary>
        /// Holds the collected or internalized objects. SolveInstance sets it for Rhino references,
        /// and Internalize, GetModelToBake and Read also set it. Clear values or a solve that
        /// starts with warnings or errors sets it to null, and Write serialises it.
        /// </summary>
        internal Model _hbModel;

        /// <summary>
        /// Passed to PythonObjectHelper to choose which collection is pulled out of a model;
        /// _objectType chooses the input parameter class and is passed to the Rhino model lookup.
        /// </summary>
        internal abstract string _python_model_path { get; }
        internal abstract ModelEntity.ObjectType _objectType { get; }
        /// <summary>
        /// Reads the state tags of the single input parameter, so it relies on RegisterInputParams
        /// having added it.
        /// </summary>
        internal GH_StateTagList StateTags => Params.Input.FirstOrDefault().StateTags;

        /// <summary>
        /// Output of the last solve. It is null after a blocked solve, and CanBake, Internalize and
        /// GetModelToBake read it.
        /// </summary>
        internal IList<object> _pythonObjs = null;
        /// <summary>
        /// True when the last solve received at least one non-null input item; it is the only
        /// condition that enables Internalize.
        /// </summary>
        private bool _hasInputCollected = false;
        /// <summary>
        /// True only when the last solve resolved Rhino document IDs; BeforeSolveInstance resets
        /// it.
        /// </summary>
        internal bool _isRhinoRef = false;
        private bool _isGHPythonRef = false;

        /// <summary>
        /// Subscribing to ObjectChanged lets any Preview event, not only the one raised from this
        /// menu, update the output parameter's preview.
        /// </summary>
        public PO_BaseComponent(string name, string nickname, string description) : base(name, nickname, description, "Pollination", "Parameters")
        {
            Hidden = true;
            ObjectChanged += PO_BaseComponent_ObjectChanged;
        }

        public bool HasRHInputs => _isRhinoRef;
        public bool HasGHInputSources => Params.Input.FirstOrDefault().SourceCount > 0;
        /// <summary>
        /// A stored model counts only if IsValid(false) passes. An invalid model that was read back
        /// therefore disables Clear values and the stored-data branch of SolveInstance.
        /// </summary>
        public bool HasInternalizedData => _hbModel != null && _hbModel.IsValid(false);
        private bool CanGetRhinoObjects => !HasGHInputSources;
        private bool CanInternalize => _hasInputCollected;
        private bool CanClearValue => HasInternalizedData;

        /// <summary>
        /// Bake is offered only when the last solve produced at least one object.
        /// </summary>
        private bool CanBake => _pythonObjs != null && _pythonObjs.Any();
        private bool CanSync => _isRhinoRef;

        /// <summary>
        /// The input parameter class follows the object type. Apertures and doors use mesh
        /// references, shades use point references, and every other type uses brep references. Each
        /// one is added as a list input with empty name, nickname and description.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            if (_objectType == ModelEntity.ObjectType.Aperture
                || _objectType == ModelEntity.ObjectType.Door)
                pManager.AddParameter(
                    new Param_HBRefMeshObj(_objectType)
                    , string.Empty
                    , string.Empty
                    , string.Empty
                    , GH_ParamAccess.list);
            else if (_objectType == ModelEntity.ObjectType.Shade)
                pManager.AddParameter(
                    new Param_HBRefPointObj(_objectType)
                    , string.Empty
                    , string.Empty
                    , string.Empty
                    , GH_ParamAccess.list);
            else
                pManager.AddParameter(
                    new Param_HBRefBrepObj(_objectType)
                    , string.Empty
                    , string.Empty
                    , string.Empty
                    , GH_ParamAccess.list);

            // make the input optional so we can solve the output based on internal data
            pManager[0].Optional = true;
        }

        /// <summary>
        /// A single list output typed to the same object type; SolveInstance writes _pythonObjs
        /// into index 0.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_HBOutputObj(_objectType)
                , string.Empty
                , string.Empty
                , string.Empty
                , GH_ParamAccess.list);
        }

        /// <summary>
        /// Clearing the flags before each solve stops a solve without Rhino references from keeping
        /// CanSync and HasRHInputs true from an earlier solve.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            _isRhinoRef = false;
            _isGHPythonRef = false;
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Uses one source, in this order: Rhino references in the input, then Python objects in
        /// the input, then the stored model when nothing is wired. For example, with two input
        /// items where only one is a valid Rhino reference, the Rhino branch runs and the other
        /// item is ignored. An empty result adds an error but still writes the (possibly null) list
        /// to the output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // check for license
            if (!Utility.CheckIfLicensed(out string info))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, info);
                return;
            }

            // A warning or error already recorded on the component discards both the output list
            // and the stored model before any input is read.
            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Any()
                || RuntimeMessages(GH_RuntimeMessageLevel.Error).Any())
            {
                _pythonObjs = null;
                _hbModel = null;
                return;
            }


            _pythonObjs = null;

            // get inputs
            var Input = new List<IGH_HBRefObjGoo>();

            // The return value is ignored. With nothing wired the list stays empty, and the
            // stored-data branch may then supply the output.
            DA.GetDataList(0, Input);

            // filter out errors and none
            Input = Input?.Where(e => e != null).ToList();

            // check if geometry is collected from the input
            _hasInputCollected = Input != null && Input.Any();

            if (_hasInputCollected)
            {
                // check if there is any rhino references
                var ids = Input.Where(e => e.IsValidRHRef).Select(e => e.RefRhinoID);

                // ids is a deferred query; it is materialised with ToList only for the model
                // lookup.
                if (ids.Any())
                {
                    // pull objects from Rhino document if exist
                    _hbModel = ModelEntity.CurrentModel.GetHBModel(_objectType, ids.ToList());

                    // The model pulled from the Rhino document replaces any internalized model, so
                    // the next Write saves these referenced objects.
                    _pythonObjs = GetPythonObjs(_hbModel, _python_model_path);

                    _isRhinoRef = true;
                }
                else
                {
                    // get data from python objects directly
                    _pythonObjs = Input.Where(e => e.IsValidGHRef).Select(e => e.RefPythonObj).ToList();
                    _isGHPythonRef = true;
                }
            }
            else if (HasInternalizedData && !HasGHInputSources)
            {
                // does not have input get data from HB model
                _pythonObjs = GetPythonObjs(_hbModel, _python_model_path);
            }

            // if all failed show error
            if (_pythonObjs == null || _pythonObjs.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect data");

            // update output
            DA.SetDataList(0, _pythonObjs);
        }

        
        /// <summary>
        /// Both the Rhino branch and the stored-data branch go through this wrapper, so they
        /// extract the same collection path from a model.
        /// </summary>
        static List<object> GetPythonObjs(Model model, string python_obj_path)
        {
            return PythonObjectHelper.GetPythonObjs(model, python_obj_path);
        }

        

        /// <summary>
        /// Keeps the previous pivot when attributes are recreated so the component stays in place
        /// on the canvas. A first creation uses (0,0).
        /// </summary>
        public override void CreateAttributes()
        {
            var pivot = this.Attributes?.Pivot;

            this.m_attributes = new ParamLikeComponent_Attributes(this)
            {
                Pivot = pivot ?? default(PointF)
            };
        }

        /// <summary>
        /// If the item at index 1 is labelled Preview, it is replaced with one wired to
        /// PreviewClicked that is checked when the component is not hidden. The new item is
        /// inserted back at index 1, so the menu order is unchanged. Otherwise the menu is left as
        /// the base class built it.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            bool flag = base.AppendMenuItems(menu);
            ToolStripItemCollection items = menu.Items;
            ToolStripItem item = items[1];
            IGH_PreviewObject previewObject = null;
            bool isPreviewItem;
            if (item.Text == "Preview")
            {
                previewObject = this;
                isPreviewItem = previewObject != null;
            }
            else
                isPreviewItem = false;

            if (isPreviewItem)
            {
                menu.Items.RemoveAt(1);

                var previewItem = GH_DocumentObject.Menu_AppendItem(menu, "Preview", PreviewClicked, item.Image, true, !previewObject.Hidden);

                // Insert after 'Enable/Disable'
                menu.Items.Insert(1, previewItem);
                menu.Items.IndexOfKey("Preview");
            }


            return flag;
        }

        /// <summary>
        /// Records an undo entry before flipping Hidden, so the toggle can be undone. Raising the
        /// Preview event also reaches PO_BaseComponent_ObjectChanged, which calls PreviewChanged
        /// again.
        /// </summary>
        void PreviewClicked(object sender, EventArgs e)
        {
            this.OnPingDocument()?.UndoUtil.RecordPreviewEvent("Preview", this);
            this.Hidden = !base.Hidden;
            PreviewChanged();

            //Send preview changed  event
            this.OnObjectChanged(GH_ObjectEventType.Preview);
            Grasshopper.Instances.RedrawAll();
            
        }

        /// <summary>
        /// Copies the component's Hidden state to the output parameter when it is a
        /// Param_HBOutputObj. Only the preview is expired, so the solution is not recomputed.
        /// </summary>
        void PreviewChanged()
        {
            var outPort = Params?.Output?.FirstOrDefault() as Param_HBOutputObj;
            if (outPort == null)
                return;

            outPort.ChangePreview(Hidden);
            ExpirePreview(false);
        }

        private void PO_BaseComponent_ObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            if (e.Type == GH_ObjectEventType.Preview)
            {
                PreviewChanged();
            }
        }

        /// <summary>
        /// Relies on the Bake item being at index 3 of the menu built so far. It removes that item,
        /// keeps its image, and inserts a Bake… submenu in its place, enabled only when CanBake.
        /// The three entries call Bake(genNewID, checkSameIdObj) as (true, false), (false, true)
        /// and (false, false).
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            var items = menu.Items;

            // modify bake menu item
            var dupBake = menu.Items[3].Image;
            menu.Items.RemoveAt(3);
            var dropdownItem_Bake = new ToolStripMenuItem("Bake…");
            dropdownItem_Bake.Enabled = CanBake;
            dropdownItem_Bake.Image = dupBake;
            menu.Items.Insert(3, dropdownItem_Bake);

            // bake menu item variations
            var menuItem = GH_DocumentObject.Menu_AppendItem(
                dropdownItem_Bake.DropDown,
                $"Bake with a new ID", (s, e) => Bake(true, false));
            menuItem.ToolTipText = "Bake with a new ID";

            menuItem = GH_DocumentObject.Menu_AppendItem(
                dropdownItem_Bake.DropDown,
                $"Bake and check", (s, e) => Bake(false, true));
            menuItem.ToolTipText = "Bake objects and tag objects with identifier conflict error";

            menuItem = GH_DocumentObject.Menu_AppendItem(
                dropdownItem_Bake.DropDown,
                $"Bake without check", (s, e) => Bake(false, false));
            menuItem.ToolTipText = "Bake objects and ignore identifier conflicts, that means users have to manage duplicated identifiers by themselves.";

            var iGH_HBParam = Params.Input.FirstOrDefault() as IParam_HBRefObj;

            // modify input menu items
            iGH_HBParam?.Menu_AppendStageTags(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Model components get no entry for picking Rhino geometry; every other type gets it,
            // followed by a separator.
            if (_objectType != ModelEntity.ObjectType.Model)
            {
                
                // get rhino geometry
                iGH_HBParam?.Menu_AppendGetObject(menu);
                GH_DocumentObject.Menu_AppendSeparator(menu);
            }

            var clearValueMenuItem = GH_DocumentObject.Menu_AppendItem(
                menu,
                "Clear values",
                ClearValuesCommand);
            clearValueMenuItem.Enabled = CanClearValue;

            // add internalize menu item
            var item = GH_DocumentObject.Menu_AppendItem(
                menu,
                $"Internalize data",
                InternalizeObjsCommand);
            item.Enabled = CanInternalize;

            base.AppendAdditionalComponentMenuItems(menu);
        }

        /// <summary>
        /// With wires, builds _hbModel from the current output objects and then disconnects the
        /// sources, so the next solve falls to the stored-data branch. For the Model type only the
        /// first Python object is converted. Without wires it only clears the parameter's own data
        /// and leaves _hbModel as it is.
        /// </summary>
        void InternalizeObjsCommand(object s, EventArgs e)
        {
            var param = Params.Input.FirstOrDefault() as IParam_HBRefObj;
            if (HasGHInputSources)
            {
                if (_objectType == ModelEntity.ObjectType.Model)
                {
                    // Model.FromJson cannot handle having multiple models.
                    if (_pythonObjs?.Count > 1)
                    {
                        MessageBox.Show($"You can only internalize one Honeybee model, currently there are {_pythonObjs?.Count} models. "
                            + "Only the first one will be internalized!");
                    }
                    _hbModel = PythonObjectHelper.GetModelFromPythonObjects(_python_model_path, _pythonObjs.FirstOrDefault());
                }
                else
                {
                    _hbModel = PythonObjectHelper.GetModelFromPythonObjects(_python_model_path, _pythonObjs);
                }
                
                param.RemoveAllSources();
            }
            else
            {
                // make sure no input is defined for the component
                param.ClearParamData();
            }

            // recompute the solution
            ExpireSolution(true);
        }

        /// <summary>
        /// Drops the stored model and the parameter's own data. The next solve then reports "Failed
        /// to collect data" unless inputs are wired.
        /// </summary>
        void ClearValuesCommand(object s, EventArgs e)
        {
            _hbModel = null;
            var param = Params.Input.FirstOrDefault() as IParam_HBRefObj;

            if (param != null)
                param.ClearParamData();

            // recompute the solution
            ExpireSolution(true);
        }

        /// <summary>
        /// With wires, rebuilds _hbModel from the last solve's output, so baking reflects upstream
        /// data; this also replaces any internalized model. With genNewID, the first five
        /// characters of a new GUID string (for example "3f2a9") are passed as a prefix to
        /// AddPrefixToObjectsID, and the result is returned.
        /// </summary>
        internal Model GetModelToBake(bool genNewID)
        {
            Model model = null;
            if (HasGHInputSources)
            {
                _hbModel = PythonObjectHelper.GetModelFromPythonObjects(_python_model_path, _pythonObjs);
            }
            else if (HasInternalizedData)
            {
                // do nothing
            }

            if (genNewID)
            {
                var newid = Guid.NewGuid().ToString().Substring(0, 5);
                model = PythonObjectHelper.AddPrefixToObjectsID(_hbModel, newid);
                return model;
            }

            model = _hbModel;
            return model;
        }

        /// <summary>
        /// Bake
        /// </summary>
        /// <param name="genNewID">True to generate new ID.</param>
        /// <param name="checkSameIdObj">True to check if any dup IDs caused by users.</param>
        internal void Bake(bool genNewID, bool checkSameIdObj)
        {
            try
            {
                var model = GetModelToBake(genNewID);

                var doc = RhinoDoc.ActiveDoc;
                // Merge reports its progress on the Rhino status bar meter through this callback.
                Action<int> ShowProgress = (int v) => Rhino.UI.StatusBar.UpdateProgressMeter(v, true);

                // The model is merged into the active Rhino document, and objects that Merge
                // returns in invalidObjs are labelled there by Utility.LabelInValid.
                ModelEntity.CurrentModel.Merge(doc, model, checkSameIdObj, ShowProgress, out var invalidObjs);

                if (invalidObjs?.Count > 0)
                {
                    Utility.LabelInValid(doc, invalidObjs);
                }

                doc.Views.Redraw();
            }
            catch (Exception ex)
            {
                // Exceptions from building or merging the model are shown in a dialog instead of
                // reaching Grasshopper.
                Dialogs.ShowTextDialog("Failed to bake: " + ex.Message, "Pollination");
            }
        }

        // Serialization Methods
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // get the data from the reader
            var data = string.Empty;

            // Only the stored model is persisted; _pythonObjs and the flags are rebuilt by the
            // next solve.
            if (reader.TryGetString("_hbModel", ref data))
                _hbModel = Model.FromJson(data);

            return base.Read(reader);
        }

        /// <summary>
        /// Nothing is written when no model is stored, so Read then finds no entry and leaves
        /// _hbModel unchanged.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // set the data
            if (_hbModel != null)
                writer.SetString("_hbModel", _hbModel.ToJson());

            return base.Write(writer);
        }

        /// <summary>
        /// Hidden gates both mesh and wire drawing, matching the Preview toggle.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden)
                return;

            base.DrawViewportMeshes(args);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden)
                return;

            base.DrawViewportWires(args);
        }
    }
}
