/*
 * Wraps one planar Rhino brep as a Honeybee orphaned face and links it to child aperture, door and
 * shade objects through ObjRefs held in a FaceData instance. Every constructor checks planarity,
 * then stores the data on the object and on its brep. Recreate rebuilds the face and all of its
 * children after a Rhino duplicate or transform. AddApertures and AddDoors return a new face
 * object rather than changing this one. CreateRenderItems builds display meshes and normal arrows
 * for each render mode and caches them by mode name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Data;
using Core.Entity;
using HoneybeeSchema;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
namespace Core.Objects
{
    /// <summary>
    /// A Rhino brep object that stands alone as a top host, with its Honeybee face data kept in
    /// Data.
    /// </summary>
    public class OrphanedFaceObject : HostBrepObject
    {
        public FaceData Data { get; private set; }
        public Face HBObjectCopy => Data.HBObjectCopy;
        public override bool IsRenderable => true;
        public override bool IsRenderFiltered => true;
        public override bool IsTopHost => true;
        public override ObjRef TopObj => new ObjRef(Id);

        /// <summary>
        /// The checks run in this order so that Disposed is read before IsValid is read on the
        /// geometry, and the data is checked only once the geometry has passed.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (Data is null)
                    return false;
                if (Geometry is null)
                    return false;
                if (Geometry.Disposed)
                    return false;
                if (!Geometry.IsValid)
                    return false;
                return Data.IsValid;
            }
        }

        /// <summary>
        /// An invalid object gives a new empty list instead of reading Data, so ApertureCount is
        /// then 0. The door and shade lists below follow the same rule.
        /// </summary>
        public List<ObjRef> Apertures => !IsValid ?
            new List<ObjRef>() : Data.ApertureObjRefsWithoutHistory;
        public int ApertureCount => Apertures.Count;

        public List<ObjRef> Doors => !IsValid ?
            new List<ObjRef>() : Data.DoorObjRefsWithoutHistory;
        public int DoorCount => Doors.Count;
        public List<ObjRef> IndoorShades => !IsValid ?
           new List<ObjRef>() : Data.IndoorShadeObjRefsWithoutHistory;
        public List<ObjRef> OutdoorShades => !IsValid ?
            new List<ObjRef>() : Data.OutdoorShadeObjRefsWithoutHistory;

        /// <summary>
        /// The `as` cast keeps one entry per ref, so a ref that does not resolve to an
        /// ApertureObject yields a null entry rather than being dropped. The door and shade lists
        /// below behave the same way.
        /// </summary>
        public List<ApertureObject> ApertureObjects => Apertures.Select(b => b.Object() as ApertureObject).ToList();
        public List<DoorObject> DoorObjects => Doors.Select(b => b.Object() as DoorObject).ToList();
        public List<ShadeObject> IndoorShadeObjects => IndoorShades.Select(b => b.Object() as ShadeObject).ToList();
        public List<ShadeObject> OutdoorShadeObjects => OutdoorShades.Select(b => b.Object() as ShadeObject).ToList();

        /// <summary>
        /// The stored list is reused while it has any entries. It is rebuilt only when it is null
        /// or empty. The rebuilt list holds the direct apertures, doors and shades, then the indoor
        /// and outdoor shades of each aperture and door. For example, one aperture with two shades
        /// plus one door gives four refs.
        /// </summary>
        public override List<ObjRef> ChildObjects
        {
            get
            {
                var children = _childObjects ?? new List<ObjRef>();
                if (!children.Any())
                {
                    children.AddRange(Apertures);
                    children.AddRange(Doors);
                    children.AddRange(IndoorShades);
                    children.AddRange(OutdoorShades);
                    var subChildrenFromApertures = Apertures.Select(b => b.Object()).OfType<ApertureObject>()
                        .SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades));
                    var subChildrenFromDoors = Doors.Select(b => b.Object()).OfType<DoorObject>()
                        .SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades));
                    children.AddRange(subChildrenFromApertures);
                    children.AddRange(subChildrenFromDoors);
                }

                _childObjects = children;
                return _childObjects;
            }
        }

        #region Constructors

        /// <summary>
        /// Needed by Recreate, which starts its out value from this empty object before any
        /// geometry exists.
        /// </summary>
        public OrphanedFaceObject() { }
        /// <summary>
        /// Constructors for OrphanedFace
        /// </summary>
        /// <param name="geo"></param>
        public OrphanedFaceObject(Brep geo) : base(geo)
        {
            // Runs before any data is built, so a non-planar brep throws and no FaceData is
            // created.
            CheckGeometry(geo);
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Builds the Honeybee face from the first brep face only, using the document's
            // absolute tolerance and the fixed 30 passed with it.
            var data = new FaceData(Convert.ToHBFace(geo.Faces[0],
                    30, tol));
            SetData(data);
        }

        public OrphanedFaceObject(Brep geo, Face hbObj) : base(geo)
        {
            CheckGeometry(geo);
            var data = new FaceData(hbObj);
            SetData(data);
        }

        public OrphanedFaceObject(Brep geo, FaceData data) : base(geo)
        {
            CheckGeometry(geo);
            SetData(data);
        }

        #endregion

        /// <summary>
        /// Check if the input geometry is a valid planar object to convert to honeybee OrphanedFace
        /// </summary>
        /// <param name="geo"></param>
        private void CheckGeometry(Brep geo)
        {
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // The planarity test uses the active document's absolute tolerance. Any failing brep
            // throws ArgumentException, so all three geometry constructors refuse non-planar
            // input.
            if (!geo.IsSinglePlanar(tol))
            {
                throw new ArgumentException("OrphanedFaceObject: Input geometry is not a valid planar object to convert to honeybee OrphanedFace!");
            }
        }

        /// <summary>
        /// Reference to the original HB Object Copy and will be updated based on rhino if there is any changes
        /// Call UpdateHBObjectProperty() to update properties
        /// </summary>
        /// <param name="duplicatedObj"></param>
        /// <param name="newHBObj"></param>
        /// <param name="transformed"></param>
        /// <param name="children"></param>
        /// <returns></returns>
        public static bool Recreate(RhinoObject duplicatedObj, out OrphanedFaceObject newHBObj, Transform transformed, out List<HoneybeeBrepObject> children)
        {
            // Both out values are set first, so a caller gets a non-null empty object and an empty
            // list even when false is returned.
            newHBObj = new OrphanedFaceObject();
            children = new List<HoneybeeBrepObject>();

            if (!(duplicatedObj?.Geometry is Brep brep))
                return false;

            // The face data is read from the duplicated brep. A copy that is not valid stops the
            // rebuild and returns false.
            var data = brep.TryGetFaceDataCopy();
            if (!data.IsValid)
                return false;

            var facetemp = data.RecreateObject(brep);
            var hostData = facetemp.Data;
            // The duplicate's Id is assigned before hostRef is built, so every recreated child
            // points at the duplicate and not at the source face.
            facetemp.Id = duplicatedObj.Id;

            // re-create children
            var hostRef = new ObjRef(facetemp.Id);
            // Gives the new face a fresh Honeybee identifier so that it does not share one with
            // the source face.
            hostData.RenewHBObjID();

            // -------------- Apertures -------------
            var apertures = HostBrepObject.ReCreateApertures(data.ApertureObjRefsWithoutHistory, hostRef, transformed, out var returnedChildren);
            hostData.ClearApertures();
            hostData.AddApertures(apertures);
            children.AddRange(apertures);
            children.AddRange(returnedChildren);

            // -------------- Doors -------------
            var doors = HostBrepObject.ReCreateDoors(data.DoorObjRefsWithoutHistory, hostRef, transformed, out var doorReturnedChildren);
            hostData.ClearDoors();
            hostData.AddDoors(doors);
            children.AddRange(doors);
            children.AddRange(doorReturnedChildren);

            // -------------- Shades -------------
            var inShades = HostBrepObject.ReCreateShades(data.IndoorShadeObjRefsWithoutHistory, hostRef, transformed);
            var outShades = HostBrepObject.ReCreateShades(data.OutdoorShadeObjRefsWithoutHistory, hostRef, transformed);
            hostData.ClearAllShades();
            hostData.AddShades(inShades, isIndoor: true);
            hostData.AddShades(outShades, isIndoor: false);
            children.AddRange(inShades);
            children.AddRange(outShades);

            newHBObj = facetemp;
            return true;
        }

        /// <summary>
        /// Change the HB Honeybee Object ID to a new ID
        /// </summary>
        public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
        {
            Data.ResetHBObjID(option);
        }

        private void SetData(FaceData data)
        {
            // Data is set on the object first and then stored on BrepGeometry, so both carry the
            // same FaceData instance.
            this.Data = data;
            FaceData.SetData(BrepGeometry, data);
        }

        /// <summary>
        /// Convert the object to a Ladybug Honeybee object
        /// </summary>
        /// <returns></returns>
        public Face ToHBObject()
        {
            var tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var hb = HBObjectCopy;
            // Only the first Face3D from converting the current brep is used. The geometry always
            // follows the Rhino brep, not the stored Honeybee geometry.
            hb.Geometry = Convert.ToHBFace3Ds(BrepGeometry, tolerance)[0];

            // Shades are taken from Data on each call. Apertures and doors are left as they are on
            // HBObjectCopy.
            hb.IndoorShades = Data.GetHBShade(true);
            hb.OutdoorShades = Data.GetHBShade(false);

            return hb;
        }

        public Face ToHBObject(ref Model model)
        {
            // The model argument is not used. The result is the same as the overload without
            // parameters.
            return ToHBObject();
        }

        public OrphanedFaceObject DuplicateOrphanedFaceObject()
        {
            // Rebuilds a face object from the stored data around the current brep. AddApertures
            // and AddDoors start from this copy.
            return Data.RecreateObject(BrepGeometry);
        }

        /// <summary>
        /// Update the HBObjectProperty of the object
        /// </summary>
        /// <param name="obj"></param>
        public void UpdateHBObjectProperty(Face obj)
        {
            Data.UpdateHBObjectProperty(obj);
        }

        /// <summary>
        /// Add shade to object
        /// </summary>
        /// <param name="shadeObjs"></param>
        /// <param name="isIndoor"></param>
        public void AddShades(List<ShadeObject> shadeObjs, bool isIndoor)
        {
            // A host ref is built from Id, so an object not yet in a document, or with no Id
            // assigned, cannot host shades.
            if (Id == Guid.Empty)
            {
                throw new ArgumentException($"This {this.GetType()} has no Id, please add it to RhinoDoc first or assign a valid Id first");
            }

            var hostRef = new ObjRef(Id);
            foreach (var shade in shadeObjs)
            {
                // Each shade gets its host ref before it is added to the data, so every stored
                // shade already points at this face.
                shade.Data.SetDirectHost(hostRef);
            }

            Data.AddShades(shadeObjs, isIndoor);
            // The face is marked as changed first, and then its own direct host, if Data has one
            // that resolves to a HostBrepObject, is told its children changed too.
            ChildObjectUpdated();

            if (Data.DirectHostRef?.Object() is HostBrepObject hostBrepObject)
            {
                hostBrepObject?.ChildObjectUpdated();
            }
        }

        public OrphanedFaceObject AddApertures(IEnumerable<BrepObject> fenestrationObjs,
            out List<ApertureObject> addedChildren,
            double tolerance, double angleTolerance)
        {
            addedChildren = new List<ApertureObject>();
            // All later work happens on a duplicate. On every return path the caller gets a
            // different object from this one.
            var newHBObj = DuplicateOrphanedFaceObject();

            // get values from input variables
            var tol = tolerance;
            var tangT = angleTolerance;

            // create reference from parent HB object
            var refFromHBObj = new ObjRef(Id);

            // set match brep reference, this is useful for the breps from Rhino
            // duplicate parent brep
            var hostBrep = newHBObj.BrepGeometry.DuplicateBrep();

            // filter the breps intersect the parent brep
            var childBreps = hostBrep.FilterIntersectedBreps(fenestrationObjs, tol);

            // If no input brep intersects the host within tol, the untouched duplicate is returned
            // and addedChildren stays empty.
            if (childBreps.Count == 0)
            {
                return newHBObj;
            }

            // extract the parent brep face for matching the child brep's face normal later
            var parentBrepFace = hostBrep.Faces[0];

            // get only coplanar breps
            var matchedBreps = parentBrepFace.GetMatchedChildBreps(childBreps, tol);

            if (!matchedBreps.Any())
            {
                // no child added, return only the host brep
                return newHBObj;
            }

            // Get FaceData from host
            var newHBObjData = newHBObj.Data;

            // start iteration of matched breps
            foreach (var aperture in matchedBreps)
            {
                // A child whose clean-up returns null is skipped. It is not added and is not
                // reported in addedChildren.
                var cleanFenBrep = aperture.BrepGeometry.CleanPlanarBrep(tol, tangT);

                // change face normal of child if child's normal is the same direction as host brep 
                if (cleanFenBrep is null)
                    continue;

                // The child's face normal is set to follow the host face, so aperture and host
                // face the same way.
                cleanFenBrep = cleanFenBrep.MatchFaceNormalAs(parentBrepFace, tol);

                // get attributes
                var objAtts = aperture.Attributes.Duplicate();

                // create aperture object
                var newAperture = new ApertureObject(cleanFenBrep)
                {
                    Id = aperture.Id
                };

                // set host
                newAperture.Data.SetDirectHost(refFromHBObj);
                // refresh the original attributes, also put the aperture to hb-child layer
                newAperture.Attributes = objAtts;
                // add new aperture from brepObj as child 
                addedChildren.Add(newAperture);
            }

            // push new apertures
            newHBObjData.AddApertures(addedChildren);

            // assign the new geometry after the child been add to the face
            newHBObj = new OrphanedFaceObject(hostBrep, newHBObjData);

            return newHBObj;
        }

        /// <summary>
        /// Follows the same steps as AddApertures, with DoorObject children and AddDoors on the
        /// data, and returns a new face object.
        /// </summary>
        public OrphanedFaceObject AddDoors(IEnumerable<BrepObject> fenestrationObjs, out List<DoorObject> addedChildren,
            double tolerance, double angleTolerance)
        {
            addedChildren = new List<DoorObject>();
            var newHBObj = DuplicateOrphanedFaceObject();

            // get values from input variables
            var tol = tolerance;
            var tangT = angleTolerance;

            // create reference from parent HB object
            var refFromHBObj = new ObjRef(Id);

            // set match brep reference, this is useful for the breps from Rhino
            // duplicate parent brep
            var hostBrep = newHBObj.BrepGeometry.DuplicateBrep();

            // filter the breps intersect the parent brep
            var childBreps = hostBrep.FilterIntersectedBreps(fenestrationObjs, tol);

            // If no input brep intersects the host, the untouched duplicate is returned and no
            // doors are reported.
            if (childBreps.Count == 0)
            {
                return newHBObj;
            }

            // extract the parent brep face for matching the child brep's face normal later
            var parentBrepFace = hostBrep.Faces[0];

            // get only coplanar breps
            var matchedBreps = parentBrepFace.GetMatchedChildBreps(childBreps, tol);

            if (!matchedBreps.Any())
            {
                // no child added, return only the host brep
                return newHBObj;
            }

            // Get FaceData from host
            var newHBObjData = newHBObj.Data;

            // start iteration of matched breps
            foreach (var door in matchedBreps)
            {
                // A door whose clean-up returns null is left out of both the data and
                // addedChildren.
                var cleanFenBrep = door.BrepGeometry.CleanPlanarBrep(tol, tangT);

                // change face normal of child if child's normal is the same direction as host brep 
                if (cleanFenBrep is null)
                    continue;

                cleanFenBrep = cleanFenBrep.MatchFaceNormalAs(parentBrepFace, tol);

                // get attributes
                var objAtts = door.Attributes.Duplicate();

                // create door object
                var newDoor = new DoorObject(cleanFenBrep)
                {
                    Id = door.Id
                };

                // set host
                newDoor.Data.SetDirectHost(refFromHBObj);
                // refresh the original attributes, also put the door to hb-child layer
                newDoor.Attributes = objAtts;
                // add new door from brepObj as child 
                addedChildren.Add(newDoor);
            }

            // push new doors
            newHBObjData.AddDoors(addedChildren);

            // assign the new geometry after the child been add to the face
            newHBObj = new OrphanedFaceObject(hostBrep, newHBObjData);

            return newHBObj;
        }

        #region Overrides

        public override string ShortDescription(bool plural)
        {
            return plural ? "OrphanedFaces" : "OrphanedFace";
        }

        protected override void OnDuplicate(RhinoObject source)
        {
            base.OnDuplicate(source);

            // Takes the source's FaceData reference. If the source is not an OrphanedFaceObject,
            // Data becomes null and IsValid returns false.
            Data = (source as OrphanedFaceObject)?.Data;
        }


        public override void CreateRenderItems()
        {
            base.CreateRenderItems();

            // The render mode name is the cache key, so each mode's items are built once per key
            // and later calls with a cached mesh add nothing.
            var property = RenderType.ToString();

            if (!ObjectRenderer.HasPropertyMesh(property))
            {
                // Modes other than the three listed fall to default and build no items here.
                switch (RenderType)
                {
                    case Render.RenderMode.ByFaceType:
                        ByFaceType();
                        break;
                    case Render.RenderMode.ByFaceBoundaryCondition:
                        ByBoundaryCondition();
                        break;
                    case Render.RenderMode.ByFaceNormal:
                        ByFaceNormal();
                        break;
                    default:
                        break;
                }
            }

            void ByFaceType()
            {
                var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                var newRenderItems = new List<Render.IRenderItem>();
                var meshWithHoles = CheckSubSurfaces(this, tol, out var aperturesMesh, out var doorMesh);

                // Starts as the exterior wall material, so any face type not listed below is drawn
                // as a wall.
                var mat = Render.ObjectRenderer.ExteriorWallMat;

                switch (Data.FaceType)
                {
                    case FaceType.Wall:
                        mat = Render.ObjectRenderer.ExteriorWallMat;
                        break;
                    case FaceType.Floor:
                        mat = Render.ObjectRenderer.ExposedFloorMat;
                        break;
                    case FaceType.RoofCeiling:
                        mat = Render.ObjectRenderer.RoofMat;
                        break;
                    case FaceType.AirBoundary:
                        mat = Render.ObjectRenderer.AirBoundaryMat;
                        break;
                    default:
                        break;
                }

                var shadeMesh = getAllShadeMesh();

                // Four meshes are added in a fixed order: the host with holes cut for the
                // apertures and doors, then the apertures, the doors and all shades, each with its
                // own material.
                newRenderItems.Add(new Render.RenderMesh(mat, meshWithHoles));
                newRenderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.ApertureMat, aperturesMesh));
                newRenderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.DoorMat, doorMesh));
                newRenderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.ShadeMat, shadeMesh));

                ObjectRenderer.AddRenderItems(property, newRenderItems);
            }

            void ByBoundaryCondition()
            {
                var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

                var newRenderItems = new List<Render.IRenderItem>();
                var bc = HBObjectCopy.BoundaryCondition.Obj;

                // For boundary-condition display, the host, aperture, door and shade meshes are
                // merged into one mesh drawn with the single non-boundary-condition material.
                var meshWithHoles = CheckSubSurfaces(this, tol, out var aperturesMesh, out var doorMesh);
                var shadeMesh = getAllShadeMesh();

                // combine all integration meshes
                meshWithHoles.Append(aperturesMesh);
                meshWithHoles.Append(doorMesh);
                meshWithHoles.Append(shadeMesh);

                newRenderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.NonBCMat, meshWithHoles));

                ObjectRenderer.AddRenderItems(property, newRenderItems);
            }

            // One arrow is added per face: every face of the host and the shades, and the first
            // face of each aperture and door whose ref resolves to a brep.
            void ByFaceNormal()
            {
                var newRenderItems = new List<Render.IRenderItem>();

                // 01. get all arrows
                var allBreps = BrepGeometry.Faces.ToList();

                var childBreps = Apertures.Select(b => b.Brep()).Where(b => b != null).Select(b => b.Faces[0]);
                allBreps.AddRange(childBreps);

                var doorBreps = Doors.Select(doorRef => doorRef.Brep()).Where(b => b != null).Select(b => b.Faces[0]);
                allBreps.AddRange(doorBreps);

                var shadeBreps = getAllShades().SelectMany(s => s.BrepGeometry.Faces);
                allBreps.AddRange(shadeBreps);
                foreach (var face in allBreps)
                {
                    // Each arrow starts at the face's area centroid and points along the normal
                    // evaluated at surface parameters (0.5, 0.5).
                    var centroid = AreaMassProperties.Compute(face).Centroid;
                    var faceNormal = face.NormalAt(0.5, 0.5);
                    newRenderItems.Add(new Render.RenderVector(new Point(centroid), faceNormal, default));
                }


                // 02. get mesh
                var meshesFromBrep = new Mesh();

                // always get the mesh from brep first
                meshesFromBrep.Append(Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default));

                newRenderItems.Add(new Render.RenderMesh(Render.ObjectRenderer.FrontBackMat, meshesFromBrep));

                ObjectRenderer.AddRenderItems(property, newRenderItems);
            }

            // Meshes every brep from getAllShades into one combined mesh, which is empty when
            // there are no shades.
            Mesh getAllShadeMesh()
            {
                var shadeMesh = new Mesh();
                shadeMesh.Append(getAllShades().SelectMany(e => Mesh.CreateFromBrep(e.BrepGeometry, MeshingParameters.Default)));
                return shadeMesh;
            }

            // Collects the face's own shades, then the indoor and outdoor shades of each
            // resolvable aperture and door. Refs of the wrong type are dropped, and the final
            // filter keeps only shades whose IsRenderFiltered is true.
            List<ShadeObject> getAllShades()
            {
                var shades = new List<ShadeObject>();
                shades.AddRange(IndoorShades.Select(p => p.Object()).OfType<ShadeObject>());
                shades.AddRange(OutdoorShades.Select(s => s.Object()).OfType<ShadeObject>());

                var apertures = Apertures.Select(a => a.Object()).OfType<ApertureObject>();
                var doors = Doors.Select(b => b.Object()).OfType<DoorObject>();

                var subChildrenFromApertures = apertures.SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades));
                shades.AddRange(subChildrenFromApertures.Select(shadeRef => shadeRef.Object()).OfType<ShadeObject>());

                var subChildrenFromDoors = doors.SelectMany(door => door.IndoorShades.Concat(door.OutdoorShades));
                shades.AddRange(subChildrenFromDoors.Select(shadeRef => shadeRef.Object()).OfType<ShadeObject>());

                return shades.Where(shade => shade.IsRenderFiltered).ToList();
            }
        }

        /// <summary>
        /// Returns the host mesh with holes where children sit, and lists the child meshes through
        /// the out parameters.
        /// </summary>
        private static Mesh CheckSubSurfaces(OrphanedFaceObject hostFace, double tolerance,
            out List<Mesh> apertures, out List<Mesh> doors)
        {
            apertures = new List<Mesh>();
            doors = new List<Mesh>();

            var hostFaceMeshWithHoles = new Mesh();
            var data = hostFace.Data;
            var faceType = data.FaceType;


            var hostBrepFace = hostFace.BrepGeometry;

            // ObjRefs that do not resolve to the expected child type are skipped here.
            var aperturesGeo = data.ApertureObjRefsWithoutHistory.Select(b => b.Object()).OfType<ApertureObject>();
            var doorsGeo = data.DoorObjRefsWithoutHistory.Select(b => b.Object()).OfType<DoorObject>();

            var apertureBreps = aperturesGeo.Select(b => b.BrepGeometry);
            var doorBreps = doorsGeo.Select(b => b.BrepGeometry);

            // Only children that pass IsRenderFiltered are meshed for display. Holes are still cut
            // for every resolvable child, filtered or not.
            apertures.AddRange(aperturesGeo.Where(b => b.IsRenderFiltered).SelectMany(b => Mesh.CreateFromBrep(b.BrepGeometry, MeshingParameters.Default)));
            doors.AddRange(doorsGeo.Where(b => b.IsRenderFiltered).SelectMany(b => Mesh.CreateFromBrep(b.BrepGeometry, MeshingParameters.Default)));

            var children = apertureBreps.ToList();
            children.AddRange(doorBreps);

            var newHostFaceMesh = new Mesh();

            // With no children, the first mesh of the host brep is used, or null when meshing
            // gives nothing.
            if (children.Count == 0)
            {
                newHostFaceMesh = Mesh.CreateFromBrep(hostBrepFace, MeshingParameters.Default)?.FirstOrDefault();
            }
            else
            {
                // With children, the host loops and every child loop become curves, and one planar
                // brep is built from them, so the child outlines become holes. For example, one
                // window and one door give three curves and a host with two holes. Only the first
                // resulting brep and its first mesh are kept.
                var brepPlanarEdges = hostBrepFace.Loops.Select(b => b.To3dCurve()).ToList();
                brepPlanarEdges.AddRange(children.SelectMany(b => b.Loops.Select(lp => lp.To3dCurve())));

                var hostFaceWithHolesBrep = Brep.CreatePlanarBreps(brepPlanarEdges, tolerance)[0];

                newHostFaceMesh = Mesh.CreateFromBrep(hostFaceWithHolesBrep, MeshingParameters.Default)[0];
            }

            hostFaceMeshWithHoles.Append(newHostFaceMesh);

            return hostFaceMeshWithHoles;
        }

        // check both the render mode and render filter 
        private bool CheckWithFilters()
        {
            // Returns false unless Outdoors is among the boundary conditions in the filter.
            if (!RenderBoundaryConditionFilter.Contains(Render.RenderBoundaryCondition.Outdoors))
            {
                // not the render mode we want, skip
                return false;
            }

            // The face type and the filter entries are compared as strings, so a face passes only
            // when its type name appears in the render object filter.
            var filterStrings = Render.ObjectRenderer.RenderObjectFilter.Select(b => b.ToString());
            var faceType = this.HBObjectCopy.FaceType.ToString();
            return filterStrings.Contains(faceType);
        }

        public void SetConstruction(string construction)
        {
            // security check on input to allow user to unset the validation by setting blank string
            if (string.IsNullOrEmpty(construction))
                return;

            // Missing property and energy containers are created with null arguments before the
            // construction is set, so a face with no properties still takes the value.
            var hbObj = HBObjectCopy;
            hbObj.Properties = hbObj.Properties ?? new FacePropertiesAbridged(null, null);
            hbObj.Properties.Energy = hbObj.Properties.Energy ?? new FaceEnergyPropertiesAbridged(null, null);
            hbObj.Properties.Energy.Construction = construction;

            // The change is made on HBObjectCopy and stored only through UpdateHBObjectProperty.
            UpdateHBObjectProperty(hbObj);
        }

        public void SetRadianceProperty(FaceRadiancePropertiesAbridged radProperty)
        {
            // security check on input to allow user to unset the validation by setting blank string
            if (radProperty is null)
                return;

            // A null radiance property leaves the face unchanged. Otherwise a missing Properties
            // container is created first and the whole radiance property is replaced.
            var hbObj = HBObjectCopy;
            hbObj.Properties = hbObj.Properties ?? new FacePropertiesAbridged(null, null);
            hbObj.Properties.Radiance = radProperty;

            UpdateHBObjectProperty(hbObj);
        }

        #endregion
    }
}
