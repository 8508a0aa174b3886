using Core.Objects;
using Honeybee.UI;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Commands;
using Rhino.Geometry;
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
      // A property colouring is recoloured through the new legend, keeping its category names.
      if (ObjectRenderer.RenderType == RenderMode.ByRoomCustomProperty || ObjectRenderer.RenderType == RenderMode.ByFaceCustomProperty)
        UpdateRenderMesh(legendParameter);
      else if (RenderMesh != null)
        RenderMesh = new RenderValueMesh(RenderMesh.ResultMesh, new LegendScreen(legendParameter));
    }

    /// <summary>
    /// The energy library the property colouring reads: the current model's library merged with the
    /// system library, as of the last refresh.
    /// </summary>
    private static HoneybeeSchema.ModelEnergyProperties _energyLibSource;

    /// <summary>
    /// Takes the current model's energy library, merged with the system library, as the colouring's
    /// source again, so library edits since the last colouring are seen.
    /// </summary>
    public static void RefreshEnergyTempLibSource()
    {
      var lib = ModelEntity.CurrentModel.HBModelProperties.Energy.DuplicateModelEnergyProperties();
      lib.MergeWith(ModelEntity.SystemEnergyLib);
      _energyLibSource = lib;
    }

    /// <summary>
    /// Rebuilds RenderMesh for the renderer's mode. By a custom property, the model's rooms (or their
    /// faces and the orphaned faces) are coloured by ObjectRenderer.RenderProperty through
    /// legendParameter, or a new legend over the values: numbers in the property's display unit
    /// (those not set are left out), texts as categories in name order whose numbers the legend
    /// labels with the names ("Unassigned" when not set). Other modes have no value mesh.
    /// </summary>
    public static void UpdateRenderMesh(LegendParameter legendParameter = null)
    {
      RenderMesh?.Dispose();
      RenderMesh = null;
      var property = ObjectRenderer.RenderProperty;
      List<(Brep geometry, object value)> items;
      RenderUnit unit;
      if (ObjectRenderer.RenderType == RenderMode.ByRoomCustomProperty && Enum.TryParse(property, out CustomRoomProperties roomProp))
      {
        // Room loads may come from program types, and the room menu does not refresh the source.
        RefreshEnergyTempLibSource();
        RenderUtility.CustomRoomPropDiscription.TryGetValue(roomProp, out unit);
        items = ModelEntity.CurrentModel.RoomObjects
          .Select(b => (b.BrepGeometry, RenderUtility.GetRoomValue(b.Data.HBObjectCopy, roomProp, _energyLibSource))).ToList();
      }
      else if (ObjectRenderer.RenderType == RenderMode.ByFaceCustomProperty && Enum.TryParse(property, out CustomFaceProperties faceProp))
      {
        if (_energyLibSource == null)
          RefreshEnergyTempLibSource();
        RenderUtility.CustomFacePropDiscription.TryGetValue(faceProp, out unit);
        items = ModelEntity.CurrentModel.RoomObjects
          .SelectMany(b => b.BrepGeometry.Faces.Select(f => (f.DuplicateFace(false), f.TryGetFaceDataCopy().HBObjectCopy)))
          .Concat(ModelEntity.CurrentModel.OrphanedFaceObjects.Select(b => (b.BrepGeometry, b.HBObjectCopy)))
          .Select(b => (b.Item1, RenderUtility.GetFaceValue(b.Item2, faceProp, _energyLibSource))).ToList();
      }
      else
        return;

      var texts = unit == null ? items.Select(b => b.value?.ToString() ?? "Unassigned").ToList() : null;
      var names = texts?.Distinct().OrderBy(b => b).ToList();
      var shown = items.Select((b, i) => (b.geometry, value: unit == null ? names.IndexOf(texts[i])
          : b.value == null ? (double?)null : unit.ToUnitValue(System.Convert.ToDouble(b.value))))
        .Where(b => b.value != null).ToList();
      if (shown.Count == 0)
        return;

      var legend = legendParameter ?? new LegendParameter(shown.Min(b => b.value.Value), shown.Max(b => b.value.Value))
      {
        Title = unit?.Title ?? property.Replace("Energy", "Energy - ").Replace("Radiance", "Radiance - "),
        Unit = unit?.Unit ?? "",
      };
      if (names != null && legendParameter == null)
      {
        // One stripe and one label per category.
        legend.NumSegment = names.Count;
        legend.Continuous = false;
        legend.StringValues = true;
      }

      var mesh = new Mesh();
      foreach (var (geometry, value) in shown)
      {
        var part = new Mesh();
        part.Append(Mesh.CreateFromBrep(geometry, MeshingParameters.Default));
        part.VertexColors.CreateMonotoneMesh(legend.CalColor(value.Value).ToColor());
        mesh.Append(part);
      }
      LegendParameter = legend;
      RenderMesh = new RenderValueMesh(mesh, new LegendScreen(legend));
      if (names != null)
        RenderMesh.LegendRemap(names.Select((b, i) => (b, i)).ToDictionary(b => (double)b.i, b => b.b));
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
