/*
 * Removes Honeybee properties from selected objects by adding plain copies with duplicated
 * attributes and removing the Honeybee versions. Only selected objects for which IsHBObj is true
 * are processed. A child brep is deleted at once, and its top host is queued for a model update
 * unless that host is itself selected. Top-host breps, meshes and points are collected and handed
 * to ModelEntity.Delete together with that update action. Any other object type throws, and the
 * error is reported as a failure.
 */
using Core;
using Core.Objects;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;

using System;
using System.Linq;

namespace Zaldetec.RH.RhinoCommands
{
  public class PO_RemoveProperties : Command
  {
    public PO_RemoveProperties()
    {
      Instance = this;
    }

    public static PO_RemoveProperties Instance
    {
      get; private set;
    }

    public override string EnglishName { get => "PO_RemoveProperties"; }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (!Utility.CheckIfLicensed(out string msg))
      {
        RhinoApp.WriteLine(msg);
        return Result.Failure;
      }

      try
      {
        using GetObject go = new();
        go.SetCommandPrompt("Select objects to remove Pollination properties from Rhino geometries");
        go.GeometryFilter = ObjectType.Brep | ObjectType.Surface | ObjectType.Mesh | ObjectType.Point;
        go.GroupSelect = false;
        go.SubObjectSelect = false;
        _ = go.GetMultiple(1, 0);

        if (go.CommandResult() != Result.Success)
          return go.CommandResult();

        // An empty selection returns Failure rather than Nothing.
        if (go.Objects().Count() == 0)
        {
          return Result.Failure;
        }

        var objRefs = go.Objects();

        var hbObjs = objRefs.Where(c => c.IsHBObj());

        var objRhObjs = hbObjs.Select(c => c.Object());

        var breps = objRhObjs.OfType<HoneybeeBrepObject>();
        var otherObjects = objRhObjs.Where(c => c is not HoneybeeBrepObject);

        // keep a lit of the top hosts that need to be updated in the hb model
        var topHostIds = breps.Where(c => c.IsTopHost).Select(c => c.Id);
        var updateTopObjs = new System.Collections.Generic.List<RhinoObject>();

        var rhObjsToBeRemoved = new System.Collections.Generic.List<RhinoObject>();

        // delete all HB properties
        // add as a new geometry
        foreach (var brep in breps)
        {
          if (brep == null)
            continue;

          if (brep.IsTopHost)
          {
            // just remove the brep. top hosts will be delete at the end
            rhObjsToBeRemoved.Add(brep);
          }
          else
          {
            var id = brep.TopObj.Object() as HoneybeeBrepObject;
            // check if top host addded before
            var isAdded = id == null || topHostIds.Contains(id.Id);
            if (!isAdded)
            {
              updateTopObjs.Add(id);
            }
            _ = doc.Objects.Delete(brep, true);
          }

          // remove the attributes of the object
          var newbrep = brep.BrepGeometry.DeleteHBEntity(true);
          var att = brep.Attributes.Duplicate();
          _ = doc.Objects.AddBrep(newbrep, att);
        }

        foreach (var o in otherObjects)
        {
          if (o is HoneybeeMeshObject mesh)
          {
            var newMesh = mesh.MeshGeometry.DeleteHBEntity();
            var att = mesh.Attributes.Duplicate();
            _ = doc.Objects.AddMesh(newMesh, att);
          }
          else if (o is HoneybeePointObject pt)
          {
            var newPt = pt.PointGeometry.DeleteHBEntity().Location;
            var att = pt.Attributes.Duplicate();
            _ = doc.Objects.AddPoint(newPt, att);
          }
          else
          {
            throw new ArgumentException("Invalid object type " + o.GetType().Name);
          }

          rhObjsToBeRemoved.Add(o);
        }

        // The action stays null when no host needs an update. Otherwise it runs once here and is
        // also passed to Delete in both action slots.
        Action action = null;
        if (updateTopObjs.Any())
        {
          action = new(() => ModelEntity.CurrentModel.Update(updateTopObjs));
          action?.Invoke();
        }

        ModelEntity.CurrentModel.Delete(doc, rhObjsToBeRemoved, action, action);

        return Result.Success;
      }
      catch (Exception ex)
      {
        Utility.ShowMessage(ex);
        return Result.Failure;
      }
    }
  }
}
