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
  /// Stores the Honeybee aperture data
  /// </summary>
  [System.Runtime.InteropServices.Guid("788EB448-7E41-426A-8F75-20986810A1A9")]
  public class ApertureData : ShadeHostBaseData
  {
    /// <summary>
    /// TryGetData compares this value against the stored type to tell aperture data apart from door
    /// data.
    /// </summary>
    public override DataType DataType { get { return DataType.Aperture; } }

    /// <summary>
    /// Honeybee Aperture object
    /// </summary>
    private Aperture HBObject { get; set; }

    /// <summary>
    /// Return a copy of current _hbObject
    /// </summary>
    public Aperture HBObjectCopy { get { return HBObject.DuplicateAperture(); } }

    /// <summary>
    /// Aperture HBObject ID
    /// </summary>
    public string Identifier { get => HBObject.Identifier; }

    /// <summary>
    /// Aperture HBObject DisplayName
    /// </summary>
    public string DisplayName { get => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length)); }

    /// <summary>
    /// Validate if current data is valid as an Honeybee Aperture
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

      return "ApertureData: " + Identifier;
    }

    #region Constructors

    /// <summary>
    /// Constructor used by the static Invalid property
    /// </summary>
    private ApertureData() { }

    /// <summary>
    /// Constructor from a Honeybee Aperture
    /// </summary>
    public ApertureData(Aperture hbObj)
    {
      // The aperture is duplicated so that later changes here do not touch the caller's object.
      HBObject = hbObj.DuplicateAperture();
      // The stored geometry is always replaced with an empty Face3D, so the aperture JSON never
      // carries geometry. The Brep holds the shape.
      CheckGeometryData();
      Write();
    }

    /// <summary>
    /// Constructor used in Get and Set Data
    /// </summary>
    public ApertureData(ArchivableDictionary currentDicFromDoc)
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
      ResetID(HBObject, "Aperture", option);
      Write();
    }

    /// <summary>
    /// Return a duplicate
    /// </summary>
    public ApertureData Duplicate()
    {
      Write();
      // This is written first so the new instance is built from up-to-date dictionary entries.
      return new ApertureData(this);
    }

    /// <summary>
    /// Recreate an Honeybee Aperture
    /// </summary>
    public ApertureObject RecreateObject(Brep geometry)
    {
      var data = Duplicate();
      return new ApertureObject(geometry, data);
    }

    #endregion Constructors

    #region Methods

    protected override void Write()
    {
      base.Write();

      // All state is kept as JSON under "HBObject", and Read restores it from there.
      this.Set("HBObject", HBObject.ToJson());
    }

    protected override void Read(ArchivableDictionary currentDicFromDoc)
    {
      var dict = currentDicFromDoc;

      base.Read(dict);

      HBObject = dict.TryGetString("HBObject", out string json) ? Aperture.FromJson(json) : null;
    }

    /// <summary>
    /// Set Aperture on the other side of the Aperture
    /// </summary>
    public void SetAdjacentAperture(string adjacentRoomID, string adjacentFaceID, string adjacentApertureID)
    {
      // The list order is aperture, then face, then room, which is the reverse of the parameter
      // order.
      HBObject.BoundaryCondition =
        new HoneybeeSchema.Surface(new List<string>() { adjacentApertureID, adjacentFaceID, adjacentRoomID });

      // Only the HBObject entry is updated here, and the base entries are not rewritten.
      this.Set("HBObject", HBObject.ToJson());
    }

    /// <summary>
    /// Force update HB object property
    /// </summary>
    /// <param name="obj">Honeybee Objects with Aperture schema</param>
    internal void UpdateHBObjectProperty(Aperture obj)
    {
      // Unlike the constructor, this stores the object itself rather than a copy, so later changes
      // by the caller show up here.
      HBObject = obj;
      Write();
    }

    /// <summary>
    /// Try to get data from a geometry
    /// </summary>
    public static bool TryGetData(GeometryBase geometry, out ApertureData data)
    {
      data = Invalid;
      // defensive programming
      if ((geometry as Brep) == null)
        return false;

      // check if geometry is Honeybee aperture
      if (!geometry.UserDictionary.TryGetDictionary("HoneybeeData", out var dic))
        return false;

      // Aperture and door data share the "HoneybeeData" key, so only the stored type tells them
      // apart.
      if (TryGetDataType(geometry) != DataType.Aperture)
        return false;

      data = new ApertureData(dic);
      return true;
    }

    /// <summary>
    /// Set a data to geometry
    /// </summary>
    public static bool SetData(GeometryBase geometry, ApertureData data)
    {
      data.Write();
      return geometry.UserDictionary.Set("HoneybeeData", data);
    }

    #endregion Methods


    /// <summary>
    /// Used for reference, used in GetApertureData
    /// </summary>
    public static ApertureData Invalid = new ApertureData();
  }
}
