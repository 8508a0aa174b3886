/*
 * Enumerations of face types, boundary conditions and display modes used for rendering, plus the
 * contract each render item meets: expose geometry, draw during a display event, and duplicate
 * itself.
 */
using Rhino.Display;
using Rhino.Geometry;

using Core.Data;

namespace Core.Render
{
  public enum RenderFaceType
  {
    Wall,
    Floor,
    RoofCeiling,
    AirBoundary,
    Shade,
    Aperture,
    Door
  }

  public enum RenderBoundaryCondition
  {
    Surface,
    Ground,
    Outdoors,
    Adiabatic
  }

  public enum RenderMode
  {
    DefaultRhinoView,
    ByFaceType,
    ByFaceBoundaryCondition,
    ByFaceNormal,
    ByRoomCustomProperty,
    ByFaceCustomProperty
  }

  public interface IRenderItem
  {
    GeometryBase Geometry { get; }
    bool Render(DrawEventArgs e);
    IRenderItem Duplicate();
  }
}
