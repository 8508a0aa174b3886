using Core.Render;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Objects
{
    /// <summary>
    /// Base class of CustomBrepObject to provide common fields and functions
    /// </summary>
    public abstract class HoneybeeBrepObject : CustomBrepObject, IEquatable<HoneybeeBrepObject>, IRenderable, ITopHost
    {
        #region Properties

        //rendering
        internal ObjectRenderer ObjectRenderer { get; private set; } = new ObjectRenderer();

        //interface
        public abstract bool IsRenderable { get; }
        public abstract bool IsRenderFiltered { get; }
        public abstract bool IsTopHost { get; }
        public abstract ObjRef TopObj { get; }


        /// <summary>
        /// Override for HBBrep objects to return the child reference. By default
        /// HBBrep objects return no childreferences. 
        /// </summary>
        public virtual List<Rhino.DocObjects.ObjRef> ChildObjects { get; } 
        #endregion

        #region Constructors

        public HoneybeeBrepObject() : base() { }

        public HoneybeeBrepObject(Brep brep) : base(brep) { }

        #endregion

        #region Methods
        public override string ShortDescription(bool plural)
        {
            if (plural) return "HB objects";
            return "HB object";
        }

        /// <summary>
        /// Copies the renderer state only when the source is a RoomObject; for other types null is
        /// passed.
        /// </summary>
        protected override void OnDuplicate(RhinoObject source)
        {
            base.OnDuplicate(source);

            //Re-assign userdata
            ObjectRenderer.OnDuplicate((source as RoomObject)?.ObjectRenderer);
        }

        /// <summary>
        /// In single selection mode a moved host drops its cached render mesh so that it is rebuilt
        /// at the new position.
        /// </summary>
        protected override void OnTransform(Transform transform)
        {
            base.OnTransform(transform);

            var objHost = this as HostBrepObject;
            if (objHost != null && Setting.IsSingleSelectionMode)
            {
                // if current host, refresh the base surface mesh as well
                objHost.RedrawMeshes();
            }

            ObjectRenderer.OnTransform(transform);
        }

        /// <summary>
        /// Surfaces are drawn only in face-type mode, since other modes draw through the renderer.
        /// In room selection mode an unselected child is drawn as wires only.
        /// </summary>
        protected override void OnDraw(DrawEventArgs e)
        {
            //Override the default behavior to consider Setting.AlwaysDrawHostSurface and the locked objects
            if (e.Display.DrawingSurfaces)
            {
                if (RenderType != Render.RenderMode.ByFaceType) return;
            }
            else if (e.Display.DrawingWires)
            {
                // draw wire when selecting child objects
                if (!IsLocked && !IsTopHost && IsSelected(false) == 0 && Setting.IsRoomSelectionMode)
                {
                    e.Display.DrawBrepWires(BrepGeometry, Attributes.DrawColor(e.RhinoDoc), 0);
                    return;
                }
            }

            base.OnDraw(e);
        }

        /// <summary>
        /// Adding a child clears its top host's cached mesh so the host redraws with the new child.
        /// </summary>
        protected override void OnAddToDocument(RhinoDoc doc)
        {
            //Override to dimm hbobject but draw black outline under singleselect mode 
            base.OnAddToDocument(doc);

            // In single selection mode, the host panel will be dimmed and host mesh also blocks wire drawing. 
            // To avoid this, we redraw and switch to single color mesh.
            if (!Setting.AlwaysRedrawHostMesh && Setting.ObjectSelectMode != Setting.SelectMode.Single) return;

            // ignore room host as all the objects will be deleted
            if (IsTopHost) return;

            // check if the object is the top host, if so we don't need to update the top host
            if (TopObj.ObjectId == Id) return;

            // the if-NoDuplicate section doesn't function properly, so implement here
            var host = TopObj.Object() as HostBrepObject;
            RedrawParentMeshes(host);
            host?.ChildObjectUpdated();
        }

        /// <summary>
        /// Deleting a child mirrors adding one, so the host mesh is rebuilt without the removed
        /// child.
        /// </summary>
        protected override void OnDeleteFromDocument(RhinoDoc doc)
        {
            //Override to undim of hbWallObject under singleselect mode 
            base.OnDeleteFromDocument(doc);

            // In single selection mode, the host panel will be dimmed and host mesh also blocks wire drawing. 
            // To avoid this, we redraw and switch to single color mesh.
            if (!Setting.AlwaysRedrawHostMesh && Setting.ObjectSelectMode != Setting.SelectMode.Single) return;

            // ignore room host as all the objects will be deleted
            if (IsTopHost) return;

            // check if the object is the top host, if so we don't need to update the top host
            if (TopObj.ObjectId == Id) return;

            // the if-redraw section doesn't function properly, so implement here
            var host = TopObj.Object() as HostBrepObject;
            RedrawParentMeshes(host);
            host?.ChildObjectUpdated();
        }
        #endregion

        #region Implement HoneybeeBrepObject Methods

        //Render
        public Render.RenderMode RenderType => ObjectRenderer.RenderType;
        public IList<Render.RenderFaceType> RenderObjectFilter => ObjectRenderer.RenderObjectFilter;
        public IList<Render.RenderBoundaryCondition> RenderBoundaryConditionFilter => ObjectRenderer.RenderBoundaryConditionFilter;

        public void RedrawParentMeshes(HostBrepObject host)
        {
            if (host == null) return;
            host.ObjectRenderer?.ClearRenderMesh();
        }

        public void RedrawMeshes()
        {
            ObjectRenderer?.ClearRenderMesh();
        }

        public bool IsDrawableInView(RhinoViewport view)
        {
            if (!view.IsVisible(Geometry.GetBoundingBox(false))
                || IsDeleted || IsHidden) return false;
            return true;
        }

        /// <summary>
        /// Overrides call this first, so that a pending rebuild clears the cached mesh before any
        /// lookup.
        /// </summary>
        public virtual void CreateRenderItems()
        {
            if (ObjectRenderer.RecreateRenderMesh)
            {
                // delete current mesh
                ObjectRenderer.ClearRenderMesh();
            }
        }

        public IEnumerable<Render.IRenderItem> GetRenderItems()
        {
            CreateRenderItems();
            return ObjectRenderer.GetRenderItems(RenderType.ToString());
        }

        public virtual void SelectAndHighlight()
        { }
        #endregion

        #region Equality
        /// <summary>
        /// Two objects are equal when their document ids match. A null argument gives false,
        /// because this is never null inside an instance method.
        /// </summary>
        public bool Equals(HoneybeeBrepObject other)
        {
            if (other == null)
            {
                return ReferenceEquals(this, null);
            }

            return Id == other.Id;
        }
        #endregion
    }
}
