// Stand-in for RhinoCommon (the CAD host's API): layers, construction planes and object enumeration settings.
// Plain replacement, see README.
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>A layer of a document.</summary>
    public class Layer
    {
        /// <summary>Layer name (without its parents).</summary>
        public string Name { get; set; }

        /// <summary>Index in the layer table, -1 before it is added.</summary>
        public int Index { get; internal set; } = -1;

        /// <summary>Layer id.</summary>
        public Guid Id { get; internal set; } = Guid.NewGuid();

        /// <summary>Id of the parent layer, or empty.</summary>
        public Guid ParentLayerId { get; set; }

        /// <summary>Layer colour.</summary>
        public Color Color { get; set; } = Color.Black;

        /// <summary>True when the layer is shown.</summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>True when the layer is locked.</summary>
        public bool IsLocked { get; set; }

        /// <summary>True when the layer is expanded in the layer list.</summary>
        public bool IsExpanded { get; set; }

        /// <summary>True when the layer was deleted.</summary>
        public bool IsDeleted { get; internal set; }

        /// <summary>True when the layer has a name.</summary>
        public bool IsValid => !string.IsNullOrEmpty(Name);

        // Full path: the names of the parents and the layer, joined with "::".
        internal string FullPath
        {
            get
            {
                var parent = Document?.Layers.FindId(ParentLayerId);
                return parent == null ? Name : parent.FullPath + "::" + Name;
            }
        }

        internal RhinoDoc Document { get; set; }

        /// <summary>The direct child layers, or null when there are none.</summary>
        public Layer[] GetChildren()
        {
            var children = Document?.Layers.Where(l => l.ParentLayerId == Id && !l.IsDeleted).ToArray();
            return children != null && children.Length > 0 ? children : null;
        }
    }

    /// <summary>A construction plane with its grid settings.</summary>
    public class ConstructionPlane
    {
        /// <summary>The plane.</summary>
        public Plane Plane { get; set; } = Plane.WorldXY;

        /// <summary>Grid spacing.</summary>
        public double GridSpacing { get; set; } = 1.0;

        /// <summary>Snap spacing.</summary>
        public double SnapSpacing { get; set; } = 1.0;

        /// <summary>Number of grid lines on each side of the origin.</summary>
        public int GridLineCount { get; set; } = 70;

        /// <summary>How often a thick grid line is drawn.</summary>
        public int ThickLineFrequency { get; set; } = 5;

        /// <summary>Draw the grid.</summary>
        public bool ShowGrid { get; set; } = true;

        /// <summary>Draw the axes.</summary>
        public bool ShowAxes { get; set; } = true;

        /// <summary>Draw the Z axis.</summary>
        public bool ShowZAxis { get; set; }

        /// <summary>Colour of the thin grid lines.</summary>
        public Color ThinLineColor { get; set; } = Color.Gray;
    }

    /// <summary>Filters for enumerating the objects of a document.</summary>
    public class ObjectEnumeratorSettings
    {
        /// <summary>Include normal (not hidden, not locked) objects.</summary>
        public bool NormalObjects { get; set; } = true;

        /// <summary>Include locked objects.</summary>
        public bool LockedObjects { get; set; } = true;

        /// <summary>Include hidden objects.</summary>
        public bool HiddenObjects { get; set; }

        /// <summary>Include deleted objects.</summary>
        public bool DeletedObjects { get; set; }

        /// <summary>Include lights (there are none here).</summary>
        public bool IncludeLights { get; set; }

        /// <summary>Include grips (there are none here).</summary>
        public bool IncludeGrips { get; set; }

        /// <summary>Include phantoms (there are none here).</summary>
        public bool IncludePhantoms { get; set; }

        /// <summary>Kinds of objects to include.</summary>
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;

        /// <summary>Only objects of this class (or derived), when set.</summary>
        public Type ClassTypeFilter { get; set; }

        internal bool Accepts(RhinoObject obj)
        {
            var state = obj.IsDeleted ? DeletedObjects : obj.IsHidden ? HiddenObjects : obj.IsLocked ? LockedObjects : NormalObjects;
            if (!state)
            {
                return false;
            }
            if (ObjectTypeFilter != ObjectType.AnyObject && (ObjectTypeFilter & obj.ObjectType) == 0)
            {
                return false;
            }
            return ClassTypeFilter == null || ClassTypeFilter.IsInstanceOfType(obj);
        }
    }
}
