/*
 * Wraps a Rhino mesh as a Honeybee sensor grid. The mesh is the object's geometry, and a
 * SensorGridData instance holds the schema grid; SetData stores that data in the property and
 * attaches it to the geometry. Objects are built from a Brep meshed into a grid, from a mesh plus
 * data, or from a schema grid, and Recreate rebuilds one from the data attached to a duplicated
 * object's geometry. In wire display an unselected grid draws only its sensor points and boundary
 * edges, from two preview fields filled on first draw and rebuilt on each transform.
 */
using System;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Display;

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Core.Data;
using Core.Entity;


namespace Core.Objects
{
  public class SensorGridObject : HoneybeeMeshObject
  {
    /// <summary>
    /// Sensor positions and naked-edge segments drawn in wire display, null until OnDraw first
    /// needs them; both are deferred LINQ queries over a mesh copy, so they are evaluated again on
    /// every draw.
    /// </summary>
    private IEnumerable<Point3d> _visPoints;
    private IEnumerable<Line> _visEdges;

    /// <summary>
    /// Reads through Data, so it throws NullReferenceException while Data is unset, as after the
    /// parameterless constructor.
    /// </summary>
    public HoneybeeSchema.SensorGrid HBObjectCopy => Data.HBObjectCopy;

    public SensorGridData Data { get; private set; }

    #region Overrides
    /// <summary>
    /// Checks run from cheapest to costliest, and a disposed geometry is rejected before its own
    /// IsValid is read.
    /// </summary>
    public override bool IsValid
    {
      get
      {
        if (Data == null) return false;
        if (Geometry == null) return false;
        if (Geometry.Disposed) return false;
        if (!Geometry.IsValid) return false;
        return Data.IsValid;
      }
    }
    #endregion
    #region Constructors

    public SensorGridObject() { }

    /// <summary>
    /// The Brep is meshed at gridSize cells with offset and tolerance before the base stores it,
    /// and the schema grid is then derived from that stored mesh, so its sensors match the mesh the
    /// object draws.
    /// </summary>
    public SensorGridObject(Brep geo, double gridSize, double offset, double tolerance)
      : base(geo.ToGridMesh(gridSize, offset, tolerance))
    {
      var metaData = new SensorGridData(MeshGeometry.ToHBSensorGrid());
      SetData(metaData);
    }

    public SensorGridObject(Mesh geo, SensorGridData data) : base(geo)
    {
      SetData(data);
    }

    /// <summary>
    /// Builds the object on the grid's own mesh.
    /// </summary>
    public static SensorGridObject FromHbObject(HoneybeeSchema.SensorGrid grid)
    {
      return new SensorGridObject(grid.ToRHMesh(), new SensorGridData(grid));
    }
    #endregion

    public override string ShortDescription(bool plural)
    {
      if (!plural)
        return "SensorGrid";

      return "SensorGrids";
    }

    protected override void OnDuplicate(RhinoObject source)
    {
      base.OnDuplicate(source);
      // Shares the source's data instance rather than a copy; call ResetHBObjID on the duplicate
      // if it needs its own identifier.
      Data = (source as SensorGridObject)?.Data;
    }

    /// <summary>
    /// Returns false when the source geometry is not a mesh or its attached data is invalid, and
    /// newHBObj is then an empty object; with renewID the recreated grid gets a fresh identifier.
    /// </summary>
    public static bool Recreate(RhinoObject duplicatedObj, out SensorGridObject newHBObj, bool renewID = false)
    {
      newHBObj = new SensorGridObject();

      if (!(duplicatedObj?.Geometry is Mesh oldmesh))
        return false;

      SensorGridData metaData;
      SensorGridData.TryGetData(duplicatedObj.Geometry, out metaData);
      if (!metaData.IsValid)
        return false;

      var mesh = metaData.RecreateObject(duplicatedObj.Geometry as Mesh);
      if (renewID)
        mesh.ResetHBObjID();

      newHBObj = mesh;
      return true;
    }

    public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
    {
      Data.ResetHBObjID(option);
    }
    #region Render
    /// <summary>
    /// Selected grids and every non-wire display fall back to the base drawing; unselected grids in
    /// wire display show only points and boundary, gray when locked and black otherwise.
    /// </summary>
    protected override void OnDraw(DrawEventArgs e)
    {
      if (e.Display.DrawingWires)
      {
        if (IsSelected(false) != 0)
        {
          base.OnDraw(e);
          return;
        }

        var color = IsLocked ? Color.Gray : Color.Black;

        if (_visPoints == null || _visEdges == null)
        {
          GenPreviewObjs();
        }

        e.Display.DrawPoints(_visPoints, PointStyle.RoundControlPoint, 2, color);
        e.Display.DrawLines(_visEdges, color, 2);
      }
      else
      {

        base.OnDraw(e);
      }
    }

    protected override void OnTransform(Transform transform)
    {
      base.OnTransform(transform);

      // only update the two types of preview edges that are outdated
      GenPreviewObjs(transform);
    }
    #endregion
    #region Helper for preview mesh
    /// <summary>
    /// Works on a duplicate so the object's own mesh is never changed; the default transform means
    /// none is applied, and the mesh is turned into a schema grid here only to read its sensor
    /// positions.
    /// </summary>
    private void GenPreviewObjs(Transform transform = default)
    {
      var sjtMesh = MeshGeometry.DuplicateMesh();

      if (transform != default) sjtMesh.Transform(transform);

      _visPoints = sjtMesh.ToHBSensorGrid().Sensors.Select(b => Convert.ToRHPoint3d(b.Pos));
      _visEdges = sjtMesh.GetNakedEdges().SelectMany(b => b.GetSegments());
    }
    #endregion

    protected override void OnPicked(PickContext context, IEnumerable<ObjRef> pickedItems)
    {
      base.OnPicked(context, pickedItems);
    }

    /// <summary>
    /// Set data to the object
    /// </summary>
    /// <param name="data"></param>
    private void SetData(SensorGridData data)
    {
      // The property and the data attached to the geometry are set together, which is what
      // Recreate later reads back through TryGetData.
      Data = data;
      SensorGridData.SetData(Geometry, data);
    }

    /// <summary>
    /// Only mesh and sensors are replaced from the current geometry; all other properties come from
    /// the stored schema object.
    /// </summary>
    public HoneybeeSchema.SensorGrid ToHBObject()
    {
      var editObj = HBObjectCopy;
      var mesh = Convert.ToHBSensorGrid(MeshGeometry);
      editObj.Mesh = mesh.Mesh;
      editObj.Sensors = mesh.Sensors;
      return editObj;
    }

    public SensorGridObject DuplicateSensorGridObject()
    {
      return Data.RecreateObject(MeshGeometry);
    }

    public void UpdateHBObjectProperty(HoneybeeSchema.SensorGrid obj)
    {
      Data.UpdateHBObjectProperty(obj);
    }

    /// <summary>
    /// Links the grid to the room it was made from.
    /// </summary>
    public void SetRoomID(string roomId)
    {
      // The edit goes through a copy and UpdateHBObjectProperty rather than changing Data
      // directly.
      var hbObj = HBObjectCopy;
      hbObj.RoomIdentifier = roomId;
      UpdateHBObjectProperty(hbObj);
    }
  }
}
