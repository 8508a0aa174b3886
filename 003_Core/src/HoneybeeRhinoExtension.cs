using Core.Objects;
using Rhino;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Core
{
    /// <summary>
    /// Extension methods for Rhino common geometry
    /// </summary>
    public static class HoneybeeRhinoExtension
    {
        /// <summary>
        /// Replace object 
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="id"></param>
        /// <param name="newObject"></param>
        /// <returns></returns>
        public static bool Replace(this ObjectTable objects, Guid id, HoneybeeBrepObject newObject)
        {
            // Without an existing object there are no attributes to carry over, so it is a plain
            // replace.
            var oldObject = objects.FindId(id);
            if (oldObject == null)
                return objects.Replace(new ObjRef(id), newObject);

            // The old attributes are copied before the replace so the new object can take them
            // over afterwards.
            var oldAttributes = oldObject.Attributes.Duplicate();
            var r = objects.Replace(new ObjRef(id), newObject);
            // The attributes are set after the replace and committed so the document object picks
            // them up; the result is still that of the replace.
            newObject.Attributes = oldAttributes;
            newObject.CommitChanges();
            return r;
        }

        /// <summary>
        /// Filter a child Brep bounding box if it intersects a host Brep bounding box
        /// </summary>
        /// <param name="hostBrep"></param>
        /// <param name="childObjects"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static List<BrepObject> FilterIntersectedBreps(this Brep hostBrep, IEnumerable<BrepObject> childObjects, double tolerance)
        {
            var filteredObjects = new List<BrepObject>();
            // The host uses the accurate bounding box, while children below use the faster, looser
            // one.
            var surfaceBBox = hostBrep.GetBoundingBox(true);
            foreach (var childObj in childObjects)
            {
                var childGeo = childObj.BrepGeometry;
                // This changes the child geometry itself; shrinking first makes the box follow the
                // trimmed faces, not the full underlying surfaces.
                childGeo.Faces.ShrinkFaces();
                if (surfaceBBox.isIntersected(childGeo.GetBoundingBox(false), tolerance))
                    filteredObjects.Add(childObj);

            }
            return filteredObjects;
        }


        /// <summary>
        /// Get the matched Child Breps that either intersect or inside the host face
        /// </summary>
        /// <param name="bFace"></param>
        /// <param name="apertures"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static IEnumerable<BrepObject> GetMatchedChildBreps(this BrepFace bFace, IEnumerable<BrepObject> apertures, double tolerance)
        {
            var srfBBox = bFace.GetBoundingBox(false);
            // Filters run cheapest first and lazily, so they rerun on each enumeration. Only the
            // first face is tested for coplanarity, so children are expected to be single-face.
            return apertures
                   .Where(b => b.BrepGeometry.GetBoundingBox(false).isIntersected(srfBBox, tolerance))
                   .Where(b => b.BrepGeometry.Faces[0].IsCoplanar(bFace, tolerance, true, true))
                   .Where(b => bFace.IsBrepInside(b.BrepGeometry, tolerance));
        }


    }

    /// <summary>
    /// Undo and Redo Actions
    /// </summary>
    public class UndoRedoActions
    {
        public Action RedoAction { get; private set; }
        public Action UndoAction { get; private set; }

        public UndoRedoActions(Action undo, Action redo)
        {
            RedoAction = redo;
            UndoAction = undo;
        }
    }

    /// <summary>
    /// Undo/Redo handler for Honeybee
    /// </summary>
    public static class UndoHandler
    {
        /// <summary>
        /// Each undo or redo registers the same state again, so the opposite step stays available.
        /// </summary>
        public static void OnCustomUndo(object sender, CustomUndoEventArgs e)
        {
            UndoRedoActions state = e.Tag as UndoRedoActions;
            // Undo events tagged with anything else are ignored.
            if (state == null)
                return;

            if (e.CreatedByRedo)
            {
                state.RedoAction?.Invoke();
                e.Document.AddCustomUndoEvent("Add HBObj", OnCustomUndo, state);
            }
            else
            {
                state.UndoAction?.Invoke();
                e.Document.AddCustomUndoEvent("Add HBObj", OnCustomUndo, state);
            }
        }
    }
}
