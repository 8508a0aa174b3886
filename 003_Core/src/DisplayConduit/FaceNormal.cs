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
  /// Conduit that shows face normals
  /// </summary>
  public class FaceNormal : Rhino.Display.DisplayConduit
  {
    /// <summary>
    /// The geometry is static, so every FaceNormal instance draws the last set of breps passed to
    /// any of them.
    /// </summary>
    private static IEnumerable<Brep> _showObjs = new List<Brep>();
    /// <summary>
    /// Being two-sided, the material shows front faces in cyan and back faces in magenta, which
    /// shows at a glance which way each face points.
    /// </summary>
    private static DisplayMaterial _shadeMat = new DisplayMaterial(Color.Cyan)
    {
      IsTwoSided = true,
      BackDiffuse = Color.Magenta
    };

    private bool _showArrow { get; set; } = true;

    /// <summary>
    /// Construct a display conduit for face normal
    /// </summary>
    public FaceNormal(IEnumerable<Brep> breps)
    {
      // Defensive programming
      if(!breps.Any())
      {
        // With no breps the conduit is disabled, and the geometry from the previous call stays as
        // it was.
        Enabled = false;
        return;
      }

      _showObjs = breps;
    }

    // Constructor used by the Menu
    public FaceNormal() { }

    /// <summary>
    /// Update objects
    /// </summary>
    public void UpdateGeomerty(IEnumerable<Brep> breps)
    {
      // Defensive programming
      if (!breps.Any())
      {
        // Empty input disables the conduit without clearing the old geometry, so enabling it again
        // shows the previous breps.
        Enabled = false;
        return;
      }

      _showObjs = breps;
    }

    /// <summary>
    /// Show or hide the normal arrows
    /// </summary>
    public void ShowArrow(bool show)
    {
      _showArrow = show;
    }

    protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
    {
      foreach (Brep b in _showObjs)
        e.IncludeBoundingBox(b.GetBoundingBox(false));
    }

    protected override void PreDrawObjects(DrawEventArgs e)
    {
      base.PreDrawObjects(e);

      Point3d cameraLocation = e.Viewport.CameraLocation;
      var sortedObjs = new List<(double, Brep)>();
      foreach (var obj in _showObjs)
      {
        double distance = obj.GetBoundingBox(false).Center.DistanceTo(cameraLocation);
        sortedObjs.Add((distance, obj));
      }

      // Breps are drawn farthest first so that the nearer two-sided shading blends over the
      // farther.
      sortedObjs = sortedObjs.OrderByDescending(b => b.Item1).ToList();
      foreach (var b in sortedObjs)
      {
        foreach (var face in b.Item2.Faces)
        {
          if (_showArrow)
          {
            BrepFace brepFace = face;
            // The arrow starts at the face area centroid, and the normal is taken at the point of
            // the face closest to it.
            Point3d testPoint = AreaMassProperties.Compute(brepFace).Centroid;
            brepFace.ClosestPoint(testPoint, out double u, out double v);
            Vector3d normal = brepFace.NormalAt(u, v);
            e.Display.DrawDirectionArrow(testPoint, normal, Color.Red);
          }
          // This runs once per face, so a brep with n faces is shaded and wired n times.
          e.Display.DrawBrepShaded(b.Item2, _shadeMat);
          e.Display.DrawBrepWires(b.Item2, _shadeMat.Diffuse);
        }
      }
    }

  }
}
