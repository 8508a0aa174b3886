// Stand-in for Grasshopper (the visual-programming host): parameters, which hold goo for a component's inputs and
// outputs, persistent (user-set) data, casts of incoming values, and the parameter menu items. Plain replacement,
// see README.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>A parameter of a component, or a free-standing one.</summary>
    public interface IGH_Param : IGH_ActiveObject
    {
        /// <summary>True when the component may solve without data here.</summary>
        bool Optional { get; set; }

        /// <summary>How the data is handed to the solution.</summary>
        GH_ParamAccess Access { get; set; }

        /// <summary>Data tree mapping.</summary>
        GH_DataMapping DataMapping { get; set; }

        /// <summary>True when the user may rename the parameter.</summary>
        bool MutableNickName { get; set; }

        /// <summary>Description of this instance.</summary>
        string InstanceDescription { get; }

        /// <summary>Tags shown for the parameter's states.</summary>
        GH_StateTagList StateTags { get; }

        /// <summary>Number of sources (values given by the host count as one).</summary>
        int SourceCount { get; }

        /// <summary>Number of items collected for the current solution.</summary>
        int VolatileDataCount { get; }
    }

    /// <summary>Host plumbing of a parameter (not part of the public surface).</summary>
    internal interface IGH_ParamData
    {
        void SetSources(IEnumerable<object> values);

        void CollectData();

        void ClearData();

        void AddData(object value);

        IEnumerable<IGH_Goo> Items { get; }
    }

    /// <summary>A parameter holding goo of type T.</summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
    {
        private List<object> _sources;
        private bool _reverse;
        private bool _simplify;

        /// <summary>The items collected for the current solution (volatile data).</summary>
        protected GH_Structure<T> m_data = new GH_Structure<T>();

        /// <summary>Creates a parameter from its description.</summary>
        protected GH_Param(GH_InstanceDescription tag)
            : base(tag.Name, tag.NickName, tag.Description)
        {
            m_attributes = new GH_ObjectAttributes(this);
        }

        /// <inheritdoc/>
        public bool Optional { get; set; }

        /// <inheritdoc/>
        public GH_ParamAccess Access { get; set; }

        /// <inheritdoc/>
        public GH_DataMapping DataMapping { get; set; }

        /// <inheritdoc/>
        public bool MutableNickName { get; set; } = true;

        /// <inheritdoc/>
        public string InstanceDescription => Description;

        /// <summary>Name of the data type.</summary>
        public virtual string TypeName => typeof(T).Name;

        /// <inheritdoc/>
        public GH_StateTagList StateTags
        {
            get
            {
                var tags = new List<string>();
                if (DataMapping != GH_DataMapping.None)
                    tags.Add(DataMapping.ToString());
                if (_reverse)
                    tags.Add("Reverse");
                if (_simplify)
                    tags.Add("Simplify");
                return new GH_StateTagList(tags);
            }
        }

        /// <inheritdoc/>
        public int SourceCount => _sources == null ? 0 : 1;

        /// <inheritdoc/>
        public int VolatileDataCount => m_data.DataCount;

        IEnumerable<IGH_Goo> IGH_ParamData.Items => m_data.Cast<IGH_Goo>();

        /// <summary>Removes the collected items.</summary>
        public void ClearData()
        {
            m_data.ClearData();
        }

        /// <summary>Disconnects all sources (forgets the values given by the host).</summary>
        public void RemoveAllSources()
        {
            _sources = null;
        }

        /// <summary>Turns an incoming value into T when a plain cast is not enough; null when it cannot.</summary>
        protected virtual T PreferredCast(object data) => null;

        /// <summary>Called with each converted value; stores it.</summary>
        protected virtual void ConversionCallback(object source, T target)
        {
            m_data.Append(target);
        }

        /// <summary>Union of the bounding boxes of the collected geometry.</summary>
        protected BoundingBox Preview_ComputeClippingBox()
        {
            var box = BoundingBox.Empty;
            foreach (var item in m_data)
            {
                if (item is IGH_PreviewData preview)
                    box.Union(preview.ClippingBox);
                else if (item is IGH_GeometricGoo geometry)
                    box.Union(geometry.Boundingbox);
            }
            return box;
        }

        /// <summary>Adds the wire display item.</summary>
        protected void Menu_AppendWireDisplay(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Wire Display", null);
        }

        /// <summary>Adds the Reverse toggle.</summary>
        protected void Menu_AppendReverseParameter(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Reverse", (s, e) => _reverse = !_reverse, true, _reverse);
        }

        /// <summary>Adds the Flatten toggle.</summary>
        protected void Menu_AppendFlattenParameter(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Flatten", (s, e) => ToggleMapping(GH_DataMapping.Flatten), true, DataMapping == GH_DataMapping.Flatten);
        }

        /// <summary>Adds the Graft toggle.</summary>
        protected void Menu_AppendGraftParameter(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Graft", (s, e) => ToggleMapping(GH_DataMapping.Graft), true, DataMapping == GH_DataMapping.Graft);
        }

        /// <summary>Adds the Simplify toggle.</summary>
        protected void Menu_AppendSimplifyParameter(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Simplify", (s, e) => _simplify = !_simplify, true, _simplify);
        }

        private void ToggleMapping(GH_DataMapping mapping)
        {
            DataMapping = DataMapping == mapping ? GH_DataMapping.None : mapping;
        }

        /// <summary>Adds the data available when there are no sources.</summary>
        internal virtual void CollectLocalData()
        {
        }

        /// <summary>Converts a value to T: as it is, through PreferredCast, a goo cast, or wrapped in goo.</summary>
        internal T Cast(object value)
        {
            if (value is T t)
                return t;
            var preferred = PreferredCast(value);
            if (preferred != null)
                return preferred;
            return GH_Convert.TryCast(value, out T target) ? target : GH_Convert.ToGoo(value) as T;
        }

        void IGH_ParamData.SetSources(IEnumerable<object> values)
        {
            _sources = values?.ToList();
        }

        void IGH_ParamData.CollectData()
        {
            ClearData();
            if (_sources == null)
                CollectLocalData();
            else
                _sources.ForEach(((IGH_ParamData)this).AddData);
        }

        void IGH_ParamData.AddData(object value)
        {
            var target = value == null ? null : Cast(value);
            if (target != null)
            {
                ConversionCallback(value, target);
                return;
            }
            if (value != null)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Data conversion failed from {value.GetType().Name} to {TypeName}");
            m_data.Append(null);
        }
    }

    /// <summary>A parameter that can also hold data set by the user (persistent data).</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        /// <summary>Creates a parameter from its description.</summary>
        protected GH_PersistentParam(GH_InstanceDescription tag)
            : base(tag)
        {
        }

        /// <summary>Data used when the parameter has no sources.</summary>
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

        /// <summary>Replaces the persistent data with the values (goo or plain values, cast to T).</summary>
        public void SetPersistentData(IEnumerable values)
        {
            PersistentData.ClearData();
            foreach (var value in values)
                PersistentData.Append(value == null ? null : Cast(value));
        }

        /// <summary>Asks the user for one value.</summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;

        /// <summary>Asks the user for several values.</summary>
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        /// <summary>Adds the item that sets one persistent value.</summary>
        protected void Menu_AppendPromptOne(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, $"Set one {TypeName}", (s, e) =>
            {
                T value = null;
                if (Prompt_Singular(ref value) == GH_GetterResult.success && value != null)
                    SetPromptedData(new List<T> { value });
            }, SourceCount == 0);
        }

        /// <summary>Adds the item that sets several persistent values.</summary>
        protected void Menu_AppendPromptMore(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, $"Set multiple {TypeName}", (s, e) =>
            {
                var values = new List<T>();
                if (Prompt_Plural(ref values) == GH_GetterResult.success && values != null)
                    SetPromptedData(values);
            }, SourceCount == 0);
        }

        private void SetPromptedData(List<T> values)
        {
            PersistentData.ClearData();
            PersistentData.AppendRange(values);
            ExpireSolution(true);
        }

        internal override void CollectLocalData()
        {
            m_data.AppendRange(PersistentData);
        }
    }

    /// <summary>A persistent parameter holding geometry.</summary>
    public abstract class GH_PersistentGeometryParam<T> : GH_PersistentParam<T> where T : class, IGH_GeometricGoo
    {
        /// <summary>Creates a parameter from its description.</summary>
        protected GH_PersistentGeometryParam(GH_InstanceDescription tag)
            : base(tag)
        {
        }
    }

    /// <summary>Tags drawn next to a parameter for its states (flatten, graft, ...).</summary>
    public class GH_StateTagList
    {
        private readonly List<string> _tags;

        /// <summary>A list of tags by name.</summary>
        internal GH_StateTagList(List<string> tags)
        {
            _tags = tags;
        }

        /// <summary>Number of tags.</summary>
        public int Count => _tags.Count;

        /// <summary>Outline of the laid-out tags (empty until Layout).</summary>
        public Rectangle BoundingBox { get; private set; } = Rectangle.Empty;

        /// <summary>Places the tags in a row from the left of a box, 20 pixels each.</summary>
        public void Layout(Rectangle box, GH_StateTagLayoutDirection direction)
        {
            BoundingBox = Count == 0 ? Rectangle.Empty : new Rectangle(box.Left, box.Top, 20 * Count, box.Height);
        }

        /// <summary>Draws the tags (nothing is drawn here).</summary>
        public void RenderStateTags(Graphics graphics)
        {
        }
    }
}
