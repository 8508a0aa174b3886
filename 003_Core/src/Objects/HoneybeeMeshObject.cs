/*
 * Abstract base for Honeybee mesh objects that supplies the singular and plural short descriptions
 * and a visibility test for a viewport.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;

namespace Core.Objects
{
    public abstract class HoneybeeMeshObject : CustomMeshObject
    {
        public HoneybeeMeshObject() : base() { }

        public HoneybeeMeshObject(Mesh mesh) : base(mesh) { }

        public override string ShortDescription(bool plural)
        {
            if (plural) return "HB objects";
            return "HB object";
        }

        #region Implement HoneybeeBrepObject Methods
        /// <summary>
        /// False when the object is inactive in the viewport, deleted or hidden.
        /// </summary>
        public bool IsDrawableInView(RhinoViewport view)
        {
            if (!IsActiveInViewport(view)
                || IsDeleted || IsHidden) return false;
            return true;
        }
        #endregion
    }
}
