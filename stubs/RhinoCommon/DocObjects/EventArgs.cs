// Stand-in for RhinoCommon (the CAD host's API): event data of the document's object events. Plain replacement,
// see README.
using System;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>Event data naming one object.</summary>
    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject obj)
        {
            TheObject = obj;
        }

        /// <summary>The object.</summary>
        public RhinoObject TheObject { get; }

        /// <summary>Id of the object.</summary>
        public Guid ObjectId => TheObject.Id;
    }

    /// <summary>Event data of replacing an object.</summary>
    public class RhinoReplaceObjectEventArgs : EventArgs
    {
        internal RhinoReplaceObjectEventArgs(RhinoObject oldObj, RhinoObject newObj)
        {
            OldRhinoObject = oldObj;
            NewRhinoObject = newObj;
        }

        /// <summary>The object being replaced.</summary>
        public RhinoObject OldRhinoObject { get; }

        /// <summary>The object taking its place.</summary>
        public RhinoObject NewRhinoObject { get; }

        /// <summary>Id of both objects.</summary>
        public Guid ObjectId => OldRhinoObject.Id;
    }

    /// <summary>Event data of transforming objects.</summary>
    public class RhinoTransformObjectsEventArgs : EventArgs
    {
        internal RhinoTransformObjectsEventArgs(RhinoObject[] objects, Transform xform, bool copy)
        {
            Objects = objects;
            Transform = xform;
            ObjectsWillBeCopied = copy;
        }

        /// <summary>The objects to be transformed.</summary>
        public RhinoObject[] Objects { get; }

        /// <summary>The transformation.</summary>
        public Transform Transform { get; }

        /// <summary>True when copies are transformed and the originals kept.</summary>
        public bool ObjectsWillBeCopied { get; }
    }

    /// <summary>Event data of selecting or deselecting objects.</summary>
    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        internal RhinoObjectSelectionEventArgs(RhinoDoc doc, RhinoObject[] objects, bool selected)
        {
            Document = doc;
            RhinoObjects = objects;
            Selected = selected;
        }

        /// <summary>The document.</summary>
        public RhinoDoc Document { get; }

        /// <summary>The objects.</summary>
        public RhinoObject[] RhinoObjects { get; }

        /// <summary>True for a selection, false for a deselection.</summary>
        public bool Selected { get; }
    }

    /// <summary>Event data of deselecting every object.</summary>
    public class RhinoDeselectAllObjectsEventArgs : EventArgs
    {
        internal RhinoDeselectAllObjectsEventArgs()
        {
        }
    }

    /// <summary>Event data of changing the attributes of an object.</summary>
    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        internal RhinoModifyObjectAttributesEventArgs(RhinoObject obj, ObjectAttributes oldAttributes)
        {
            RhinoObject = obj;
            OldAttributes = oldAttributes;
        }

        /// <summary>The object.</summary>
        public RhinoObject RhinoObject { get; }

        /// <summary>The attributes before the change.</summary>
        public ObjectAttributes OldAttributes { get; }
    }
}
