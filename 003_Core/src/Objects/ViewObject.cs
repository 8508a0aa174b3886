/*
 * Represents a Radiance view as a Rhino point placed at the camera position, with ViewData holding
 * the schema view's direction, up vector and other settings. Views are built from a position and
 * vectors, from a Rhino viewport, or from existing data. OnDraw adds a black arrow along the view
 * direction and a blue one along the up vector. OnTransform moves position, direction and up
 * together and replaces the data, and GetRadianceDefinition turns the current view into Radiance
 * command-line options.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.Display;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Core.Data;
using HoneybeeSchema;
using Point = Rhino.Geometry.Point;


namespace Core.Objects
{
  public class ViewObject : HoneybeePointObject
  {
    /// <summary>
    /// Gets a copy of original HB object.
    /// </summary>
    public HoneybeeSchema.View HBObjectCopy => Data.HBObjectCopy;

    public ViewData Data { get; private set; }

    #region Overrides
    public override bool IsValid
    {
      get
      {
        if (Data is null) return false;
        if (Geometry is null) return false;
        if (Geometry.Disposed) return false;
        if (!Geometry.IsValid) return false;
        return Data.IsValid;
      }
    }
    #endregion
    #region Constructors
    public ViewObject() { }

    /// <summary>
    /// The up vector defaults to world Z when none is given.
    /// </summary>
    public ViewObject(Point position, Vector3d direction, Vector3d upVector = default)
        : base(position)
    {
      var name = $"View_{Guid.NewGuid()}";
      var pos = Convert.ToDecimalList(position.Location);
      var dir = Convert.ToDecimalList(direction);
      var up = upVector == default
                 ? Convert.ToDecimalList(Vector3d.ZAxis)
                 : Convert.ToDecimalList(upVector);
      var hbObj = new HoneybeeSchema.View(name, pos, dir, up);
      // The display name keeps the first 10 characters of the identifier: "View_" and the first
      // five characters of the GUID.
      hbObj.DisplayName = name.Substring(0, 10);
      var metaData = new ViewData(hbObj);
      SetData(metaData);
    }

    /// <summary>
    /// The point is placed at the viewport's camera location, and the rest of the view is read from
    /// the viewport.
    /// </summary>
    public ViewObject(RhinoViewport rhinoViewport, ViewType? viewType = null)
        : base(new Point(rhinoViewport.CameraLocation))
    {
      var data = new ViewData(Convert.ToHBView(rhinoViewport, viewType));
      SetData(data);
    }

    public ViewObject(ViewData data) : base(new Point(data.Location))
    {
      SetData(data);
    }
    #endregion

    public override string ShortDescription(bool plural)
    {
      if (!plural)
        return "RadianceView";

      return "RadianceViews";
    }

    #region Render
    /// <summary>
    /// Skipped while invalid, so Data is never read when it is null.
    /// </summary>
    protected override void OnDraw(DrawEventArgs e)
    {
      base.OnDraw(e);

      if (!IsValid) return;

      var p = PointGeometry.Location;
      var v = Data.Direction;
      var u = Data.UpVector;

      e.Display.DrawDirectionArrow(p, v, Color.Black);
      e.Display.DrawDirectionArrow(p, u, Color.Blue);
    }

    /// <summary>
    /// Location, direction and up are local struct copies, so transforming them leaves Data
    /// untouched; the changes only take effect through the new ViewData set at the end, which is
    /// also attached to the geometry again.
    /// </summary>
    protected override void OnTransform(Transform transform)
    {
      base.OnTransform(transform);

      var pt = Data.Location;
      var v = Data.Direction;
      var u = Data.UpVector;

      pt.Transform(transform);
      v.Transform(transform);
      u.Transform(transform);

      var viewObj = Data.HBObjectCopy;
      viewObj.Position = Convert.ToDecimalList(pt);
      viewObj.Direction = Convert.ToDecimalList(v);
      viewObj.UpVector = Convert.ToDecimalList(u);

      var metaData = new ViewData(viewObj);

      SetData(metaData);
    }
    #endregion

    protected override void OnDuplicate(RhinoObject source)
    {
      base.OnDuplicate(source);
      Data = (source as ViewObject)?.Data;
    }

    /// <summary>
    /// Returns false when the geometry is not a point or its data is invalid; the new object is
    /// built from the data alone, and renewID gives it a fresh identifier.
    /// </summary>
    public static bool Recreate(RhinoObject duplicatedObj, out ViewObject newHBObj, bool renewID = false)
    {
      newHBObj = new ViewObject();

      if (!(duplicatedObj?.Geometry is Point oldPoint))
        return false;

      ViewData.TryGetData(duplicatedObj.Geometry, out ViewData metaData);
      if (!metaData.IsValid)
        return false;

      var point = metaData.RecreateObject();
      if (renewID)
        point.ResetHBObjID();

      newHBObj = point;
      return true;
    }

    public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
    {
      Data.ResetHBObjID(option);
    }

    protected override void OnPicked(PickContext context, IEnumerable<ObjRef> pickedItems)
    {
      base.OnPicked(context, pickedItems);
    }

    /// <summary>
    /// Set data to the object
    /// </summary>
    /// <param name="data"></param>
    private void SetData(ViewData data)
    {
      Data = data;
      ViewData.SetData(Geometry, data);
    }

    /// <summary>
    /// Only Position is refreshed from the point geometry; direction and up come from Data, which
    /// OnTransform keeps current.
    /// </summary>
    public HoneybeeSchema.View ToHBObject()
    {
      var editObj = HBObjectCopy;

      var pos = (List<double>)Convert.ToDecimalList(PointGeometry.Location);
      editObj.Position = pos;
      return editObj;
    }

    /// <summary>
    /// Built from Data alone, so the copy's point sits at the data's location, not necessarily at
    /// this object's geometry.
    /// </summary>
    public ViewObject DuplicateViewObject()
    {
      return Data.RecreateObject();
    }

    /// <summary>
    /// The new view may move the camera, so a new object built from the updated data comes back
    /// to replace this one.
    /// </summary>
    public void UpdateHBObjectProperty(HoneybeeSchema.View obj, out ViewObject newObj)
    {
      Data.UpdateHBObjectProperty(obj);
      newObj = DuplicateViewObject();
    }

    /// <summary>
    /// The Radiance view options, e.g. "-vtv -vp 0 0 1 -vd 0 1 0 -vu 0 0 1 -vh 60 -vv 60".
    /// </summary>
    public string GetRadianceDefinition()
    {
      var view = ToHBObject();
      // Coordinates are joined with spaces using the invariant culture, so decimals never turn
      // into commas; the outer string is formatted invariant too, which covers HSize and VSize.
      string xyz(List<double> v) => string.Join(" ", v.Select(c => c.ToString(CultureInfo.InvariantCulture)));
      return FormattableString.Invariant($"-vt{view.ViewType} -vp {xyz(view.Position)} -vd {xyz(view.Direction)} -vu {xyz(view.UpVector)} -vh {view.HSize} -vv {view.VSize}");
    }
  }
}
