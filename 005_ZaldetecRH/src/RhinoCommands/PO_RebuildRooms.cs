/*
 * Rebuilds the geometry of selected Honeybee rooms and writes all results back to the current
 * model in one update. RunCommand collects room breps together with three toggles whose values
 * persist in Settings, then RebuildRooms passes each room to RebuildRoom. RebuildRoom works on a
 * duplicate. It can merge coplanar faces, redraw faces as planar breps and patch invalid faces. It
 * then restores face data, clears hosted items and can reset boundary conditions before
 * re-attaching the original apertures, doors and shades. An exception for any room aborts the
 * whole batch before the model is updated.
 */
using Core;
using Core.Objects;
using Core.Data;
using HoneybeeSchema;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.RH.RhinoCommands
{
  public class PO_RebuildRooms : Command
  {
    private static PO_RebuildRooms _instance;

    public PO_RebuildRooms()
    {
      _instance = this;
    }

    public static PO_RebuildRooms Instance => _instance;

    public override string EnglishName { get => "PO_RebuildRooms"; }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (!Utility.CheckIfLicensed(out string msg))
      {
        RhinoApp.WriteLine(msg);
        return Result.Failure;
      }

      if (mode != RunMode.Interactive)
      {
        string msg2 = $"Scriptable version of {EnglishName} command not implemented.";
        RhinoApp.WriteLine(msg2);
        return Result.Failure;
      }

      try
      {
        bool mergeCP = true;
        // Stored settings override these defaults, so each toggle starts from the last confirmed
        // run.
        mergeCP = Settings.GetBool("mergeCoplanar", mergeCP);

        bool rb = false;
        rb = Settings.GetBool("rebuildFaces", rb);

        bool rbc = true;
        rbc = Settings.GetBool("resetBC", rbc);

        var mcOp = new OptionToggle(mergeCP, "No", "Yes");
        var rbOp = new OptionToggle(rb, "No", "Yes");
        var rbcOp = new OptionToggle(rbc, "No", "Yes");

        List<RoomObject> rooms = new();
        // select rooms
        using (GetObject go = new())
        {
          go.SetCommandPrompt("Select rooms to rebuild");
          go.GeometryFilter = ObjectType.Brep;
          go.GroupSelect = false;
          go.EnableClearObjectsOnEntry(false);
          go.EnableUnselectObjectsOnExit(false);
          go.DeselectAllBeforePostSelect = false;

          // selection loop
          for (; ; )
          {
            // Options are cleared and re-added each pass so they are not duplicated when the loop
            // repeats.
            go.ClearCommandOptions();
            _ = go.AddOptionToggle("MergeCoplanar", ref mcOp);
            _ = go.AddOptionToggle("RebuildFaces", ref rbOp);
            _ = go.AddOptionToggle("ResetBoundaryConditon", ref rbcOp);

            // Requires at least one object, with no upper limit.
            GetResult gr = go.GetMultiple(1, 0);
            if (gr == GetResult.Option)
            {
              // After an option click, pre-select is turned off so the next pass prompts again
              // instead of returning at once.
              go.EnablePreSelect(false, true);
              continue;
            }
            else if (gr != GetResult.Object)
            {
              return Result.Cancel;
            }
            else if (go.ObjectsWerePreselected)
            {
              go.EnablePreSelect(false, true);

              continue;
            }
            break;
          }

          if (go.CommandResult() != Result.Success)
          {
            return Result.Failure;
          }

          if (go.ObjectCount == 0)
          {
            return Result.Nothing;
          }

          // Selected breps that are not RoomObject instances are dropped silently.
          rooms = go.Objects().Select(c => c.Object())
            .OfType<RoomObject>().ToList();

          if (!rooms.Any())
          {
            RhinoApp.WriteLine("No room was selected!");
            return Result.Failure;
          }

          // Toggle values are saved only after a usable selection.
          Settings.SetBool("mergeCoplanar", mcOp.CurrentValue);
          Settings.SetBool("rebuildFaces", rbOp.CurrentValue);
          Settings.SetBool("resetBC", rbcOp.CurrentValue);
        }

        RebuildRooms(doc, rooms, mcOp.CurrentValue, rbOp.CurrentValue, rbcOp.CurrentValue);

        doc.Views.Redraw();
        return Result.Success;
      }
      catch (Exception ex)
      {
        Utility.ShowMessage(ex);
        return Result.Failure;
      }
    }

    private static void RebuildRooms(RhinoDoc doc, List<RoomObject> rooms, bool mergeCoplanar, bool rebuildFaces, bool resetBC)
    {
      // get the tolerance
      double tol = doc.ModelAbsoluteTolerance;
      double atol = doc.ModelAngleToleranceDegrees;
      // Squared distance limit for face matching. With tol 0.01 it is 0.0002, which allows a
      // distance of about 0.0141 (tol times the square root of two).
      double tolSql = tol * tol * 2;

      List<RoomObject> newRooms = new();

      foreach (var room in rooms)
      {
        try
        {
          var newRoom = RebuildRoom(room, tol, atol, tolSql, mergeCoplanar, rebuildFaces, resetBC);
          newRooms.Add(newRoom);
        }
        catch (Exception ex)
        {
          // The room is named in the message. Since Update runs after the loop, no room is written
          // when any room fails.
          throw new ArgumentException($"Failed to rebuild room {room.Data.DisplayName}[{room.Data.Identifier}]\n{ex}");
        }
      }

      ModelEntity.CurrentModel.Update(doc, newRooms);
    }

    private static RoomObject RebuildRoom(RoomObject room, double tol, double atol, double tolSql, bool mergeCoplanar, bool rebuildFaces,
      bool resetBC)
    {
      // The original room stays unchanged. It is the fallback result and the source of face data
      // when a face is matched.
      var rm = room.DuplicateRoomObject();
      // Hosted objects are captured from the original before the geometry changes and are re-added
      // at the end.
      var oldAps = room.ApertureObjects;
      var oldDrs = room.DoorObjects;
      var oldIs = room.IndoorShadeObjects;
      var oldOs = room.OutdoorShadeObjects;

      if (mergeCoplanar)
      {
        bool c = rm.BrepGeometry.MergeCoplanarFaces(tol, atol);
        rm = rm.DuplicateRoomObject();
      }

      if (rebuildFaces)
      {
        Brep rmBrep = rm.BrepGeometry;
        var newBrep = new Brep();
        var brepsFaces = rmBrep.Faces.Select(c => c.DuplicateFace(false));
        foreach (var brepsFace in brepsFaces)
        {
          var fData = EntityHelper.TryGetFaceDataCopy(brepsFace);
          Curve[] ncrvs = brepsFace.DuplicateNakedEdgeCurves(true, true);
          Brep[] planarBreps = Brep.CreatePlanarBreps(ncrvs, tol);
          Brep fromPlanar = Brep.JoinBreps(planarBreps, tol).Where(c => c.IsValid).FirstOrDefault();
          if (fromPlanar == null)
            throw new ArgumentException($"Failed to rebuild face {fData?.Name}[{fData?.Identifier}] of room {room.Data.Name}");

          if (fData.IsValid)
            FaceData.SetData(fromPlanar, fData);

          newBrep.Append(fromPlanar);
        }
        // Stitches the separately appended faces back into one brep.
        newBrep.JoinNakedEdges(tol);
        rm = new RoomObject(newBrep, rm.Data.HBObjectCopy);
      }

      if (!rm.IsValid)
      {
        Brep rmBrep = rm.BrepGeometry;
        var newBrep = new Brep();
        var brepsFaces = rmBrep.Faces.Select(c => c.DuplicateFace(false));
        foreach (var brepsFace in brepsFaces)
        {
          if (brepsFace.IsValid)
          {
            // breps face is valid
            newBrep.Append(brepsFace);
            continue;
          }

          // create planar brep
          Curve[] ncrvs = brepsFace.DuplicateNakedEdgeCurves(true, true);
          Brep[] planarBreps = Brep.CreatePlanarBreps(ncrvs, tol);
          var fromPlanar = Brep.JoinBreps(planarBreps, tol).Where(c => c.IsValid);

          foreach (var bp in fromPlanar)
          {
            newBrep.Append(bp);
          }
        }
        newBrep.JoinNakedEdges(tol);
        rm = new RoomObject(newBrep, rm.Data.HBObjectCopy);
      }

      // If the result is still invalid, the unmodified original room is returned.
      if (!rm.IsValid)
        return room;

      // make sure the geometry and properties are sync
      // check the historic faces
      rm.BrepGeometry.Repair(tol);
      foreach (var face in rm.BrepGeometry.Faces)
      {
        var fData = EntityHelper.TryGetFaceDataCopy(face);
        // Faces without valid data get a copy from the original face whose closest point lies
        // within tolSql of a point on the new face. If no face matches, the room fails.
        if (!fData.IsValid)
        {
          // get a point on the face
          Point3d pt = face.GetOnePointOnFace();
          // find the face from the original geometry
          var oldM = room.BrepGeometry.Faces.FirstOrDefault(e => e.DuplicateFace(false).ClosestPoint(pt).DistanceToSquared(pt) <= tolSql);

          if (oldM == null)
            throw new ArgumentException($"Failed to rebuild room {rm.Data.DisplayName}[{rm.Data.Identifier}]");

          fData = EntityHelper.TryGetFaceDataCopy(oldM);
        }

        // Hosted items are cleared from the face data because the captured originals are re-added
        // to the rebuilt room.
        fData.ClearApertures();
        fData.ClearDoors();
        fData.ClearAllShades();

        if (resetBC)
        {
          // set the boundary condition to outdoor
          var hbFace = fData.HBObjectCopy;
          hbFace.BoundaryCondition = new Outdoors();

          // check if the face is on the ground
          var zList = face.ToHBFace3D(tol).Boundary.Select(c => c[2]);
          // A face counts as ground only if every boundary vertex has z at or below tol. With tol
          // 0.01, vertices at z 0 and 0.005 give Ground, and any vertex at z 3 leaves it Outdoors.
          var isOnZ = zList.All(c => c <= tol);
          if (isOnZ)
            hbFace.BoundaryCondition = new Ground();

          fData.UpdateHBObjectProperty(hbFace);
        }

        // update the properties
        FaceData.SetData(face, fData);
      }

      _ = rm.BrepGeometry.Faces.ShrinkFaces();

      // An invalid result is still returned, but it is built with the reported invalid object.
      bool isValid = rm.BrepGeometry.CheckIfRoomBrepObjectValid(tol, out InValidHBObj invalidObj);

      if (!isValid)
        rm = new RoomObject(rm.BrepGeometry, rm.Data.HBObjectCopy, invalidObj);
      else
        rm = new RoomObject(rm.BrepGeometry, rm.Data.HBObjectCopy);

      // The rebuilt room keeps the original object's Id.
      rm.Id = room.Id;
      // The original apertures and doors are re-hosted against the new faces. The extra outputs
      // are discarded.
      rm = rm.AddApertures(oldAps, out _, out _, tol, atol);
      rm = rm.AddDoors(oldDrs, out _, out _, tol, atol);
      rm.AddShades(oldIs.ToList(), true);
      rm.AddShades(oldOs.ToList(), false);

      return rm;
    }
  }
}
