// Stand-in for Grasshopper (the visual-programming host): document objects (names, icon, attributes, change
// events, context menus as Windows Forms items) and active objects (lock state, runtime messages). Plain
// replacement, see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;

namespace Grasshopper.Kernel
{
    /// <summary>An object that can live in a document.</summary>
    public interface IGH_DocumentObject
    {
        /// <summary>Full name.</summary>
        string Name { get; set; }

        /// <summary>Short name shown on the canvas.</summary>
        string NickName { get; set; }

        /// <summary>Description.</summary>
        string Description { get; set; }

        /// <summary>Raised when the object changes.</summary>
        event GH_ObjectChangedEventHandler ObjectChanged;
    }

    /// <summary>A document object that takes part in solutions.</summary>
    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        /// <summary>True when the object is disabled.</summary>
        bool Locked { get; set; }
    }

    /// <summary>Canvas placement of a document object.</summary>
    public interface IGH_Attributes
    {
        /// <summary>Anchor point on the canvas.</summary>
        PointF Pivot { get; set; }

        /// <summary>Outline on the canvas.</summary>
        RectangleF Bounds { get; set; }

        /// <summary>True when selected on the canvas.</summary>
        bool Selected { get; set; }

        /// <summary>The attributes of the top-level object (the owning component for a component's parameter).</summary>
        IGH_Attributes GetTopLevel { get; }

        /// <summary>The object these attributes belong to.</summary>
        IGH_DocumentObject DocObject { get; }
    }

    /// <summary>Plain attributes of a parameter or other object without its own attributes class.</summary>
    internal sealed class GH_ObjectAttributes : IGH_Attributes
    {
        private readonly GH_DocumentObject _owner;

        internal GH_ObjectAttributes(GH_DocumentObject owner)
        {
            _owner = owner;
        }

        public PointF Pivot { get; set; }

        public RectangleF Bounds { get; set; }

        public bool Selected { get; set; }

        public IGH_Attributes GetTopLevel => _owner.ParentComponent?.Attributes ?? this;

        public IGH_DocumentObject DocObject => _owner;
    }

    /// <summary>Base of every document object.</summary>
    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        private Bitmap _iconOverride;

        /// <summary>The attributes; set by CreateAttributes.</summary>
        protected IGH_Attributes m_attributes;

        /// <summary>The document this object was added to.</summary>
        internal GH_Document Document { get; set; }

        /// <summary>The component this object (a parameter) belongs to.</summary>
        internal GH_Component ParentComponent { get; set; }

        /// <summary>Creates an object with its names.</summary>
        protected GH_DocumentObject(string name, string nickname, string description)
        {
            Name = name;
            NickName = nickname;
            Description = description;
        }

        /// <summary>Full name.</summary>
        public string Name { get; set; }

        /// <summary>Short name shown on the canvas.</summary>
        public string NickName { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Identifies the object type in saved files.</summary>
        public abstract Guid ComponentGuid { get; }

        /// <summary>The 24x24 icon.</summary>
        protected virtual Bitmap Icon => null;

        /// <summary>The icon shown (the override when set).</summary>
        public Bitmap Icon_24x24 => _iconOverride ?? Icon;

        /// <summary>The icon shown when locked.</summary>
        public Bitmap Icon_24x24_Locked => Icon_24x24;

        /// <summary>Toolbar placement.</summary>
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>True for object types kept only for old files.</summary>
        public virtual bool Obsolete => false;

        /// <summary>Canvas attributes (null until CreateAttributes).</summary>
        public IGH_Attributes Attributes
        {
            get => m_attributes;
            set => m_attributes = value;
        }

        /// <summary>Raised when the object changes.</summary>
        public event GH_ObjectChangedEventHandler ObjectChanged;

        /// <summary>Replaces the icon shown.</summary>
        public void SetIconOverride(Bitmap icon)
        {
            _iconOverride = icon;
        }

        /// <summary>Creates the canvas attributes.</summary>
        public virtual void CreateAttributes()
        {
            m_attributes = new GH_ObjectAttributes(this);
        }

        /// <summary>Raises ObjectChanged.</summary>
        public void OnObjectChanged(GH_ObjectEventType type)
        {
            ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(type));
        }

        /// <summary>Asks for a canvas redraw (nothing is drawn here).</summary>
        public void OnDisplayExpired(bool redraw)
        {
        }

        /// <summary>The document this object, or its owning component, was added to; null when none.</summary>
        public GH_Document OnPingDocument() => Document ?? ParentComponent?.OnPingDocument();

        /// <summary>Called when the object is added to a document.</summary>
        public virtual void AddedToDocument(GH_Document document)
        {
        }

        /// <summary>Called when the object is removed from a document.</summary>
        public virtual void RemovedFromDocument(GH_Document document)
        {
        }

        /// <summary>Fills the context menu; false when there is no menu.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalMenuItems(menu);
            return true;
        }

        /// <summary>Adds the object's own context menu items.</summary>
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>Reads the names from a chunk.</summary>
        public virtual bool Read(GH_IReader reader)
        {
            var name = Name;
            var nick = NickName;
            reader.TryGetString("Name", ref name);
            reader.TryGetString("NickName", ref nick);
            Name = name;
            NickName = nick;
            return true;
        }

        /// <summary>Writes the names to a chunk.</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return true;
        }

        /// <summary>Adds a menu item.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click) =>
            Menu_AppendItem(menu, text, click, null, true, false);

        /// <summary>Adds a menu item with an icon.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon) =>
            Menu_AppendItem(menu, text, click, icon, true, false);

        /// <summary>Adds a menu item, enabled or not.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled) =>
            Menu_AppendItem(menu, text, click, null, enabled, false);

        /// <summary>Adds a menu item, enabled or not, checked or not.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked) =>
            Menu_AppendItem(menu, text, click, null, enabled, @checked);

        /// <summary>Adds a menu item with an icon, enabled or not, checked or not.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, icon) { Enabled = enabled, Checked = @checked, Name = text };
            if (click != null)
                item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        /// <summary>Adds a separator.</summary>
        public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        /// <summary>Adds a text box item.</summary>
        public static GH_MenuTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown,
            GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled) =>
            new GH_MenuTextBox(menu, text, keydown, textchanged, enabled);
    }

    /// <summary>A document object that takes part in solutions: lock state and runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> _messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        /// <summary>Creates an object with its names.</summary>
        protected GH_ActiveObject(string name, string nickname, string description)
            : base(name, nickname, description)
        {
        }

        /// <summary>True when disabled (a locked component is not solved).</summary>
        public bool Locked { get; set; }

        /// <summary>Records a message shown on the object.</summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            _messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        /// <summary>The messages of a level recorded since the last solution started.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        /// <summary>Forgets the recorded messages.</summary>
        internal void ClearRuntimeMessages()
        {
            _messages.Clear();
        }

        /// <summary>Expires the solution; a parameter passes this on to its component.</summary>
        public virtual void ExpireSolution(bool recompute)
        {
            ParentComponent?.ExpireSolution(recompute);
        }
    }
}
