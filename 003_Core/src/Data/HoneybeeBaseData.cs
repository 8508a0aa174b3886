using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Runtime.InteropServices;

namespace Core.Data
{
    /// <summary>
    /// Base user data that holds the Honeybee type and the direct host reference.
    /// </summary>
    [Guid("3370A4CA-8862-4C5E-85EF-225D275D9AAA")]
    public class HoneybeeBaseData:ArchivableDictionary
    {
        /// <summary>
        /// The Honeybee object type, which is defaulted to "Unset".
        /// </summary>
        public virtual DataType DataType { get; private set; } = DataType.Unset;

        /// <summary>
        /// The reference to its direct host, normally is it the aperture's host wall
        /// and the door's host roof or wall
        /// </summary>
        public ObjRef DirectHostRef { get; protected set; }
 
        /// <summary>
        /// Rooms are never orphaned; other data counts as orphaned when the host reference is
        /// missing, unresolved or deleted.
        /// </summary>
        public virtual bool IsOrphaned
        {
            get
            {
                if (DataType == DataType.Room)
                    return false;

                if (DirectHostRef == null)
                    return true;

                if (DirectHostRef.Object()?.IsDeleted ?? true)
                    return true;

                // it has a host that is not deleted
                return false;
            }
        }

        /// <summary>
        /// Indicating if this userdata is valid, which doesn't have any specifical meaning,
        /// just indicating if this data is an empty instance (up to change)
        /// </summary>    
        public virtual bool IsValid
        {
            get
            {
                // Valid when a nested "HoneybeeData" dictionary exists or the type is not Unset;
                // subclasses override this with a null check on HBObject.
                return TryGetDictionary("HoneybeeData", out var _)
                    || DataType != DataType.Unset;
            }
        }
        public static HoneybeeBaseData Invalid = new HoneybeeBaseData();

        #region Constructors
        public HoneybeeBaseData()
        {
        }

        public HoneybeeBaseData
            (ArchivableDictionary currentDicFromDoc)
        {
            Read(currentDicFromDoc);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Updates both the property and the stored key so they stay in step.
        /// </summary>
        public void SetDirectHost(ObjRef hostRoom)
        {
            DirectHostRef = hostRoom;
            Set("DirectHostRef", this.DirectHostRef);
        }

        /// <summary>
        /// Gives the Honeybee object a new identifier. GenerateNewID and ForceNew use the type name and a
        /// new guid; only ForceNew renews the display name too, taking 5 guid characters so display
        /// names may repeat. The display-name options keep identifier characters only.
        /// </summary>
        protected static void ResetID(HoneybeeSchema.IIDdBase hbObj, string typeName, NewIdOption option)
        {
            var guid = System.Guid.NewGuid().ToString();
            var id = hbObj.Identifier;
            var name = System.Text.RegularExpressions.Regex.Replace(hbObj.DisplayName ?? id, @"[^.A-Za-z0-9_-]", "_");
            switch (option)
            {
                case NewIdOption.ByDisplayName:
                    hbObj.Identifier = name.Substring(0, System.Math.Min(name.Length, 100));
                    break;
                case NewIdOption.ByDisplayNameAndID:
                    hbObj.Identifier = $"{name.Substring(0, System.Math.Min(name.Length, 91))}_{guid.Substring(0, 8)}";
                    break;
                case NewIdOption.AnotherNewId:
                    // "Room_1" becomes "Room_3f2a9c1e"; an identifier without '_' keeps all of it.
                    var stem = id.LastIndexOf('_') > 0 ? id.Substring(0, id.LastIndexOf('_')) : id;
                    hbObj.Identifier = $"{stem.Substring(0, System.Math.Min(stem.Length, 91))}_{guid.Substring(0, 8)}";
                    break;
                case NewIdOption.ForceNew:
                    hbObj.DisplayName = $"{typeName} {guid.Substring(0, 5)}";
                    hbObj.Identifier = $"{typeName}_{guid}";
                    break;
                default:
                    hbObj.Identifier = $"{typeName}_{guid}";
                    break;
            }
        }

        /// <summary>
        /// Writing would put Honeybee objects to UserText. It makes all the information
        /// available outside Grasshopper and easy to asses
        /// </summary>
        protected virtual void Write()
        {
            Set("DirectHostRef", this.DirectHostRef);
            SetEnumValue("DataType", this.DataType);
        }

        /// <summary>
        /// This method will be called when data is available in documents
        /// </summary>
        protected virtual void Read
            (ArchivableDictionary currentDicFromDoc)
        {
            var currentDic = currentDicFromDoc;

            // Copies every key from the source first, so unknown keys are kept through a read and
            // write.
            AddContentsFrom(currentDic);

            DirectHostRef = currentDic.TryGetValue("DirectHostRef",
                out object dirfHfRefObj)
                ? dirfHfRefObj as ObjRef
                : null;

            // A missing "DataType" key becomes Unset.
            DataType = (DataType)(currentDic.TryGetEnumValue("DataType", out DataType dataType)
                ? dataType
                : DataType.Unset);
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Quickly get the honeybee data from the GeometryBase without casting to object types
        /// </summary>
        /// <param name="geometry">Honeybee object</param>
        /// <returns>Honeybee basic data</returns>
        public static bool TryGetData(GeometryBase geometry,
            out HoneybeeBaseData data)
        {
            data = Invalid;

            var userDic = geometry.UserDictionary;

            // Looks on the geometry itself first, then falls back to the first surface of a Brep,
            // where face data is stored.
            var containsData = userDic.TryGetDictionary("HoneybeeData", out ArchivableDictionary currentHBDic);

            if (!containsData)
            {
                if (geometry is Brep brep)
                {
                    var surfaceDic = brep.Surfaces[0].UserDictionary;
                    containsData = surfaceDic.TryGetDictionary("HoneybeeData", out currentHBDic);

                    if (!containsData)
                        return false;

                    var faceData = new FaceData(currentHBDic);
                    // The surface fallback counts only for a valid face with no live host; hosted
                    // faces are reported as having no data.
                    if (!faceData.IsValid || !faceData.IsOrphaned)
                        return false;
                }
                else
                {
                    return false;
                }
            }

            data = new HoneybeeBaseData(currentHBDic);

            return true;
        }

        /// <summary>
        /// Remove the honeybee data from the GeometryBase
        /// </summary>
        /// <param name="RhinoGeo">Honeybee object</param>
        public static void RemoveFrom(GeometryBase RhinoGeo)
        {
            RhinoGeo.UserDictionary.Remove("HoneybeeData");
        }

        /// <summary>
        /// Quickly get the honeybee data type from the GeometryBase without casting to object types
        /// </summary>
        /// <param name="geometry">Honeybee object</param>
        /// <returns>Honeybee data type</returns>
        public static DataType TryGetDataType(GeometryBase geometry)
        {
            // NonHoneybee means no data was found; Unset means data was found without a type key.
            var type = DataType.NonHoneybee;

            if (TryGetData(geometry, out HoneybeeBaseData data))
                type =
                    data.TryGetEnumValue("DataType",
                    out DataType dataType)
                    ? dataType
                    : DataType.Unset;

            return type;
        }
        #endregion
    }
}
