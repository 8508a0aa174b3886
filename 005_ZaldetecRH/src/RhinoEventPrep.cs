using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Core.Objects;

namespace Zaldetec.RH
{
  public class RhinoEventPrep
  {
    /// <summary>
    /// Groups of copy or mirror results, filled by both the Copy and Mirror paths. Each group holds
    /// the source objects, the copies created from them and the transform that was used; it stays
    /// null until the first group is added.
    /// </summary>
    public List<(RhinoObject[] sourceObj, List<RhinoObject> copiedObj, Transform transform)> CopiedObjs;

    /// <summary>
    /// Set by AddExplodeObj to whether the most recently passed object was a RoomObject, so it
    /// reflects only the last call.
    /// </summary>
    public bool IsCurrentExplodingRoom = false;

    // -------------------------------------------------------------

    private List<RhinoObject> HBObjects { get; } = new List<RhinoObject>();

    /// <summary>
    /// Transform recorded by AddTransformObj; it stays Transform.Unset until that method runs on a
    /// valid instance.
    /// </summary>
    public Transform Transfrom = Transform.Unset;

    private bool _isDuplicate = false;
    /// <summary>
    /// Transform recorded by SetDragAltDuplication when a drag produces duplicates.
    /// </summary>
    public Rhino.Geometry.Transform CopiedWithTransfrom = Rhino.Geometry.Transform.Unset;

    private bool _isUndelete = false;

    private bool _isHBAdded = false;

    private bool _isReplacedObj = false;

    private bool _isDragMoveElem = false;

    /// <summary>
    /// Maps each new brep made by Trim or Untrim to the Honeybee object it replaced; keyed by the
    /// new object.
    /// </summary>
    private Dictionary<BrepObject, HoneybeeBrepObject> _trimObjs
      = new Dictionary<BrepObject, HoneybeeBrepObject>();

    private string Command { get; }
    private uint BeginRuntimeSerialNumber { get; }

    public RhinoEventPrep() { }
    public RhinoEventPrep(CommandEventArgs e, uint beginRuntimeSerialNumber)
    {
      // A plug-in command becomes "PluginName.EnglishName", as in "SolidTools.MoveFace", and a
      // built-in command keeps its bare English name; every Is*Command predicate compares against
      // this form.
      Command = string.IsNullOrEmpty(e.CommandPluginName) ? e.CommandEnglishName : e.CommandPluginName + "." + e.CommandEnglishName;
      BeginRuntimeSerialNumber = beginRuntimeSerialNumber;
    }

    /// <summary>
    /// An instance made with the parameterless constructor has no command and a serial number of 0,
    /// so it is invalid and every Add and Get method does nothing or returns an empty result.
    /// </summary>
    public bool IsValid => !(string.IsNullOrEmpty(Command) || BeginRuntimeSerialNumber == 0);

    public bool IsDeleteCommand => Command == "Delete";
    public bool IsCutCommand => Command == "Cut";
    public bool IsExplodeCommand => Command == "Explode";
    public bool IsJoinCommand => Command == "Join";
    public bool IsRedoCommand => Command == "Redo";

    public bool IsUndoCommand => Command == "Undo";

    public bool IsZaldetecCommand =>
      IsValid ? Command.StartsWith(_pluginName) : false;

    /// <summary>
    /// Substring(0, 6) of "PO_AddApertures" is "PO_Add", so any plug-in command whose name contains
    /// that text counts as an add command.
    /// </summary>
    public bool IsZaldetecAddCommand =>
      IsZaldetecCommand ?
        Command.Contains("PO_AddApertures".Substring(0, 6))
        : false;

    public bool IsDragCommand => Command == "Drag";
    public bool IsGumballTransformCommand => Command == "GumballTransform";
    public bool IsPasteCommand => Command == "Paste";
    public bool IsCopyCommand => Command == "Copy";
    public bool IsScaleCommand => Command == "Scale" || Command == "Scale1D" || Command == "Scale2D";
    public bool IsMoveCommand => Command == "Move";
    public bool IsMoveElemCommand =>
      Command == "SolidTools.MoveFace" || Command == "SolidTools.MoveEdge";
    public bool IsMirrorCommand => Command == "Mirror";
    public bool IsRotateCommand => Command == "Rotate";
    public bool IsSplitFaceCommand => Command == "SolidTools.SplitFace";
    public bool IsMergeFaceCommand => Command == "SolidTools.MergeFace";
    public bool IsMergeAllCoplanarFacesCommand => Command == "MergeAllCoplanarFaces";
    public bool IsFlipCommand => Command == "Flip";
    public bool IsDirCommand => Command == "Dir";
    public bool IsCapCommand => Command == "Cap";
    public bool IsTrimCommand => Command == "Trim";
    public bool IsUntrimCommand => Command == "SolidTools.Untrim";
    /// <summary>
    /// Cut counts as a delete here, but GetAddedOrUpdatedObjs skips only the plain Delete command.
    /// </summary>
    public bool IsDelete => IsValid ? (IsDeleteCommand || IsCutCommand) : false;

    public bool IsUndelete => IsValid ? _isUndelete : false;

    public bool IsAdd => IsValid ? _isHBAdded : false;

    public bool IsDragMoveElem => IsValid ? _isDragMoveElem : false;

    public bool IsTransform { get; set; } = false;

    /// <summary>
    /// True when a drag or paste was flagged as a duplication, and also for every Copy command
    /// whether or not any copy was recorded.
    /// </summary>
    public bool IsDuplicate => 
      (IsValid && _isDuplicate) || (IsValid && IsCopyCommand) ;

    public bool IsCommandZaldetecCares =>
      IsValid ?
      (IsExplodeCommand ||
      IsJoinCommand ||
      IsZaldetecCommand ||
      IsDragCommand ||
      IsGumballTransformCommand ||
      IsFlipCommand ||
      IsDirCommand ||
      IsPasteCommand ||
      IsCopyCommand ||
      IsScaleCommand ||
      IsCapCommand ||
      IsTrimCommand ||
      IsUntrimCommand ||
      IsMirrorCommand ||
      IsUndoCommand ||
      IsRedoCommand ||
      IsMoveCommand ||
      IsMoveElemCommand ||
      IsRotateCommand ||
      IsSplitFaceCommand ||
      IsMergeFaceCommand ||
      IsMergeAllCoplanarFacesCommand ||
        IsDelete ||
        IsUndelete ||
        IsAdd ||
        IsTransform ||
        IsDuplicate)
      : false;

    internal static bool CheckIfCommandZaldetecCares(CommandEventArgs e)
    {
      // A serial number of 1 only satisfies the nonzero check in IsValid, which lets the command
      // name be tested before any real serial number exists.
      var prep = new RhinoEventPrep(e, 1);
      return prep.IsCommandZaldetecCares;
    }

    public bool Validate(uint runtimeEnd)
    {
      // The command counts as having produced something only when the document's serial counter
      // moved past the starting value; for example, a start of 100 with an end of 100 gives false.
      return IsValid ? BeginRuntimeSerialNumber < runtimeEnd : false;
    }

    public void AddTransformObj(IEnumerable<HoneybeeBrepObject> objs, Transform trans)
    {
      if (!IsValid) return;

      IsTransform = true;
      HBObjects.AddRange(objs);
      Transfrom = trans;
    }

    public List<RhinoObject> GetTransformedObjs(uint runtimeEnd)
    {
      var objs = new List<RhinoObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsTransform)
      {
        // Returns the shared list itself rather than a copy, so it also holds any objects recorded
        // by other Add methods on this instance.
        objs = HBObjects;
      }

      return objs;
    }

    public void SetDragAltDuplication(Transform transform)
    {
      if (!IsValid) return;
      if (!IsDragCommand) return;

      _isDuplicate = true;
      CopiedWithTransfrom = transform;
    }

    public void SetPasteDuplication()
    {
      if (!IsValid) return;
      if (!IsPasteCommand) return;

      _isDuplicate = true;
    }

    public void AddCopyCommandTransform(
      RhinoObject[] sourceObjs,
      Transform transform)
    {
      if (!IsValid) return;
      if (!IsCopyCommand) return;

      _isDuplicate = true;

      // Later results are attached to the group by AddCopyCommandTransformedObjs, so this must run
      // before the copies arrive.
      CopiedObjs = CopiedObjs ?? new List<(RhinoObject[], List<RhinoObject>, Transform)>();
      CopiedObjs.Add((sourceObjs, new List<RhinoObject>(), transform));
    }

    public void AddCopyCommandTransformedObjs(RhinoObject copiedObj)
    {
      if (!IsValid) return;
      if (!IsCopyCommand) return;

      // On an empty list LastOrDefault yields a default tuple whose copiedObj is null, so nothing
      // is added. When a group exists, the tuple is a copy, but its list is the same object stored
      // in CopiedObjs, so the Add lands in the stored group.
      var isLast = CopiedObjs?.LastOrDefault();
      if (isLast == null) return;

      isLast?.copiedObj?.Add(copiedObj);
    }

    public List<(RhinoObject[], List<RhinoObject>, Transform)> GetCopyCommandObjs()
    {
      // Hands over the collected groups and resets the field, so a second call returns null until
      // new groups are added. The Mirror path shares the same field.
      var copy = CopiedObjs;
      CopiedObjs = null;

      return copy;
    }

    public void AddDeletedObj(RhinoObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);
    }

    public void AddUndeletedObj(RhinoObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);

      // The undelete flag stays set for the rest of this instance unless AddTrimUntrimmedObj
      // clears it.
      _isUndelete = true;
    }

    public List<RhinoObject> GetDeletedObjs(uint runtimeEnd)
    {
      var objs = new List<RhinoObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      // Join also reports the shared list as deleted, because joining replaces its inputs.
      if (IsDelete || IsJoinCommand)
      {
        objs = HBObjects;
      }

      return objs;
    }

    public List<RhinoObject> GetUndeletedObjs(uint runtimeEnd)
    {
      var objs = new List<RhinoObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsUndelete)
      {
        objs = HBObjects;
      }

      return objs;
    }

    public void AddNewAddedObj()
    {
      if (!IsValid) return;

      _isHBAdded = true;
    }

    public void AddDragMovedElemObj(HoneybeeBrepObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);

      _isDragMoveElem = true;
    }

    public List<HoneybeeBrepObject> GetDragMovedElemObjs(uint runtimeEnd)
    {
      var objs = new List<HoneybeeBrepObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      // Not limited to a command name; returns every HoneybeeBrepObject recorded by any Add
      // method, including those added as transformed, deleted or merged.
      objs = HBObjects.OfType<HoneybeeBrepObject>().ToList();


      return objs;
    }

    public void AddMovedElemObj(HoneybeeBrepObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);
    }

    public List<HoneybeeBrepObject> GetMovedElemObjs(uint runtimeEnd)
    {
      var objs = new List<HoneybeeBrepObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      // Reads the same shared list as GetDragMovedElemObjs, so both getters return the same
      // objects.
      objs = HBObjects.OfType<HoneybeeBrepObject>().ToList();


      return objs;
    }

    public void AddMirrorObj(RhinoObject[] objs, Transform trans)
    {
      if (!IsValid) return;
      if (!IsMirrorCommand) return;

      CopiedObjs = CopiedObjs ?? new List<(RhinoObject[], List<RhinoObject>, Transform)>();
      CopiedObjs.Add((objs, new List<RhinoObject>(), trans));
    }

    public void AddMirrorredObjs(RhinoObject copiedObj)
    {
      if (!IsValid) return;
      if (!IsMirrorCommand) return;

      var isLast = CopiedObjs?.LastOrDefault();
      if (isLast == null) return;
      isLast?.copiedObj?.Add(copiedObj);
    }

    public List<(RhinoObject[], List<RhinoObject>, Transform)> GetMirrorObjs()
    {
      var copy = CopiedObjs;
      CopiedObjs = null;

      return copy;
    }

    public void AddObjBeforeMergeFace(Core.Objects.HoneybeeBrepObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);
    }

    public List<Core.Objects.HoneybeeBrepObject> GetObjsBeforeMergeFace(uint runtimeEnd)
    {
      var objs = new List<HoneybeeBrepObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsMergeFaceCommand || IsMergeAllCoplanarFacesCommand)
      {
        objs = HBObjects.OfType<HoneybeeBrepObject>().ToList();
      }

      return objs;
    }

    public void AddExplodeObj(RhinoObject obj)
    {
      if (!IsValid) return;

      // Non-room objects are not stored; only rooms are kept for GetExplodRms.
      IsCurrentExplodingRoom = obj is RoomObject;

      if (IsCurrentExplodingRoom)
      {
        HBObjects.Add(obj);
      }
    }

    public List<RoomObject> GetExplodRms(uint runtimeEnd)
    {
      var objs = new List<RoomObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsExplodeCommand)
      {
        objs = HBObjects.OfType<RoomObject>().ToList();
      }

      return objs;
    }

    public List<RhinoObject> GetExplodedObjs(uint runtimeEnd)
    {
      var currObjs = new List<RhinoObject>();

      if (!IsValid) return currObjs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return currObjs;

      if (IsExplodeCommand)
      {
        // Returns the recorded entries that are not rooms, which can only come from the other Add
        // methods that write to the shared list.
        currObjs = HBObjects.Where(c => !(c is RoomObject)).ToList(); 
      }

      return currObjs;
    }

    public void AddFlipedObj(RhinoObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);
    }

    public List<RhinoObject> GetFlipedObjs(uint runtimeEnd)
    {
      var objs = new List<RhinoObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsFlipCommand || IsDirCommand)
      {
        // Dir is treated like Flip, because both reverse an object's direction.
        objs = HBObjects;
      }

      return objs;
    }

    public void AddCappedObj(RoomObject obj)
    {
      if (!IsValid) return;

      HBObjects.Add(obj);
    }

    public List<RoomObject> GetCappedObjs(uint runtimeEnd)
    {
      var objs = new List<RoomObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsCapCommand)
      {
        objs = HBObjects.OfType<RoomObject>().ToList();
      }

      return objs;
    }

    public void AddTrimUntrimmedObj(
      HoneybeeBrepObject oldObj,
      BrepObject newObj)
    {
      if (!IsValid) return;

      // Dictionary.Add throws if the same new brep is recorded twice.
      _trimObjs.Add(newObj, oldObj);
      // Clears the undelete flag so that Trim or Untrim, which add objects back, are not reported
      // through GetUndeletedObjs.
      _isUndelete = false;
    }

    public Dictionary<BrepObject, HoneybeeBrepObject> GetTrimUntrimmedObjs(uint runtimeEnd)
    {
      var objs = new Dictionary<BrepObject, HoneybeeBrepObject>();

      if (!IsValid) return objs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return objs;

      if (IsTrimCommand || IsUntrimCommand)
      {
        objs = _trimObjs;
      }

      return objs;
    }

    public List<RhinoObject> GetAddedOrUpdatedObjs(RhinoDoc doc, uint runtimeEnd)
    {
      var currObjs = new List<RhinoObject>(); ;

      if (!IsValid) return currObjs;
      if (doc is null) return currObjs;
      if (!(BeginRuntimeSerialNumber < runtimeEnd)) return currObjs;
      if (IsDeleteCommand) return currObjs;

      // Every serial number from the start (inclusive) up to the end (exclusive) is looked up;
      // with a start of 100 and an end of 103, ids 100, 101 and 102 are checked. Ids with no live
      // object are skipped.
      for (uint id = BeginRuntimeSerialNumber; id < runtimeEnd; id++)
      {
        var newObj = doc.Objects.Find(id);
        if (newObj != null)
          currObjs.Add(newObj);
      }

      return currObjs;
    }

    /// <summary>
    /// The assembly name is the prefix that marks this plug-in's own commands in IsZaldetecCommand.
    /// </summary>
    private static string _pluginName = typeof(RhinoEventPrep).Assembly.GetName().Name;
  }
}
