/*
 * Wraps a Honeybee View as archivable data stored on point geometry under "HoneybeeData", with the
 * view serialized as JSON under "HBObject". Constructors fill in a missing position, direction or
 * up vector before writing. Duplicate, RecreateObject and TryGetData rebuild the view from the
 * dictionary through the dictionary constructor. Views always report themselves as orphaned.
 */
using Core.Entity;
using HoneybeeSchema;
using Rhino.Collections;
using Rhino.Geometry;
using System;

namespace Core.Data
{
  [System.Runtime.InteropServices.Guid("44F31FE6-2431-4856-9FDA-371C3BD8FC7A")]
  public class ViewData : HoneybeeBaseData
  {
    #region Properties

    public override DataType DataType => DataType.View;
    private View HBObject { get; set; }

    public View HBObjectCopy => HBObject.DuplicateView();

    public string Identifier => HBObject.Identifier;

    /// <summary>
    /// Uses up to the first eight identifier characters when no display name is set.
    /// </summary>
    public string DisplayName => HBObject.DisplayName ?? Identifier.Substring(0, System.Math.Min(8, Identifier.Length));

    public Point3d Location => HBObject.Position.ToRHPoint3d();
    
    public Vector3d Direction => HBObject.Direction.ToRHVector3d();

    public Vector3d UpVector => HBObject.UpVector.ToRHVector3d();

    public override bool IsOrphaned => true;

    public override bool IsValid
    {
      get
      {
        if (HBObject is null)
        {
          return false;
        }

        // Reads Location and Direction, converting the stored lists to Rhino types, before
        // reporting valid; UpVector is not read.
        var _ = Location;
        var __ = Direction;
        return true;
      }
    }

    #endregion

    #region Constructors

    private ViewData() { }

    public ViewData(View view)
    {
      var hbObj = view;
      HBObject = hbObj.DuplicateView();

      CheckGeometryData();

      Write();
    }

    public ViewData(ArchivableDictionary currentDicFromDoc)
    {
      Read(currentDicFromDoc);

      CheckGeometryData();

      Write();
    }

    #endregion

    #region Methods

    private void CheckGeometryData()
    {
      // Only null values are replaced: a missing position becomes the origin, a missing direction
      // the Y axis, and a missing up vector the Z axis.
      HBObject.Position = HBObject.Position ?? Point3d.Origin.ToDecimalList();
      HBObject.Direction = HBObject.Direction ?? Vector3d.YAxis.ToDecimalList();
      HBObject.UpVector = HBObject.UpVector ?? Vector3d.ZAxis.ToDecimalList();
    }

    public void RenewHBObjID() => ResetHBObjID(NewIdOption.ForceNew);

    /// <summary>
    /// Reset HBObject ID by the option
    /// </summary>
    public void ResetHBObjID(NewIdOption option)
    {
      ResetID(HBObject, "View", option);
      Write();
    }

    public ViewData Duplicate()
    {
      // Writes first so the copy, built through the dictionary constructor, reads the current
      // view.
      Write();
      return new ViewData(this);
    }

    public Core.Objects.ViewObject RecreateObject()
    {
      // Builds the view object from a fresh copy of this data rather than from this instance.
      var newDataCopy = Duplicate();
      var viewObj = new Core.Objects.ViewObject(newDataCopy);
      return viewObj;
    }

    #endregion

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

      HBObject = dic.TryGetString("HBObject", out var jsonStr) ? View.FromJson(jsonStr) : null;
    }

    internal void UpdateHBObjectProperty(View obj)
    {
      HBObject = obj;

      Write();
    }

    /// <summary>
    /// Tries to get view data from the current dictionary.
    /// </summary>
    public static bool TryGetData(Rhino.Geometry.GeometryBase geometry, out ViewData data)
    {
      // Only point geometry whose "HoneybeeData" dictionary reads as View yields data; otherwise
      // data stays the shared Invalid instance, whose view is null.
      data = Invalid;
      if (!(geometry is Rhino.Geometry.Point)) { return false; }

      if (!geometry.UserDictionary.TryGetDictionary("HoneybeeData", out ArchivableDictionary currentDic))
      { return false; }

      var type = TryGetDataType(geometry);

      if (type != DataType.View) { return false; }

      data = new ViewData(currentDic);
      return true;
    }

    /// <summary>
    /// Sets geometry metadata to the current dictionary.
    /// </summary>
    public static bool SetData(Rhino.Geometry.GeometryBase geometry, ViewData data)
    {
      data.Write();
      return geometry.UserDictionary.Set("HoneybeeData", data);
    }

    public static ViewData Invalid = new ViewData();

    #endregion
  }
}
