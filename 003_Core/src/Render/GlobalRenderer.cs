using Core.Objects;
using Honeybee.UI;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Core.Render
{
  /// <summary>
  /// This is a singlton class for drawing colored meshes
  /// The goal is to combine all meshes in this class to speed up the rendering
  /// </summary>
  public class GlobalRenderer
  {
    /// <summary>
    /// Static, so there is one combined cache for every object that draws solid meshes.
    /// </summary>
    private static MeshDisplayCache _cache;

    private static GlobalRenderer _instance;

    private GlobalRenderer()
    {
      // The cache is dropped when a command starts or the layers change, so the next draw rebuilds
      // it from current objects.
      Command.BeginCommand += Command_BeginCommand;
      RhinoDoc.LayerTableEvent += RhinoDoc_LayerTableEvent;
    }

    private void RhinoDoc_LayerTableEvent(object sender, LayerTableEventArgs e)
    {
      ClearMeshCache();
    }

    private void Command_BeginCommand(object sender, CommandEventArgs e)
    {
      ClearMeshCache();
    }

    public static GlobalRenderer Instance => _instance ?? (_instance = new GlobalRenderer());

    /// <summary>
    /// A value mesh with its legend drawn over the model, such as a colour-by-value result; null
    /// when there is none.
    /// </summary>
    public static RenderValueMesh RenderMesh { get; set; }

    /// <summary>
    /// Legend settings of RenderMesh.
    /// </summary>
    public static LegendParameter LegendParameter { get; private set; }

    /// <summary>
    /// Takes new legend settings and rebuilds the screen legend of RenderMesh with them.
    /// </summary>
    public static void SetLegendParameter(LegendParameter legendParameter)
    {
      LegendParameter = legendParameter;
      if (RenderMesh != null)
        RenderMesh = new RenderValueMesh(RenderMesh.ResultMesh, new LegendScreen(legendParameter));
    }

    public static void ClearMeshCache()
    {
      // Clearing does nothing unless solid drawing is on.
      if (!Render.ObjectRenderer.DrawSolid) return;
      Instance?.ClearCache();
    }

    private void ClearCache()
    {
      _cache?.Dispose();
    }

    /// <summary>
    /// Draws the current model's render items while solid drawing is on.
    /// </summary>
    public void DrawSolidObjects(DrawEventArgs e, bool isEditingMode)
    {
      if (ObjectRenderer.DrawSolid)
        DrawSolidObjects(e, CollectRenderItems(e, isEditingMode));
    }

    /// <summary>
    /// Draws the current model's render items while transparency is on, then RenderMesh.
    /// </summary>
    public void DrawTransparentObjects(DrawEventArgs e, bool isEditingMode)
    {
      if (!ObjectRenderer.DrawSolid)
        DrawTransparentObjects(e, CollectRenderItems(e, isEditingMode));
      RenderMesh?.Render(e);
    }

    /// <summary>
    /// Render items of the model's renderable objects that show in the viewport; the query runs
    /// only when enumerated, so a valid cache costs nothing. In editing mode the objects locked
    /// around the edited host are left to Rhino's locked display.
    /// </summary>
    private static IEnumerable<IRenderItem> CollectRenderItems(DrawEventArgs e, bool isEditingMode)
    {
      return ModelEntity.CurrentModel.AllObjects.Select(b => b.Object()).OfType<IRenderable>().Distinct()
        .Where(b => b.IsRenderable && b.IsRenderFiltered && b.IsDrawableInView(e.Viewport))
        .Where(b => !(isEditingMode && ((RhinoObject)b).IsLocked))
        .SelectMany(b => b.GetRenderItems())
        .Where(b => ObjectRenderer.ShowRenderNote || !(b is RenderText));
    }

    public void DrawSolidObjects(DrawEventArgs e, IEnumerable<IRenderItem> objects)
    {
      // The cache is built from the objects passed on the first draw after clearing; later calls
      // reuse it and ignore their objects argument.
      if (_cache == null || !_cache.Valid)
      {
        _cache = new MeshDisplayCache();

        foreach (var o in objects)
          _cache.Add(o);
      }

      _cache.Draw(e);
    }

    public void DrawTransparentObjects(DrawEventArgs e, IEnumerable<IRenderItem> objects)
    {
      // Face-normal mode takes the cached solid path even when the objects are transparent.
      if (ObjectRenderer.RenderType == RenderMode.ByFaceNormal)
      {
        DrawSolidObjects(e, objects);
        return;
      }

      var camLoc = e.Viewport.CameraLocation;
      // Draws back to front, sorted by each item's farthest bounding-box corner, so nearer
      // transparent surfaces blend over farther ones.
      var sortedObjs = objects.OrderByDescending(b => b.Geometry.GetBoundingBox(false).FurthestPoint(camLoc)
                                                            .DistanceToSquared(camLoc));

      foreach (var obj in sortedObjs)
        obj.Render(e);
    }
  }

  /// <summary>
  /// Generate mesh cache per display material
  /// </summary>
  internal class MeshDisplayCache : IDisposable
  {
    /// <summary>
    /// Meshes are merged per diffuse colour, so each colour takes one draw call. Materials that
    /// share a diffuse colour but differ in back colour or two-sidedness use the first one added.
    /// </summary>
    private Dictionary<System.Drawing.Color, RenderMesh> _meshCaches;

    private List<IRenderItem> _otherCaches;

    private bool _disposed = false;

    public bool Valid => !_disposed || _meshCaches != null;

    ~MeshDisplayCache()
    {
      DisposeHelper();
    }

    /// <summary>
    /// Add a mesh to cache
    /// </summary>
    /// <param name="material"></param>
    /// <param name="mesh"></param>
    public void Add(DisplayMaterial material, Rhino.Geometry.Mesh mesh)
    {
      _meshCaches = _meshCaches ?? new Dictionary<System.Drawing.Color, RenderMesh>();
      var key = material.Diffuse;

      if (_meshCaches.TryGetValue(key, out RenderMesh renderMesh))
      {
        renderMesh.Mesh.Append(mesh);
        return;
      }

      var displayMaterial = new DisplayMaterial
      {
        Diffuse = material.Diffuse,
        BackDiffuse = material.BackDiffuse,
        IsTwoSided = material.IsTwoSided,
      };

      // The first mesh for a colour is shallow-duplicated, so appending later meshes changes the
      // cache's copy rather than the caller's mesh.
      var newMeshMaterial = mesh.DuplicateShallow() as Rhino.Geometry.Mesh;

      _meshCaches.Add(key, new RenderMesh(displayMaterial, newMeshMaterial));

    }

    public void Add(RenderMesh renderItem)
    {
      _meshCaches = _meshCaches ?? new Dictionary<System.Drawing.Color, RenderMesh>();
      var material = renderItem.MeshMaterial;
      var key = material.Diffuse;

      if (_meshCaches.TryGetValue(key, out RenderMesh renderMesh))
      {
        renderMesh.Mesh.Append(renderItem.Mesh);
        return;
      }

      var displayMaterial = new DisplayMaterial
      {
        Diffuse = material.Diffuse,
        BackDiffuse = material.BackDiffuse,
        IsTwoSided = material.IsTwoSided,
      };

      var newMeshMaterial = renderItem.Mesh.DuplicateShallow() as Rhino.Geometry.Mesh;

      _meshCaches.Add(key, new RenderMesh(displayMaterial, newMeshMaterial));
    }

    public void Add(IRenderItem renderItem)
    {
      // Items other than meshes, such as text or vectors, are kept as they are and drawn after all
      // meshes.
      _otherCaches = _otherCaches ?? new List<IRenderItem> { };

      if (renderItem is RenderMesh renderMesh)
      {
        Add(renderMesh);
        return;
      }

      _otherCaches.Add(renderItem);
    }

    /// <summary>
    /// Draw meshes
    /// </summary>
    /// <param name="e"></param>
    public void Draw(DrawEventArgs e)
    {
      if (_meshCaches != null)
        foreach (var meshCache in _meshCaches)
          meshCache.Value.Render(e);

      if (_otherCaches != null)
        foreach (var meshCache in _otherCaches)
          meshCache.Render(e);
    }

    private void DisposeHelper()
    {
      if (_meshCaches != null)
      {
        // Only the merged mesh copies are disposed; the other items are just released.
        foreach (var meshCache in _meshCaches)
          meshCache.Value.Mesh.Dispose();
      }

      _meshCaches = null;
      _otherCaches = null;

      _disposed = true;
    }

    public void Dispose()
    {
      if (_disposed)
        return;

      DisposeHelper();
      GC.SuppressFinalize(this);
    }
  }
}
