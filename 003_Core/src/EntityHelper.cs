using Core.Data;
using Core.Objects;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Reads and writes the Honeybee data kept on Rhino geometry, and tells which kind of Honeybee object a reference holds.
    /// </summary>
    public static class EntityHelper
    {
        private const string _dataKey = "HoneybeeData";
        private const string _detachedKey = "DetachedHoneybeeData";

        #region Data copies
        /// <summary>
        /// The Honeybee data type stored on the geometry, NonHoneybee when there is none.
        /// </summary>
        public static DataType TryGetHBDataType(GeometryBase geometry)
        {
            if (geometry is BrepFace face)
                geometry = face.UnderlyingSurface();
            return HoneybeeBaseData.TryGetDataType(geometry);
        }

        /// <summary>
        /// A copy of the base Honeybee data stored on the geometry, or the invalid instance.
        /// </summary>
        public static HoneybeeBaseData TryGetHoneybeeDataCopy(this GeometryBase geometry)
        {
            if (geometry is BrepFace face)
                geometry = face.UnderlyingSurface();
            HoneybeeBaseData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the room data of a brep, or RoomData.Invalid.
        /// </summary>
        public static RoomData TryGetRoomDataCopy(this GeometryBase geometry)
        {
            RoomData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the face data of a brep (its first face), a brep face or a surface, or FaceData.Invalid.
        /// </summary>
        public static FaceData TryGetFaceDataCopy(this GeometryBase geometry)
        {
            FaceData.TryGetDataCopy(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the aperture data of a brep, or ApertureData.Invalid.
        /// </summary>
        public static ApertureData TryGetApertureDataCopy(this GeometryBase geometry)
        {
            ApertureData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the door data of a brep, or DoorData.Invalid.
        /// </summary>
        public static DoorData TryGetDoorDataCopy(this GeometryBase geometry)
        {
            DoorData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the shade data of a brep, or ShadeData.Invalid.
        /// </summary>
        public static ShadeData TryGetShadeDataCopy(this GeometryBase geometry)
        {
            ShadeData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the sensor grid data of a mesh, or SensorGridData.Invalid.
        /// </summary>
        public static SensorGridData TryGetSensorGridDataCopy(this GeometryBase geometry)
        {
            SensorGridData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the analytical result data of a mesh, or AnalyticalMeshData.Invalid.
        /// </summary>
        public static AnalyticalMeshData TryGetAnalyticalMeshDataCopy(this GeometryBase geometry)
        {
            AnalyticalMeshData.TryGetData(geometry, out var data);
            return data;
        }

        /// <summary>
        /// A copy of the view data of a point, or ViewData.Invalid.
        /// </summary>
        public static ViewData TryGetViewDataCopy(this GeometryBase geometry)
        {
            ViewData.TryGetData(geometry, out var data);
            return data;
        }
        #endregion

        #region Type tests
        /// <summary>
        /// True for the project's Honeybee objects (brep, mesh and point objects), deleted or not.
        /// </summary>
        public static bool IsHBObj(this RhinoObject obj)
        {
            return obj is HoneybeeBrepObject || obj is HoneybeeMeshObject || obj is HoneybeePointObject;
        }

        /// <summary>
        /// True when the geometry carries Honeybee data of a known type.
        /// </summary>
        public static bool IsHBObj(this GeometryBase geometry)
        {
            var type = TryGetHBDataType(geometry);
            return type != DataType.NonHoneybee && type != DataType.Unset;
        }

        /// <summary>
        /// True when the reference points at a Honeybee object.
        /// </summary>
        public static bool IsHBObj(this ObjRef objRef)
        {
            return IsHBObj(objRef?.Object());
        }

        /// <summary>
        /// True when the brep carries room data.
        /// </summary>
        public static bool IsRoom(this Brep brep)
        {
            return brep != null && TryGetHBDataType(brep) == DataType.Room;
        }

        /// <summary>
        /// True when the reference points at a room object that is still in the document.
        /// </summary>
        public static bool IsRoom(this ObjRef objRef) => IsAlive<RoomObject>(objRef);

        /// <summary>
        /// True when the reference points at an orphaned face object that is still in the document.
        /// </summary>
        public static bool IsOrphanedFace(this ObjRef objRef) => IsAlive<OrphanedFaceObject>(objRef);

        /// <summary>
        /// True when the reference points at a shade object that is still in the document.
        /// </summary>
        public static bool IsShade(this ObjRef objRef) => IsAlive<ShadeObject>(objRef);

        /// <summary>
        /// True when the reference points at an aperture object that is still in the document.
        /// </summary>
        public static bool IsAperture(this ObjRef objRef) => IsAlive<ApertureObject>(objRef);

        /// <summary>
        /// True when the reference points at a door object that is still in the document.
        /// </summary>
        public static bool IsDoor(this ObjRef objRef) => IsAlive<DoorObject>(objRef);

        /// <summary>
        /// True when the reference points at a sensor grid object that is still in the document.
        /// </summary>
        public static bool IsSensorGrid(this ObjRef objRef) => IsAlive<SensorGridObject>(objRef);

        /// <summary>
        /// True when the reference points at a radiance view object that is still in the document.
        /// </summary>
        public static bool IsRadianceView(this ObjRef objRef) => IsAlive<ViewObject>(objRef);

        /// <summary>
        /// True when the reference points at an analytical mesh object that is still in the document.
        /// </summary>
        public static bool IsAnalyticalMesh(this ObjRef objRef) => IsAlive<AnalyticalMeshObject>(objRef);

        private static bool IsAlive<T>(ObjRef objRef) where T : RhinoObject
        {
            return objRef?.Object() is T obj && !obj.IsDeleted;
        }
        #endregion

        #region Removing and moving data
        /// <summary>
        /// Removes the Honeybee data from the geometry (and from each face of a brep). With duplicate the input is left
        /// untouched and a cleaned copy is returned; otherwise the input itself is cleaned and returned.
        /// </summary>
        public static T DeleteHBEntity<T>(this T geometry, bool duplicate = true) where T : GeometryBase
        {
            var geo = duplicate ? (T)geometry.Duplicate() : geometry;
            HoneybeeBaseData.RemoveFrom(geo);
            if (geo is Brep brep)
            {
                foreach (var surface in brep.Surfaces)
                    HoneybeeBaseData.RemoveFrom(surface);
            }
            return geo;
        }

        /// <summary>
        /// Lifts the face data off a brep before it is split: each face's data goes to the holder under a new key, and
        /// the face keeps only that key. Returns the brep.
        /// </summary>
        public static Brep DetachHBEntityTo(Brep brep, Dictionary<Guid, HoneybeeBaseData> holder)
        {
            foreach (var surface in brep.Surfaces)
            {
                if (!FaceData.TryGetDataCopy(surface, out var data))
                    continue;
                var key = Guid.NewGuid();
                holder[key] = data;
                HoneybeeBaseData.RemoveFrom(surface);
                surface.UserDictionary.Set(_detachedKey, key);
            }
            return brep;
        }

        /// <summary>
        /// Puts the face data lifted by DetachHBEntityTo back on the faces that kept a key. A face split into pieces
        /// gives each further piece a new identifier; a face with no key gets new face data.
        /// </summary>
        public static Brep ReinstallHBEntityFrom(Brep brep, Dictionary<Guid, HoneybeeBaseData> holder)
        {
            var used = new HashSet<Guid>();
            foreach (var face in brep.Faces)
            {
                var surface = face.UnderlyingSurface();
                FaceData data;
                if (surface.UserDictionary.TryGetGuid(_detachedKey, out var key) && holder.TryGetValue(key, out var stored))
                {
                    data = new FaceData(stored);
                    if (!used.Add(key))
                        data.RenewHBObjID();
                }
                else
                {
                    data = new FaceData(face);
                }
                surface.UserDictionary.Remove(_detachedKey);
                FaceData.SetData(face, data);
            }
            return brep;
        }
        #endregion
    }
}
