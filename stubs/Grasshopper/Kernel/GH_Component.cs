// Stand-in for Grasshopper (the visual-programming host): components, their parameter server and managers, and a
// data access over the parameters' items. Plain replacement, see README. Host side: SetInput, Solve, GetOutput.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>A component: input and output parameters and a solution.</summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_PreviewObject
    {
        private bool _solving;

        /// <summary>Creates a component (its toolbar tab and group are not kept) and registers its parameters.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        /// <summary>The input and output parameters.</summary>
        public GH_ComponentParamServer Params { get; }

        /// <summary>Text shown under the component.</summary>
        public string Message { get; set; }

        /// <summary>True when the preview is switched off.</summary>
        public bool Hidden { get; set; }

        /// <summary>How the component is drawn on the canvas.</summary>
        public GH_IconDisplayMode IconDisplayMode { get; set; }

        /// <summary>True when an output can preview.</summary>
        public virtual bool IsPreviewCapable => Params.Output.Any(p => p is IGH_PreviewObject);

        /// <summary>Union of the outputs' preview boxes.</summary>
        public BoundingBox ClippingBox
        {
            get
            {
                var box = BoundingBox.Empty;
                foreach (var preview in Params.Output.OfType<IGH_PreviewObject>())
                    box.Union(preview.ClippingBox);
                return box;
            }
        }

        /// <summary>Registers the inputs.</summary>
        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        /// <summary>Registers the outputs.</summary>
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        /// <summary>Computes the outputs from the inputs.</summary>
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>Called before SolveInstance.</summary>
        protected virtual void BeforeSolveInstance()
        {
        }

        /// <summary>Called after SolveInstance.</summary>
        protected virtual void AfterSolveInstance()
        {
        }

        /// <summary>Creates component attributes.</summary>
        public override void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        /// <summary>Expires the solution; with recompute the component is solved again at once.</summary>
        public override void ExpireSolution(bool recompute)
        {
            if (recompute)
                Solve();
        }

        /// <summary>Asks for a viewport redraw (nothing is drawn here).</summary>
        public void ExpirePreview(bool redraw)
        {
        }

        /// <summary>Draws the outputs' wires unless hidden.</summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (!Hidden)
                Params.Output.OfType<IGH_PreviewObject>().Where(p => !p.Hidden).ToList().ForEach(p => p.DrawViewportWires(args));
        }

        /// <summary>Draws the outputs' meshes unless hidden.</summary>
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (!Hidden)
                Params.Output.OfType<IGH_PreviewObject>().Where(p => !p.Hidden).ToList().ForEach(p => p.DrawViewportMeshes(args));
        }

        /// <summary>Builds the context menu: name, Preview, Enabled, Bake…, a separator, then the component's items.</summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, NickName, null, false);
            Menu_AppendItem(menu, "Preview", (s, e) => Hidden = !Hidden, IsPreviewCapable, !Hidden);
            Menu_AppendItem(menu, "Enabled", (s, e) => Locked = !Locked, true, !Locked);
            Menu_AppendItem(menu, "Bake…", null, false);
            Menu_AppendSeparator(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        /// <summary>Adds the component's own items.</summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
        }

        /// <summary>Adds a component's own context menu items.</summary>
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>Host side: gives an input (by index) its values, like a wire would; null disconnects it.</summary>
        public void SetInput(int index, params object[] values)
        {
            ((IGH_ParamData)Params.Input[index]).SetSources(values);
        }

        /// <summary>Host side: gives an input (by name or nickname) its values.</summary>
        public void SetInput(string name, params object[] values)
        {
            SetInput(IndexOf(Params.Input, name), values);
        }

        /// <summary>Host side: one solution: inputs collect their data, then BeforeSolveInstance, SolveInstance, AfterSolveInstance.</summary>
        public void Solve()
        {
            if (_solving || Locked)
                return;
            _solving = true;
            try
            {
                ClearRuntimeMessages();
                Params.Input.OfType<IGH_ParamData>().ToList().ForEach(p => p.CollectData());
                Params.Output.OfType<IGH_ParamData>().ToList().ForEach(p => p.ClearData());
                var missing = Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0).ToList();
                missing.ForEach(p => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data"));
                BeforeSolveInstance();
                if (missing.Count == 0)
                    SolveInstance(new GH_ListDataAccess(this));
                AfterSolveInstance();
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
            finally
            {
                _solving = false;
            }
        }

        /// <summary>Host side: the items of an output (by index) after a solution.</summary>
        public List<IGH_Goo> GetOutput(int index) => ((IGH_ParamData)Params.Output[index]).Items.ToList();

        /// <summary>Host side: the items of an output (by name or nickname) after a solution.</summary>
        public List<IGH_Goo> GetOutput(string name) => GetOutput(IndexOf(Params.Output, name));

        private static int IndexOf(List<IGH_Param> list, string name)
        {
            var index = list.FindIndex(p => p.Name == name || p.NickName == name);
            if (index < 0)
                throw new ArgumentException($"No parameter named {name}");
            return index;
        }

        /// <summary>Registers inputs while the component is created.</summary>
        public class GH_InputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                _owner = owner;
            }

            /// <summary>The input at an index.</summary>
            public IGH_Param this[int index] => _owner.Params.Input[index];

            /// <summary>Adds an input parameter; returns its index.</summary>
            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                _owner.Params.RegisterInputParam(parameter);
                return _owner.Params.Input.Count - 1;
            }

            /// <summary>Adds a text input.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_String(), name, nickname, description, access);

            /// <summary>Adds a text input with a default value.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
                AddWithDefault(new Param_String(), name, nickname, description, access, @default);

            /// <summary>Adds a boolean input with a default value.</summary>
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
                AddWithDefault(new Param_Boolean(), name, nickname, description, access, @default);

            /// <summary>Adds an input for any data.</summary>
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_GenericObject(), name, nickname, description, access);

            private int AddWithDefault<T>(GH_PersistentParam<T> parameter, string name, string nickname, string description, GH_ParamAccess access, object @default)
                where T : class, IGH_Goo
            {
                parameter.SetPersistentData(new[] { @default });
                return AddParameter(parameter, name, nickname, description, access);
            }
        }

        /// <summary>Registers outputs while the component is created.</summary>
        public class GH_OutputParamManager
        {
            private readonly GH_Component _owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                _owner = owner;
            }

            /// <summary>Adds an output parameter; returns its index.</summary>
            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                _owner.Params.RegisterOutputParam(parameter);
                return _owner.Params.Output.Count - 1;
            }

            /// <summary>Adds a text output.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_String(), name, nickname, description, access);

            /// <summary>Adds an output for any data.</summary>
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_GenericObject(), name, nickname, description, access);
        }
    }

    /// <summary>The input and output parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        private readonly GH_Component _owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            _owner = owner;
        }

        /// <summary>The inputs, in order.</summary>
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        /// <summary>The outputs, in order.</summary>
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        /// <summary>Adds an input at the end.</summary>
        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);

        /// <summary>Adds an input at an index (clamped to the list).</summary>
        public bool RegisterInputParam(IGH_Param param, int index)
        {
            SetOwner(param, _owner);
            Input.Insert(Math.Max(0, Math.Min(index, Input.Count)), param);
            return true;
        }

        /// <summary>Removes an input; false when it is not one.</summary>
        public bool UnregisterInputParameter(IGH_Param param)
        {
            if (!Input.Remove(param))
                return false;
            SetOwner(param, null);
            return true;
        }

        /// <summary>Tells the canvas the parameters changed (nothing to update here).</summary>
        public void OnParametersChanged()
        {
        }

        internal void RegisterOutputParam(IGH_Param param)
        {
            SetOwner(param, _owner);
            Output.Add(param);
        }

        private static void SetOwner(IGH_Param param, GH_Component owner)
        {
            if (param is GH_DocumentObject obj)
                obj.ParentComponent = owner;
        }
    }

    /// <summary>Reads and writes a solution's data.</summary>
    public interface IGH_DataAccess
    {
        /// <summary>The first item of an input as T; false when there is none or it does not cast.</summary>
        bool GetData<T>(int index, ref T destination);

        /// <summary>Adds all items of an input, cast to T, to the list; false when there are none.</summary>
        bool GetDataList<T>(int index, List<T> list);

        /// <summary>Sets an output to one value.</summary>
        bool SetData(int index, object data);

        /// <summary>Sets an output to a list of values (null clears it).</summary>
        bool SetDataList(int index, IEnumerable data);
    }

    /// <summary>Data access over the items the component's parameters hold; casts report errors on the component.</summary>
    public class GH_ListDataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;

        /// <summary>Creates a data access for one solution of a component.</summary>
        public GH_ListDataAccess(GH_Component component)
        {
            _component = component;
        }

        /// <inheritdoc/>
        public bool GetData<T>(int index, ref T destination)
        {
            var item = Items(_component.Params.Input, index)?.FirstOrDefault();
            if (item == null || !Cast(item, out T value))
                return false;
            destination = value;
            return true;
        }

        /// <inheritdoc/>
        public bool GetDataList<T>(int index, List<T> list)
        {
            var items = Items(_component.Params.Input, index);
            if (items == null || items.Count == 0)
                return false;
            foreach (var item in items)
                list.Add(item != null && Cast(item, out T value) ? value : default(T));
            return true;
        }

        /// <inheritdoc/>
        public bool SetData(int index, object data) => SetDataList(index, new[] { data });

        /// <inheritdoc/>
        public bool SetDataList(int index, IEnumerable data)
        {
            if (index < 0 || index >= _component.Params.Output.Count)
                return false;
            var param = (IGH_ParamData)_component.Params.Output[index];
            param.ClearData();
            foreach (var value in data ?? new object[0])
                param.AddData(value);
            return true;
        }

        private static List<IGH_Goo> Items(List<IGH_Param> list, int index) =>
            index >= 0 && index < list.Count ? ((IGH_ParamData)list[index]).Items.ToList() : null;

        private bool Cast<T>(IGH_Goo item, out T value)
        {
            if (GH_Convert.TryCast(item, out value))
                return true;
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Invalid cast: {item.TypeName} » {typeof(T).Name}");
            return false;
        }
    }

    /// <summary>A component whose parameters the user can add or remove.</summary>
    public interface IGH_VariableParameterComponent
    {
        /// <summary>True when a parameter may be inserted here.</summary>
        bool CanInsertParameter(GH_ParameterSide side, int index);

        /// <summary>True when the parameter here may be removed.</summary>
        bool CanRemoveParameter(GH_ParameterSide side, int index);

        /// <summary>Creates a parameter to insert.</summary>
        IGH_Param CreateParameter(GH_ParameterSide side, int index);

        /// <summary>Called before a parameter is removed.</summary>
        bool DestroyParameter(GH_ParameterSide side, int index);

        /// <summary>Updates the parameters after a change.</summary>
        void VariableParameterMaintenance();
    }
}
