using System.Collections.Generic;
using System.Runtime.InteropServices;
using Core.Entity;
using Core.Objects;
using HoneybeeSchema;
using Rhino.Collections;
using Rhino.Geometry;
using Room = HoneybeeSchema.Room;

namespace Core.Data
{
    /// <summary>
    /// The data that is attatched to Honeybee room
    /// </summary>
    [Guid("0C6322BD-0272-4FBF-A1E7-EB08896002AE")]
    public class RoomData: ShadeHostBaseData
    {
        #region Properties
        /// <summary>
        /// The type of this object.
        /// </summary>
        public override DataType DataType => DataType.Room;

        /// <summary>
        /// Private so callers only get copies through HBObjectCopy.
        /// </summary>
        Room HBObject { get; set; }

        public Room HBObjectCopy => HBObject.DuplicateRoom();

        public string Identifier => HBObject.Identifier;

        /// <summary>
        /// Falls back to the first 8 characters of the identifier, or all of it if it is shorter.
        /// </summary>
        public string DisplayName => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length));

        /// <summary>
        /// Rooms are top-level objects, so they never need a host.
        /// </summary>
        public override bool IsOrphaned { get => false; }

        public override bool IsValid
        {
            get
            {
                if (HBObject == null)
                    return false;

                return true;
            }
        }

        public static RoomData Invalid = new RoomData();
        #endregion

        #region Constructor
        private RoomData()
        {
            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hbObj">Honeybee room</param>
        public RoomData(Room hbObj):this()
        {
            // Stores a copy so later edits to the caller's room do not leak into this data.
            HBObject = hbObj.DuplicateRoom();
            CheckGeometryData();
            Write();
        }

        /// <summary>
        /// Create the data from a dictionary stored in the document
        /// </summary>
        /// <param name="currentDicFromDoc">The stored dictionary</param>
        public RoomData(ArchivableDictionary currentDicFromDoc)
        {
            // Unlike the other constructor this does not chain to the private one; both run the
            // same field setup.
            Read(currentDicFromDoc);
            CheckGeometryData();
            Write();
        }
        #endregion

        #region Methods
        void CheckGeometryData()
        {
            // Removes the room's faces before storing; face data is kept on each face's own
            // geometry.
            HBObject.Faces = new List<Face>();
        }

        /// <summary>
        /// The only difference between this method and the Clone is it's forcing the updates
        /// </summary>
        /// <returns>A new instance of the current object</returns>
        public RoomData Duplicate()
        {
            // Write first so the copy sees the latest room state.
            Write();
            return new RoomData(this);
        }

        public RoomObject RecreateObject(Brep geometry)
        {
            var newData = Duplicate();
            return new RoomObject(geometry, newData);
        }

        protected override void Write()
        {
            base.Write();
            Set("HBObject", HBObject.ToJson(false));
        }

        protected override void Read(ArchivableDictionary currentDicFromDoc)
        {
            var currentDic = currentDicFromDoc;

            base.Read(currentDic);

            // A missing "HBObject" key leaves HBObject null, and the constructor's
            // CheckGeometryData would then throw.
            HBObject = currentDic.TryGetString("HBObject", out string hboStr) ?
                Room.FromJson(hboStr) : null;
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
            ResetID(HBObject, "Room", option);
            Write();
        }

        internal void SetProperties(RoomPropertiesAbridged obj)
        {
            HBObject.Properties = obj;
            Write();
        }

        internal void UpdateHBObjectProperty(Room obj)
        {
            HBObject = obj;
            Write();
        }
        #endregion

        #region Static Method
        /// <summary>
        /// Quickly get the honeybee data from the GeometryBase without casting to object types
        /// </summary>
        /// <param name="geometry">Honeybee object</param>
        /// <param name="data">Honeybee room data</param>
        /// <returns>If the data is valid or not</returns>
        public static bool TryGetData(GeometryBase geometry,
            out RoomData data, bool recalculateGeometry = false)
        {
            data = Invalid;

            // Room data is only read from a Brep, on the Brep's own user dictionary.
            if (!(geometry is Brep))
                return false;

            // if it doesn't have Honeybee data return false
            var userDic = geometry.UserDictionary;

            if (!userDic.TryGetDictionary("HoneybeeData", out ArchivableDictionary currentHBDic))
                return false;

            var type = HoneybeeBaseData.TryGetDataType(geometry);

            if (type != DataType.Room)
                return false;

            // Both branches build the same data, so recalculateGeometry has no effect on the
            // result.
            data = recalculateGeometry
                ? new RoomData(currentHBDic)
                : new RoomData(currentHBDic);

            return true;
        }

        public static bool SetData(Brep geometry, RoomData data)
        {
            // Write before attaching so the stored dictionary matches the current room.
            data.Write();
            return geometry.UserDictionary.Set("HoneybeeData", data);
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            if (!IsValid)
                return base.ToString();

            return $"RoomData: {Identifier}";
        }
        #endregion

    }
}
