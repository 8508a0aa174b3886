/*
 * Draws Rhino breps sorted into seven face categories as shaded, transparent surfaces with wires,
 * each category in its own colour. The brep lists and display materials are static, so the
 * constructor or UpdateGeomerty on any instance changes what every FaceType conduit draws. The
 * per-instance _show tuple picks which categories this conduit draws. On each frame PreDrawObjects
 * gathers the shown breps, orders them by distance from the camera and draws them farthest first.
 * UpdateDisplayTransparency changes the shared materials that the next frame uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;

namespace Core.DisplayConduit
{
  /// <summary>
  /// Conduit that shows face type
  /// </summary>
  public class FaceType : Rhino.Display.DisplayConduit
  {
    /// <summary>
    /// Transparency default value is 0.2
    /// </summary>
    private static double _trans = 0.2;

    /// <summary>
    /// These lists are static and shared by all instances. Each holds the IEnumerable it was given,
    /// which is enumerated again on every bounding-box pass and every draw.
    /// </summary>
    private static IEnumerable<Brep> _airBoundaryObjs = new List<Brep>();
    private static IEnumerable<Brep> _floorObjs = new List<Brep>();
    private static IEnumerable<Brep> _roofCeilingObjs = new List<Brep>();
    private static IEnumerable<Brep> _wallObjs = new List<Brep>();
    private static IEnumerable<Brep> _windowObjs = new List<Brep>();
    private static IEnumerable<Brep> _doorObjs = new List<Brep>();
    private static IEnumerable<Brep> _shadeObjs = new List<Brep>();

    /// <summary>
    /// The items map, in order, to air boundary, floor, roof/ceiling, wall, window, door and shade,
    /// the same order as the Show parameters.
    /// </summary>
    private (bool, bool, bool, bool, bool, bool, bool) _show { get; set; }
      = (true, true, true, true, true, true, true);

    /// <summary>
    /// Air boundaries are clamped to at least 0.5 transparency and at most 1. With the default 0.2,
    /// 0.2 × 1.5 = 0.3 is raised to 0.5.
    /// </summary>
    private static DisplayMaterial _airBoundaryMat = new DisplayMaterial(Color.FromArgb(255, 49, 197, 221), Math.Min(Math.Max(_trans * 1.5, 0.5), 1));
    private static DisplayMaterial _floorMat = new DisplayMaterial(Color.FromArgb(255, 137, 137, 137), _trans);
    private static DisplayMaterial _roofCeilingMat = new DisplayMaterial(Color.FromArgb(255, 112, 57, 57), _trans);
    private static DisplayMaterial _wallMat = new DisplayMaterial(Color.FromArgb(255, 206, 173, 84), _trans);
    private static DisplayMaterial _windowMat = new DisplayMaterial(Color.FromArgb(255, 144, 188, 191), _trans);
    private static DisplayMaterial _doorMat = new DisplayMaterial(Color.FromArgb(255, 156, 129, 83), _trans);
    private static DisplayMaterial _shadeMat = new DisplayMaterial(Color.FromArgb(255, 71, 107, 161), _trans);

    /// <summary>
    /// Construct a display conduit for face type
    /// </summary>
    public FaceType(IEnumerable<Brep> airBoundary, IEnumerable<Brep> floor,
      IEnumerable<Brep> roofCeiling, IEnumerable<Brep> wall, IEnumerable<Brep> window,
      IEnumerable<Brep> door, IEnumerable<Brep> shade)
    {
      // Defensive programming
      if (!airBoundary.Any() && !floor.Any() && !roofCeiling.Any() && !wall.Any()
        && !window.Any() && !door.Any() && !shade.Any())
      {
        // When all seven inputs are empty, the conduit is disabled and the static lists keep
        // whatever they held before.
        Enabled = false;
        return;
      }

      _airBoundaryObjs = airBoundary;
      _floorObjs = floor;
      _roofCeilingObjs = roofCeiling;
      _wallObjs = wall;
      _windowObjs = window;
      _doorObjs = door;
      _shadeObjs = shade;
    }

    // Constructor used by the Menu
    public FaceType() { }

    /// <summary>
    /// Update objects
    /// </summary>
    public void UpdateGeomerty(IEnumerable<Brep> airBoundary, IEnumerable<Brep> floor,
      IEnumerable<Brep> roofCeiling, IEnumerable<Brep> wall, IEnumerable<Brep> window,
      IEnumerable<Brep> door, IEnumerable<Brep> shade)
    {
      // Defensive programming
      if (!airBoundary.Any() && !floor.Any() && !roofCeiling.Any() && !wall.Any()
        && !window.Any() && !door.Any() && !shade.Any())
      {
        // This disables the conduit but does not enable it again on a later non-empty update. The
        // caller must set Enabled to true again.
        Enabled = false;
        return;
      }

      _airBoundaryObjs = airBoundary;
      _floorObjs = floor;
      _roofCeilingObjs = roofCeiling;
      _wallObjs = wall;
      _windowObjs = window;
      _doorObjs = door;
      _shadeObjs = shade;
    }

    /// <summary>
    /// Set which face types are shown
    /// </summary>
    public void Show(bool airBoundary, bool floor, bool roofCeiling,
      bool wall, bool window, bool door, bool shade)
    {
      // This setting is per instance, unlike the geometry and materials, so two conduits can show
      // different categories of the same shared breps.
      _show = (airBoundary, floor, roofCeiling, wall, window, door, shade);
    }

    /// <summary>
    /// Update display transparency
    /// </summary>
    public void UpdateDisplayTransparency(double transparency)
    {
      // This uses the same clamp as the initial material. For example, 0.4 gives 0.6, and 0.1
      // gives 0.15, which is raised to 0.5. The other six materials take the value unclamped.
      _airBoundaryMat.Transparency = Math.Min(Math.Max(transparency * 1.5, 0.5), 1);
      _floorMat.Transparency = transparency;
      _roofCeilingMat.Transparency = transparency;
      _wallMat.Transparency = transparency;
      _windowMat.Transparency = transparency;
      _doorMat.Transparency = transparency;
      _shadeMat.Transparency = transparency;
    }

    /// <summary>
    /// When walls exist, the view bounds come from floors and walls only. When there are none, they
    /// come from roofs/ceilings only. Apertures, doors, shades and air boundaries never widen the
    /// box.
    /// </summary>
    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      if (_wallObjs.Any())
      {
        foreach (Brep b in _floorObjs)
          e.IncludeBoundingBox(b.GetBoundingBox(false));
        foreach (Brep b in _wallObjs)
          e.IncludeBoundingBox(b.GetBoundingBox(false));
      }
      else
      {
        foreach (Brep b in _roofCeilingObjs)
          e.IncludeBoundingBox(b.GetBoundingBox(false));
      }
    }

    protected override void PreDrawObjects(DrawEventArgs e)
    {
      base.PreDrawObjects(e);

      // The distance is measured from the camera to each brep's bounding-box centre, not to its
      // nearest surface, so large or overlapping breps can sort out of true depth order.
      Point3d cameraLocation = e.Viewport.CameraLocation;
      var sortedObjs = new List<(double, Brep, DisplayMaterial)>();

      if (_show.Item1)
      {
        foreach (var obj in _airBoundaryObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _airBoundaryMat));
        }
      }

      if (_show.Item2)
      {
        foreach (var obj in _floorObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _floorMat));
        }
      }

      if (_show.Item3)
      {
        foreach (var obj in _roofCeilingObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _roofCeilingMat));
        }
      }

      if (_show.Item4)
      {
        foreach (var obj in _wallObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _wallMat));
        }
      }

      if (_show.Item5)
      {
        foreach (var obj in _windowObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _windowMat));
        }
      }

      if (_show.Item6)
      {
        foreach (var obj in _doorObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _doorMat));
        }
      }

      if (_show.Item7)
      {
        foreach (var obj in _shadeObjs)
        {
          double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
          sortedObjs.Add((distance, obj, _shadeMat));
        }
      }

      // Sorting by descending distance draws far breps first, so nearer transparent surfaces blend
      // over the ones behind them.
      sortedObjs = sortedObjs.OrderByDescending(b => b.Item1).ToList();

      foreach (var b in sortedObjs)
      {
        // Wires use the material's diffuse colour, so they match the category's fill colour.
        e.Display.DrawBrepShaded(b.Item2, b.Item3);
        e.Display.DrawBrepWires(b.Item2, b.Item3.Diffuse);
      }
    }


  }
}
