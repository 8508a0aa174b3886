/*
 * Wraps a Rhino brep as a Honeybee room. RoomData is stored on the brep, and each face stores
 * FaceData holding its Honeybee face and references to its apertures, doors and shades. A raw brep
 * is checked, made planar and given default face data, while an existing Room or RoomData is
 * adopted as given. Child lists are rebuilt from the faces on each read, except ChildObjects,
 * which caches its list in _childObjects. AddApertures, AddDoors and the relink methods edit a
 * duplicated brep and return a new RoomObject carrying this room's Id, which the caller must put
 * in place of this object.
 */
using Core.Data;
using Core.Entity;
using Core.Render;
using HoneybeeSchema;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Surface = Rhino.Geometry.Surface;

namespace Core.Objects
{
    /// <summary>
    /// RoomObject is a custom Rhino brep object that hosts a Honeybee room and keeps track of its child apertures, doors and shades.
    /// </summary>
    public class RoomObject : HostBrepObject
    {
        /// <summary>
        /// Written through SetData, which also stores the same value on the brep; OnDuplicate
        /// assigns it from the source without touching the brep.
        /// </summary>
        public RoomData Data { get; private set; }

        #region Overrides

        public override bool IsRenderable => true;
        public override bool IsRenderFiltered => true;
        /// <summary>
        /// A room is the top of the host chain, so TopObj refers to this object itself.
        /// </summary>
        public override bool IsTopHost => true;

        public override ObjRef TopObj => new ObjRef(Id);

        /// <summary>
        /// Yields null when Data is null, so callers such as SetEnergyProp depend on Data being
        /// set.
        /// </summary>
        public RoomPropertiesAbridged HBPropertiesCopy => Data?.HBObjectCopy.Properties;

        public override bool IsValid
        {
            get
            {
                // The checks run in this order so that the geometry is never read while it is null
                // or disposed, and the room data is consulted only after the geometry has passed.
                if (Data == null)
                    return false;
                if (Geometry == null)
                    return false;
                if (Geometry.Disposed)
                    return false;
                if (!Geometry.IsValid)
                    return false;
                return Data.IsValid;
            }
        }

        #region Child Related 

        public List<ObjRef> Apertures
        {
            get
            {
                // An invalid room reports no apertures instead of throwing, so ApertureCount and
                // the render code can call this without a prior check.
                if (!(IsValid))
                    return new List<ObjRef>();

                // Aperture references from every surface are concatenated in surface order. The
                // list is rebuilt on each call.
                return BrepGeometry.Surfaces.SelectMany(b => EntityHelper.TryGetFaceDataCopy(b).ApertureObjRefsWithoutHistory).ToList();
            }
        }

        public int ApertureCount
        {
            // Rebuilds the full aperture list on every call in order to count it.
            get { return Apertures.Count; }
        }

        public List<ObjRef> Doors
        {
            get
            {
                if (!(IsValid))
                    return new List<ObjRef>();

                // Door references are collected the same way as apertures, one surface at a time.
                return BrepGeometry.Surfaces.SelectMany(b => EntityHelper.TryGetFaceDataCopy(b).DoorObjRefsWithoutHistory).ToList();
            }
        }

        public int DoorCount
        {
            get { return Doors.Count; }
        }

        public List<ObjRef> IndoorShades
        {
            get
            {
                if (!(IsValid))
                    return new List<ObjRef>();

                // Room-level indoor shades come first, then each face's own indoor shades. Shades
                // attached to apertures or doors are not included here, though ChildObjects and
                // the render code add them.
                List<ObjRef> list = new List<ObjRef>();
                list.AddRange(Data.IndoorShadeObjRefsWithoutHistory);

                foreach (Surface face in BrepGeometry.Surfaces)
                {
                    FaceData ad = EntityHelper.TryGetFaceDataCopy(face);
                    list.AddRange(ad.IndoorShadeObjRefsWithoutHistory);
                }

                return list;
            }
        }

        public List<ObjRef> OutdoorShades
        {
            get
            {
                if (!(IsValid))
                    return new List<ObjRef>();

                // Built the same way as IndoorShades: room-level outdoor shades first, then
                // outdoor shades face by face.
                List<ObjRef> list = new List<ObjRef>();
                list.AddRange(Data.OutdoorShadeObjRefsWithoutHistory);

                foreach (Surface face in BrepGeometry.Surfaces)
                {
                    FaceData ad = EntityHelper.TryGetFaceDataCopy(face);
                    list.AddRange(ad.OutdoorShadeObjRefsWithoutHistory);
                }

                return list;
            }
        }

        /// <summary>
        /// The as-cast gives a null entry for any reference whose object is not an ApertureObject,
        /// so the result can hold nulls.
        /// </summary>
        public List<ApertureObject> ApertureObjects => Apertures.Select(b => b.Object() as ApertureObject).ToList();

        public List<DoorObject> DoorObjects => Doors.Select(b => b.Object() as DoorObject).ToList();

        public List<ShadeObject> IndoorShadeObjects => IndoorShades.Select(b => b.Object() as ShadeObject).ToList();

        public List<ShadeObject> OutdoorShadeObjects => OutdoorShades.Select(b => b.Object() as ShadeObject).ToList();

        /// <summary>
        /// Get all the ObjRef of the room children, including doors, apertures and all shades.
        /// </summary>
        public override List<ObjRef> ChildObjects
        {
            get
            {
                // Works as a lazy cache: once _childObjects holds any entry, that same list
                // instance is returned without reading the faces again. A room with no children
                // rebuilds it on every call. Callers that change the returned list change the
                // cache.
                List<ObjRef> list = _childObjects ?? new List<ObjRef>();

                if (!(list.Any()))
                {
                    list.AddRange(Doors);
                    list.AddRange(Apertures);

                    // Room-level shades are added here directly, because the face loop below only
                    // covers face shades and the shades of each face's apertures and doors.
                    list.AddRange(Data.IndoorShadeObjRefsWithoutHistory);
                    list.AddRange(Data.OutdoorShadeObjRefsWithoutHistory);

                    foreach (Surface c in BrepGeometry.Surfaces)
                    {
                        FaceData ad = EntityHelper.TryGetFaceDataCopy(c);
                        list.AddRange(ad.IndoorShadeObjRefsWithoutHistory);
                        list.AddRange(ad.OutdoorShadeObjRefsWithoutHistory);
                        // Shades attached to each aperture on this face are gathered from the
                        // ApertureObject itself, not from the face data.
                        IEnumerable<ObjRef> children = ad.ApertureObjRefsWithoutHistory.Select(b => b.Object() as ApertureObject)
                        .SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades));
                        list.AddRange(children);
                        IEnumerable<ObjRef> children2 = ad.DoorObjRefsWithoutHistory.Select(b => b.Object() as DoorObject)
                        .SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades));
                        list.AddRange(children2);

                    }
                }

                _childObjects = list;
                return _childObjects;
            }
        }

        #endregion

        /// <summary>
        /// The error of a brep kept as a room although it failed the room check; null otherwise.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Both null and empty strings count as having no error.
        /// </summary>
        public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);

        #endregion

        #region Callbacks

        /// <summary>
        /// User defined changed event handler to notify the room object has been changed
        /// </summary>
        public event EventHandler RoomObjectChanged;
        /// <summary>
        /// User defined data changed event handler to notify the room data has been changed
        /// </summary>
        public event EventHandler<RoomData> RoomDataChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Recreate uses this constructor for its out value before it knows whether recreation will
        /// succeed.
        /// </summary>
        public RoomObject()
        { }

        /// <summary>
        /// ToRoomBrepObj runs before the base constructor. The base therefore receives the checked,
        /// all-planar duplicate with default face data, never the caller's brep.
        /// </summary>
        public RoomObject(Brep brep, double tolerance, double maxRoofFloorAngle = 30)
            : base(ToRoomBrepObj(brep, tolerance, maxRoofFloorAngle))
        {
            // The Honeybee room is built from the converted geometry, after every face has
            // received its default FaceData.
            RoomData ad = new RoomData(Convert.ToHBRoom(BrepGeometry, tolerance));

            // Each face's data is read, has this object set as its direct host, and is written
            // back with FaceData.SetData. This is the same read, change and write-back pattern
            // used throughout the class.
            foreach (BrepFace item in BrepGeometry.Faces)
            {
                FaceData f = EntityHelper.TryGetFaceDataCopy(item);
                f.SetDirectHost(new ObjRef(this));
                FaceData.SetData(item, f);
            }
            // Stored last, so the RoomData attached to the brep is the one built from the finished
            // faces.
            SetData(ad);
        }

        /// <summary>
        /// Adopts the given Room as it stands. There is no room check and the face data is left
        /// untouched.
        /// </summary>
        public RoomObject(Brep brep, Room hbObj)
            : base(brep)
        {
            RoomData ad = new RoomData(hbObj);
            SetData(ad);
        }

        /// <summary>
        /// Keeps a brep that failed the room check as a room, together with its error.
        /// </summary>
        public RoomObject(Brep brep, Room hbObj, InValidHBObj error)
            : this(brep, hbObj)
        {
            // With a null error, ErrorMessage stays null and HasErrorMessage is false.
            ErrorMessage = error?.FormatedErrorMessage;
        }

        public RoomObject(Brep brep, Room hbObj, double tolerance)
            : base(brep)
        {
            // Runs the same room check that ToRoomBrepObj uses before the room data is attached.
            GeometryBaseExtension.CheckIfRoomBrepObjectValid(brep, tolerance);
            RoomData ad = new RoomData(hbObj);
            SetData(ad);
        }

        /// <summary>
        /// Wraps a brep together with ready-made RoomData. AddApertures, AddDoors and Relink use it
        /// to turn their edited brep back into a room.
        /// </summary>
        public RoomObject(Brep brep, RoomData data)
            : base(brep)
        {
            SetData(data);
        }

        /// <summary>
        /// Reuses the other room's geometry with a new Honeybee room, passing through the checked
        /// constructor.
        /// </summary>
        public RoomObject(RoomObject otherObject, Room hbObj, double tolerance)
            : this(otherObject.BrepGeometry, hbObj, tolerance)
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Checks the input, then runs EntityHelper.DeleteHBEntity on the input brep before it is
        /// duplicated. It converts the copy to all-planar faces and gives each face fresh FaceData.
        /// Any face data already on the input is therefore replaced rather than carried over.
        /// </summary>
        private static Brep ToRoomBrepObj(Brep roomBrep, double tolerance, double maxRoofFloorAngle = 30)
        {
            GeometryBaseExtension.CheckIfRoomBrepObjectValid(roomBrep, tolerance);

            EntityHelper.DeleteHBEntity(roomBrep, false);
            Brep roomBrepCopy = roomBrep.DuplicateBrep();
            Brep brep = roomBrepCopy.ToAllPlaneBrep(tolerance);

            for (int i = 0; i < brep.Faces.Count; i++)
            {
                // create a new FaceData with default honeybee face
                BrepFace face = brep.Faces[i];
                // maxRoofFloorAngle and tolerance go to FaceData, which builds the face's default
                // Honeybee face from them.
                FaceData f = new FaceData(face, maxRoofFloorAngle, tolerance);
                FaceData.SetData(face, f);
            }

            return brep;
        }

        /// <summary>
        /// Internal method triggered when paste in or recreate an room object
        /// </summary>
        public static bool Recreate(RhinoObject duplicatedObj, out RoomObject newHBObj, Transform transformed, out List<HoneybeeBrepObject> children)
        {
            // The out values are set first, so a false return still hands back an empty room and
            // an empty child list.
            newHBObj = new RoomObject();
            children = new List<HoneybeeBrepObject>();

            // Duplicate Brep Geometry
            Brep brep = duplicatedObj?.Geometry as Brep;
            if (brep == null)
                return false;

            // The room data comes from the duplicated brep itself; if it is not valid, nothing is
            // recreated.
            RoomData data = EntityHelper.TryGetRoomDataCopy(brep);
            if (!data.IsValid)
                return false;

            RoomObject room = data.RecreateObject(brep);
            // The duplicate keeps the Rhino object's Id so that roomObjRef, and every recreated
            // child host, refer to it.
            room.Id = duplicatedObj.Id;

            ObjRef roomObjRef = new ObjRef(room.Id);

            // ForceNew is the default option here, so the recreated room receives new Honeybee
            // identifiers. The face loop renews each face's identifiers as well.
            room.ResetHBObjID();

            foreach (BrepFace face in room.BrepGeometry.Faces)
            {
                FaceData faceData = EntityHelper.TryGetFaceDataCopy(face);
                faceData.RenewHBObjID();

                // Recreate Aperture Children
                List<ApertureObject> apertures = ReCreateApertures(faceData.ApertureObjRefsWithoutHistory, roomObjRef, transformed, out var apertureChildren);
                faceData.ClearApertures();
                faceData.AddApertures(apertures);
                children.AddRange(apertures);
                children.AddRange(apertureChildren);

                // Recreate Door Children
                List<DoorObject> doors = ReCreateDoors(faceData.DoorObjRefsWithoutHistory, roomObjRef, transformed, out var doorChildren);
                faceData.ClearDoors();
                faceData.AddDoors(doors);
                children.AddRange(doors);
                children.AddRange(doorChildren);


                // Recreate Shade Children
                List<ShadeObject> indoorShades = ReCreateShades(faceData.IndoorShadeObjRefsWithoutHistory, roomObjRef, transformed);
                List<ShadeObject> outdoorShades = ReCreateShades(faceData.OutdoorShadeObjRefsWithoutHistory, roomObjRef, transformed);
                faceData.ClearAllShades();
                faceData.AddShades(indoorShades, true);
                faceData.AddShades(outdoorShades, false);
                children.AddRange(indoorShades);
                children.AddRange(outdoorShades);

                // The edited face data only takes effect once it is written back to the face.
                FaceData.SetData(face, faceData);
            }

            // Recreate Indoor Shade
            List<ShadeObject> roomIndoorShades = ReCreateShades(data.IndoorShadeObjRefsWithoutHistory, roomObjRef, transformed);
            List<ShadeObject> roomOutdoorShades = ReCreateShades(data.OutdoorShadeObjRefsWithoutHistory, roomObjRef, transformed);
            room.Data.ClearAllShades();
            // AddShades needs a non-empty Id, which the assignment from duplicatedObj.Id provides.
            // It also points each shade at this room.
            room.AddShades(roomIndoorShades, true);
            room.AddShades(roomOutdoorShades, false);
            children.AddRange(roomIndoorShades);
            children.AddRange(roomOutdoorShades);

            newHBObj = room;
            return true;
        }


        public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
        {
            Data.ResetHBObjID(option);
        }

        public void CleanHistory()
        {
            // Each face's history is cleaned and written back before the room data's own history
            // is cleaned.
            foreach (BrepFace item in BrepGeometry.Faces)
            {
                FaceData f = EntityHelper.TryGetFaceDataCopy(item);
                f.CleanHistory();
                FaceData.SetData(item, f);
            }
            Data.CleanHistory();
        }

        private void SetData(RoomData data)
        {
            Data = data;
            // Keeps the Data property and the RoomData stored on the brep in step.
            RoomData.SetData(BrepGeometry, data);
        }

        public Room ToHBObject()
        {
            // Properties and identifiers come from the room data. Faces and room-level shades are
            // then replaced with values rebuilt from the current geometry and child objects.
            Room DeepCopyHBObject = Data.HBObjectCopy;

            Brep brep = BrepGeometry;

            if (brep == null)
                throw new ArgumentNullException("Room geometry is null");

            // Each Rhino face is turned into a Honeybee face by its own FaceData.
            List<Face> faces = brep.Faces.Select(b => EntityHelper.TryGetFaceDataCopy(b).ToHBObject(b)).ToList();

            // Returns null when the conversion failed for some faces but not for all of them.
            if (faces.Any(b => b == null) & !faces.All(b => b == null))
                return null;

            if(brep.Faces.Count != faces.Count())
                return null;

            DeepCopyHBObject.Faces = faces;

            // Only room-level shades are converted here; each shade object produces its own
            // Honeybee shade.
            IEnumerable<Shade> indoorShades = Data.IndoorShadeObjRefsWithoutHistory.Select(b => b.Object() as ShadeObject).Select(b => b.ToHBObject());
            IEnumerable<Shade> outdoorShades = Data.OutdoorShadeObjRefsWithoutHistory.Select(b => b.Object() as ShadeObject).Select(b => b.ToHBObject());

            DeepCopyHBObject.IndoorShades = indoorShades.ToList();
            DeepCopyHBObject.OutdoorShades = outdoorShades.ToList();

            return DeepCopyHBObject;
        }

        public RoomObject DuplicateRoomObject()
        {
            // Rebuilds a room object from this room's data and geometry; the result does not carry
            // this object's Id.
            return Data.RecreateObject(BrepGeometry);
        }

        public void SetHBProperties(RoomPropertiesAbridged obj)
        {
            Data.SetProperties(obj);
            // Subscribers receive the room's Data after the change has been applied.
            RoomDataChanged?.Invoke(this, Data);
        }

        public void UpdateHBObjectProperty(Room obj)
        {
            Data.UpdateHBObjectProperty(obj);
            RoomDataChanged?.Invoke(this, Data);
        }

        public void UpdateHBObjectProperty(Face obj, int faceIndex)
        {
            // faceIndex must be a valid index into BrepGeometry.Faces. The event still reports the
            // room's Data, not the face's.
            BrepFace face = BrepGeometry.Faces[faceIndex];
            FaceData f = EntityHelper.TryGetFaceDataCopy(face);
            f.UpdateHBObjectProperty(obj);
            FaceData.SetData(face, f);
            RoomDataChanged?.Invoke(this, Data);
        }

        public void SetEnergyProp(RoomEnergyPropertiesAbridged roomEnergyProp)
        {
            if (roomEnergyProp == null)
                throw new ArgumentNullException("RoomEnergyPropertiesAbridged is null");

            // Only the Energy entry is replaced in the properties read from Data, so the other
            // properties are written back as they were.
            RoomPropertiesAbridged props = HBPropertiesCopy;
            // Stores a duplicate, so later changes to the caller's object do not reach the room.
            props.Energy = roomEnergyProp.DuplicateRoomEnergyPropertiesAbridged();
            Data.SetProperties(props);
            RoomDataChanged?.Invoke(this, Data);
        }

        public void SetRadianceProp(RoomRadiancePropertiesAbridged roomRadianceProp)
        {
            if (roomRadianceProp == null)
                throw new ArgumentNullException("RoomRadiancePropertiesAbridged is null");

            RoomPropertiesAbridged props = HBPropertiesCopy;
            // Works the same way as SetEnergyProp, but for the Radiance entry.
            props.Radiance = roomRadianceProp.DuplicateRoomRadiancePropertiesAbridged();
            Data.SetProperties(props);
            RoomDataChanged?.Invoke(this, Data);
        }

        public void AddShades(List<ShadeObject> shadeObjs, bool isIndoor)
        {
            // The shades need a host reference built from this Id, so the room must already have
            // one.
            if (Id == Guid.Empty)
                throw new ArgumentException(string.Format("This {0} has no Id, please add it to RhinoDoc first or assign a valid Id first", GetType()));

            ObjRef hostRef = new ObjRef(Id);
            foreach (ShadeObject shade in shadeObjs)
            {
                shade.Data.SetDirectHost(hostRef);
            }
            Data.AddShades(shadeObjs, isIndoor);
            // Runs after the shades are added, to signal that the set of children has changed.
            ChildObjectUpdated();
        }

        /// <summary>
        /// On a face with a Surface boundary condition each new aperture also gets a twin for the
        /// adjacent room's face, returned in adjacencyPairs with that face and room identifier; the
        /// two apertures point at each other.
        /// </summary>
        public RoomObject AddApertures(IEnumerable<BrepObject> fenestrationObjs, out List<ApertureObject> addedChildren, out List<AdjacencyTargetPair> adjacencyPairs, double tolerance, double angleTolerance)
        {
            // Both out lists are created first, so every return path hands back valid, possibly
            // empty, lists.
            addedChildren = new List<ApertureObject>();
            adjacencyPairs = new List<AdjacencyTargetPair>();
            RoomObject room = DuplicateRoomObject();
            // Children point at this room's Id, not at the duplicate, so the returned room takes
            // over the same Id.
            room.Id = Id;
            ObjRef hostRef = new ObjRef(Id);
            // All face edits are made on this copy of the duplicate's brep, which becomes the
            // returned room at the end.
            Brep roomBrep = room.BrepGeometry.DuplicateBrep();

            // When none of the candidates intersects the room, the duplicate is returned with no
            // apertures added.
            List<BrepObject> intersected = HoneybeeRhinoExtension.FilterIntersectedBreps(roomBrep, fenestrationObjs, tolerance);
            if (intersected.Count == 0)
                return room;

            foreach (BrepFace face in roomBrep.Faces)
            {
                // Candidates are matched face by face. A face with no match keeps its data
                // unchanged.
                IEnumerable<BrepObject> matched = HoneybeeRhinoExtension.GetMatchedChildBreps(face, intersected, tolerance);
                if (!matched.Any())
                    continue;

                FaceData faceData = EntityHelper.TryGetFaceDataCopy(face);
                // Holds the adjacency targets only when the face has a Surface boundary condition;
                // for any other condition it is null and no twin is made.
                List<string> adjacentIds = (faceData.HBObjectCopy.BoundaryCondition.Obj as HoneybeeSchema.Surface)?.BoundaryConditionObjects;
                List<ApertureObject> apertures = new List<ApertureObject>();
                foreach (BrepObject item in matched)
                {
                    // A candidate that CleanPlanarBrep cannot turn into a brep is skipped without
                    // any report.
                    Brep cleaned = GeometryBaseExtension.CleanPlanarBrep(item.BrepGeometry, tolerance, angleTolerance);
                    if (cleaned == null)
                        continue;

                    // The cleaned aperture is oriented to match the host face's normal.
                    cleaned = GeometryBaseExtension.MatchFaceNormalAs(cleaned, face, tolerance);
                    ObjectAttributes attributes = item.Attributes.Duplicate();
                    ApertureObject aperture = new ApertureObject(cleaned);
                    // The new aperture keeps the Id of the Rhino object it was made from.
                    aperture.Id = item.Id;
                    aperture.Data.SetDirectHost(hostRef);
                    aperture.Attributes = attributes;
                    apertures.Add(aperture);

                    if (adjacentIds == null)
                        continue;
                    // The twin is a new object, flipped to face the adjacent room.
                    Brep twinBrep = cleaned.DuplicateBrep();
                    twinBrep.Flip();
                    // The twin gets a new Id and its own copy of the attributes, so it shares no
                    // attribute object with the aperture.
                    ApertureObject twin = new ApertureObject(twinBrep) { Id = Guid.NewGuid(), Attributes = attributes.Duplicate() };
                    twin.Data.SetAdjacentAperture(Data.Identifier, faceData.Identifier, aperture.Data.Identifier);
                    // Matching the argument order of the twin's call, the first list entry is used
                    // as the adjacent face and the second as the adjacent room. For example, with
                    // [adjacent face, adjacent room], the aperture points at that room and face
                    // and at the twin. The list needs at least two entries.
                    aperture.Data.SetAdjacentAperture(adjacentIds[1], adjacentIds[0], twin.Data.Identifier);
                    adjacencyPairs.Add(new AdjacencyTargetPair(adjacentIds, twin));
                }

                // Face data is written back only when at least one aperture on this face survived
                // cleaning.
                if (apertures.Any())
                {
                    faceData.AddApertures(apertures);
                    FaceData.SetData(face, faceData);
                    addedChildren.AddRange(apertures);
                }
            }

            // The room is rebuilt from the RoomData stored on the edited brep. Because the edited
            // faces live on that brep, the result carries them.
            RoomData data = EntityHelper.TryGetRoomDataCopy(roomBrep);
            room = new RoomObject(roomBrep, data);
            room.Id = Id;
            return room;
        }

        /// <summary>
        /// Follows the same steps as AddApertures, producing DoorObjects instead. Door twins are
        /// linked through the same SetAdjacentAperture call.
        /// </summary>
        public RoomObject AddDoors(IEnumerable<BrepObject> fenestrationObjs, out List<DoorObject> addedChildren, out List<AdjacencyTargetPair> adjacencyPairs, double tolerance, double angleTolerance)
        {
            addedChildren = new List<DoorObject>();
            adjacencyPairs = new List<AdjacencyTargetPair>();
            RoomObject room = DuplicateRoomObject();
            room.Id = Id;
            ObjRef hostRef = new ObjRef(Id);
            Brep roomBrep = room.BrepGeometry.DuplicateBrep();

            List<BrepObject> intersected = HoneybeeRhinoExtension.FilterIntersectedBreps(roomBrep, fenestrationObjs, tolerance);
            if (intersected.Count == 0)
                return room;

            foreach (BrepFace face in roomBrep.Faces)
            {
                IEnumerable<BrepObject> matched = HoneybeeRhinoExtension.GetMatchedChildBreps(face, intersected, tolerance);
                if (!matched.Any())
                    continue;

                FaceData faceData = EntityHelper.TryGetFaceDataCopy(face);
                List<string> adjacentIds = (faceData.HBObjectCopy.BoundaryCondition.Obj as HoneybeeSchema.Surface)?.BoundaryConditionObjects;
                List<DoorObject> doors = new List<DoorObject>();
                foreach (BrepObject item in matched)
                {
                    Brep cleaned = GeometryBaseExtension.CleanPlanarBrep(item.BrepGeometry, tolerance, angleTolerance);
                    if (cleaned == null)
                        continue;

                    cleaned = GeometryBaseExtension.MatchFaceNormalAs(cleaned, face, tolerance);
                    ObjectAttributes attributes = item.Attributes.Duplicate();
                    DoorObject door = new DoorObject(cleaned);
                    door.Id = item.Id;
                    door.Data.SetDirectHost(hostRef);
                    door.Attributes = attributes;
                    doors.Add(door);

                    // Doors on faces without a Surface boundary condition get no twin.
                    if (adjacentIds == null)
                        continue;
                    Brep twinBrep = cleaned.DuplicateBrep();
                    twinBrep.Flip();
                    DoorObject twin = new DoorObject(twinBrep) { Id = Guid.NewGuid(), Attributes = attributes.Duplicate() };
                    twin.Data.SetAdjacentAperture(Data.Identifier, faceData.Identifier, door.Data.Identifier);
                    door.Data.SetAdjacentAperture(adjacentIds[1], adjacentIds[0], twin.Data.Identifier);
                    adjacencyPairs.Add(new AdjacencyTargetPair(adjacentIds, twin));
                }

                if (doors.Any())
                {
                    faceData.AddDoors(doors);
                    FaceData.SetData(face, faceData);
                    addedChildren.AddRange(doors);
                }
            }

            RoomData data = EntityHelper.TryGetRoomDataCopy(roomBrep);
            room = new RoomObject(roomBrep, data);
            room.Id = Id;
            return room;
        }

        /// <summary>
        /// Links apertures whose host is this room, but which no face lists, to the face they lie on.
        /// Like AddApertures it returns a new room with this room's Id.
        /// </summary>
        public RoomObject RelinkApertures(IEnumerable<ApertureObject> apertures, double tolerance)
            => Relink(apertures, Apertures, (f, refs) => f.AddApertures(refs), tolerance);

        public RoomObject RelinkDoors(IEnumerable<DoorObject> doors, double tolerance)
            => Relink(doors, Doors, (f, refs) => f.AddDoors(refs), tolerance);

        /// <summary>
        /// A child counts as unlinked when no reference in linked has its Id. Every face of a
        /// duplicated brep receives the unlinked children that match it, possibly none, and the
        /// result is wrapped as a new room with this Id.
        /// </summary>
        private RoomObject Relink(IEnumerable<BrepObject> children, List<ObjRef> linked, Action<FaceData, List<ObjRef>> addToFace, double tolerance)
        {
            // For example, given children A and B where only A's Id is already linked, only B is
            // offered to the faces.
            List<BrepObject> unlinked = children.Where(b => !linked.Any(r => r.ObjectId == b.Id)).ToList();
            Brep roomBrep = BrepGeometry.DuplicateBrep();
            foreach (BrepFace face in roomBrep.Faces)
            {
                FaceData faceData = EntityHelper.TryGetFaceDataCopy(face);
                addToFace(faceData, HoneybeeRhinoExtension.GetMatchedChildBreps(face, unlinked, tolerance).Select(b => new ObjRef(b.Id)).ToList());
                FaceData.SetData(face, faceData);
            }

            RoomObject room = new RoomObject(roomBrep, EntityHelper.TryGetRoomDataCopy(roomBrep));
            room.Id = Id;
            return room;
        }

        #endregion

        #region Additional Overrides

        public override string ShortDescription(bool plural)
        {
            return plural ? "Rooms" : "Room";
        }

        /// <summary>
        /// Carries the source's Data, event subscribers and error over to the duplicate, so
        /// handlers attached to the original also fire for the copy.
        /// </summary>
        protected override void OnDuplicate(RhinoObject source)
        {
            base.OnDuplicate(source);
            var srcObj = source as RoomObject;
            Data = srcObj?.Data;
            RoomObjectChanged = srcObj.RoomObjectChanged;
            RoomDataChanged = srcObj.RoomDataChanged;
            ErrorMessage = srcObj.ErrorMessage;
        }

        protected override void OnTransform(Transform transform)
        {
            base.OnTransform(transform);
            // Raised after the base transform is applied, with null event arguments.
            RoomObjectChanged?.Invoke(this, null);
        }

        private static RhinoDoc _doc => RhinoDoc.ActiveDoc;
        /// <summary>
        /// Reads the active document on each access. CheckSubSurfaces uses it when building
        /// fenestrated faces, so it requires an active document.
        /// </summary>
        private static double Tolerance => _doc.ModelAbsoluteTolerance;

        /// <summary>
        /// The base render items are built first. Nothing more is built when the renderer already
        /// holds meshes under the current mode's name. Otherwise the faces that pass the render
        /// filters are drawn in one of three modes; any other mode adds nothing further.
        /// </summary>
        public override void CreateRenderItems()
        {
            base.CreateRenderItems();

            RenderMode mode = RenderType;
            // The mode's name is the key for both HasPropertyMesh and AddRenderItems.
            string info = mode.ToString();

            /// Local function to render by FaceType
            void ByFaceType(IEnumerable<BrepFace> faces)
            {
                List<IRenderItem> renderItems = new List<IRenderItem>();
                List<BrepFace> roof = new List<BrepFace>();
                List<BrepFace> wall = new List<BrepFace>();
                List<BrepFace> exposedFloor = new List<BrepFace>();
                List<BrepFace> groundFloor = new List<BrepFace>();
                List<BrepFace> airWall = new List<BrepFace>();

                // Floors are split by boundary condition: Ground floors use the ground floor
                // material and all other floors the exposed floor material. Faces of any other
                // face type are not drawn.
                foreach (BrepFace face in faces)
                {
                    Face hbFace = EntityHelper.TryGetFaceDataCopy(face).HBObjectCopy;

                    switch (hbFace.FaceType)
                    {
                        case FaceType.Wall:
                            wall.Add(face);
                            break;
                        case FaceType.Floor:
                            if(hbFace.BoundaryCondition.Obj.GetType() == typeof(Ground))
                            {
                                groundFloor.Add(face);
                            }
                            else
                            {
                                exposedFloor.Add(face);
                            }
                            break;
                        case FaceType.RoofCeiling:
                            roof.Add(face);
                            break;
                        case FaceType.AirBoundary:
                            airWall.Add(face);
                            break;
                    }
                }

                // Each group yields its host mesh with openings cut out, plus separate aperture
                // and door meshes.
                var roofMesh = CheckSubSurfaces(roof, out var roofApertureMeshes, out var roofDoorMeshes);
                var wallMesh = CheckSubSurfaces(wall, out var wallApertureMeshes, out var wallDoorMeshes);
                var exposedFloorMesh = CheckSubSurfaces(exposedFloor, out var exposedFloorApertureMeshes, out var exposedFloorDoorMeshes);
                var groundFloorMesh = CheckSubSurfaces(groundFloor, out var groundFloorApertureMeshes, out var groundFloorDoorMeshes);
                var airMesh = CheckSubSurfaces(airWall, out var airApertureMeshes, out var airDoorMeshes);

                // Apertures from all face groups share one mesh and one material, and doors do the
                // same.
                Mesh apertures = new Mesh();
                apertures.Append(roofApertureMeshes);
                apertures.Append(wallApertureMeshes);
                apertures.Append(exposedFloorApertureMeshes);
                apertures.Append(groundFloorApertureMeshes);
                apertures.Append(airApertureMeshes);

                Mesh doors = new Mesh();
                doors.Append(roofDoorMeshes);
                doors.Append(wallDoorMeshes);
                doors.Append(exposedFloorDoorMeshes);
                doors.Append(groundFloorDoorMeshes);
                doors.Append(airDoorMeshes);

                Mesh shades = getAllShadeMesh();

                renderItems.Add(new RenderMesh(ObjectRenderer.GroundFloorMat, groundFloorMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.ExposedFloorMat, exposedFloorMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.ExteriorWallMat, wallMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.RoofMat, roofMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.AirBoundaryMat, airMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.ApertureMat, apertures));
                renderItems.Add(new RenderMesh(ObjectRenderer.DoorMat, doors));
                renderItems.Add(new RenderMesh(ObjectRenderer.ShadeMat, shades));

                ObjectRenderer.AddRenderItems(info, renderItems);
            }

            /// Local function to render by Face boundary condition
            void ByBoundaryCondition(IEnumerable<BrepFace> faces)
            {
                List<IRenderItem> renderItems = new List<IRenderItem>();

                // Faces are grouped by the runtime type of their boundary condition. A type that
                // no face has gives a null group, which CheckSubSurfaces turns into empty meshes.
                // Boundary condition types other than the four listed are not drawn.
                var grouped = faces.GroupBy(b => EntityHelper.TryGetFaceDataCopy(b).HBObjectCopy.BoundaryCondition.Obj.GetType());
                var groundMesh = CheckSubSurfaces(grouped.FirstOrDefault(b => b.Key == typeof(Ground)), out var groundApertureMeshes, out var groundDoorMeshes);
                var outdoorMesh = CheckSubSurfaces(grouped.FirstOrDefault(b => b.Key == typeof(Outdoors)), out var outdoorApertureMeshes, out var outdoorDoorMeshes);
                var surfaceMesh = CheckSubSurfaces(grouped.FirstOrDefault(b => b.Key == typeof(HoneybeeSchema.Surface)), out var surfaceApertureMeshes, out var surfaceDoorMeshes);
                var adiabaticMesh = CheckSubSurfaces(grouped.FirstOrDefault(b => b.Key == typeof(Adiabatic)), out var adiabaticApertureMeshes, out var adiabaticDoorMeshes);
                Mesh shades = getAllShadeMesh();

                renderItems.Add(new RenderMesh(ObjectRenderer.GroundMat, groundMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.GroundChildMat, groundApertureMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.GroundChildMat, groundDoorMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.SurfaceMat, surfaceMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.SurfaceChildMat, surfaceApertureMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.SurfaceChildMat, surfaceDoorMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.AdiabaticMat, adiabaticMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.AdiabaticChildMat, adiabaticApertureMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.AdiabaticChildMat, adiabaticDoorMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.OutdoorsMat, outdoorMesh));
                renderItems.Add(new RenderMesh(ObjectRenderer.OutdoorsChildMat, outdoorApertureMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.OutdoorsChildMat, outdoorDoorMeshes));
                renderItems.Add(new RenderMesh(ObjectRenderer.NonBCMat, shades));

                ObjectRenderer.AddRenderItems(info, renderItems);
            }

            /// Local function to render by face normals
            void ByFaceNormal(IEnumerable<BrepFace> faces)
            {
                List<IRenderItem> renderItems = new List<IRenderItem>();

                Mesh m = new Mesh();
                List<BrepFace> allFaces = faces.ToList();
                // Only the first face of each aperture and door brep is added; references that
                // give no brep are dropped.
                allFaces.AddRange(Apertures.Select(b => b.Brep()).Where(b => b != null).Select(b => b.Faces[0]));
                allFaces.AddRange(Doors.Select(b => b.Brep()).Where(b => b != null).Select(b => b.Faces[0]));
                allFaces.AddRange(getAllShades().SelectMany(b => b.BrepGeometry.Faces));

                foreach (var face in allFaces)
                {
                    // Each face gets a vector at its area centroid, using the normal evaluated at
                    // surface parameters (0.5, 0.5), and is also meshed into the shared front and
                    // back mesh.
                    Point3d p = AreaMassProperties.Compute(face).Centroid;
                    Vector3d v = face.NormalAt(0.5, 0.5);
                    renderItems.Add(new RenderVector(new Point(p), v));
                    m.Append(Mesh.CreateFromBrep(face.DuplicateFace(false), MeshingParameters.Default));
                }
                
                renderItems.Add(new RenderMesh(ObjectRenderer.FrontBackMat, m));
                ObjectRenderer.AddRenderItems(info, renderItems);
            }

            /// Local function to get all shade meshes
            Mesh getAllShadeMesh()
            {
                Mesh m = new Mesh();
                // All filtered shades are meshed into one combined mesh.
                m.Append(getAllShades().SelectMany(b => Mesh.CreateFromBrep(b.BrepGeometry, MeshingParameters.Default)));
                return m;
            }

            /// Local function to get filtered shade
            List<ShadeObject> getAllShades()
            {
                List<ShadeObject> all = new List<ShadeObject>();
                // Collects room and face shades, then the shades of each aperture and door. OfType
                // drops references whose object is not a ShadeObject. Only shades whose
                // IsRenderFiltered is true are returned.
                all.AddRange(IndoorShades.Select(p => p.Object()).OfType<ShadeObject>());
                all.AddRange(OutdoorShades.Select(s => s.Object()).OfType<ShadeObject>());

                IEnumerable<ApertureObject> cas = Apertures.Select(b => b.Object()).OfType<ApertureObject>();
                IEnumerable<DoorObject> cds = Doors.Select(b => b.Object()).OfType<DoorObject>();

                all.AddRange(cas.SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades)).Select(b => b.Object()).OfType<ShadeObject>());
                all.AddRange(cds.SelectMany(b => b.IndoorShades.Concat(b.OutdoorShades)).Select(b => b.Object()).OfType<ShadeObject>());
                return all.Where(b => b.IsRenderFiltered).ToList();
            }

            // Skips rebuilding when meshes for this mode already exist.
            if (ObjectRenderer.HasPropertyMesh(info)) return;

            // Calculate faces first if they have not been calculated
            List<BrepFace> fs = CheckWithFilters(BrepGeometry.Faces);

            // The mode is read again before choosing which local function to run.
            mode = RenderType;
            switch (mode)
            {
                default:
                    return;

                case RenderMode.ByFaceType:
                    ByFaceType(fs);
                    break;

                case RenderMode.ByFaceBoundaryCondition:
                    ByBoundaryCondition(fs);
                    break;

                case RenderMode.ByFaceNormal:
                    ByFaceNormal(fs);
                    break;
            }
        }

        #endregion

        #region Helper
        
        /// <summary>
        /// Gets all sub-surfaces merged into a single mesh for rendering
        /// </summary>
        private static Mesh CheckSubSurfaces(IEnumerable<BrepFace> hostFaces, out List<Mesh> apertures, out List<Mesh> doors)
        {
            // A null hostFaces, as from an absent boundary condition group, gives empty outputs
            // instead of throwing.
            apertures = new List<Mesh>();
            doors = new List<Mesh>();
            Mesh mergedMesh = new Mesh();

            if (hostFaces == null) return mergedMesh;

            foreach (var hostFace in hostFaces)
            {
                FaceData ad = EntityHelper.TryGetFaceDataCopy(hostFace);
                Brep hostFaceBrep = hostFace.DuplicateFace(false);

                // Aperture and door meshes are collected only for filtered children. Every child,
                // filtered or not, is still cut out of the host face below.
                IEnumerable<ApertureObject> cas = ad.ApertureObjRefsWithoutHistory.Select(b => b.Object() as ApertureObject);
                IEnumerable<DoorObject> cds = ad.DoorObjRefsWithoutHistory.Select(b => b.Object() as DoorObject);

                IEnumerable<Brep> apertureBreps = cas.Select(b => b.BrepGeometry);
                IEnumerable<Brep> doorBreps = cds.Select(b => b.BrepGeometry);

                apertures.AddRange(cas.Where(b => b.IsRenderFiltered).SelectMany(b => Mesh.CreateFromBrep(b.BrepGeometry, MeshingParameters.Default)));
                doors.AddRange(cds.Where(b => b.IsRenderFiltered).SelectMany(b => Mesh.CreateFromBrep(b.BrepGeometry, MeshingParameters.Default)));

                List<Brep> subSurfaces = apertureBreps.ToList();
                subSurfaces.AddRange(doorBreps);

                Mesh m = new Mesh();
                if (subSurfaces.Count == 0)
                {
                    // A face without sub-surfaces is meshed directly, and only the first mesh is
                    // kept.
                    m = Mesh.CreateFromBrep(hostFaceBrep, MeshingParameters.Default)[0];
                }
                else
                {
                    // convert hostface loops to curves
                    List<Curve> curves = hostFace.Loops.Select(b => b.To3dCurve()).ToList();

                    // convert sub-faces loops to curves
                    curves.AddRange(subSurfaces.SelectMany(b => b.Loops.Select(lp => lp.To3dCurve())));

                    // join the curves to get the fenestrated brep
                    Brep fenestratedBrep = Brep.CreatePlanarBreps(curves, Tolerance)[0];

                    m = Mesh.CreateFromBrep(fenestratedBrep, MeshingParameters.Default)[0];
                }

                mergedMesh.Append(m);
            }

            return mergedMesh;
        }

        /// <summary>
        /// Gets all faces that pass the render filters
        /// </summary>
        private static List<BrepFace> CheckWithFilters(IEnumerable<BrepFace> hostFaces)
        {
            List<BrepFace> bfs = new List<BrepFace>();

            if (hostFaces == null) return bfs;

            // Filters are compared as strings: face types by enum name and boundary conditions by
            // type name. For example, a Wall face with an Outdoors condition is kept only if the
            // filters contain both "Wall" and "Outdoors".
            IEnumerable<string> rof = ObjectRenderer.RenderObjectFilter.Select(b => b.ToString());
            IEnumerable<string> rbcf = ObjectRenderer.RenderBoundaryConditionFilter.Select(b => b.ToString());

            foreach (BrepFace f in hostFaces)
            {
                Face face = EntityHelper.TryGetFaceDataCopy(f).HBObjectCopy;
                string ft = face.FaceType.ToString();
                string bct = face.BoundaryCondition.Obj.GetType().Name;
                if(rof.Contains(ft) && rbcf.Contains(bct))
                {
                    bfs.Add(f);
                }
            }

            return bfs;
        }

        #endregion

    }
}
