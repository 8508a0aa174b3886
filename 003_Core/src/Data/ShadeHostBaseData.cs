/*
 * Keeps two lists of shade object references for a host, one indoor and one outdoor, and mirrors
 * them into the dictionary under "IndoorShadeObjRefs" and "OutdoorShadeObjRefs". The add and clear
 * methods update the dictionary at once. Write stores both lists, and Read restores them, using
 * empty lists for missing keys. The filtered views keep only references that pass IsShade, and
 * GetHBShade converts those into Honeybee shades through their shade objects.
 */
using Core.Entity;
using Rhino.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Core.Data
{
  /// <summary>
  /// This class is a base class for sharing functionality among all the host data.
  /// </summary>
  [System.Runtime.InteropServices.Guid("29618087-7F0B-4DB7-AA5C-BC8677EFA9C3")]
  public class ShadeHostBaseData : HoneybeeBaseData
  {
    public List<Rhino.DocObjects.ObjRef> IndoorShadeObjRefs { get; private set; } = new List<Rhino.DocObjects.ObjRef>();

    /// <summary>
    /// Builds a new filtered list on each access and leaves the stored list untouched.
    /// </summary>
    public List<Rhino.DocObjects.ObjRef> IndoorShadeObjRefsWithoutHistory =>
      IndoorShadeObjRefs
      .Where(b => b.IsShade()).ToList();

    public List<Rhino.DocObjects.ObjRef> OutdoorShadeObjRefs
    {
      get;
      private set;
    } = new List<Rhino.DocObjects.ObjRef>();

    public List<Rhino.DocObjects.ObjRef> OutdoorShadeObjRefsWithoutHistory =>
      OutdoorShadeObjRefs
      .Where(b => b.IsShade()).ToList();

    /// <summary>
    /// The as cast yields null entries for referenced objects that are not ShadeObject instances.
    /// </summary>
    public List<Objects.ShadeObject> IndoorShadeObjects => IndoorShadeObjRefsWithoutHistory.Select(b => b.Object() as Objects.ShadeObject).ToList();

    public List<Objects.ShadeObject> OutdoorShadeObjects => OutdoorShadeObjRefsWithoutHistory.Select(b => b.Object() as Objects.ShadeObject).ToList();

    #region Methods

    /// <summary>
    /// Replaces both lists with their filtered copies; the dictionary keeps the earlier lists until
    /// Write runs.
    /// </summary>
    public virtual void CleanHistory()
    {
      IndoorShadeObjRefs = IndoorShadeObjRefsWithoutHistory;
      OutdoorShadeObjRefs = OutdoorShadeObjRefsWithoutHistory;
    }

    public void ClearAllShades()
    {
      IndoorShadeObjRefs = new List<Rhino.DocObjects.ObjRef>();
      OutdoorShadeObjRefs = new List<Rhino.DocObjects.ObjRef>();
      Set("IndoorShadeObjRefs", IndoorShadeObjRefs);
      Set("OutdoorShadeObjRefs", OutdoorShadeObjRefs);
    }

    public void AddShades(List<Rhino.DocObjects.ObjRef> shadeObjs, bool isIndoor)
    {
      if (isIndoor)
      {
        AddIndoorShades(shadeObjs);
        return;
      }
      AddOutoorShades(shadeObjs);
    }

    public void AddShades(List<Objects.ShadeObject> shadeObjs, bool isIndoor)
    {
      // Each shade object becomes a reference that holds only its Id.
      var objRefs = shadeObjs.Select(b => new Rhino.DocObjects.ObjRef(b.Id)).ToList();
      AddShades(objRefs, isIndoor);
    }

    private void AddIndoorShades(IEnumerable<Rhino.DocObjects.ObjRef> shades)
    {
      // Appends without checking for duplicates, so adding the same reference twice keeps both
      // entries.
      IndoorShadeObjRefs.AddRange(shades);
      Set("IndoorShadeObjRefs", IndoorShadeObjRefs);
    }

    private void AddOutoorShades(IEnumerable<Rhino.DocObjects.ObjRef> newShades)
    {
      OutdoorShadeObjRefs.AddRange(newShades);
      Set("OutdoorShadeObjRefs", OutdoorShadeObjRefs);
    }
    #endregion Methods

    #region RhinoCommon I/O

    protected override void Write()
    {
      base.Write();
      
      Set("IndoorShadeObjRefs", IndoorShadeObjRefs);
      Set("OutdoorShadeObjRefs", OutdoorShadeObjRefs);
    }

    protected override void Read(ArchivableDictionary currentDicFromDoc)
    {
      var dic = currentDicFromDoc;

      base.Read(dic);

      // A missing key yields an empty list, and a stored value is copied into a new list.
      IndoorShadeObjRefs =
        dic.TryGetValue("IndoorShadeObjRefs", out var indoorShadeObjRefs) ?
              ((indoorShadeObjRefs) as IEnumerable<Rhino.DocObjects.ObjRef>).ToList() : new List<Rhino.DocObjects.ObjRef>();
      OutdoorShadeObjRefs =
        dic.TryGetValue("OutdoorShadeObjRefs", out var outdoorSensorObjRefs) ?
        ((outdoorSensorObjRefs) as IEnumerable<Rhino.DocObjects.ObjRef>).ToList() : new List<Rhino.DocObjects.ObjRef>();
    }

    public List<HoneybeeSchema.Shade> GetHBShade(bool indoor)
    {
      if (indoor)
      {
        // Each filtered reference is resolved to its shade object, which is then converted to a
        // Honeybee shade.
        return IndoorShadeObjRefsWithoutHistory.Select(
          b => b.Object() as Objects.ShadeObject)
          .Select(b => b.ToHBObject()).ToList();
      }

      return OutdoorShadeObjRefsWithoutHistory.Select(
        b => b.Object() as Objects.ShadeObject)
        .Select(b => b.ToHBObject()).ToList();
    }

    #endregion RhinoCommon I/O
  }
}
