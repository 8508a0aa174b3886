/*
 * Wraps a single-face Rhino Brep as a Honeybee shade, with ShadeData holding the schema shade and
 * its host references. An orphaned shade renders itself and is its own top host; a hosted shade
 * points its TopObj at its host and is skipped as a render item. CreateRenderItems builds one mesh
 * per render mode under the mode's name as key, only when the renderer holds none for that key
 * yet, and adds a warning note for an orphaned shade that still keeps a host reference. A
 * transform clears the render mesh of a host room so it reflects the moved shade.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Display;

using HoneybeeSchema;

using Core.Render;
using Core.Data;
using Core.Entity;
using Point = Rhino.Geometry.Point;


namespace Core.Objects
{
  public class ShadeObject : HoneybeeBrepObject
  {
    public HoneybeeSchema.Shade HBObjectCopy => Data.HBObjectCopy;

    public ShadeData Data { get; private set; }

    #region Overrides

    /// <summary>
    /// Hosted shades report false here, so only orphaned shades contribute their own render items.
    /// </summary>
    public override bool IsRenderable => Data.IsOrphaned;

    public override bool IsRenderFiltered => CheckWithFilters();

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

    public override bool IsTopHost => Data.IsOrphaned;

    /// <summary>
    /// Falls back from top host to direct host to this object itself, so TopObj is never null.
    /// </summary>
    public override ObjRef TopObj => Data.TopHostRef ?? Data.DirectHostRef ?? new ObjRef(Id);

    /// <summary>
    /// A new empty list on each read: a shade has no child objects.
    /// </summary>
    public override List<ObjRef> ChildObjects => new List<ObjRef>();
    #endregion
    #region Constructors
    public ShadeObject() { }

    /// <summary>
    /// isSiteContext sets IsDetached, which CreateRenderItems uses to choose the site-context
    /// material over the shade material; the face is converted at the active document's absolute
    /// tolerance.
    /// </summary>
    public ShadeObject(Brep brep, bool isSiteContext = false) : base(brep)
    {
      // Only single-face Breps are accepted, since the schema shade is built from the first face
      // alone.
      if (brep.Faces.Count > 1)
        throw new ArgumentException("Input brep contains one than one faces, please explode it first.");

      var tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      var hbObj = brep.Faces.First().ToHBShade(tol);
      hbObj.IsDetached = isSiteContext;
      var metaData = new ShadeData(hbObj);
      SetData(metaData);
    }

    public ShadeObject(Brep brep, HoneybeeSchema.Shade hbObj) : base(brep)
    {
      var metaData = new ShadeData(hbObj);
      SetData(metaData);
    }

    public ShadeObject(Brep brep, ShadeData data) : base(brep)
    {
      SetData(data);
    }
    #endregion

    /// <summary>
    /// Unlike the optional renewal in the sensor grid and view versions, the identifier is always
    /// reset here, so the recreated shade never shares its source's id.
    /// </summary>
    public static bool Recreate(RhinoObject duplicatedObj, out ShadeObject newHBObj)
    {
      newHBObj = new ShadeObject();

      if (!(duplicatedObj?.Geometry is Brep oldBrep))
        return false;

      var metaData = EntityHelper.TryGetShadeDataCopy(oldBrep);
      if (!metaData.IsValid)
        return false;

      var brepObj = metaData.RecreateObject(duplicatedObj.Geometry as Brep);
      brepObj.ResetHBObjID();

      newHBObj = brepObj;
      return true;
    }

    /// <summary>
    /// Records the id of the object the shade was made from in its user data, so all shades made from
    /// one object share a group.
    /// </summary>
    public void SetGroupID(string groupId)
    {
      var hbObj = HBObjectCopy;
      hbObj.AddUserData("__group__", groupId);
      UpdateHBObjectProperty(hbObj);
    }

    public void ResetHBObjID(NewIdOption option = NewIdOption.ForceNew)
    {
      Data.ResetHBObjID(option);
    }

    /// <summary>
    /// Set data to the object
    /// </summary>
    /// <param name="data"></param>
    private void SetData(ShadeData data)
    {
      Data = data;
      ShadeData.SetData(Geometry, data);
    }

    /// <summary>
    /// Works on a duplicate of the schema shade and replaces only its geometry, with the first face
    /// of the current Brep converted at document tolerance.
    /// </summary>
    public HoneybeeSchema.Shade ToHBObject()
    {
      var tol = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
      var editObj = HBObjectCopy.DuplicateShade();
      editObj.Geometry = BrepGeometry.ToHBFace3Ds(tol).FirstOrDefault();
      return editObj;
    }

    public ShadeObject DuplicateShadeObject()
    {
      return Data.RecreateObject(BrepGeometry);
    }

    public void UpdateHBObjectProperty(HoneybeeSchema.Shade obj)
    {
      Data.UpdateHBObjectProperty(obj);
    }

    public override string ShortDescription(bool plural)
    {
      if (!plural)
        return "Shade";

      return "Shades";
    }

    protected override void OnTransform(Transform transform)
    {
      base.OnTransform(transform);

      // reset preview if it's a canopy
      if (!(Data.DirectHostRef?.Object() is RoomObject room))
        return;

      // The host room's cached render mesh is cleared once the shade has moved; shades whose
      // direct host is not a room stop at the check above.
      room.ObjectRenderer?.ClearRenderMesh();
    }

    protected override void OnDuplicate(RhinoObject source)
    {
      base.OnDuplicate(source);
      Data = (source as ShadeObject)?.Data;
    }

    protected override IEnumerable<ObjRef> OnPick(PickContext context)
    {
      // Orphaned shades stay pickable regardless of the select mode; hosted ones obey the global
      // setting and, as apertures, are not picked in single selection.
      if (Data.IsOrphaned) return base.OnPick(context);

      if (Setting.ObjectSelectMode == Setting.SelectMode.Single) return null;

      return base.OnPick(context);
    }

    public override void SelectAndHighlight()
    {
      _ = Data.IsOrphaned;
    }

    /// <summary>
    /// Items are stored under the name of the current RenderType; the builders below run only when
    /// no property mesh exists for that key, and render modes other than the three listed add no
    /// mesh.
    /// </summary>
    public override void CreateRenderItems()
    {
      base.CreateRenderItems();

      var renderType = RenderType.ToString();

      void ByFaceType()
      {
        var renderMeshes = new List<IRenderItem> { };
        var allMesh = new Mesh();
        allMesh.Append(Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default));
        // Detached shades, such as those made with isSiteContext, get the site-context material;
        // all others the shade material.
        var mat = HBObjectCopy.IsDetached ? ObjectRenderer.SiteContextMat : ObjectRenderer.ShadeMat;
        renderMeshes.Add(new RenderMesh(mat, allMesh));

        ObjectRenderer.AddRenderItems(renderType, renderMeshes);
      }

      void ByBoundaryCondition()
      {
        var renderMeshes = new List<IRenderItem> { };
        var allMesh = new Mesh();
        allMesh.Append(Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default));
        renderMeshes.Add(new RenderMesh(ObjectRenderer.NonBCMat, allMesh));

        ObjectRenderer.AddRenderItems(renderType, renderMeshes);
      }

      // Adds one arrow per face from the face's area centroid along its normal at surface
      // parameters (0.5, 0.5), then the whole Brep mesh in the front/back material.
      void ByFaceNormal()
      {
        var renderMeshes = new List<IRenderItem> { };
        foreach (var face in BrepGeometry.Faces)
        {
          var cen = AreaMassProperties.Compute(face).Centroid;
          var dir = face.NormalAt(0.5, 0.5);

          renderMeshes.Add(new RenderVector(new Point(cen), dir));
        }

        var allMesh = new Mesh();
        allMesh.Append(Mesh.CreateFromBrep(BrepGeometry, MeshingParameters.Default));
        renderMeshes.Add(new RenderMesh(ObjectRenderer.FrontBackMat, allMesh));

        ObjectRenderer.AddRenderItems(renderType, renderMeshes);
      }

      if (!ObjectRenderer.HasPropertyMesh(renderType))
      {
        switch (RenderType)
        {
          case RenderMode.ByFaceType:
            ByFaceType();
            break;
          case RenderMode.ByFaceBoundaryCondition:
            ByBoundaryCondition();
            break;
          case RenderMode.ByFaceNormal:
            ByFaceNormal();
            break;
        }
      }

      // An orphaned shade that still holds a direct host reference has lost that host; a text note
      // at its bounding-box centre flags it, added whether or not the mesh was rebuilt.
      if (Data.IsOrphaned && Data.DirectHostRef != null)
      {
        var invalidText = new RenderText(Geometry.GetBoundingBox(false).Center, "Invalid: missing host");
        ObjectRenderer.AddRenderItem(renderType, invalidText);
      }
    }

    /// <summary>
    /// Return true is it's outdoor or making sun path
    /// </summary>
    private bool CheckWithFilters()
    {
      // Passes only when the face-type filter includes shades and the boundary-condition filter
      // includes outdoors.
      if (!RenderObjectFilter.Contains(RenderFaceType.Shade))
        return false;

      return RenderBoundaryConditionFilter.Contains(RenderBoundaryCondition.Outdoors);
    }

    #region Helpers for editing objects.
    /// <summary>
    /// Mannually set DirectHost
    /// </summary>
    public void SetDirectHost(ObjRef host)
    {
      Data.SetDirectHost(host);
    }
    #endregion
  }
}
