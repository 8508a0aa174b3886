using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.Collections;

using HoneybeeSchema;
using Honeybee.UI;

using Core.Objects;

namespace Core.Data
{
  /// <summary>
  /// Stores the Honeybee data for a mesh
  /// </summary>
  [System.Runtime.InteropServices.Guid("0816B528-47D2-4CCA-8586-5A9027465E2C")]
  public class AnalyticalMeshData : HoneybeeBaseData
  {
    /// <summary>
    /// TryGetData compares this value against the stored type to decide whether a mesh carries
    /// analytical data.
    /// </summary>
    public override DataType DataType { get { return DataType.AnalyticalResult; } }

    /// <summary>
    /// Honeybee Analytical Mesh is different from Rhino Mesh since it stores the result
    /// as the Honeybee native Mesh3D data. In additional, each HoneybeeMesh also defines
    /// a legend parameter
    /// </summary>
    private Mesh3D HBObject { get; set; }

    /// <summary>
    /// Return a copy of current _hbObject
    /// </summary>
    public Mesh3D HBObjectCopy { get { return HBObject.DuplicateMesh3D(); } }

    /// <summary>
    /// Attribute result values
    /// </summary>
    public IList<double> ResultValues { get; private set; }

    /// <summary>
    /// Get the legend parameter
    /// </summary>
    public LegendParameter LegendParameter { get; private set; }

    /// <summary>
    /// The screen legend drawn from the legend parameter, made on first use; null without a parameter.
    /// </summary>
    public Render.LegendScreen LegendScreen => _legendScreen ?? (LegendParameter == null ? null : _legendScreen = new Render.LegendScreen(LegendParameter));
    private Render.LegendScreen _legendScreen;

    /// <summary>
    /// Puts the legend back at its start position 10, 100, as ModelEntity does for cached legends.
    /// </summary>
    public void ResetLegendLocation() => LegendScreen?.Relocate(10, 100);

    /// <summary>
    /// This is always true for analytical meshes, whatever the data holds.
    /// </summary>
    public override bool IsOrphaned { get { return true; } }

    /// <summary>
    /// Validate if current data is valid as a Honeybee Mesh Result
    /// </summary>
    public override bool IsValid
    {
      get
      {
        // A null mesh, null results or empty results all count as invalid. LegendParameter is not
        // checked.
        if (HBObject == null || ResultValues == null)
          return false;
        if (ResultValues.Count == 0)
          return false;
        return true;
      }
    }

    #region Constructors

    /// <summary>
    /// Constructor used by the static Invalid property
    /// </summary>
    private AnalyticalMeshData() { }

    /// <summary>
    /// Constructor from a Honeybee Mesh3D
    /// </summary>
    /// <param name="mesh">Honeybee Mesh3D</param>
    /// <param name="results">Analytical results</param>
    /// <param name="legendPar">Legend parameter</param>
    public AnalyticalMeshData(Mesh3D mesh, IList<double> results, LegendParameter legendPar)
    {
      HBObject = mesh;
      ResultValues = results;
      LegendParameter = legendPar;
    }

    /// <summary>
    /// Constructor from a Rhino mesh
    /// </summary>
    public AnalyticalMeshData(Mesh mesh, IList<double> results, LegendParameter legendPar)
      : this(Convert.ToHBMesh3D(mesh, false), results, legendPar)
    {
    }

    /// <summary>
    /// Constructor used in Get and Set Data
    /// </summary>
    public AnalyticalMeshData(ArchivableDictionary currentDicFromDoc)
    {
      Read(currentDicFromDoc);
    }

    /// <summary>
    /// Try to get data from a geometry
    /// </summary>
    public static bool TryGetData(GeometryBase geometry, out AnalyticalMeshData data)
    {
      // Callers get the shared Invalid instance on any false return, never null.
      data = Invalid;
      // defensive programming
      if ((geometry as Mesh) == null)
        return false;

      // get the Honeybee data of the geometry
      geometry.UserDictionary.TryGetDictionary("HoneybeeData", out var dic);

      // Unlike the aperture and door versions, this does not check whether the dictionary lookup
      // succeeded. It relies on the type check to reject geometry without data.
      if (TryGetDataType(geometry) != DataType.AnalyticalResult)
        return false;

      data = new AnalyticalMeshData(dic);
      return true;
    }

    /// <summary>
    /// Set a data to geometry
    /// </summary>
    public static bool SetData(GeometryBase geometry, AnalyticalMeshData data)
    {
      // Writing first puts the current fields into the dictionary before it is stored on the
      // geometry.
      data.Write();
      return geometry.UserDictionary.Set("HoneybeeData", data);
    }

    /// <summary>
    /// Recreate an Honeybee Analytical Mesh
    /// </summary>
    public AnalyticalMeshObject RecreateObject(Mesh Geometry)
    {
      // This is written before copying because the copy constructor builds from the dictionary
      // entries, not from the fields.
      Write();

      // return a new geometry
      var data = new AnalyticalMeshData(this);
      return new AnalyticalMeshObject(Geometry, data);
    }

    #endregion Constructors

    #region Methods

    protected override void Write()
    {
      base.Write();

      this.Set("ResultValues", ResultValues);
      // Write dereferences HBObject, so calling it on the Invalid instance throws.
      this.Set("HBObject", HBObject.ToJson());
      if (LegendParameter != null)
      {
        this.Set("Min", LegendParameter.Min);
        this.Set("Max", LegendParameter.Max);
      }
    }


    protected override void Read(ArchivableDictionary currentDicFromDoc)
    {
      var dict = currentDicFromDoc;

      base.Read(dict);

      HBObject = dict.TryGetString("HBObject", out string json)  ? Mesh3D.FromJson(json) : null;
      // ResultValues becomes null if the stored value is not an IList<double>, which then makes
      // IsValid false.
      ResultValues = dict.TryGetValue("ResultValues", out var rv) ? rv  as IList<double> : null;
      if (dict.TryGetDouble("Min", out var min))
      {
        // If Max is missing, max stays 0, while Min still comes from the file.
        dict.TryGetDouble("Max", out var max);
        LegendParameter = new LegendParameter(min, max);
      }
    }

    #endregion Methods

    /// <summary>
    /// Used for reference
    /// </summary>
    public static AnalyticalMeshData Invalid = new AnalyticalMeshData();
  }
}
