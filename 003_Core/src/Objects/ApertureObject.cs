/*
 * Wraps a single planar Rhino brep as a Honeybee aperture and keeps its schema data in an
 * ApertureData object, which SetData also attaches to the brep geometry. Property edits read
 * HBObjectCopy, change it and push it back through UpdateHBObjectProperty, so every change goes
 * through Data. Indoor and outdoor shades are held in Data as object references. AddShades and
 * SetDirectHost pass host references down to those shades, and Recreate rebuilds the aperture and
 * its shades from data stored on a brep. ToHBObject merges the stored copy with the current
 * geometry and shades, and CreateRenderItems builds meshes for each render mode, limited by face
 * type and boundary condition filters.
 */
using Core.Data;
using Core.Entity;
using Core.UI;
using HoneybeeSchema;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Objects
{
    public class ApertureObject : HostBrepObject
    {

        #region Properties
        /// <summary>
        /// Set only by SetData and OnDuplicate; the parameterless constructor leaves it null, and
        /// most members below dereference it without a null check.
        /// </summary>
        public ApertureData Data
        {
            get;
            private set;
        }

        //Store own copy of HBObject for external read-only operations, call ToHBObject() if needs geometry info
        public Aperture HBObjectCopy
        {
            get
            {
                return Data.HBObjectCopy;
            }
        }

        #region Implement HoneybeeBrepObject Properties
        /// <summary>
        /// An aperture renders through its own items only while it is orphaned; the same flag makes
        /// it a top host.
        /// </summary>
        public override bool IsRenderable
        {
            get
            {
                return Data.IsOrphaned;
            }
        }

        public override bool IsRenderFiltered
        {
            get
            {
                return CheckWithFilters();
            }
        }

        public override bool IsTopHost
        {
            get
            {
                return Data.IsOrphaned;
            }
        }

        /// <summary>
        /// Without a direct host this falls back to a reference to the aperture itself, so
        /// HoneybeeBrepObject's add and delete handlers see TopObj.ObjectId == Id and skip
        /// refreshing a host.
        /// </summary>
        public override ObjRef TopObj
        {
            get
            {
                return Data.DirectHostRef ?? new ObjRef(Id);
            }
        }
        #endregion

        /// <summary>
        /// The checks run in this order so that no later check touches null or disposed geometry;
        /// only when all pass does the result come from Data.IsValid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (Data == null)
                {
                    return false;
                }

                if (Geometry == null)
                {
                    return false;
                }

                if (Geometry.Disposed)
                {
                    return false;
                }

                if (!Geometry.IsValid)
                {
                    return false;
                }

                return Data.IsValid;
            }
        }

        #region Child Related

        public List<ObjRef> IndoorShades
        {
            get
            {
                // An invalid object yields a fresh empty list, so callers can enumerate without
                // null checks.
                if (!IsValid) return new List<ObjRef>();

                return Data.IndoorShadeObjRefsWithoutHistory;
            }
        }

        public List<ObjRef> OutdoorShades
        {
            get
            {
                if (!IsValid) return new List<ObjRef>();

                return Data.OutdoorShadeObjRefsWithoutHistory;
            }
        }

        /// <summary>
        /// An entry is null when its reference does not resolve to a ShadeObject, because 'as'
        /// yields null rather than throwing.
        /// </summary>
        public List<ShadeObject> IndoorShadeObjects => IndoorShades.Select(b => b.Object() as ShadeObject).ToList();

        public List<ShadeObject> OutdoorShadeObjects => OutdoorShades.Select(b => b.Object() as ShadeObject).ToList();

        public override List<ObjRef> ChildObjects
        {
            get
            {
                // The list is rebuilt from IndoorShades and then OutdoorShades only while the
                // cached list is empty; a non-empty cache is returned unchanged.
                var result = _childObjects ?? new List<ObjRef>();
                if (!result.Any())
                {
                    result.AddRange(IndoorShades);
                    result.AddRange(OutdoorShades);
                }

                _childObjects = result;
                return _childObjects;
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>Constructor to initialize empty object.</summary>
        public ApertureObject() : base() { }

        /// <summary>Constructor to generate hbWindow from input brep.</summary>
        public ApertureObject(Brep geo) : base(geo)
        {
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            CheckGeometry(geo);

            // Only the first face is converted; CheckGeometry has already required a single planar
            // brep at the document's absolute tolerance.
            var data = Convert.ToHBAperture(geo.Faces[0], tol);

            SetData(data);
        }

        /// <summary>Constructor to create an aperture object from input brep and HB aperture.</summary>
        public ApertureObject(Brep geo, Aperture data) : base(geo)
        {
            CheckGeometry(geo);

            SetData(data);
        }

        /// <summary>Constructor to create an aperture object from input brep and aperture data.</summary>
        public ApertureObject(Brep geo, ApertureData data) : base(geo)
        {
            CheckGeometry(geo);

            SetData(data);
        }

        /// <summary>
        /// Throws ArgumentException for any brep that is not single and planar within the active
        /// document's tolerance, so the constructors never reach SetData with such geometry.
        /// </summary>
        private void CheckGeometry(Brep geo)
        {
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            if (!geo.IsSinglePlanar(tol))
            {
                throw new ArgumentException("ApertureObject: Input geometry is not a valid planar object to convert to honeybee aperture!");
            }
        }
        #endregion

        #region Methods

        public static bool Recreate(RhinoObject sourceObj, out ApertureObject newHBObj, Transform transformed, out List<HoneybeeBrepObject> children)
        {
            // The out values are set first, so a false return still hands back an empty
            // ApertureObject and an empty child list, never null.
            newHBObj = new ApertureObject();
            children = new List<HoneybeeBrepObject>();

            var brep = sourceObj?.Geometry as Brep;
            if (brep == null) return false;

            // Reads the aperture data stored on the source brep; invalid data ends recreation with
            // false.
            var userData = EntityHelper.TryGetApertureDataCopy(brep);
            if (!userData.IsValid) return false;

            var hbObj = userData.RecreateObject(brep);
            var data = hbObj.Data;

            // set Id same as current so parent register itself to the new children
            hbObj.Id = sourceObj.Id;

            // add new child objects and subscribe to events
            var topHost = new ObjRef(hbObj.Id);
            // Runs after the top host reference is taken from the reused Id; with the default
            // ForceNew option the Honeybee identifier itself gets a new value.
            hbObj.ResetHBObjID();

            var indoorObjs = ReCreateShades(userData.IndoorShadeObjRefsWithoutHistory, topHost, transformed);
            var outdoorObjs = ReCreateShades(userData.OutdoorShadeObjRefsWithoutHistory, topHost, transformed);

            // Clearing before re-adding leaves the data referencing only the recreated shades,
            // split into indoor (true) and outdoor (false).
            data.ClearAllShades();
            data.AddShades(indoorObjs, true);
            data.AddShades(outdoorObjs, false);

            // The recreated shades are returned separately so the caller can handle them alongside
            // the new aperture.
            children.AddRange(indoorObjs);
            children.AddRange(outdoorObjs);

            newHBObj = hbObj;


            return true;
        }


        /// <summary>
        /// An orphaned aperture can always be picked; in Single select mode a hosted one returns
        /// null and cannot be picked directly.
        /// </summary>
        protected override IEnumerable<ObjRef> OnPick(PickContext context)
        {
            //if it has been cutoff, then at least we want to allow this particular object to be selected
            if (Data.IsOrphaned)
            {
                return base.OnPick(context);
            }

            if (Setting.ObjectSelectMode == Setting.SelectMode.Single)
            {
                return null;
            }

            return base.OnPick(context);
        }


        public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
        {
            Data.ResetHBObjID(option);
        }

        #region Manage Data

        private void SetData(Aperture hbObj)
        {
            SetData(new ApertureData(hbObj));
        }

        /// <summary>
        /// Stores the data on the object and also attaches it to the brep geometry through
        /// ApertureData.SetData.
        /// </summary>
        private void SetData(ApertureData data)
        {
            Data = data;
            ApertureData.SetData(Geometry, data);
        }

        /// <summary>
        /// Starts from HBObjectCopy, replaces its geometry with the first Face3D converted from the
        /// current brep at document tolerance, and fills both shade lists from Data.
        /// </summary>
        public Aperture ToHBObject()
        {
            var hb_aperture = HBObjectCopy;

            // assign geometry
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var geo = Convert.ToHBFace3Ds(BrepGeometry, tol);
            hb_aperture.Geometry = geo[0];

            // assign children
            hb_aperture.IndoorShades = Data.GetHBShade(true);
            hb_aperture.OutdoorShades = Data.GetHBShade(false);

            return hb_aperture;
        }

        /// <summary>
        /// Builds a new aperture from this object's Data on the same brep geometry.
        /// </summary>
        public ApertureObject DuplicateApertureObject()
        {
            return Data.RecreateObject(BrepGeometry);
        }

        public void UpdateHBObjectProperty(Aperture obj)
        {
            Data.UpdateHBObjectProperty(obj);
        }

        /// <summary>
        /// Sets the boundary condition back to Outdoors; with onlySurface only a Surface condition,
        /// the adjacency a new identifier breaks, is reset.
        /// </summary>
        public void ResetBoundaryCondition(bool onlySurface)
        {
            var hbObj = HBObjectCopy;
            // Example: with onlySurface true and an Outdoors condition, the method returns at
            // once; with onlySurface false, any condition becomes Outdoors.
            if (onlySurface && !(hbObj.BoundaryCondition.Obj is HoneybeeSchema.Surface))
                return;
            hbObj.BoundaryCondition = new Outdoors();
            UpdateHBObjectProperty(hbObj);
        }

        #endregion

        public void AddShades(List<ShadeObject> shadeObjs, bool isIndoor = false)
        {
            // An empty Id cannot serve as a host reference for the shades, so the call throws
            // ArgumentException instead.
            if (Id == Guid.Empty)
            {
                throw new ArgumentException($"This {GetType()} has no Id, please add it to RhinoDoc first or assign a valid Id first");
            }

            //foreach child, set direct host as this, top host as null
            var objRef = new ObjRef(Id);
            foreach (var obj in shadeObjs)
            {
                // Each shade's direct host becomes this aperture and its top host becomes this
                // aperture's own direct host, which is null when the aperture is unhosted.
                obj.Data.SetDirectHost(objRef);
                obj.Data.SetTopHostRef(Data.DirectHostRef);
            }

            // For honeybee object, it's ok to skip add to rhino doc, because we will add it to the parent and parent will add it to rhino doc
            // In fact, if we add it to document which will trigger double entry of the child object to the rhino doc
            Data.AddShades(shadeObjs, isIndoor);

            //1) tell current object to redraw
            ChildObjectUpdated();

            //2) tell host object (if any) to redraw
            //BrepObject ObjectIndex property doesn't work, so we need to zoom in to find the actual BrepObject
            var host = Data.DirectHostRef?.Object() as HostBrepObject; ;
            host?.ChildObjectUpdated();
        }

        public override string ShortDescription(bool plural)
        {
            if (plural) return "Apertures";
            return "Aperture";
        }

        protected override void OnDuplicate(RhinoObject source)
        {
            base.OnDuplicate(source);

            // Shares the source's Data reference when the source is an ApertureObject; any other
            // source leaves Data null.
            Data = (source as ApertureObject)?.Data;
        }
        #endregion

        #region Implement HoneybeeBrepObject Methods

        public override void CreateRenderItems()
        {
            base.CreateRenderItems();
            var property = RenderType.ToString();

            // Meshes are built only when none is cached under the current render type's name;
            // after the base call clears the cache, they are rebuilt. Each mode also requires
            // CheckWithFilters, and other render modes add nothing here.
            if (!ObjectRenderer.HasPropertyMesh(property))
            {
                switch (RenderType)
                {
                    case Render.RenderMode.ByFaceType:
                        if (CheckWithFilters()) ByFaceType();
                        break;
                    case Render.RenderMode.ByFaceBoundaryCondition:
                        if (CheckWithFilters()) ByBoundaryCondition();
                        break;
                    case Render.RenderMode.ByFaceNormal:
                        if (CheckWithFilters()) ByFaceNormal();
                        break;
                }
            }

            // The missing-host label is added whenever the aperture is orphaned but still holds a
            // host reference, whether or not meshes were cached.
            if (Data.IsOrphaned && Data.DirectHostRef != null)
            {
                var textItem = new Render.RenderText(this.Geometry.GetBoundingBox(false).Center, "Invalid: missing host");
                ObjectRenderer.AddRenderItem(property, textItem);
            }

            // The aperture mesh and one combined mesh of all renderable shades get separate
            // materials.
            void ByFaceType()
            {
                var renderItems = new List<Render.IRenderItem>();
                var windowMesh = Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default)[0];
                var shadeMesh = getAllShadeMesh();

                renderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.ApertureMat, windowMesh));
                renderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.ShadeMat, shadeMesh));

                ObjectRenderer.AddRenderItems(property, renderItems);
            }

            // The aperture and shade meshes are merged into one mesh drawn with a single material.
            void ByBoundaryCondition()
            {
                var renderItems = new List<Render.IRenderItem>();
                var windowMesh = Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default)[0];
                var shadeMesh = getAllShadeMesh();
                windowMesh.Append(shadeMesh);

                renderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.NonBCMat, windowMesh));
                ObjectRenderer.AddRenderItems(property, renderItems);
            }

            // Each face of the aperture and of every renderable shade gets a normal arrow placed
            // at its area centroid, plus a front/back mesh of a duplicate of that face.
            void ByFaceNormal()
            {
                var renderItems = new List<Render.IRenderItem>();
                var faces = BrepGeometry.Faces.ToList();
                var allShades = getAllShades();
                faces.AddRange(allShades.SelectMany(m => m.BrepGeometry.Faces));
                foreach (var f in faces)
                {
                    var amp = AreaMassProperties.Compute(f);
                    var center = amp.Centroid;
                    var normal = f.NormalAt(0.5, 0.5);
                    renderItems.Add(new Render.RenderVector(new Point(center), normal, System.Drawing.Color.Empty));

                    var dupFace = f.DuplicateFace(false);
                    var faceMesh = Mesh.CreateFromBrep(dupFace, MeshingParameters.Default)[0];
                    renderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.FrontBackMat, faceMesh));
                }

                ObjectRenderer.AddRenderItems(property, renderItems);
            }

            Mesh getAllShadeMesh()
            {
                var shadeMesh = new Mesh();
                shadeMesh.Append(getAllShades().SelectMany(m => Mesh.CreateFromBrep(m.BrepGeometry, MeshingParameters.Default)));

                return shadeMesh;
            }

            // Resolves both shade lists and keeps only non-null shades whose IsRenderFiltered is
            // true.
            List<ShadeObject> getAllShades()
            {
                var allShades = new List<ShadeObject>();
                allShades.AddRange(IndoorShades.Select(or => or.Object() as ShadeObject));
                allShades.AddRange(OutdoorShades.Select(pt => pt.Object() as ShadeObject));

                var allShadeRenderable = allShades.Where(m => m != null && m.IsRenderFiltered).ToList();

                return allShadeRenderable;
            }
        }

        /// <summary>
        /// Both filters must pass: the object filter must include Aperture, and the boundary
        /// condition's type name must equal the name of a value in the boundary condition filter.
        /// Example: an Outdoors condition passes only if the filter holds a value named Outdoors.
        /// </summary>
        private bool CheckWithFilters()
        {
            if (!RenderObjectFilter.Contains(Render.RenderFaceType.Aperture))
            {
                return false;
            }

            var filters = Render.ObjectRenderer.RenderBoundaryConditionFilter.Select(b => b.ToString());
            var type = HBObjectCopy.BoundaryCondition.Obj.GetType().Name;

            return filters.Contains(type);
        }

        #endregion


        #region Energy Properties

        /// <summary>
        /// Null or empty input is ignored; missing Properties and Energy containers are created
        /// with null arguments before the construction is set and pushed back.
        /// </summary>
        public void SetConstruction(string construction)
        {
            if (string.IsNullOrEmpty(construction)) return;

            var hb_aperture = HBObjectCopy;

            if (hb_aperture.Properties == null)
            {
                hb_aperture.Properties = new AperturePropertiesAbridged(null, null);
            }
            if (hb_aperture.Properties.Energy == null)
            {
                hb_aperture.Properties.Energy = new ApertureEnergyPropertiesAbridged(null, null);
            }

            hb_aperture.Properties.Energy.Construction = construction;

            UpdateHBObjectProperty(hb_aperture);
        }
        #endregion

        #region Radiance Properties
        /// <summary>
        /// Null input is ignored; otherwise the whole Radiance block is replaced, not merged.
        /// </summary>
        public void SetRadianceProperty(ApertureRadiancePropertiesAbridged radProperty)
        {
            if (radProperty == null)
            {
                return;
            }

            var hb_aperture = HBObjectCopy;

            if (hb_aperture.Properties == null)
            {
                hb_aperture.Properties = new AperturePropertiesAbridged(null, null);
            }

            hb_aperture.Properties.Radiance = radProperty;

            UpdateHBObjectProperty(hb_aperture);
        }

        #endregion

        #region Manage Child Object
        /// <summary>
        /// Once the host is set, Data.IsOrphaned decides what the shades get: null as top host when
        /// orphaned, otherwise the new host.
        /// </summary>
        public void SetDirectHost(ObjRef host)
        {
            Data.SetDirectHost(host);

            //if hbObject is orphaned, then it also cut off the children object so that no cascading refresh will happen for non selected objects
            var newHost = Data.IsOrphaned ? null : host;
            foreach (var item in IndoorShades)
            {
                (item.Object() as ShadeObject)?.Data.SetTopHostRef(newHost);
            }

            foreach (var item in OutdoorShades)
            {
                (item.Object() as ShadeObject)?.Data.SetTopHostRef(newHost);
            }
        }
        #endregion
    }
}
