// Stand-in for RhinoCommon (the CAD host's API): document objects – RhinoObject and its geometry kinds, object
// types and attributes. Plain replacement, see README.
using System;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>Kinds of document objects (flags, used as selection filters).</summary>
    [Flags]
    public enum ObjectType : uint
    {
        /// <summary>Nothing.</summary>
        None = 0,
        /// <summary>Points.</summary>
        Point = 1,
        /// <summary>Curves.</summary>
        Curve = 4,
        /// <summary>Single surfaces (one-face breps).</summary>
        Surface = 8,
        /// <summary>Breps (polysurfaces).</summary>
        Brep = 0x10,
        /// <summary>Meshes.</summary>
        Mesh = 0x20,
        /// <summary>Text dots.</summary>
        TextDot = 0x2000,
        /// <summary>Closed polysurfaces.</summary>
        PolysrfFilter = 0x200000,
        /// <summary>Extrusions.</summary>
        Extrusion = 0x40000000,
        /// <summary>Every kind.</summary>
        AnyObject = 0xFFFFFFFF,
    }

    /// <summary>Coordinate systems of a viewport.</summary>
    public enum CoordinateSystem
    {
        /// <summary>World coordinates.</summary>
        World = 0,
        /// <summary>Screen pixels.</summary>
        Screen = 3,
    }

    /// <summary>Attributes of a document object.</summary>
    public class ObjectAttributes
    {
        /// <summary>Index of the layer of the object.</summary>
        public int LayerIndex { get; set; }

        internal bool Hidden { get; set; }

        internal bool Locked { get; set; }

        /// <summary>Returns a copy.</summary>
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();

        /// <summary>The colour the object is drawn with (its layer's colour).</summary>
        public Color DrawColor(RhinoDoc document)
        {
            var layers = document?.Layers;
            return layers != null && LayerIndex >= 0 && LayerIndex < layers.Count ? layers[LayerIndex].Color
                : ApplicationSettings.AppearanceSettings.DefaultObjectColor;
        }
    }

    /// <summary>The context of a pick (selection) in a viewport.</summary>
    public class PickContext
    {
    }

    /// <summary>An object of a document: geometry with attributes.</summary>
    public class RhinoObject
    {
        private static uint s_nextSerial = 1;

        private GeometryBase _geometry;
        private ObjectAttributes _attributes = new ObjectAttributes();
        private ObjectAttributes _committed;
        private List<ComponentIndex> _subSelection;
        private int _selected;

        internal RhinoObject()
        {
        }

        // The object keeps its own copy of the geometry it is built on, as the host's objects do.
        internal RhinoObject(GeometryBase geometry)
        {
            _geometry = geometry?.Duplicate();
        }

        /// <summary>The serial number the next object added to a document gets.</summary>
        public static uint NextRuntimeSerialNumber => s_nextSerial;

        /// <summary>Object id (set before adding to keep a chosen id).</summary>
        public Guid Id { get; set; }

        /// <summary>Serial number for this session, given when the object is added.</summary>
        public uint RuntimeSerialNumber { get; private set; }

        /// <summary>The geometry of the object.</summary>
        public GeometryBase Geometry => _geometry;

        /// <summary>Attributes of the object.</summary>
        public ObjectAttributes Attributes
        {
            get => _attributes;
            set => _attributes = value ?? new ObjectAttributes();
        }

        /// <summary>The document holding the object, or null.</summary>
        public RhinoDoc Document { get; internal set; }

        // The kind of object, from its geometry.
        internal ObjectType ObjectType
        {
            get
            {
                switch (_geometry)
                {
                    case Brep b:
                        return b.Faces.Count == 1 ? ObjectType.Surface : ObjectType.Brep;
                    case Mesh _:
                        return ObjectType.Mesh;
                    case Curve _:
                        return ObjectType.Curve;
                    case Point _:
                        return ObjectType.Point;
                    case Extrusion _:
                        return ObjectType.Extrusion;
                    case TextDot _:
                        return ObjectType.TextDot;
                    default:
                        return ObjectType.None;
                }
            }
        }

        /// <summary>True when the geometry is valid.</summary>
        public virtual bool IsValid => _geometry != null && _geometry.IsValid;

        /// <summary>True when the object was deleted from its document.</summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>True when the object is hidden.</summary>
        public bool IsHidden => _attributes.Hidden;

        /// <summary>True when the object is locked.</summary>
        public bool IsLocked => _attributes.Locked;

        /// <summary>True when the object can be seen: not deleted, not hidden, on a visible layer.</summary>
        public bool Visible
        {
            get
            {
                if (IsDeleted || IsHidden)
                {
                    return false;
                }
                var layers = Document?.Layers;
                return layers == null || _attributes.LayerIndex < 0 || _attributes.LayerIndex >= layers.Count
                    || layers[_attributes.LayerIndex].IsVisible;
            }
        }

        /// <summary>A short description of the kind of object.</summary>
        public virtual string ShortDescription(bool plural)
        {
            var name = ObjectType == ObjectType.None ? "object" : ObjectType.ToString().ToLowerInvariant();
            return plural ? name + "s" : name;
        }

        /// <summary>0 not selected, 1 selected, 2 selected persistently, 3 sub-objects selected (when asked).</summary>
        public int IsSelected(bool checkSubObjects)
        {
            if (_selected != 0)
            {
                return _selected;
            }
            return checkSubObjects && _subSelection != null ? 3 : 0;
        }

        /// <summary>Selects or deselects the object.</summary>
        public int Select(bool on, bool syncHighlight) => Select(on, syncHighlight, true, false, false, false);

        /// <summary>Selects or deselects the object; returns 0 when it cannot be selected, else its selection state.</summary>
        public int Select(bool on, bool syncHighlight, bool persistentSelect, bool ignoreGripsState, bool ignoreLayerLocking,
            bool ignoreLayerVisibility)
        {
            if (Document == null || IsDeleted)
            {
                return 0;
            }
            if (on && ((IsLocked && !ignoreLayerLocking) || (!Visible && !ignoreLayerVisibility)))
            {
                return 0;
            }
            if (SetSelected(on, persistentSelect))
            {
                RhinoDoc.OnSelect(Document, new[] { this }, on);
            }
            return _selected;
        }

        internal bool SetSelected(bool on, bool persistent)
        {
            var state = on ? (persistent ? 2 : 1) : 0;
            var changed = (_selected != 0) != on;
            _selected = state;
            if (!on)
            {
                _subSelection = null;
            }
            return changed;
        }

        /// <summary>The selected sub-objects, or null when none is selected.</summary>
        public ComponentIndex[] GetSelectedSubObjects() => _subSelection?.ToArray();

        /// <summary>Selects or deselects a sub-object; returns the number of sub-objects changed.</summary>
        public int SelectSubObject(ComponentIndex componentIndex, bool select, bool syncHighlight, bool persistentSelect)
        {
            _subSelection = _subSelection ?? new List<ComponentIndex>();
            var at = _subSelection.FindIndex(c => c.ComponentIndexType == componentIndex.ComponentIndexType && c.Index == componentIndex.Index);
            if (select == (at >= 0))
            {
                return 0;
            }
            if (select)
            {
                _subSelection.Add(componentIndex);
            }
            else
            {
                _subSelection.RemoveAt(at);
            }
            if (_subSelection.Count == 0)
            {
                _subSelection = null;
            }
            if (Document != null)
            {
                RhinoDoc.OnSelect(Document, new[] { this }, select);
            }
            return 1;
        }

        /// <summary>Moves changes of the attributes into the document; raises ModifyObjectAttributes when they changed.</summary>
        public bool CommitChanges()
        {
            if (Document == null || IsDeleted)
            {
                return false;
            }
            CommitAttributes();
            return true;
        }

        /// <summary>True when the object is drawn in the viewport.</summary>
        public bool IsActiveInViewport(RhinoViewport viewport) => Visible;

        /// <summary>Called after the object was added to a document.</summary>
        protected virtual void OnAddToDocument(RhinoDoc doc)
        {
        }

        /// <summary>Called after the object was deleted from a document.</summary>
        protected virtual void OnDeleteFromDocument(RhinoDoc doc)
        {
        }

        /// <summary>Called on a new copy, with the object it was copied from.</summary>
        protected virtual void OnDuplicate(RhinoObject source)
        {
        }

        /// <summary>Called after the geometry was transformed.</summary>
        protected virtual void OnTransform(Transform transform)
        {
        }

        /// <summary>Called to draw the object (drawing does nothing here).</summary>
        protected virtual void OnDraw(DrawEventArgs e)
        {
        }

        /// <summary>Called when a pick hits the object; returns the picked references (none: not picked).</summary>
        protected virtual IEnumerable<ObjRef> OnPick(PickContext context) => new[] { new ObjRef(this) };

        /// <summary>Called after the object was picked.</summary>
        protected virtual void OnPicked(PickContext context, IEnumerable<ObjRef> pickedItems)
        {
        }

        internal void Added(RhinoDoc doc)
        {
            Document = doc;
            IsDeleted = false;
            RuntimeSerialNumber = s_nextSerial++;
            _committed = _attributes;
            OnAddToDocument(doc);
        }

        internal void Removed(RhinoDoc doc)
        {
            _selected = 0;
            _subSelection = null;
            IsDeleted = true;
            OnDeleteFromDocument(doc);
        }

        internal void CommitAttributes()
        {
            var old = _committed;
            _committed = _attributes;
            if (old != null && !ReferenceEquals(old, _attributes))
            {
                RhinoDoc.OnModifyAttributes(this, old);
            }
        }

        internal RhinoObject DuplicateObject()
        {
            var copy = (RhinoObject)Activator.CreateInstance(GetType(), true);
            copy._geometry = _geometry?.Duplicate();
            copy._attributes = _attributes.Duplicate();
            copy.OnDuplicate(this);
            return copy;
        }

        internal void ApplyTransform(Transform xform)
        {
            _geometry?.Transform(xform);
            OnTransform(xform);
        }

        internal IEnumerable<ObjRef> Pick(PickContext context)
        {
            var picked = OnPick(context)?.ToList();
            if (picked != null && picked.Count > 0)
            {
                OnPicked(context, picked);
            }
            return picked;
        }
    }

    /// <summary>A document object holding a brep.</summary>
    public class BrepObject : RhinoObject
    {
        internal BrepObject()
        {
        }

        internal BrepObject(Brep brep) : base(brep)
        {
        }

        /// <summary>The brep.</summary>
        public Brep BrepGeometry => Geometry as Brep;
    }

    /// <summary>A document object holding a mesh.</summary>
    public class MeshObject : RhinoObject
    {
        internal MeshObject()
        {
        }

        internal MeshObject(Mesh mesh) : base(mesh)
        {
        }

        /// <summary>The mesh.</summary>
        public Mesh MeshGeometry => Geometry as Mesh;
    }

    /// <summary>A document object holding a point.</summary>
    public class PointObject : RhinoObject
    {
        internal PointObject()
        {
        }

        internal PointObject(Point point) : base(point)
        {
        }

        /// <summary>The point.</summary>
        public Point PointGeometry => Geometry as Point;
    }

    /// <summary>A document object holding a curve.</summary>
    public class CurveObject : RhinoObject
    {
        internal CurveObject()
        {
        }

        internal CurveObject(Curve curve) : base(curve)
        {
        }

        /// <summary>The curve.</summary>
        public Curve CurveGeometry => Geometry as Curve;
    }

    /// <summary>A document object holding an extrusion.</summary>
    public class ExtrusionObject : RhinoObject
    {
        internal ExtrusionObject()
        {
        }

        internal ExtrusionObject(Extrusion extrusion) : base(extrusion)
        {
        }
    }

    /// <summary>A document object holding a text dot.</summary>
    public class TextDotObject : RhinoObject
    {
        internal TextDotObject()
        {
        }

        internal TextDotObject(TextDot dot) : base(dot)
        {
        }
    }

    /// <summary>A reference to a document object (and optionally one of its parts).</summary>
    public class ObjRef
    {
        private readonly RhinoObject _object;

        /// <summary>References the object with this id in the active document.</summary>
        public ObjRef(Guid id)
        {
            ObjectId = id;
            GeometryComponentIndex = ComponentIndex.Unset;
        }

        /// <summary>References an object.</summary>
        public ObjRef(RhinoObject rhinoObject)
        {
            _object = rhinoObject;
            ObjectId = rhinoObject?.Id ?? Guid.Empty;
            GeometryComponentIndex = ComponentIndex.Unset;
        }

        // References one part of an object, such as a face picked on the command line.
        internal ObjRef(RhinoObject rhinoObject, ComponentIndex componentIndex) : this(rhinoObject)
        {
            GeometryComponentIndex = componentIndex;
        }

        /// <summary>Id of the object.</summary>
        public Guid ObjectId { get; }

        /// <summary>The referenced part of the object, or unset for the whole object.</summary>
        public ComponentIndex GeometryComponentIndex { get; }

        /// <summary>The object: looked up by id in its document (the active one), null when missing or deleted.</summary>
        public RhinoObject Object()
        {
            var doc = _object?.Document ?? RhinoDoc.ActiveDoc;
            var found = doc?.Objects.FindId(ObjectId);
            if (found != null && !found.IsDeleted)
            {
                return found;
            }
            return _object != null && _object.Document == null ? _object : null;
        }

        /// <summary>The geometry of the object.</summary>
        public GeometryBase Geometry() => Object()?.Geometry;

        /// <summary>The brep of the object, or null.</summary>
        public Brep Brep() => Geometry() as Brep;
    }
}
