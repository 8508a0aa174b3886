/*
 * Contract for objects that expose geometry, render flags, the render items to draw, and whether
 * they draw in a given viewport.
 */
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using System.Collections.Generic;

namespace Core.Objects
{
  public interface IRenderable
  {
    GeometryBase Geometry { get; }

    bool IsRenderable { get; }

    bool IsRenderFiltered { get; }

    IEnumerable<Render.IRenderItem> GetRenderItems();

    bool IsDrawableInView(RhinoViewport view);
  }
}
