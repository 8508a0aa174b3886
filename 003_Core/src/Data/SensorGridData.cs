using System.Runtime.InteropServices;
using Core.Entity;
using Core.Objects;
using HoneybeeSchema;
using Rhino.Collections;
using Rhino.Geometry;

namespace Core.Data
{
    /// <summary>
    /// The data that is attatched to Honeybee sensorGrid
    /// </summary>
    [Guid("F36F4232-9C41-4C43-B26A-3FC1B9100869")]
    public class SensorGridData: HoneybeeBaseData
    {
        #region Properties
        /// <summary>
        /// The type of this object.
        /// </summary>
        public override DataType DataType => DataType.SensorGrid;

        /// <summary>
        /// Private so callers only get copies through HBObjectCopy.
        /// </summary>
        SensorGrid HBObject { get; set; }

        public SensorGrid HBObjectCopy => HBObject.DuplicateSensorGrid();

        public string Identifier => HBObject.Identifier;

        /// <summary>
        /// Falls back to the first 8 characters of the identifier, or all of it if it is shorter.
        /// </summary>
        public string DisplayName => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length));

        /// <summary>
        /// Sensor grids have no host, so they always count as orphaned.
        /// </summary>
        public override bool IsOrphaned { get => true; }

        public override bool IsValid
        {
            get
            {
                if (HBObject == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The stored grid keeps its mesh object, emptied, when it came with one.
        /// </summary>
        public bool HasMesh => HBObject.Mesh != null;

        public static SensorGridData Invalid = new SensorGridData();
        #endregion

        #region Constructor
        private SensorGridData()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hbObj">Honeybee sensor grid</param>
        public SensorGridData(SensorGrid hbObj)
        {
            // This constructor does not chain to the private one; the stored object is a copy of
            // the caller's grid.
            HBObject = hbObj.DuplicateSensorGrid();
            CheckGeometryData();
            Write();
        }

        /// <summary>
        /// Create the data from a dictionary stored in the document
        /// </summary>
        /// <param name="currentDicFromDoc">The stored dictionary</param>
        public SensorGridData(ArchivableDictionary currentDicFromDoc)
        {
            Read(currentDicFromDoc);
            CheckGeometryData();
            Write();
        }
        #endregion

        #region Methods
        void CheckGeometryData()
        {
            // Clears mesh colors, faces, vertices and sensors so only grid properties are stored;
            // every step allows a null part.
            HBObject.Mesh?.Colors?.Clear();
            HBObject.Mesh?.Faces?.Clear();
            HBObject.Mesh?.Vertices?.Clear();
            HBObject.Sensors?.Clear();

        }

        internal void UpdateHBObjectProperty(SensorGrid obj)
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
        /// <param name="data">Honeybee sensor grid data</param>
        /// <returns>If the data is valid or not</returns>
        public static bool TryGetData(GeometryBase geometry, out SensorGridData data)
        {
            data = Invalid;

            if (!(geometry is Mesh))
                return false;

            // if it doesn't have Honeybee data return false
            var userDic = geometry.UserDictionary;
            // The lookup result is not checked; the type check below returns false when no data is
            // found.
            userDic.TryGetDictionary("HoneybeeData", out ArchivableDictionary currentHBDic);

            var type = HoneybeeBaseData.TryGetDataType(geometry);

            if (type != DataType.SensorGrid)
                return false;

            data = new SensorGridData(currentHBDic);
            return true;
        }

        /// <summary>
        /// Set the data to any GeometryBase 
        /// </summary>
        /// <param name="geometry">Current geometry</param>
        /// <param name="data">Current data</param>
        /// <returns>If the data was set</returns>
        public static bool SetData(GeometryBase geometry, SensorGridData data)
        {
            // Write before attaching so the stored dictionary matches the current grid.
            data.Write();
            return geometry.UserDictionary.Set("HoneybeeData", data);
        }
        #endregion

        #region Methods
        /// <summary>
        /// generate new guid for identifier
        /// </summary>
        public void RenewHBObjID() => ResetHBObjID(NewIdOption.ForceNew);

        /// <summary>
        /// Reset HBObject ID by the option
        /// </summary>
        public void ResetHBObjID(NewIdOption option)
        {
            ResetID(HBObject, "SensorGrid", option);
            Write();
        }
        /// <summary>
        /// The only difference between this method and the Clone is it's forcing the updates
        /// </summary>
        /// <returns>A new instance of the current object</returns>
        public SensorGridData Duplicate()
        {
            // Write first so the copy sees the latest grid state.
            Write();
            return new SensorGridData(this);
        }

        public SensorGridObject RecreateObject(Mesh Geometry)
        {
            var newData = Duplicate();
            return new SensorGridObject(Geometry, newData);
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
                SensorGrid.FromJson(hboStr) : null;

        }
        #endregion
    }


}
