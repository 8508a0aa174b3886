/*
 * Lets the user draw closed planar outlines (two-corner rectangle, three-point rectangle or
 * freeform polyline) on a plane, and turns them into planar breps or extruded, capped solids.
 * DrawPlanarSurfaces and DrawPlanarPolylines pick a draw plane from optional host geometry. They
 * then run GetPlanarPolylines, which calls GetPlanarPolyline repeatedly, keeping each outline on a
 * curve conduit. GetPlanarPolyline runs a point-picking loop that collects points in a points
 * conduit, switches mode through command options, previews through gp_DynamicDraw and builds the
 * outline with TryGetPolyline. The static _cPlaneManager must be assigned by DrawSolidOnPlane
 * before the solid path runs, and ElevationHeight and Height carry their values from one solid to
 * the next.
 */
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Input
{
  public static class CustomDraw
  {
    // Draw planar surfaces in a planar environment
    public static Result DrawPlanarSurfaces(out List<Brep> breps)
    {
      var doc = RhinoDoc.ActiveDoc;

      // Host selection is optional: a cancelled or failed selection becomes an empty array, and
      // drawing goes on without hosts.
      var get_hosts = RhinoGet.GetMultipleObjects(
        "Select host geometries to draw on (optional)", true,
        ObjectType.Surface, out ObjRef[] host_refs);
      if (get_hosts != Result.Success || host_refs == null)
        host_refs = new ObjRef[0];
      // This query is lazy, so every later Any or Select over hostBreps converts the hosts again;
      // geometry that cannot become a brep is dropped.
      var host_breps = host_refs
        .Select(b => Brep.TryConvertBrep(b.Geometry()))
        .Where(b => b != null);

      var get_polys = DrawPlanarPolylines(host_breps, out var polys);

      // A null result from CreatePlanarBreps becomes an empty list, so callers always get a list.
      var created = Brep.CreatePlanarBreps(polys, doc.ModelAbsoluteTolerance);
      breps = created?.ToList() ?? new List<Brep>();

      // The drawing loop's result is returned, not the brep creation's, so Success can come with
      // an empty list.
      return get_polys;
    }

    // Draw polylines in a planar environment
    public static Result DrawPlanarPolylines(IEnumerable<Brep> hostBreps, out List<PolylineCurve> polylines)
    {
      var doc = RhinoDoc.ActiveDoc;

      var get_lines = Result.Failure;
      RhinoViewport active_viewport = null;
      ConstructionPlane old_cplane = null;
      try
      {
        // determine draw plane
        var draw_plane = Plane.WorldXY;
        // With no hosts, world XY is used and the viewport is left alone; active_viewport stays
        // null, so the finally block restores nothing.
        if (hostBreps.Any())
        {
          active_viewport = doc.Views.ActiveView.ActiveViewport;
          old_cplane = active_viewport.GetConstructionPlane();
          var host_plane = old_cplane.Plane;

          // centre of all hosts or largest planar face
          if (hostBreps.Any(b => !b.IsSurface))
          {
            var total_bbox = BoundingBox.Unset;
            var boxes = hostBreps.Select(b => b.GetBoundingBox(false));
            foreach (var box in boxes)
              total_bbox.Union(box);
            host_plane.Origin = total_bbox.Center;
          }
          else
          {
            // Otherwise the largest-area single planar face supplies the plane; if none is planar
            // or TryGetPlane fails, the current cplane is kept.
            var host_srf = hostBreps
              .Where(b => b.IsSurface && b.Faces.FirstOrDefault().IsPlanar())
              .OrderByDescending(b => b.GetArea())
              .FirstOrDefault();
            if (host_srf != null && host_srf.Surfaces.First().TryGetPlane(out var host_plane_orig, doc.ModelAbsoluteTolerance))
              host_plane = host_plane_orig;
          }

          // update draw plane
          draw_plane = host_plane;

          // update view cplane to match draw plane
          var opts = new ConstructionPlane();
          opts.Plane = host_plane;
          opts.ShowAxes = false;
          opts.ShowZAxis = false;
          opts.ShowGrid = true;
          opts.GridLineCount = old_cplane.GridLineCount;
          // Grid and snap spacing are halved on the temporary cplane, e.g. a grid spacing of 1.0
          // becomes 0.5, while line count and thick-line frequency are copied.
          opts.GridSpacing = old_cplane.GridSpacing / 2d;
          opts.ThickLineFrequency = old_cplane.ThickLineFrequency;
          opts.SnapSpacing = old_cplane.SnapSpacing / 2d;
          active_viewport.SetConstructionPlane(opts);
        }

        // run drawing loop on that plane
        get_lines = GetPlanarPolylines(doc, draw_plane, hostBreps, out polylines);
      }
      finally
      {
        // restore cplane
        if (active_viewport != null && old_cplane != null)
          active_viewport.SetConstructionPlane(old_cplane);
      }

      return get_lines;
    }

    // Draw a solid in a planar environment
    public static Result DrawSolidOnPlane(Plane plane, out Brep solid)
    {
      var doc = RhinoDoc.ActiveDoc;

      try
      {
        // Plane.Unset stands for "no plane given" and falls back to world XY.
        plane = plane == Plane.Unset ? Plane.WorldXY : plane;
        // Each call stores a new manager in the static field; GetPlanarPolyline uses it in solid
        // mode to get base planes, and ResetCPlane in the finally undoes the change.
        _cPlaneManager = new CPlaneManager(doc);
        _cPlaneManager.SetCPlane(plane);
        return GetSolid(doc, plane, out solid);
      }
      finally
      {
        _cPlaneManager.ResetCPlane();
      }
    }
    /// <summary>
    /// Used as the starting Elevation and Height option values and overwritten after each
    /// successful solid, so the next solid starts from the last values.
    /// </summary>
    public static double ElevationHeight = 0;
    public static double Height = 0;

    private static CPlaneManager _cPlaneManager;
    enum DrawType { TwoCorner, ThreePoint, Freeform };

    private static Result GetSolid(RhinoDoc doc, Plane plane, out Brep solid)
    {
      // Solid mode draws one outline with no hosts; the polyline out value is discarded because
      // only the solid is needed.
      return GetPlanarPolyline(doc, plane, null, true, out _, out solid);
    }

    private static Result GetPlanarPolylines(RhinoDoc doc, Plane plane, IEnumerable<Brep> hostBreps, out List<PolylineCurve> polylines)
    {
      var result = Result.Failure;

      var conduit = new DrawMultipleCurvesConduit();
      conduit.Enabled = true;

      // The loop stops when a pick returns Cancel, which becomes Success, so the user finishes by
      // cancelling; every outline drawn before that stays on the conduit and is returned.
      while (true)
      {
        result = GetPlanarPolyline(doc, plane, hostBreps, false, out var polyline, out var solid);
        if (result == Result.Cancel)
        {
          result = Result.Success;
          break;
        }

        if (polyline != null)
          conduit.AddCurve(polyline);
        else
          break;
      }

      conduit.Enabled = false;
      polylines = conduit.Curves;

      return result;
    }

    /// <summary>
    /// Runs one point-picking session and returns Success with a closed planar polyline (and, if
    /// drawSolid, an extruded solid), or Cancel when the user stops.
    /// </summary>
    private static Result GetPlanarPolyline(RhinoDoc doc, Plane plane, IEnumerable<Brep> hostBreps, bool drawSolid, out PolylineCurve polyline, out Brep solid)
    {
      polyline = null;
      solid = null;

      hostBreps = hostBreps ?? new List<Brep>();

      // The conduit's point list is the single store of picked points, read by the preview, the
      // undo step and TryGetPolyline.
      var conduit = new DrawMultiplePointsConduit() { Enabled = true };

      var gp = new GetPointOnBreps(plane);

      DrawType drawType = DrawType.TwoCorner;

      // The lambda captures the local drawType, so mode changes made by option picks are seen by
      // the preview.
      gp.DynamicDraw += (s, e) => gp_DynamicDraw(e, ref drawType, conduit.Points);

      gp.Breps.AddRange(hostBreps);

      Result rc;

      // Undo drops the last point and rebuilds constraints, base point and snaps from the points
      // left; with no points left, no base point is set.
      void on_undo()
      {
        conduit.RemoveLastPoint();
        gp.ClearConstraints();
        gp.ClearSnapPoints();

        // continue drawing from the last remaining point
        if (conduit.PointCount > 0)
        {
          gp.SetBasePoint(conduit.Points.LastOrDefault(), false);
          gp.AddSnapPoints(conduit.Points.ToArray());
        }
      }

      double tol = doc.ModelAbsoluteTolerance;
      OptionDouble elevOption = null, heightOption = null;
      if (drawSolid)
      {
        elevOption = new OptionDouble(ElevationHeight);
        heightOption = new OptionDouble(Height);
        // In solid mode, picking happens on the plane the manager returns for the stored
        // elevation.
        gp.SetBasePlane(_cPlaneManager.SetCPlane(ElevationHeight));
      }

      while (true)
      {
        gp.ClearCommandOptions();
        gp.EnableDrawLineFromPoint(false);

        // add drawing options
        int idx_two_corner = -1;
        int idx_three_point = -1;
        int idx_freeform = -1;
        bool show_two = drawType == DrawType.TwoCorner;
        bool show_three = drawType == DrawType.ThreePoint;
        bool show_polyline = drawType == DrawType.Freeform;
        // The current mode is never offered; 2Corner stays available below two points, 3Point and
        // Freeform below three.
        if (!show_two && conduit.PointCount < 2)
          idx_two_corner = gp.AddOption("2Corner");
        if (!show_three && conduit.PointCount < 3)
          idx_three_point = gp.AddOption("3Point");
        if (!show_polyline && conduit.PointCount < 3)
          idx_freeform = gp.AddOption("Freeform");
        int idx_elevation_by_point = 0;
        int idx_elevation = 0;
        if (drawSolid)
        {
          // Elevation can only be set before the first point, so all points of an outline share
          // one elevation.
          if (conduit.PointCount == 0)
          {
            idx_elevation_by_point = gp.AddOption("ElevationByPoint");
            idx_elevation = gp.AddOptionDouble("Elevation", ref elevOption);
          }
          gp.AddOptionDouble("Height", ref heightOption);
        }

        // change prompt
        if (conduit.PointCount == 0)
        {
          gp.SetCommandPrompt("Location of the first point");
          gp.AcceptNothing(false);
          gp.AcceptUndo(false);
        }
        else if (conduit.PointCount == 1)
        {
          switch (drawType)
          {
            case DrawType.TwoCorner:
              gp.SetCommandPrompt("Other corner or length");
              break;
            case DrawType.ThreePoint:
              gp.SetCommandPrompt("End of edge");
              break;
            default:
              gp.SetCommandPrompt("Location of the next point");
              break;
          }
          gp.AcceptNothing(false);
          gp.AcceptUndo(true);
        }
        else if (conduit.PointCount == 2)
        {
          // when in three point mode, we need to add a constraint for the height
          if (show_three)
          {
            gp.SetCommandPrompt("Height");

            var pts = conduit.Points;
            Line line = new Line(pts[0], pts[1]);
            var xform = Transform.Rotation(Math.PI / 2.0, gp.Plane.ZAxis, pts[1]);
            line.Transform(xform);
            line.Transform(Transform.Translation(line.Direction));

            gp.Constrain(line);
          }
          else
            gp.SetCommandPrompt("Location of the next point");
          gp.AcceptNothing(false);
          gp.AcceptUndo(true);
        }
        else if (conduit.PointCount == 3)
        {
          gp.SetCommandPrompt("Location of the next point");
          gp.AcceptNothing(false);
          gp.AcceptUndo(true);
        }
        else
        {
          gp.SetCommandPrompt("Location of the next point. Press Enter to close the polyline");
          gp.AcceptNothing(true);
          gp.AcceptUndo(true);
        }

        // get next point
        var res = gp.Get();

        // respond to option selection
        if (res == GetResult.Option)
        {
          var option = gp.Option();
          int idx_option = option.Index;
          // Switching to 3Point or Freeform clears constraints so an old height line does not
          // stay.
          if (idx_option == idx_two_corner)
            drawType = DrawType.TwoCorner;
          else if (idx_option == idx_three_point)
          {
            drawType = DrawType.ThreePoint;
            gp.ClearConstraints();
          }
          else if (idx_option == idx_freeform)
          {
            drawType = DrawType.Freeform;
            gp.ClearConstraints();
          }
          else if (drawSolid)
          {
            if (idx_option == idx_elevation_by_point)
            {
              // The reference point's Z alone becomes the elevation; cancelling this pick returns
              // to the loop unchanged.
              rc = RhinoGet.GetPoint("Set a reference elevation point", true, out var point);
              if (rc != Result.Success)
                continue;

              double setElev = point.Z;
              elevOption = new OptionDouble(setElev);
              var cPlane = _cPlaneManager.SetCPlane(setElev);
              gp.SetBasePlane(cPlane);
            }
            else if (idx_option == idx_elevation)
            {
              var setElev = elevOption.CurrentValue;
              var cPlane = _cPlaneManager.SetCPlane(setElev);
              gp.SetBasePlane(cPlane);
            }
          }
        }

        // add picked point
        else if (res == GetResult.Point)
        {
          var pt = gp.ClosestPoint;
          conduit.AddPoint(pt);

          // Freeform needs int.MaxValue points, so it never completes here; e.g. TwoCorner
          // completes on its second point.
          int req_pts = int.MaxValue;
          if (show_three)
            req_pts = 3;
          else if (show_two)
            req_pts = 2;
          if (conduit.PointCount == req_pts)
          {
            // A failed rectangle, e.g. two corners with equal X, has zero area; the last point is
            // undone so the user picks again.
            if (TryGetPolyline(drawType, gp.Plane, conduit.Points, tol, out polyline))
            {
              rc = Result.Success;
              break;
            }
            else
              on_undo();
          }
          else
            gp.SetBasePoint(pt, true);

          // check if we created a closed cage without the auto close
          if (show_polyline && conduit.PointCount >= 3 && conduit.Points.First().DistanceTo(pt) < doc.ModelAbsoluteTolerance)
          {
            rc = Result.Success;
            break;
          }
        }

        // remove the last point
        else if (res == GetResult.Undo)
        {
          on_undo();
          doc.Views.Redraw();
        }

        // accept the result
        else if (res == GetResult.Nothing)
        {
          rc = Result.Success;
          break;
        }

        // anything else, cancel
        else
        {
          rc = Result.Cancel;
          break;
        }
      }

      // clean up
      conduit.Enabled = false;

      if (rc != Result.Success)
        return rc;

      // if the polyline was not created with the message loop, fall back to the conduit points
      if (polyline == null)
        TryGetPolyline(drawType, gp.Plane, conduit.Points, tol, out polyline);

      // A missing, invalid or non-planar outline throws instead of returning a result code.
      if (polyline == null || !polyline.IsValid || !polyline.IsPlanar(tol))
        throw new ArgumentException("Failed to create a closed planar polyline");

      if (drawSolid)
      {
        var height = heightOption.CurrentValue;
        ElevationHeight = elevOption.CurrentValue;
        Height = height;
        // Extrusion runs along world Z scaled by height, not along the draw plane's normal, and
        // the open ends are then capped.
        var direction = Vector3d.ZAxis * height;
        var srf = Surface.CreateExtrusion(polyline, direction);
        if (srf == null)
          return Result.Failure;
        var extrusion = Brep.TryConvertBrep(srf);
        solid = extrusion.CapPlanarHoles(tol);
      }

      return Result.Success;
    }

    /// <summary>
    /// Returns false with a null polyline when the rectangle is invalid or has zero area; a
    /// freeform outline with fewer than three points throws.
    /// </summary>
    private static bool TryGetPolyline(DrawType drawType, Plane plane, List<Point3d> pts, double tol, out PolylineCurve polyline)
    {
      var success = false;
      polyline = null;

      if (drawType == DrawType.Freeform)
      {
        if (pts.Count < 3)
          throw new ArgumentException("Insufficient points to create a closed polyline.");

        // if the polyline is already closed, no need to add more points
        if (pts.First() != pts.Last())
          pts.Add(pts.First());
        var poly = new PolylineCurve(pts);
        success = poly.MakeClosed(tol);
        polyline = poly;
      }
      else if (drawType == DrawType.ThreePoint)
      {
        var rec = Get3PointRectangle(pts);
        success = rec.IsValid && rec.Area > 0;
        if (success)
          polyline = rec.ToPolyline().ToPolylineCurve();
      }
      else if (drawType == DrawType.TwoCorner)
      {
        var rec = Get2PointRectangle(plane, pts);
        success = rec.IsValid && rec.Area > 0;
        if (success)
          polyline = rec.ToPolyline().ToPolylineCurve();
      }

      return success;
    }

    /// <summary>
    /// With pts (0,0),(4,0),(1,3): the closest point to (1,3) on the unbounded first edge is (1,0),
    /// the edge shifts by (0,3), and the corners become (0,0),(4,0),(4,3),(0,3).
    /// </summary>
    private static Rectangle3d Get3PointRectangle(List<Point3d> pts)
    {
      // the height of the rectangle is given by a constraing line with pts[1] as an endpoint
      // to reconstruct the full rectangle, we need to project the last constraining point onto the line and translate it there
      List<Point3d> three_pt_pts = new List<Point3d>();
      three_pt_pts.AddRange(pts);
      var heightPt = pts.LastOrDefault();
      // Only the first two points are kept; the last point gives the height through the shift.
      three_pt_pts.RemoveAt(three_pt_pts.Count - 1);

      Line line = new Line(pts[0], pts[1]);
      var ptOnLine = line.ClosestPoint(heightPt, false);
      var translationVec = heightPt - ptOnLine;
      line.Transform(Transform.Translation(translationVec));
      three_pt_pts.Add(line.To);
      three_pt_pts.Add(line.From);
      Rectangle3d rec = Rectangle3d.CreateFromPolyline(three_pt_pts);

      return rec;
    }

    private static Rectangle3d Get2PointRectangle(Plane plane, List<Point3d> pts)
    {
      // Only the first and last points count; the preview passes the cursor first and the picked
      // point last.
      Rectangle3d rec = new Rectangle3d(plane, pts.FirstOrDefault(), pts.LastOrDefault());

      return rec;
    }

    /// <summary>
    /// Draws the live preview for the current mode, or nothing before the first point.
    /// </summary>
    private static void gp_DynamicDraw(GetPointDrawEventArgs e, ref DrawType drawType, List<Point3d> pts)
    {
      if (pts == null || pts.Count == 0)
        return;

      if (!(e.Source is GetPointOnBreps gp))
        return;

      var col = ApplicationSettings.AppearanceSettings.DefaultObjectColor;
      bool show_three = drawType == DrawType.ThreePoint;
      bool show_two = drawType == DrawType.TwoCorner;

      // In three-point mode before the first edge exists, only that edge and its length to three
      // decimals are shown.
      if (show_three && pts.Count < 2)
      {
        // without a base point there is nothing to draw
        if (!gp.TryGetBasePoint(out var line_start))
          return;

        var pt = gp.ClosestPoint; // get the tempPt

        // draw a line from the base point to the current point
        e.Display.DrawLine(new Line(line_start, pt), col);

        // draw a text dot at the last point on the line
        // the text dot shows the distance that will be used to base the plane's height off
        double end_distance = line_start.DistanceTo(pt);
        string end_distance_text = string.Format("{0:0.000}", end_distance);
        gp_DynamicDrawText(e, end_distance_text, gp.ClosestPoint);
      }
      else if (show_three)
      {
        // create a rectangle by doing the projection we do in Get3PointRectangle
        var list = new List<Point3d>(pts.Select(b => b));
        list.Add(gp.ClosestPoint);
        var rect = Get3PointRectangle(list);
        var poly = rect.ToPolyline();
        e.Display.DrawPolyline(poly, col);
        string w0 = string.Format("{0:0.00}", rect.Width);
        string h0 = string.Format("{0:0.00}", rect.Height);
        string t0 = "W:" + w0 + "\nH:" + h0;
        gp_DynamicDrawText(e, t0, gp.ClosestPoint);
      }
      else if (show_two)
      {
        // two point rectangle
        var allPts = new List<Point3d>() { gp.ClosestPoint }.Concat(pts).ToList();
        var rect = Get2PointRectangle(gp.Plane, allPts);
        // Degenerate rectangles are not drawn, e.g. while the cursor sits on the first corner's X
        // or Y line.
        if (!rect.IsValid || rect.Area == 0)
          return;

        var poly = rect.ToPolyline();
        e.Display.DrawPolyline(poly, col);
        string w = string.Format("{0:0.00}", rect.Width);
        string h = string.Format("{0:0.00}", rect.Height);
        string t = "W:" + w + "\nH:" + h;
        gp_DynamicDrawText(e, t, gp.ClosestPoint);
      }
      else
      {
        // Freeform preview shows the pending segment from the base point and its length.
        if (!gp.TryGetBasePoint(out var basept))
          return;

        // get the temp point
        var tempPt = gp.ClosestPoint;

        var distance = basept.DistanceTo(tempPt);
        var distance_text = string.Format("{0:0.000}", distance);

        e.Display.DrawLine(new Line(basept, tempPt), col);
        gp_DynamicDrawText(e, distance_text, gp.ClosestPoint);
      }
    }

    private static void gp_DynamicDrawText(GetPointDrawEventArgs e, string text, Point3d location)
    {
      int fontSize = System.Drawing.SystemFonts.DefaultFont.Height;

      // The location goes into screen space, then shifts 5 pixels right and one font height up so
      // the text sits beside the cursor.
      var xform = e.Viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Screen);
      var point = xform * location;
      point.X += 5;
      point.Y -= fontSize;

      var pt2d = new Point2d(point.X, point.Y);

      e.Display.Draw2dText(text, System.Drawing.Color.Black, pt2d, false, fontSize);
    }
  }
}
