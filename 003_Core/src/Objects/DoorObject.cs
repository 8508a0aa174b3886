/*
 * Wraps a single planar Brep as a Rhino object that carries honeybee door data (DoorData), storing
 * that data both on the object and on the geometry through DoorData.SetData. The constructors
 * check planarity against the document's absolute tolerance, then convert the first face, accept a
 * schema Door, or accept existing data. The indoor and outdoor shades live in the data as ObjRefs,
 * and ChildObjects caches their union until ChildObjectUpdated empties it. Recreate rebuilds a
 * duplicated door with fresh shades, ToHBObject turns the current geometry and shades back into a
 * schema Door, and CreateRenderItems builds display items for the active render mode.
 */
using Core.Data;
using Core.Entity;
using Core.Render;
using HoneybeeSchema;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Core.Objects
{
    public class DoorObject: HostBrepObject
    {
        [DataMember]
        public DoorData Data { get; private set; }

        [DataMember]
        public Door HBObjectCopy => Data.HBObjectCopy;

        /// <summary>
        /// Only an orphaned door is drawn as its own render object; the same flag makes it a top
        /// host.
        /// </summary>
        [DataMember]
        public override bool IsRenderable => Data.IsOrphaned;

        /// <summary>
        /// Evaluated on every access through CheckWithFilters, so it follows changes to the render
        /// filters without any caching.
        /// </summary>
        [DataMember]
        public override bool IsRenderFiltered => CheckWithFilters();

        [DataMember]
        public override bool IsTopHost => Data.IsOrphaned;

        /// <summary>
        /// Falls back to a reference to this door itself when the data holds no direct host.
        /// </summary>
        public override ObjRef TopObj => Data.DirectHostRef ?? new ObjRef(Id);

        /// <summary>
        /// The checks run in this order so that later ones never touch null or disposed geometry;
        /// the data's own validity is consulted last.
        /// </summary>
        public override bool IsValid 
        { 
            get 
            {
                if (Data == null)
                { return false; }

                if (Geometry == null)
                { return false; }

                if (Geometry.Disposed)
                { return false; }

                if (!Geometry.IsValid)
                { return false; }

                return Data.IsValid;
            }
        }

        /// <summary>
        /// An invalid door yields a fresh empty list instead of throwing, so callers can enumerate
        /// without guarding.
        /// </summary>
        [DataMember]
        public List<ObjRef> IndoorShades
        {
            get
            {
                if (!IsValid)
                { return new List<ObjRef>(); }
                return Data.IndoorShadeObjRefsWithoutHistory;
            }
        }
        [DataMember]
        public List<ObjRef> OutdoorShades
        {
            get
            {
                if (!IsValid)
                { return new List<ObjRef>(); }
                return Data.OutdoorShadeObjRefsWithoutHistory;
            }
        }

        /// <summary>
        /// A ref whose object is not a ShadeObject becomes a null entry in this list.
        /// </summary>
        public List<ShadeObject> IndoorShadeObjects => IndoorShades.Select(b => b.Object() as ShadeObject).ToList();

        public List<ShadeObject> OutdoorShadeObjects => OutdoorShades.Select(b => b.Object() as ShadeObject).ToList();

        [DataMember]
        public override List<ObjRef> ChildObjects
        {
            get
            {
                // An empty cache is refilled from the indoor shades and then the outdoor shades. A
                // door with no shades therefore rebuilds the list on every read, and clearing the
                // cache forces a refresh on the next read.
                var newRef = _childObjects ?? new List<ObjRef>();
                if (!newRef.Any())
                {
                    newRef.AddRange(IndoorShades);
                    newRef.AddRange(OutdoorShades);
                }
                _childObjects = newRef;
                return _childObjects;
            }
        }

        #region Constructor
        public DoorObject() : base() { }

        public DoorObject(Brep geo) : base(geo) 
        {
            CheckGeometry(geo);

            // Only Faces[0] is converted; CheckGeometry has already required a single planar brep.
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var data = new DoorData(Convert.ToHBDoor(geo.Faces[0], tol));
            SetData(data);
        }

        public DoorObject(Brep geo, Door hbObj) : base(geo)
        {
            CheckGeometry(geo);
            var data = new DoorData(hbObj);
            SetData(data);
        }

        public DoorObject(Brep geo, DoorData data) : base(geo)
        {
            CheckGeometry(geo);
            SetData(data);
        }

        /// <summary>
        /// Runs before any data is created, so a non-planar brep throws ArgumentException and never
        /// gets door data attached.
        /// </summary>
        private void CheckGeometry(Brep geo)
        {
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if (!geo.IsSinglePlanar(tol))
                throw new ArgumentException("DoorObject: Input geometry is not a valid planar object to convert to honeybee door!");
        }

        #endregion
        /// <summary>
        /// Returns false, with an empty DoorObject and no children, when the duplicate's geometry
        /// is not a Brep or its door data is invalid. Otherwise the new door keeps the duplicate's
        /// Id, gets a renewed honeybee id, and receives shades rebuilt by ReCreateShades. Those
        /// shades come back in children for the caller to add.
        /// </summary>
        public static bool Recreate(RhinoObject duplicatedObj, out DoorObject newHBObj, Transform transformed, out List<HoneybeeBrepObject> children)
        {
            newHBObj = new DoorObject();
            children = new List<HoneybeeBrepObject>();
            if (!(duplicatedObj?.Geometry is Brep geo)) { return false; }

            // recreate door with newly generated shades
            var dorData = geo.TryGetDoorDataCopy();
            if (!dorData.IsValid)
                return false;

            var newHbObj = dorData.RecreateObject(geo);
            var newDorData = newHbObj.Data;

            // The Id is taken before the shades are rebuilt, so each new shade's direct host ref
            // points at this Id.
            newHbObj.Id = duplicatedObj.Id;
            var newDorRef = new ObjRef(newHbObj.Id);
            newDorData.RenewHBObjID();
            var newIndoorShds = ReCreateShades(dorData.IndoorShadeObjRefsWithoutHistory, newDorRef, transformed);
            var newOutdoorShds = ReCreateShades(dorData.OutdoorShadeObjRefsWithoutHistory, newDorRef, transformed);
            // Drops the refs to the original shades that came along with the copied data before
            // the new shades are attached.
            newDorData.ClearAllShades();
            newDorData.AddShades(newIndoorShds, true);
            newDorData.AddShades(newOutdoorShds, false);
            children.AddRange(newIndoorShds);
            children.AddRange(newOutdoorShds);
            newHBObj = newHbObj;
            return true;
        }

        protected override IEnumerable<ObjRef> OnPick(PickContext context)
        {
            // Orphaned doors are always pickable; hosted ones follow the global select mode, and
            // as for apertures, single selection makes them unpickable.
            if (Data.IsOrphaned)
                return base.OnPick(context);

            if (Setting.ObjectSelectMode == Setting.SelectMode.Single)
                return null;

            return base.OnPick(context);
        }


        public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
        {
            Data.ResetHBObjID(option);
        }

        /// <summary>
        /// The geometry must carry the same data as the object, because readers such as
        /// TryGetDoorDataCopy in Recreate take it from the Brep.
        /// </summary>
        private void SetData(DoorData data)
        {
            this.Data = data;
            DoorData.SetData(Geometry, data);
        }

        /// <summary>
        /// Starts from a copy of the stored honeybee door. It then replaces the geometry with the
        /// first Face3D of the current brep and the shades with those rebuilt from the data.
        /// </summary>
        public Door ToHBObject()
        {
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            var obj = HBObjectCopy;
            var geo = Convert.ToHBFace3Ds(BrepGeometry, tol);

            obj.Geometry = geo[0];
            // update shades
            obj.IndoorShades = this.Data.GetHBShade(true);
            obj.OutdoorShades = this.Data.GetHBShade(false);
            return obj;
        }

        public DoorObject DuplicateDoorObject()
        {
            return Data.RecreateObject(BrepGeometry);
        }

        public void UpdateHBObjectProperty(Door obj)
        {
            Data.UpdateHBObjectProperty(obj);
        }

        /// <summary>
        /// Sets the boundary condition back to Outdoors; with onlySurface only a Surface condition,
        /// the adjacency a new identifier breaks, is reset.
        /// </summary>
        public void ResetBoundaryCondition(bool onlySurface)
        {
            // Edits a copy and writes it back through UpdateHBObjectProperty; SetConstruction and
            // SetRadianceProperty follow the same pattern.
            var hbObj = HBObjectCopy;
            if (onlySurface && !(hbObj.BoundaryCondition.Obj is HoneybeeSchema.Surface))
                return;
            hbObj.BoundaryCondition = new Outdoors();
            UpdateHBObjectProperty(hbObj);
        }

        /// <summary>
        /// Throws when Id is empty, because each shade stores an ObjRef to this door as its direct
        /// host.
        /// </summary>
        public void AddShades(List<ShadeObject> shadeObjs, bool isIndoor)
        {
            if (this.Id == Guid.Empty)
            { throw new ArgumentException($"This {GetType()} has no Id, please add it to RhinoDoc first or assign a valid Id first"); }

            var objRef = new ObjRef(Id);
            foreach (var shd in shadeObjs)
            { 
                shd.Data.SetDirectHost(objRef);
                // A shade's top host is the door's own direct host, which is null for a door that
                // has none.
                shd.Data.SetTopHostRef(this.Data.DirectHostRef);
            }
            Data.AddShades(shadeObjs, isIndoor);
            // Empties the cached child list so its next read includes the new shades; the direct
            // host's cache is then emptied too.
            ChildObjectUpdated();

            // notify parent host
            if (Data.DirectHostRef?.Object() is HostBrepObject dirParent)
            { dirParent?.ChildObjectUpdated(); }
        }

        public override string ShortDescription(bool plural)
        {
            if (!plural)
                return "Door";
            return "Doors";
        }

        #region events
        // When copying a door object use the same data field
        protected override void OnDuplicate(RhinoObject source)
        {
            base.OnDuplicate(source);
            // Takes the source's Data, or null when the source is not a DoorObject.
            Data = (source as DoorObject)?.Data;
        }
        #endregion

        /// <summary>
        /// Items are built only when the renderer has no mesh stored under the current mode's name,
        /// so later calls in the same mode build none.
        /// </summary>
        public override void CreateRenderItems()
        {
            base.CreateRenderItems();
            var renderMode = RenderType;
            var property = renderMode.ToString();

            #region face type
            void ByFaceType()
            {
                var items = new List<IRenderItem>();
                // Only the first mesh produced for the brep is used.
                var doorMesh = Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default)[0];
                var shadesMesh = getAllShadeMesh();
                items.Add(new RenderMesh(ObjectRenderer.DoorMat, doorMesh));
                items.Add(new RenderMesh(ObjectRenderer.ShadeMat, shadesMesh));
                ObjectRenderer.AddRenderItems(property, items);
            }
            #endregion

            #region face boundary
            void ByBoundaryCondition()
            {
                var items = new List<IRenderItem>();
                var doorMesh = Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default)[0];
                var shadesMesh = getAllShadeMesh();
                // The boundary-condition mode merges the shade mesh into the door mesh and draws
                // both with a single material.
                doorMesh.Append(shadesMesh);
                items.Add(new RenderMesh(ObjectRenderer.NonBCMat, doorMesh));
                ObjectRenderer.AddRenderItems(property, items);
            }
            #endregion

            #region face normal
            void ByFaceNormal()
            {
                var items = new List<IRenderItem>();

                // iterate all faces include shade and door
                var faces = BrepGeometry.Faces.ToList();
                var shades = getAllShades();
                faces.AddRange(shades.SelectMany(s => s.BrepGeometry.Faces));

                foreach (var face in faces)
                {
                    // Each face gets a vector at its area centroid, with the normal taken at
                    // surface parameters (0.5, 0.5), plus its own mesh.
                    var faceCentroid = AreaMassProperties.Compute(face).Centroid;
                    var normal = face.NormalAt(0.5, 0.5);

                    items.Add(new RenderVector(new Point(faceCentroid), normal, default));

                    var mesh = Mesh.CreateFromBrep(face.DuplicateFace(false), MeshingParameters.Default)[0];
                    items.Add(new RenderMesh(ObjectRenderer.FrontBackMat, mesh));
                }

                ObjectRenderer.AddRenderItems(property, items);
            }
            #endregion


            Mesh getAllShadeMesh()
            {
                var shadesMesh = new Mesh();
                shadesMesh.Append(
                    getAllShades().SelectMany(s => Mesh.CreateFromBrep(s.BrepGeometry, MeshingParameters.Default)));
                return shadesMesh;
            }

            List<ShadeObject> getAllShades()
            {
                var list = new List<ShadeObject>();
                // A ref that does not resolve to a ShadeObject gives null here, which the filter
                // below skips.
                list.AddRange(IndoorShades.Select(i => i.Object() as ShadeObject));
                list.AddRange(OutdoorShades.Select(o => o.Object() as ShadeObject));
                // Keeps only the shades that resolved and that pass their own render filters.
                return list.Where(m => m != null && m.IsRenderFiltered).ToList();
            }


            #region check and create mesh
            // The key is the RenderMode name; a mode outside the three cases adds no mesh.
            if (!ObjectRenderer.HasPropertyMesh(property))
            {
                switch (renderMode)
                {
                    case RenderMode.ByFaceType:
                        ByFaceType();
                        break;
                    case RenderMode.ByFaceBoundaryCondition:
                        ByBoundaryCondition();
                        break;
                    case RenderMode.ByFaceNormal:
                        ByFaceNormal();
                        break;

                }
            }
            #endregion

            // text
            if (Data.IsOrphaned && Data.DirectHostRef != null)
            {
                // A door that is orphaned yet still holds a direct host ref gets this label at the
                // centre of its bounding box.
                var text = new RenderText(Geometry.GetBoundingBox(false).Center, "Invalid: missing host");
                ObjectRenderer.AddRenderItem(property, text);
            }
        }

        /// <summary>
        /// Passes only when doors are in the object filter and the name of the boundary condition's
        /// class matches a filter entry; for example, an Outdoors condition matches the entry whose
        /// name is "Outdoors".
        /// </summary>
        private bool CheckWithFilters()
        {
            if (!RenderObjectFilter.Contains(RenderFaceType.Door)) { return false; }

            var renderProp = ObjectRenderer.RenderBoundaryConditionFilter.Select(b => b.ToString());
            var objProp = HBObjectCopy.BoundaryCondition.Obj.GetType().Name;
            return renderProp.Contains(objProp);
        }


        public void SetConstruction(string construction)
        {
            // A null or empty construction leaves the door unchanged.
            if (string.IsNullOrEmpty(construction))
                return;
            #region hbObj
            var obj = HBObjectCopy;
            // Missing Properties or Energy objects are created so that the construction has
            // somewhere to be stored.
            obj.Properties = obj.Properties ?? new HoneybeeSchema.DoorPropertiesAbridged(null, null);
            obj.Properties.Energy = obj.Properties.Energy ?? new DoorEnergyPropertiesAbridged(null, null);
            obj.Properties.Energy.Construction = construction;
            #endregion

            this.UpdateHBObjectProperty(obj);
        }

        public void SetRadianceProperty(HoneybeeSchema.DoorRadiancePropertiesAbridged radProperty)
        {
            if (radProperty == null)
                return;
            #region hbObj
            var obj = HBObjectCopy;
            obj.Properties = obj.Properties ?? new DoorPropertiesAbridged(null, null);
            obj.Properties.Radiance = radProperty;
            #endregion

            this.UpdateHBObjectProperty(obj);
        }

        /// <summary>
        /// Sets the host first. Each shade then gets that host as its top host, unless the data
        /// still reports the door as orphaned, in which case the shade's top host is set to null.
        /// </summary>
        public void SetDirectHost(ObjRef host)
        {
            this.Data.SetDirectHost(host);

            var oprHostRef = Data.IsOrphaned ? null : host;

            // update children top host
            foreach(var shdRef in IndoorShades)
            { (shdRef.Object() as ShadeObject)?.Data.SetTopHostRef(oprHostRef); }

            foreach (var shdRef in OutdoorShades)
            { (shdRef.Object() as ShadeObject)?.Data.SetTopHostRef(oprHostRef); }
        }



    }
}
