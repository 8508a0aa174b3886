/*
 * Keeps a Honeybee face as user data on a Rhino surface. The face is held as JSON in an archivable
 * dictionary, with lists of object references to its apertures and doors. Each constructor strips
 * the face's geometry and then writes, so the stored JSON carries no coordinates. ToHBObject later
 * rebuilds the geometry from a brep face and rebuilds the child lists from whichever referenced
 * document objects still qualify. After changing the face or a reference list, the matching
 * dictionary key must be set again; the mutators do this through Write or a single Set call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Core.Entity;
using Core.Objects;
using HoneybeeSchema;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Face = HoneybeeSchema.Face;

namespace Core.Data
{
    [Guid("7A255FC2-2404-480C-9233-77533ACC682B")]
    public class FaceData: ShadeHostBaseData
    {
        #region Properties
        /// <summary>
        /// The type of this object.
        /// </summary>
        public override DataType DataType => DataType.Face;

        /// <summary>
        /// Null only when a stored dictionary lacked the "HBObject" key; IsValid and ToString test
        /// this.
        /// </summary>
        Face HBObject { get; set; }

        /// <summary>
        /// Hands out a duplicate rather than the held face; changes meant to persist go through
        /// UpdateHBObjectProperty, which also writes.
        /// </summary>
        public Face HBObjectCopy => HBObject.DuplicateFace();

        public List<ObjRef> ApertureObjRefs { get; private set; } = new List<ObjRef>();

        /// <summary>
        /// Keeps only references for which IsAperture() holds; CleanHistory replaces the stored
        /// list with this filtered result.
        /// </summary>
        public List<ObjRef> ApertureObjRefsWithoutHistory => ApertureObjRefs.Where(b => b.IsAperture()).ToList();

        public List<ObjRef> DoorObjRefs { get; private set; } = new List<ObjRef>();

        public List<ObjRef> DoorObjRefsWithoutHistory => DoorObjRefs.Where(b => b.IsDoor()).ToList();

        /// <summary>
        /// Re-filters and resolves each reference against the document on every call; an object
        /// that is not an ApertureObject becomes a null entry through the as-cast.
        /// </summary>
        public List<ApertureObject> ApertureObjects => ApertureObjRefsWithoutHistory.Select(b => b.Object() as ApertureObject).ToList();

        public List<DoorObject> DoorObjects => DoorObjRefsWithoutHistory.Select(b => b.Object() as DoorObject).ToList();

        public string Identifier => HBObject.Identifier;

        /// <summary>
        /// Falls back to the first 8 characters of the identifier, or all of it if it is shorter.
        /// </summary>
        public string DisplayName => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length));

        public FaceType FaceType => HBObject.FaceType;

        public override bool IsValid
        {
            get
            {
                if (HBObject == null) return false;
                return true;
            }
        }

        /// <summary>
        /// Shared instance with a null face, so IsValid is false; TryGetDataCopy hands it out on
        /// failure.
        /// </summary>
        public static FaceData Invalid = new FaceData();
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves every field at its default; the public constructors chain here and then fill the
        /// face.
        /// </summary>
        private FaceData()
        {
            
        }

        /// <summary>
        /// Both numeric arguments go to the conversion, after which the geometry is stripped before
        /// the first write.
        /// </summary>
        public FaceData(BrepFace geometry, double maxRoofFloorAngle = 30, double tolerance = 0.001)
            :this()
        {
            HBObject = Convert.ToHBFace(geometry, maxRoofFloorAngle, tolerance);
            CheckGeometryData();
            Write();
        }

        public FaceData(Face hbObj)
            :this()
        {
            HBObject = hbObj.DuplicateFace();
            CheckGeometryData();
            Write();
        }

        /// <summary>
        /// Duplicate passes the object itself here, since FaceData is an ArchivableDictionary.
        /// </summary>
        public FaceData(ArchivableDictionary currentDicFromDoc)
            :this()
        {
            Read(currentDicFromDoc);
            CheckGeometryData();
            Write();
        }
        #endregion

        #region Methods
        void CheckGeometryData()
        {
            // Empty boundary and null holes and plane; real geometry is supplied only when
            // ToHBObject merges in a brep face.
            HBObject.Geometry = new Face3D(new List<List<double>>(), null, null);
        }

        /// <summary>
        /// generate new guid for identifier
        /// </summary>
        public void RenewHBObjID() => ResetHBObjID(NewIdOption.ForceNew);

        /// <summary>
        /// Reset HBObject ID by the option
        /// </summary>
        public void ResetHBObjID(NewIdOption option)
        {
            // With ForceNew, the identifier becomes "Face_" plus a full guid and the display name
            // becomes "Face " plus 5 guid characters; Write then puts the new identifier into the
            // stored JSON.
            ResetID(HBObject, "Face", option);
            Write();
        }

        /// <summary>
        /// The only difference between this method and the Clone is it's forcing the updates
        /// </summary>
        /// <returns>A new instance of the current object</returns>
        public FaceData Duplicate()
        {
            // Writes first so the dictionary matches the current fields, because the new instance
            // is built by reading that dictionary back.
            Write();
            return new FaceData(this);
        }

        public OrphanedFaceObject RecreateObject(Brep geometry)
        {
            var newData = Duplicate();
            return new OrphanedFaceObject
                (geometry,
                 newData);
        }

        protected override void Write()
        {
            // The base keys for host reference and data type are set before this class's own keys.
            base.Write();

            Set("HBObject", HBObject.ToJson(false));
            Set("ApertureObjRefs", ApertureObjRefs);
            Set("DoorObjRefs", DoorObjRefs);
        }

        protected override void Read(ArchivableDictionary currentDicFromDoc)
        {
            var currentDic = currentDicFromDoc;

            base.Read(currentDic);

            // Missing keys give a null face and empty reference lists.
            HBObject = currentDic.TryGetString("HBObject",
                out string hboStr)
                ? Face.FromJson(hboStr)
                : null;

            ApertureObjRefs = currentDic.TryGetValue("ApertureObjRefs",
                out object apertureObjRefsObj)
                ? (apertureObjRefsObj as IEnumerable<ObjRef>).ToList()
                : new List<ObjRef>();

            DoorObjRefs = currentDic.TryGetValue("DoorObjRefs",
                out object doorObjRefsObj)
                ? (doorObjRefsObj as IEnumerable<ObjRef>).ToList()
                : new List<ObjRef>();
        }

        /// <summary>
        /// Update the geometry part of faces
        /// </summary>
        private Face MergeGeometry(Face face, BrepFace brepFace)
        {
            // Tolerance comes from the active document, not from the document holding the face.
            var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // Same instance as the argument, so the passed face is changed in place; ToHBObject
            // passes a duplicate so HBObject itself is untouched.
            var newFace = face;
            newFace.Geometry = brepFace.ToHBFace3D(tol);
            // The child lists are replaced rather than appended, so they hold exactly the
            // currently referenced objects converted to Honeybee form.
            newFace.Apertures = new List<Aperture>();

            foreach (var objRef in ApertureObjRefsWithoutHistory)
            {
                var aperture = (objRef.Object() as ApertureObject).ToHBObject();
                newFace.Apertures.Add(aperture);
            }
            
            newFace.Doors = new List<Door>();

            foreach (var objRef in DoorObjRefsWithoutHistory)
            {
                var aperture = (objRef.Object() as DoorObject).ToHBObject();
                newFace.Doors.Add(aperture);
            }

            newFace.IndoorShades = new List<Shade>();

            // Shade references come from the inherited lists and are filtered the same way as
            // apertures and doors.
            foreach (var objRef in IndoorShadeObjRefsWithoutHistory)
            {
                var shade = (objRef.Object() as ShadeObject).ToHBObject();
                newFace.IndoorShades.Add(shade);
            }

            newFace.OutdoorShades = new List<Shade>();

            foreach (var objRef in OutdoorShadeObjRefsWithoutHistory)
            {
                var shade = (objRef.Object() as ShadeObject).ToHBObject();
                newFace.OutdoorShades.Add(shade);
            }

            return newFace;
        }
        public Face ToHBObject(BrepFace brepFace)
        {
            var face = HBObject.DuplicateFace();    // Don't lose the properties of the face
            face = MergeGeometry(face, brepFace);

            return face;
        }

        public override void CleanHistory()
        {
            base.CleanHistory();

            // Drops any reference that fails IsAperture or IsDoor from the held lists.
            ApertureObjRefs = this.ApertureObjRefsWithoutHistory;
            DoorObjRefs = this.DoorObjRefsWithoutHistory;

        }

        public void SetAdjacentFace(string adjacentRoomID, string adjacentFaceID, bool toAirBoundary = false)
        {
            // Face type changes only when toAirBoundary is true; otherwise the current type is
            // kept.
            HBObject.FaceType = toAirBoundary ? FaceType.AirBoundary : HBObject.FaceType;
            // The Surface boundary list holds the face identifier first, then the room identifier.
            HBObject.BoundaryCondition = new HoneybeeSchema.Surface(new List<string> { adjacentFaceID, adjacentRoomID });
            Set("HBObject", HBObject.ToJson(false));
        }

        /// <summary>
        /// Puts the room identifier in front of the face identifier, Honeybee style ("Room_1..Face_2"),
        /// so faces copied into another room get identifiers of their own. A room part added before is
        /// replaced.
        /// </summary>
        public void AddRoomID(string roomId)
        {
            // Splitting on ".." and keeping the last part means "Face_2" becomes "Room_1..Face_2",
            // and a later call with "Room_3" gives "Room_3..Face_2".
            HBObject.Identifier = $"{roomId}..{HBObject.Identifier.Split(new[] { ".." }, System.StringSplitOptions.None).Last()}";
            Write();
        }

        public void UpdateHBObjectProperty(Face obj)
        {
            // Stores the given instance itself without stripping geometry, so later changes to obj
            // by the caller show in HBObject.
            HBObject = obj;
            Write();
        }

        /// <summary>
        /// For a BrepFace, or for a Brep through its first face, the underlying surface is checked;
        /// other geometry is checked as given.
        /// </summary>
        public static bool TryGetDataCopy(GeometryBase geometry, out FaceData data)
        {
            data = Invalid;

            var geo = geometry;
            
            if (geometry is BrepFace brepFace)
                geo = brepFace.UnderlyingSurface();
            else if (geometry is Brep brep)
            {
                geo = brep.Faces[0].UnderlyingSurface();
            }

            if (geo == null)
                return false;

            if (!geo.IsValid)
                return false;

            var userDic = geo.UserDictionary;

            if (!userDic.TryGetDictionary("HoneybeeData", out var currentHBDic))
                return false;

            var type = HoneybeeBaseData.TryGetDataType(geo);

            if (type != DataType.Face)
                return false;

            // Builds a new FaceData from the stored dictionary, so changes to it do not touch the
            // stored data until SetData is called.
            data = new FaceData(currentHBDic);

            return true;
        }

        public void ClearApertures()
        {
            ApertureObjRefs = new List<ObjRef>();
            // Only this key is rewritten; the rest of the dictionary stays as it was.
            Set("ApertureObjRefs", ApertureObjRefs);
        }

        public void ClearDoors()
        {
            DoorObjRefs = new List<ObjRef>();
            Set("DoorObjRefs", DoorObjRefs);
        }

        public void AddApertures(List<ApertureObject> apertures)
        {
            // References are made from each object's Id with no check for repeats, so adding the
            // same aperture twice gives two references and two apertures in ToHBObject.
            ApertureObjRefs.AddRange(apertures.Select(b => new ObjRef(b.Id)));
            Set("ApertureObjRefs", ApertureObjRefs);
        }

        public void AddApertures(List<ObjRef> apertureObjRefs)
        {
            ApertureObjRefs.AddRange(apertureObjRefs);
            Set("ApertureObjRefs", ApertureObjRefs);
        }

        public void AddDoors(List<DoorObject> doors)
        {
            DoorObjRefs.AddRange(doors.Select(b => new ObjRef(b.Id)));
            Set("DoorObjRefs", DoorObjRefs);
        }

        public void AddDoors(List<ObjRef> doorObjRefs)
        {
            DoorObjRefs.AddRange(doorObjRefs);
            Set("DoorObjRefs", DoorObjRefs);
        }

        public static bool SetData(BrepFace geometry, FaceData data)
        {
            // Stores the data as last written; unlike the Brep overload it does not call Write
            // first.
            return geometry.UnderlyingSurface().UserDictionary.Set("HoneybeeData", data);
        }

        public static bool SetData(Brep geometry, FaceData data)
        {
            data.Write();
            // Stored on the underlying surface of the first face, the place TryGetDataCopy reads
            // from.
            return geometry.Faces[0].UnderlyingSurface().UserDictionary.Set("HoneybeeData", data);
        }

        /// <summary>
        /// Each qualifying aperture is duplicated under the same Id and given this face as host.
        /// The document object is then replaced by the copy, and the returned list holds those new
        /// instances.
        /// </summary>
        public List<ApertureObject> UpdateAptureHost(ObjRef fObjRef)
        {
            List<ApertureObject> apertures = new List<ApertureObject>();
            
            foreach (var objRef in ApertureObjRefsWithoutHistory)
            {
                var aObject = objRef.Object() as ApertureObject;
                var rObject = aObject.DuplicateApertureObject();
                rObject.Id = aObject.Id;
                rObject.SetDirectHost(fObjRef);
                apertures.Add(rObject);
                aObject.Document.Objects.Replace(aObject.Id, rObject);
            }

            return apertures;
        }

        public List<DoorObject> UpdateDoorHost(ObjRef fObjRef)
        {
            List<DoorObject> doors = new List<DoorObject>();

            foreach (var objRef in DoorObjRefsWithoutHistory)
            {
                // Follows the aperture pattern over the filtered door references.
                var drObject = objRef.Object() as DoorObject;
                var rObject = drObject.DuplicateDoorObject();
                rObject.Id = drObject.Id;
                // The host is set on the copy, which is returned and stored as the replacement.
                rObject.SetDirectHost(fObjRef);
                doors.Add(rObject);
                drObject.Document.Objects.Replace(drObject.Id, rObject);
            }

            return doors;
        }

        public List<ShadeObject> UpdateIndoorShadesHost(ObjRef fObjRef)
        {
            List<ShadeObject> shades = new List<ShadeObject>();

            foreach (var objRef in IndoorShadeObjRefsWithoutHistory)
            {
                // Indoor shades keep their host on their data object, unlike apertures and doors.
                var sObject = objRef.Object() as ShadeObject;
                var rObject = sObject.DuplicateShadeObject();
                rObject.Id = sObject.Id;
                // The host is set on the copy's data, and the copy is returned.
                rObject.Data.SetDirectHost(fObjRef);
                shades.Add(rObject);
                sObject.Document.Objects.Replace(sObject.Id, rObject);
            }

            return shades;
        }

        public List<ShadeObject> UpdateOutdoorShadesHost(ObjRef fObjRef)
        {
            List<ShadeObject> shades = new List<ShadeObject>();

            foreach (var objRef in OutdoorShadeObjRefsWithoutHistory)
            {
                var sObject = objRef.Object() as ShadeObject;
                var rObject = sObject.DuplicateShadeObject();
                rObject.Id = sObject.Id;
                // Same steps as the indoor shades, over the outdoor shade references.
                rObject.Data.SetDirectHost(fObjRef);
                shades.Add(rObject);
                sObject.Document.Objects.Replace(sObject.Id, rObject);
            }

            return shades;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // Invalid data falls back to the default text, since Identifier would read a null
            // face.
            if (!IsValid)
                return base.ToString();

            return $"FaceData: {Identifier}";
        }
        #endregion

    }
}
