/*
 * Wraps a Honeybee Shade as archivable data that is stored on Brep user data under "HoneybeeData".
 * Write serializes the private shade to JSON under "HBObject", and Read parses it back. Building
 * from a dictionary, Duplicate and TryGetData therefore all rebuild the shade through that JSON
 * round trip. Each constructor that takes input clears the shade's geometry and then writes, so
 * after construction the dictionary matches the shade.
 */
using Core.Entity;
using HoneybeeSchema;
using Rhino.Collections;
using System;

namespace Core.Data
{
  [System.Runtime.InteropServices.Guid("238EF693-39A0-4085-87AA-5494106760D4")]
  public class ShadeData : HoneybeeBaseData
  {
    #region Properties

    public override DataType DataType => DataType.Shade;
    private Shade HBObject { get; set; }

    public Shade HBObjectCopy => HBObject.DuplicateShade();

    public string Identifier => HBObject.Identifier;

    /// <summary>
    /// Falls back to the first eight identifier characters when no display name is set; "abc" stays
    /// "abc" because Min(8, 3) keeps the whole string.
    /// </summary>
    public string DisplayName => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length));
    
    public Rhino.DocObjects.ObjRef TopHostRef { get; protected set; }

    public override bool IsValid
    {
      get
      {
        // Only a missing shade makes the data invalid, which is the state of Invalid, built by the
        // private constructor.
        if (HBObject is null) { return false; }

        return true;
      }
    }

    /// <summary> A simple string to identify this object. </summary>
    public override string ToString()
    {
      if (!IsValid) { return base.ToString(); }
      return $"ShadeData: {HBObject.Identifier}";
    }

    #endregion Properties

    #region Constructors

    private ShadeData() { }

    public ShadeData(Shade hbObj)
    {
      HBObject = hbObj.DuplicateShade();
      CheckGeometryData();

      Write();
    }

    public ShadeData(ArchivableDictionary currentDicFromDoc)
    {
      Read(currentDicFromDoc);
      CheckGeometryData();

      Write();
    }

    #endregion Constructors

    #region Methods

    public void SetTopHostRef(Rhino.DocObjects.ObjRef topHost)
    {
      if (topHost is null) { return; }
      // Rejects a host whose own data has a direct host, so only hosts without one can become top
      // hosts.
      if (topHost.Geometry().TryGetHoneybeeDataCopy().DirectHostRef != null)
      {
        throw new ArgumentException("Input host is not a valid top host, the to host must be orphaned");
      }

      // Keeps only the object id, then stores the reference in the dictionary under "TopHostRef".
      TopHostRef = new Rhino.DocObjects.ObjRef(topHost.ObjectId);
      this.Set("TopHostRef", TopHostRef);
    }

    /// <summary>
    /// Overwrites the shade's geometry with a Face3D built from an empty point list, replacing any
    /// geometry it carried.
    /// </summary>
    private void CheckGeometryData() => 
      HBObject.Geometry = new Face3D(new System.Collections.Generic.List<System.Collections.Generic.List<double>>());

    internal void UpdateHBObjectProperty(Shade obj)
    {
      HBObject = obj;

      Write();
    }

    public void RenewHBObjID() => ResetHBObjID(NewIdOption.ForceNew);

    /// <summary>
    /// Reset HBObject ID by the option
    /// </summary>
    public void ResetHBObjID(NewIdOption option)
    {
      ResetID(HBObject, "Shade", option);
      Write();
    }

    public ShadeData Duplicate()
    {
      // Writing first puts the current shade into the dictionary, and the new instance is read
      // through the dictionary constructor from that content.
      Write();
      return new ShadeData(this);
    }

    public Core.Objects.ShadeObject RecreateObject(Rhino.Geometry.Brep geometry)
    {
      var newDataCopy = Duplicate();
      var shadeObj = new Core.Objects.ShadeObject(geometry, newDataCopy);
      return shadeObj;
    }

    #endregion Methods

    #region RhinoCommon I/O

    protected override void Write()
    {
      base.Write();
      
      this.Set("HBObject", HBObject.ToJson());
    }

    protected override void Read(ArchivableDictionary currentDicFromDoc)
    {
      var dic = currentDicFromDoc;

      base.Read(dic);

      HBObject = dic.TryGetString("HBObject", out var jsonStr) ? Shade.FromJson(jsonStr) : null;
    }

    /// <summary> Tries to get shade data from the current dictionary. </summary>
    public static bool TryGetData(Rhino.Geometry.GeometryBase geometry, out ShadeData data)
    {
      // Failing paths leave data set to the shared Invalid instance; only a Brep whose
      // "HoneybeeData" dictionary reads as Shade yields new data.
      data = Invalid;
      if (!(geometry is Rhino.Geometry.Brep)) { return false; }

      if (!geometry.UserDictionary.TryGetDictionary("HoneybeeData", out ArchivableDictionary currentDic))
      { return false; }

      var type = TryGetDataType(geometry);

      if (type != DataType.Shade) { return false; }

      data = new ShadeData(currentDic);
      return true;
    }

    /// <summary> Sets geometry metadata to the current dictionary. </summary>
    public static bool SetData(Rhino.Geometry.GeometryBase geometry, ShadeData data)
    {
      // Refreshes the dictionary before storing the whole data object as the geometry's
      // "HoneybeeData" entry.
      data.Write();
      return geometry.UserDictionary.Set("HoneybeeData", data);
    }

    public static ShadeData Invalid = new ShadeData();

    #endregion RhinoCommon I/O
  }
}
