/*
 * Abstract base for Honeybee point objects that supplies point-specific short descriptions and a
 * visibility test for a viewport.
 */
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;

namespace Core.Objects
{
    public abstract class HoneybeePointObject : CustomPointObject
    {
        public HoneybeePointObject() : base() { }

        public HoneybeePointObject(Point p) : base(p) { }

        public override string ShortDescription(bool plural)
        {
            if (plural) return "HB point objects";
            return "HB point object";
        }
        #region Implement

        /// <summary>
        /// Same test as the mesh base: active in viewport, not deleted, not hidden.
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
