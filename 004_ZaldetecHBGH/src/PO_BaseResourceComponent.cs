/*
 * Provides an abstract Grasshopper component for Honeybee resource objects, taken from upstream
 * Python objects or from a model stored on the component, and output as a list of Python objects.
 * SolveInstance fills _pythonObjs from whichever source is present. The context-menu commands set,
 * edit, internalize, clear or push that data. Set and Edit call the subclass hooks
 * GetObjectFromRhino and EditObject, whose result replaces _hbModel and triggers a new solve. Only
 * _hbModel survives saving, as JSON through Write and Read.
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
using System.Linq;
using System.Windows.Forms;

namespace Zaldetec.HB.GH
{
    /// <summary>
    /// Has no viewport preview, starts hidden, and is listed in the secondary exposure group.
    /// </summary>
    public abstract class PO_BaseResourceComponent : GH_Component
    {
        /// <summary>
        /// The stored model. Set, Edit, Internalize, GetModelToBake and Read write it, and Clear
        /// values sets it to null; unlike the geometry component, a blocked solve leaves it alone.
        /// </summary>
        Model _hbModel;

        internal abstract string _python_model_path { get; }
        internal abstract ModelEntity.ResourceObjectType _objectType { get; }
        /// <summary>
        /// Passed unchanged, together with the object type, to the input parameter's constructor.
        /// </summary>
        internal abstract Func<string, Object> _action_object_by_id {get;}

        /// <summary>
        /// Subclass hooks for the Set and Edit commands. Returning null leaves the stored model and
        /// the solution untouched.
        /// </summary>
        protected abstract Model GetObjectFromRhino();
        protected abstract Model EditObject(Model model);
        internal GH_StateTagList StateTags => Params.Input.FirstOrDefault().StateTags;
        public override bool IsPreviewCapable => false;
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Output of the last solve; Internalize and GetModelToBake convert it back into a model.
        /// </summary>
        IList<object> _pythonObjs = null;
        /// <summary>
        /// True when the last solve received at least one non-null input item, wired or not.
        /// </summary>
        private bool _hasInputCollected = false;

        public PO_BaseResourceComponent(string name, string nickname, string description) : base(name, nickname, description, "Pollination", "Parameters")
        {
            Hidden = true;
        }

        public bool HasGHInputSources => Params.Input.FirstOrDefault().SourceCount > 0;
        public bool HasInternalizedData => _hbModel != null && _hbModel.IsValid(false);
        private bool CanInternalize => _hasInputCollected;
        private bool CanClearValue => HasInternalizedData;
        private bool CanBake => _pythonObjs != null && _pythonObjs.Any();

        /// <summary>
        /// A single optional list input of resource references, so a stored model alone can drive
        /// the output.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_HBRefResourceObj(_objectType, _action_object_by_id)
                , string.Empty
                , string.Empty
                , string.Empty
                , GH_ParamAccess.list);

            // make the input optional so we can solve the output based on internal data
            pManager[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(
                new Param_HBOutputResourceObj(_objectType)
                , string.Empty
                , string.Empty
                , string.Empty
                , GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Here only warnings block the solve, and the stored model is kept. Input items take
        /// priority over the stored model, and only valid Python references are passed on. A list
        /// made only of invalid items therefore gives an empty output and an error instead of
        /// falling back to the stored model.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // check for license
            if (!Utility.CheckIfLicensed(out string info))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, info);
                return;
            }

            if (RuntimeMessages(GH_RuntimeMessageLevel.Warning).Any())
            {
                _pythonObjs = null;
                return;
            }


            _pythonObjs = null;

            // get inputs
            var Input = new List<IGH_HBRefObjGoo>();

            DA.GetDataList(0, Input);

            // filter out errors and none
            Input = Input?.Where(e => e != null).ToList();

            // check if geometry is collected from the input
            _hasInputCollected = Input != null && Input.Any();

            if (_hasInputCollected)
            {
                _pythonObjs = Input.Where(e => e.IsValidGHRef).Select(e => e.RefPythonObj).ToList();
            }
            else if (HasInternalizedData && !HasGHInputSources)
            {
                // The helper's result is cast to List<object>, so it has to return that concrete
                // type.
                _pythonObjs = (List<object>)PythonObjectHelper.GetPythonResourceObjs(_hbModel, _objectType);
            }

            // if all failed show error
            if (_pythonObjs == null || _pythonObjs.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to collect data");

            // update output
            DA.SetDataList(0, _pythonObjs);
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            return base.AppendMenuItems(menu);
        }

        public override void CreateAttributes()
        {
            var pivot = this.Attributes?.Pivot;

            this.m_attributes = new ParamLikeComponent_Attributes(this)
            {
                Pivot = pivot ?? default(System.Drawing.PointF)
            };
        }

        /// <summary>
        /// Removes the item at index 2 of the menu built so far. It then appends state tags, Set
        /// and Edit, a Push submenu, Clear values and Internalize, in that order.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            var items = menu.Items;

            // modify input menu items
            var dupSettings = menu.Items[2].Image;
            menu.Items.RemoveAt(2);

            var iGH_HBParam = Params.Input.FirstOrDefault() as IParam_HBRefObj;



            iGH_HBParam?.Menu_AppendStageTags(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);

            // set schedules
            var menuItem = GH_DocumentObject.Menu_AppendItem(
                menu,
                $"Set {_objectType}",
                SetObjsCommand);
            menuItem.ToolTipText = $"Set a new {_objectType}";

            var itemEdit = GH_DocumentObject.Menu_AppendItem(
                menu,
                $"Edit {_objectType}",
                EditObjsCommand);
            itemEdit.ToolTipText = $"Edit the current {_objectType}";
            // Edit works only on the stored model, so it is disabled while inputs are wired or no
            // valid model is stored.
            itemEdit.Enabled = !HasGHInputSources && HasInternalizedData;

            ToolStripMenuItem dropDownPushObjs = new ToolStripMenuItem($"Push {_objectType}");
            menu.Items.Add(dropDownPushObjs);
            // Bake(false) adds only objects whose identifiers are new to the document, and
            // Bake(true) overwrites objects with the same identifier.
            var itemPushNew = GH_DocumentObject.Menu_AppendItem(
                dropDownPushObjs.DropDown,
                $"Push new {_objectType} only",
                (s, e) => Bake(false));
            itemPushNew.ToolTipText = $"Push {_objectType} to Rhino document. Note any object " +
                $"with the same identifier will be ignored";
            var itemPushAndOverwrite = GH_DocumentObject.Menu_AppendItem(
                dropDownPushObjs.DropDown,
                $"Push and overwrite {_objectType}",
                (s, e) => Bake(true));
            itemPushAndOverwrite.ToolTipText = $"Push {_objectType} to Rhino document "
                + "and overwrite objects with the same identifier that found in existing document.";

            GH_DocumentObject.Menu_AppendSeparator(menu);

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
        /// Passes the stored model, which may be null, to the subclass editor; a non-null result
        /// replaces it and the solution is recomputed. Exceptions are shown in a dialog with their
        /// full text, including type and stack trace.
        /// </summary>
        void EditObjsCommand(object sender, EventArgs e)
        {
            try
            {
                var model = EditObject(_hbModel);
                if (model != null)
                {
                    _hbModel = model;
                    ExpireSolution(true);
                }
            }
            catch (System.Exception ex)
            {
                Dialogs.ShowTextDialog($"{ex}", "Pollination");
            }

        }

        /// <summary>
        /// A model picked from Rhino replaces the stored one and the wires are removed, so the next
        /// solve has no wired input and can use the stored model.
        /// </summary>
        void SetObjsCommand(object sender, EventArgs e)
        {
            try
            {
                var param = Params.Input.FirstOrDefault() as IParam_HBRefObj;

                var model = GetObjectFromRhino();
                if (model != null)
                {
                    _hbModel = model;
                    param.RemoveAllSources();

                    // recompute the solution
                    ExpireSolution(true);
                }
            }
            catch (Exception ex)
            {
                Dialogs.ShowTextDialog($"{ex}", "Pollination");
            }
        }

        /// <summary>
        /// When unwired, the objects the last solve collected, such as data set on the parameter
        /// itself, are converted into the stored model before that data is cleared. They are kept
        /// rather than lost.
        /// </summary>
        void InternalizeObjsCommand(object s, EventArgs e)
        {
            var param = Params.Input.FirstOrDefault() as IParam_HBRefObj;

            if (HasGHInputSources)
            {
                _hbModel = PythonObjectHelper.GetModelFromPythonObjects(_python_model_path, _pythonObjs);
                param.RemoveAllSources();
            }
            else
            {
                if (_hasInputCollected)
                    _hbModel = PythonObjectHelper.GetModelFromPythonObjects(_python_model_path, _pythonObjs);
                // make sure no input is defined for the component
                param.ClearParamData();
            }

            // recompute the solution
            ExpireSolution(true);
        }

        /// <summary>
        /// Drops the stored model and the parameter's own data, then solves again; with no wires
        /// the solve reports "Failed to collect data".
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
        /// When inputs are wired or were collected, rebuilds _hbModel from the last solve's output,
        /// so a push sends what the component currently outputs. Otherwise the stored model is
        /// pushed as it is.
        /// </summary>
        internal Model GetModelToBake()
        {
            Model model = null;
            if (HasGHInputSources || _hasInputCollected)
            {
                _hbModel = PythonObjectHelper.GetModelFromPythonObjects(_python_model_path, _pythonObjs);
            }
            else if (HasInternalizedData)
            {
                // do nothing
            }

            model = _hbModel;
            return model;

        }

        /// <summary>
        /// Only the model's Properties are added to the active Rhino document, and overwriteSameID
        /// chooses between skipping and replacing same-identifier objects. Failures show only the
        /// exception message in a dialog.
        /// </summary>
        internal void Bake(bool overwriteSameID)
        {
            try
            {
                Model model = GetModelToBake();

                var doc = RhinoDoc.ActiveDoc;
                ModelEntity.CurrentModel.Add(doc, model.Properties, overwriteSameID);
            }
            catch (Exception ex)
            {
                Dialogs.ShowTextDialog("Failed to bake: " + ex.Message, "Pollination");
            }
        }

        // Serialization Methods
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // get the data from the reader
            var data = string.Empty;

            // Restores the stored model; with no saved entry, _hbModel keeps its current value.
            if (reader.TryGetString("_hbModel", ref data))
                _hbModel = Model.FromJson(data);

            return base.Read(reader);
        }

        /// <summary>
        /// Only the stored model is saved; the output list and the input flag come back from the
        /// next solve.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // set the data
            if (_hbModel != null)
                writer.SetString("_hbModel", _hbModel.ToJson());

            return base.Write(writer);
        }
    }
}
