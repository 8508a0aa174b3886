using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.Collections;

using HoneybeeSchema;

using Core.Objects;

namespace Core.Data
{
  /// <summary>
  /// Stores the Honeybee door data
  /// </summary>
  [System.Runtime.InteropServices.Guid("17C46CC3-46A2-4C3C-9405-7FB10CC4DC2D")]
  public class DoorData : ShadeHostBaseData
  {
    /// <summary>
    /// TryGetData compares this value against the stored type to tell door data apart from aperture
    /// data.
    /// </summary>
    public override DataType DataType { get { return DataType.Door; } }

    /// <summary>
    /// Honeybee Door object
    /// </summary>
    private Door HBObject { get; set; }

    /// <summary>
    /// Return a copy of current _hbObject
    /// </summary>
    public Door HBObjectCopy { get { return HBObject.DuplicateDoor(); } }


    /// <summary>
    /// Door HBObject ID
    /// </summary>
    public string Identifier { get => HBObject.Identifier; }

    /// <summary>
    /// Door HBObject DisplayName
    /// </summary>
    public string DisplayName { get => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length)); }

    /// <summary>
    /// Validate if current data is valid as an Honeybee Door
    /// </summary>
    public override bool IsValid
    {
      get
      {
        if (HBObject == null)
          return false;
        return true;
      }
    }

    public override string ToString()
    {
      if (!IsValid)
        return base.ToString();

      return "DoorData: " + Identifier;
    }

    #region Constructors

    /// <summary>
    /// Constructor used by the static Invalid property
    /// </summary>
    private DoorData() { }

    /// <summary>
    /// Constructor from a Honeybee Door
    /// </summary>
    public DoorData(Door hbObj)
    {
      // The door is duplicated so that later changes here do not touch the caller's object.
      HBObject = hbObj.DuplicateDoor();
      // The door geometry is always replaced with an empty Face3D, and the Brep holds the shape.
      CheckGeometryData();
      Write();
    }

    /// <summary>
    /// Constructor used in Get and Set Data
    /// </summary>
    public DoorData(ArchivableDictionary currentDicFromDoc)
    {
      Read(currentDicFromDoc);
      // Read can leave HBObject null, and CheckGeometryData would then throw.
      CheckGeometryData();
      Write();
    }

    private void CheckGeometryData()
    {
      HBObject.Geometry = new Face3D(new List<List<double>>(), null);
    }

    /// <summary>
    /// Renew HBObject ID
    /// </summary>
    public void RenewHBObjID() => ResetHBObjID(NewIdOption.ForceNew);

    /// <summary>
    /// Reset HBObject ID by the option
    /// </summary>
    public void ResetHBObjID(NewIdOption option)
    {
      ResetID(HBObject, "Door", option);
      Write();
    }

    /// <summary>
    /// Return a duplicate
    /// </summary>
    public DoorData Duplicate()
    {
      Write();
      // This is written first so the copy built from the dictionary has the current state.
      return new DoorData(this);
    }

    /// <summary>
    /// Recreate an Honeybee Door
    /// </summary>
    public DoorObject RecreateObject(Brep geometry)
    {
      var data = Duplicate();
      return new DoorObject(geometry, data);
    }

    #endregion Constructors

    #region Methods

    protected override void Write()
    {
      base.Write();

      this.Set("HBObject", HBObject.ToJson());
    }

    protected override void Read(ArchivableDictionary currentDicFromDoc)
    {
      var dict = currentDicFromDoc;

      base.Read(dict);

      HBObject = dict.TryGetString("HBObject", out string json) ? Door.FromJson(json) : null;
    }

    /// <summary>
    /// Set the surface boundary condition that links this Door to the adjacent one
    /// </summary>
    public void SetAdjacentAperture(string adjacentRoomID, string adjacentFaceID, string adjacentApertureID)
    {
      // The list order is adjacent aperture, then face, then room, which is the reverse of the
      // parameter order.
      HBObject.BoundaryCondition =
        new HoneybeeSchema.Surface(new List<string>() { adjacentApertureID, adjacentFaceID, adjacentRoomID });

      this.Set("HBObject", HBObject.ToJson());
    }

    /// <summary>
    /// Force update HB object property
    /// </summary>
    /// <param name="obj">Honeybee Objects with Door schema</param>
    internal void UpdateHBObjectProperty(Door obj)
    {
      // This stores the object itself rather than a duplicate.
      HBObject = obj;
      Write();
    }

    /// <summary>
    /// Try to get data from a geometry
    /// </summary>
    public static bool TryGetData(GeometryBase geometry, out DoorData data, bool recalculateGeometry = false)
    {
      // recalculateGeometry is not read here. On any false return, data is the shared Invalid
      // instance.
      data = Invalid;
      // defensive programming
      if ((geometry as Brep) == null)
        return false;

      // check if geometry is Honeybee door
      if (!geometry.UserDictionary.TryGetDictionary("HoneybeeData", out var dic))
        return false;

      // Door and aperture data share the "HoneybeeData" key, and only the stored type separates
      // them.
      if (TryGetDataType(geometry) != DataType.Door)
        return false;

      data = new DoorData(dic);
      return true;
    }

    /// <summary>
    /// Set a data to geometry
    /// </summary>
    public static bool SetData(GeometryBase geometry, DoorData data)
    {
      data.Write();
      return geometry.UserDictionary.Set("HoneybeeData", data);
    }

    #endregion Methods


    /// <summary>
    /// Used for reference, used in GetDoorData
    /// </summary>
    public static DoorData Invalid = new DoorData();
  }
}
