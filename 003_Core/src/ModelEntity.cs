/*
 * Keeps one Honeybee energy and radiance model in step with a Rhino document. The schema model's
 * identifier, display name, user data and resource properties live in HBObject, while geometry is
 * tracked as one list of ObjRefs per object kind plus an identifier-to-Guid map. Document-level
 * calls (Add<T>, Delete<T>, Update<T> and the model-level Add) first change the Rhino document,
 * then hand the objects to the low-level Add, Delete and Update, which edit the lists and map
 * through GetObjRefsBasedType and raise the static End* events. Each document-level change opens
 * an undo record and attaches a custom undo event whose closures repeat or reverse those list
 * edits. GetHBModel rebuilds a schema model by converting the tracked objects back, the archive
 * methods store the whole state as one dictionary, and ReopenModel turns plain document objects
 * that carry Honeybee data back into Honeybee objects.
 */
using HoneybeeSchema;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Honeybee.UI;
using Core.Data;
using Core.Entity;
using Core.Runner;
using UnitsNet;
using File = System.IO.File;
using Core.Objects;
using Honeybee.UI.Dialogs;
using Rhino.Render;

namespace Core
{
    /// <summary>
    /// One instance per Honeybee model; ModelEntityTable holds instances keyed by model identifier
    /// (see AddToDocument), and CurrentModel reads the table's current entry.
    /// </summary>
    public class ModelEntity
    {
        /// <summary>
        /// Bit flags used as a filter by GetHBModel. Each member is a distinct power of two, so
        /// kinds combine with |: Room | Shade = 1 | 16 = 17, and HasFlag(Room) and HasFlag(Shade)
        /// are both true for 17.
        /// </summary>
        [Flags]
        public enum ObjectType : Int16
        {
            None = 0,
            Room = 1,
            OrphanedFace = 2,
            Aperture = 4,
            Door = 8,
            Shade = 16,
            SensorGrid = 32,
            View = 64,
            AnalyticalMesh = 128,
            Model = 256,
            /// <summary>
            /// Int16.MaxValue is 32767, which has every bit from 1 through 16384 set, so HasFlag
            /// returns true for each named kind.
            /// </summary>
            AnyObject = Int16.MaxValue
        }

        public enum ResourceObjectType
        {
            None,
            Material,
            Construction,
            ConstructionSet,
            ScheduleTypeLimit,
            Schedule,
            ProgramType,
            Hvac,
            Shw,
            Modifier,
            ModifierSet
        }

        /// <summary>
        /// Lazily built caches behind SystemEnergyLib and SystemRadianceLib; being static, they are
        /// shared by every instance and filled on first read.
        /// </summary>
        private static ModelEnergyProperties _systemEnergyLib;
        private static ModelRadianceProperties _systemRadianceLib;

        /// <summary>
        /// Reads the table on every access, so it follows whichever model the table currently marks
        /// as current.
        /// </summary>
        public static ModelEntity CurrentModel => ModelEntityTable.Instance.CurrentModelEntity;
        /// <summary>
        /// GetHBModel does not read geometry from this object; it rebuilds rooms, orphaned objects,
        /// grids and views from the ObjRef lists and takes only identity, user data and properties
        /// from here.
        /// </summary>
        private HoneybeeSchema.Model HBObject { get; set; }
        /// <summary>
        /// Builds a new duplicate on every read, unlike HBModelProperties, which hands out the live
        /// properties object.
        /// </summary>
        public HoneybeeSchema.Model HBObjectCopy => HBObject.DuplicateModel();
        public HoneybeeSchema.ModelProperties HBModelProperties => HBObject.Properties;
        public string ModelNameID => HBObject.Identifier;
        public string ModelDisplayName => HBObject.DisplayName;
        /// <summary>
        /// Filled by the low-level Add and Update and by RecreateHBObjs, and replaced by an empty
        /// map in ResetModelProperties(Model). Add and Update give sensor grids and analytical
        /// meshes no entry because GetObjRefsBasedType leaves their identifier empty, while
        /// RecreateHBObjs does record sensor grids.
        /// </summary>
        public Dictionary<string,Guid> HBIDGuidMap { get; private set; }
        public SimulationParameter SimulationParameter { get; private set; } = new SimulationParameter();
        /// <summary>
        /// Defaults to the literal text NotAssigned rather than null; Duplicate copies it and
        /// Serialize stores it.
        /// </summary>
        public string EPWFilePath { get; set; } = "NotAssigned";
        /// <summary>
        /// Serialized as a list of JSON strings; Duplicate does not carry it over, so a duplicate
        /// starts with an empty list.
        /// </summary>
        public List<JobResultPackage> ResultPackages { get; set; } = new();

        /// <summary>
        /// Backing lists, one per object kind; GetObjRefsBasedType hands these very lists to Add,
        /// Delete and Update, which edit them in place. Entries may point at objects that no longer
        /// pass the kind check, and the public views below filter those out.
        /// </summary>
        private List<ObjRef> _rooms = new List<ObjRef>();
        private List<ObjRef> _orphanedFaces = new List<ObjRef>();
        private List<ObjRef> _orphanedShades = new List<ObjRef>();
        private List<ObjRef> _orphanedApertures = new List<ObjRef>();
        private List<ObjRef> _orphanedDoors = new List<ObjRef>();
        private List<ObjRef> _sensorGrids = new List<ObjRef>();
        private List<ObjRef> _views = new List<ObjRef>();
        private List<ObjRef> _analyticalMeshs = new List<ObjRef>();
        
        /// <summary>
        /// Legend settings keyed by a caller-chosen string; archived as two parallel lists, one of
        /// keys and one of JSON values.
        /// </summary>
        private Dictionary<string, LegendParameter> _legendCache = new Dictionary<string, LegendParameter>();

        /// <summary>
        /// Static, so a subscriber hears changes from every ModelEntity; they are raised with a
        /// null sender and an HBObjsEventArgs carrying the affected objects.
        /// </summary>
        public static event EventHandler<HBObjsEventArgs> EndAddingObjects;
        public static event EventHandler<HBObjsEventArgs> EndDeletingObjects;
        public static event EventHandler<HBObjsEventArgs> EndUpdatingObjects;
        public static event EventHandler<HBObjsEventArgs> EndTransformObjects;

        public static void OnEndAddingObjects(HBObjsEventArgs arg)
        {
            // The static raisers let other code fire the same events with a null sender, matching
            // how the instance methods raise them.
            EndAddingObjects?.Invoke(null, arg);
        }

        public static void OnEndDeletingObjects(HBObjsEventArgs arg)
        {
            EndDeletingObjects?.Invoke(null, arg);
        }

        public static void OnEndUpdatingObjects(HBObjsEventArgs arg)
        {
            EndUpdatingObjects?.Invoke(null, arg);
        }

        public static void OnEndTransformObjects(HBObjsEventArgs arg)
        {
            EndTransformObjects?.Invoke(null, arg);
        }
        /// <summary>
        /// Slots that the closures built by Add&lt;T&gt;, Delete&lt;T&gt; and Update&lt;T&gt; fill
        /// with the pending counter action; this class only assigns them and never runs them.
        /// </summary>
        public static Action AwaitingUndoAction { get; set; }
        public static Action AwaitingRedoAction { get; set; }

        public static bool IsTakingOverTransform { get; set; } = false;

        public static ModelEnergyProperties SystemEnergyLib
        {
            get 
            {
                // Built once on first read by merging the standard and user energy libraries onto
                // the defaults, then cached for the life of the process, so later changes to those
                // libraries are not picked up.
                if (_systemEnergyLib is null)
                {
                    /* Here we only combine standard and userlib because idfbuilder generates 
                     * some energy resources, we don't want to overwrite by accident.
                     */
                    ModelEnergyProperties lib = ModelEnergyProperties.Default;
                    lib.MergeWith(HoneybeeSchema.Helper.EnergyLibrary.StandardEnergyLibrary);
                    lib.MergeWith(HoneybeeSchema.Helper.EnergyLibrary.UserEnergyLibrary);
                    _systemEnergyLib = lib;
                }
                return _systemEnergyLib;
            }
        }

        public static ModelRadianceProperties SystemRadianceLib
        {
            get 
            {
                // Same lazy pattern as SystemEnergyLib, but only the user radiance library is
                // merged onto the defaults.
                if (_systemRadianceLib is null)
                {
                    ModelRadianceProperties lib = ModelRadianceProperties.Default;
                    lib.MergeWith(HoneybeeSchema.Helper.EnergyLibrary.UserRadianceLibrary);
                    _systemRadianceLib = lib;
                }
                return _systemRadianceLib;
            } 
        }

        /// <summary>
        /// Each view filters its backing list through the matching EntityHelper check and returns a
        /// new read-only copy. Every read therefore costs a scan, and a later edit to the backing
        /// list does not change a result already returned.
        /// </summary>
        public IReadOnlyList<ObjRef> Rooms => _rooms.Where(b => EntityHelper.IsRoom(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> OrphanedFaces => _orphanedFaces.Where(b => EntityHelper.IsOrphanedFace(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> OrphanedShades => _orphanedShades.Where(b => EntityHelper.IsShade(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> OrphanedApertures => _orphanedApertures.Where(b => EntityHelper.IsAperture(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> OrphanedDoors => _orphanedDoors.Where(b => EntityHelper.IsDoor(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> SensorGrids => _sensorGrids.Where(b => EntityHelper.IsSensorGrid(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> Views => _views.Where(b => EntityHelper.IsRadianceView(b)).ToList().AsReadOnly();
        public IReadOnlyList<ObjRef> AnalyticalMeshs => _analyticalMeshs.Where(b => EntityHelper.IsAnalyticalMesh(b)).ToList().AsReadOnly();

        /// <summary>
        /// Resolves each filtered ObjRef to its document object and keeps only objects of the
        /// expected Honeybee type; a reference whose Object() is null or of another type drops out
        /// through OfType.
        /// </summary>
        public IReadOnlyList<RoomObject> RoomObjects => Rooms.Select(b => b.Object()).OfType<RoomObject>().ToList().AsReadOnly();
        public IReadOnlyList<OrphanedFaceObject> OrphanedFaceObjects => OrphanedFaces.Select(b => b.Object()).OfType<OrphanedFaceObject>().ToList().AsReadOnly();
        public IReadOnlyList<ShadeObject> OrphanedShadeObjects => OrphanedShades.Select(b => b.Object()).OfType<ShadeObject>().ToList().AsReadOnly();
        public IReadOnlyList<ApertureObject> OrphanedApertureObjects=> OrphanedApertures.Select(b => b.Object()).OfType<ApertureObject>().ToList().AsReadOnly();
        public IReadOnlyList<DoorObject> OrphanedDoorObjects => OrphanedDoors.Select(b => b.Object()).OfType<DoorObject>().ToList().AsReadOnly();
        public IReadOnlyList<SensorGridObject> SensorGridObjects => SensorGrids.Select(b => b.Object()).OfType<SensorGridObject>().ToList().AsReadOnly();
        public IReadOnlyList<ViewObject> ViewObjects => Views.Select(b => b.Object()).OfType<ViewObject>().ToList().AsReadOnly();
        public IReadOnlyList<AnalyticalMeshObject> AnalyticalMeshObjects => AnalyticalMeshs.Select(b => b.Object()).OfType<AnalyticalMeshObject>().ToList().AsReadOnly();

        /// <summary>
        /// Concatenates the raw backing lists without the kind checks, so unlike the views above it
        /// can include entries that fail them.
        /// </summary>
        public IReadOnlyList<ObjRef> AllObjects => _rooms.Concat(_orphanedApertures)
                                                         .Concat(_orphanedDoors)
                                                         .Concat(_orphanedFaces)
                                                         .Concat(_orphanedShades)
                                                         .Concat(_sensorGrids)
                                                         .Concat(_views)
                                                         .Concat(_analyticalMeshs).ToList().AsReadOnly();
        public ModelEntity(HoneybeeSchema.Model hbModel = null)
        {
            // A null model gives a new empty model; see ResetModelProperties.
            ResetModelProperties(hbModel);
        }

        public void ResetModelProperties(HoneybeeSchema.Model hbModel)
        {
            // Without an input, the identifier is Model_ followed by a new Guid and the display
            // name is Unnamed.
            var model = hbModel ?? new HoneybeeSchema.Model($"Model_{Guid.NewGuid()}", new HoneybeeSchema.ModelProperties(), "Unnamed");
            // Missing energy and radiance properties are filled so that later reads such as
            // GetEnergyConstruction and the grid and view assignments in GetHBModel find them set.
            // This writes into the caller's model object.
            model.Properties.Energy = model.Properties.Energy ?? HoneybeeSchema.ModelEnergyProperties.Default;
            model.Properties.Radiance = model.Properties.Radiance ?? HoneybeeSchema.ModelRadianceProperties.Default;
            HBObject = model;
            // Replacing the model always starts a new empty identifier map, which is why the undo
            // closure in the model-level Add saves the old map and puts it back.
            HBIDGuidMap = new Dictionary<string, Guid>();
        }

        public void ResetModelProperties(HoneybeeSchema.ModelProperties hbModelProp)
        {
            // Swaps only the properties; the model, its identifier and HBIDGuidMap stay as they
            // are. The argument is filled with defaults in place and then kept, not copied.
            hbModelProp.Energy = hbModelProp.Energy ?? HoneybeeSchema.ModelEnergyProperties.Default;
            hbModelProp.Radiance = hbModelProp.Radiance ?? HoneybeeSchema.ModelRadianceProperties.Default;
            HBObject.Properties = hbModelProp;
        }

        // Honeybee Properties----------------------}
        public void MergeModelProperties(HoneybeeSchema.Model hbModel)
        {
            // Folds hbModel's resource properties into the live model; how same-identifier
            // resources are resolved is decided by HoneybeeSchema's merge.
            HBObject.MergeModelProperties(hbModel);
        }

        public void MergeModelProperties(HoneybeeSchema.ModelProperties hbModelProp)
        {
            HBObject.Properties.MergeWith(hbModelProp);
        }

        public void AddToDocument(ModelEntityTable documentModelEntityTable)
        {
            ModelEntityTable m = documentModelEntityTable;
            // Registers this instance under its model identifier only when no entry has that key
            // yet; if one exists, the existing entry stays and the call does nothing.
            if (!m.Keys.Any(b => b == this.ModelNameID))
                m.Add(ModelNameID, this);
        }

        #region Check Methods
        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public bool IsValid => true;

        #endregion

        #region Create Methods
        public ModelEntity Duplicate()
        {
            // Copies the schema model and the simulation parameter by a JSON round trip, so the
            // new entity gets its own objects rather than sharing these.
            string hbJson = HBObject.ToJson();
            HoneybeeSchema.Model newModel = HoneybeeSchema.Model.FromJson(hbJson);
            string simulationParamJson = SimulationParameter.ToJson();
            var simuParam = HoneybeeSchema.SimulationParameter.FromJson(simulationParamJson);
            var modelEntity = new ModelEntity(newModel);
            modelEntity.SimulationParameter = simuParam;
            modelEntity.EPWFilePath = EPWFilePath;
            // The ObjRef lists are new lists built from the filtered views, which copies the
            // references and drops entries that fail the kind checks. The ObjRef instances and the
            // LegendParameter values are shared with this entity, HBIDGuidMap starts empty through
            // the constructor, and ResultPackages keeps its default.
            modelEntity._rooms = new List<ObjRef>(Rooms);
            modelEntity._orphanedFaces = new List<ObjRef>(OrphanedFaces);
            modelEntity._orphanedShades = new List<ObjRef>(OrphanedShades);
            modelEntity._orphanedApertures = new List<ObjRef>(OrphanedApertures);
            modelEntity._orphanedDoors = new List<ObjRef>(OrphanedDoors);
            modelEntity._sensorGrids = new List<ObjRef>(SensorGrids);
            modelEntity._views = new List<ObjRef>(Views);
            modelEntity._analyticalMeshs = new List<ObjRef>(AnalyticalMeshs);
            modelEntity._legendCache = new Dictionary<string, LegendParameter>(_legendCache);
            return modelEntity;
        }

        /// <summary>
        /// Remove history baked in object
        /// </summary>
        public void CleanHistory()
        {
            // Rebuilds each backing list from its filtered view, which drops references that no
            // longer pass their kind check.
            _rooms = Rooms.ToList();
            _orphanedFaces = OrphanedFaces.ToList();
            _orphanedShades = OrphanedShades.ToList();
            _orphanedApertures = OrphanedApertures.ToList();
            _orphanedDoors = OrphanedDoors.ToList();
            _sensorGrids = SensorGrids.ToList();
            _views = Views.ToList();
            _analyticalMeshs = AnalyticalMeshs.ToList();

            // Each remaining room object then clears its own history; the IsRoom check repeats the
            // filter already applied by Rooms.
            foreach (var item in Rooms)
            {
                if (!EntityHelper.IsRoom(item)) continue;
                (item.Object() as RoomObject).CleanHistory();
            }
        }
        #endregion

        #region Read and Write
        public bool ReadArchive(BinaryArchiveReader archive)
        {
            // Only chunk version 1.0 is deserialized; any other version leaves the entity
            // unchanged, and the return value reflects only whether the archive reported a read
            // error.
            archive.Read3dmChunkVersion(out int majorVersion, out int minorVersion);
            if (majorVersion == 1 && minorVersion == 0)
            {
                var dictionary = archive.ReadDictionary();
                Deserialize(dictionary);
            }
            return !archive.ReadErrorOccured;
        }

        public bool WriteToArchive(BinaryArchiveWriter archive)
        {
            /*  Revision History
              * 
              * 1.0:   - Inital file
              */
            archive.Write3dmChunkVersion(1, 0);
            // The chunk version is written before the dictionary because ReadArchive reads them in
            // that order and uses the version to decide whether to read the dictionary at all.
            var dictionary = Serialize();
            archive.WriteDictionary(dictionary);
            return !archive.WriteErrorOccured;
        }

        private ArchivableDictionary Serialize()
        {
            // Stores the schema model and simulation parameter as JSON strings, the ObjRef lists
            // through their filtered views, and the legend cache as two lists whose positions pair
            // keys with values.
            var dictionary = new ArchivableDictionary();
            dictionary.Set("HBObject", HBObject.ToJson());
            dictionary.Set("SimulationParameter", SimulationParameter.ToJson());
            dictionary.Set("EPWFilePath", EPWFilePath);

            // Distinct keeps the first of any references ObjRefComparer treats as equal, so a list
            // holding the same object twice is stored once.
            dictionary.Set("Rooms", Rooms.Distinct(ObjRefComparer.Instance));
            dictionary.Set("OrphanedApertures", OrphanedApertures.Distinct(ObjRefComparer.Instance));
            dictionary.Set("OrphanedDoors", OrphanedDoors.Distinct(ObjRefComparer.Instance));
            dictionary.Set("OrphanedFaces", OrphanedFaces.Distinct(ObjRefComparer.Instance));
            dictionary.Set("OrphanedShades", OrphanedShades.Distinct(ObjRefComparer.Instance));
            dictionary.Set("SensorGrids", SensorGrids.Distinct(ObjRefComparer.Instance));
            dictionary.Set("Views", Views.Distinct(ObjRefComparer.Instance));
            dictionary.Set("AnalyticalMeshs", AnalyticalMeshs.Distinct(ObjRefComparer.Instance));
            // Keys and Values of one unchanged dictionary enumerate in matching order, which lets
            // Deserialize pair them back by position.
            dictionary.Set("_legendCache_Keys", _legendCache.Keys);
            dictionary.Set("_legendCache_Values", _legendCache.Values.Select(b=>b.ToJson()));
            var jobs = ResultPackages.Select(b => b.ToJson());
            dictionary.Set("ResultPackages", jobs);
            return dictionary;
        }

        private void Deserialize(ArchivableDictionary dictionary)
        {
            var d = dictionary;
            // HBObject, SimulationParameter and EPWFilePath are read with the indexer and must be
            // present. HBObject is assigned directly rather than through ResetModelProperties, so
            // missing Energy or Radiance properties are not filled here, and HBIDGuidMap is not
            // rebuilt; ReopenModel fills it from the document.
            HBObject = HoneybeeSchema.Model.FromJson(d["HBObject"].ToString());
            SimulationParameter = HoneybeeSchema.SimulationParameter.FromJson(d["SimulationParameter"].ToString());
            EPWFilePath = d["EPWFilePath"].ToString();
            _rooms = ReadObjRefs(d, "Rooms");
            _orphanedApertures = ReadObjRefs(d, "OrphanedApertures");
            _orphanedDoors = ReadObjRefs(d, "OrphanedDoors");
            _orphanedFaces = ReadObjRefs(d, "OrphanedFaces");
            _orphanedShades = ReadObjRefs(d, "OrphanedShades");
            _sensorGrids = ReadObjRefs(d, "SensorGrids");
            _views = ReadObjRefs(d, "Views");
            _analyticalMeshs = ReadObjRefs(d, "AnalyticalMeshs");

            // Archives without result packages or legend entries load with empty lists through
            // TryGetValue.
            var jsons = d.TryGetValue("ResultPackages", out var obj) ?
                (obj as IEnumerable<string>).ToList() : new List<string>();
            ResultPackages = jsons.Select(b => JobResultPackage.FromJson(b)).ToList();
            var legendKeys = d.TryGetValue("_legendCache_Keys", out var obj1) ?
                (obj1 as IEnumerable<string>).ToList() : new List<string>();
            var legendJsons = d.TryGetValue("_legendCache_Values", out var obj2) ?
                (obj2 as IEnumerable<string>).ToList() : new List<string>();
            var legendParams = legendJsons.Select(b => LegendParameter.FromJson(b));
            // Zip pairs keys and values by position and stops at the shorter list; keys written by
            // Serialize come from a dictionary and so are unique, which ToDictionary requires.
            _legendCache = legendKeys.Zip(legendParams, (k, v) => new { k, v })
                .ToDictionary(b => b.k, b => b.v);
        }
        #endregion

        #region Get Methods

        /// <summary>
        /// Get a HB model with default properties
        /// </summary>
        /// <returns></returns>
        public HoneybeeSchema.Model GetHBModelWithPropertiesOnly()
            => GetHBModelWithPropertiesOnly(true,true);

        /// <summary>
        /// Get a HB model with default properties
        /// </summary>
        /// <param name="includeEnergyOutside"></param>
        /// <param name="includeRadOutside"></param>
        /// <returns></returns>
        public HoneybeeSchema.Model GetHBModelWithPropertiesOnly(bool includeEnergyOutside, bool includeRadOutside)
        {
            // With a flag false, the matching property is null, so the result carries no energy or
            // radiance resources; with it true, a missing live property falls back to the
            // defaults.
            var p1 = includeEnergyOutside ? HBObject.Properties?.Energy ?? ModelEnergyProperties.Default : null;
            var p2 = includeRadOutside ? HBObject.Properties?.Radiance ?? ModelRadianceProperties.Default : null;

            // The properties are duplicated so the returned model does not share them with
            // HBObject; UserData below is assigned by reference.
            var prop = new ModelProperties(p1, p2).DuplicateModelProperties();
            var hbModel = new HoneybeeSchema.Model(ModelNameID, prop);
            hbModel.DisplayName = ModelDisplayName;
            hbModel.UserData = HBObject.UserData;
            // Units and tolerances come from the active document. The Rhino unit name must match a
            // Honeybee unit name by text, such as Meters, or the call throws.
            var rhDoc = RhinoDoc.ActiveDoc;
            var rhUnit = rhDoc.ModelUnitSystem;
            if (!Enum.TryParse(rhUnit.ToString(), out HoneybeeSchema.Units units))
                throw new ArgumentException($"Unit [{rhUnit}] is not supported by Honeybee Schema.");
            hbModel.Units = units;
            hbModel.Tolerance = rhDoc.ModelAbsoluteTolerance;
            hbModel.AngleTolerance = rhDoc.ModelAngleToleranceDegrees;
            return hbModel;
        }
        public HoneybeeSchema.Model GetHBModel(ObjectType objectTypeFilter, List<Guid> ids)
        {
            // An object is included only if its kind's flag is set and its Guid is in ids, which
            // is scanned once per object. Seven flags are checked, so AnalyticalMesh and Model add
            // nothing. Sensor grids and views go into the radiance properties, which exist because
            // the properties-only model is built with both flags true.
            var hbModel = GetHBModelWithPropertiesOnly();
            var doc = RhinoDoc.ActiveDoc;
            #region Create HBObjs
            if (objectTypeFilter.HasFlag(ObjectType.Room))
                hbModel.Rooms = RoomObjects.Where(b=>ids.Contains(b.Id)).Select(b=>b.ToHBObject()).ToList();
            if (objectTypeFilter.HasFlag(ObjectType.Shade))
                hbModel.OrphanedShades = OrphanedShadeObjects.Where(b => ids.Contains(b.Id)).Select(b => b.ToHBObject()).ToList();
            if (objectTypeFilter.HasFlag(ObjectType.Aperture))
                hbModel.OrphanedApertures = OrphanedApertureObjects.Where(b => ids.Contains(b.Id)).Select(b => b.ToHBObject()).ToList();
            if (objectTypeFilter.HasFlag(ObjectType.Door))
                hbModel.OrphanedDoors = OrphanedDoorObjects.Where(b => ids.Contains(b.Id)).Select(b => b.ToHBObject()).ToList();
            if (objectTypeFilter.HasFlag(ObjectType.OrphanedFace))
                hbModel.OrphanedFaces = OrphanedFaceObjects.Where(b => ids.Contains(b.Id)).Select(b => b.ToHBObject()).ToList();
            if (objectTypeFilter.HasFlag(ObjectType.SensorGrid))
                hbModel.Properties.Radiance.SensorGrids = SensorGridObjects.Where(b => ids.Contains(b.Id)).Select(b => b.ToHBObject()).ToList();
            if (objectTypeFilter.HasFlag(ObjectType.View))
                hbModel.Properties.Radiance.Views = ViewObjects.Where(b => ids.Contains(b.Id)).Select(b => b?.ToHBObject()).ToList();
            #endregion

            return hbModel;
        }
        public HoneybeeSchema.Model GetHBModel(ObjectType objectTypeFilter, bool selectedOnly = false)
        {
            // Uses the same kind selection as the ids overload but takes every tracked object of a
            // kind, or with selectedOnly just those whose IsSelected(false) is positive, meaning
            // they are selected in the document without checking sub-objects.
            var hbModel = GetHBModelWithPropertiesOnly();
            #region Create HBObjs
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.Room))
            {
                IEnumerable<RoomObject> rs = selectedOnly ? RoomObjects.Where(b => b.IsSelected(false) > 0) : RoomObjects;
                hbModel.Rooms = rs.Select(b => b.ToHBObject()).ToList();
            }
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.Shade))
            {
                IEnumerable<ShadeObject> rs = selectedOnly ? OrphanedShadeObjects.Where(b => b.IsSelected(false) > 0) : OrphanedShadeObjects;
                hbModel.OrphanedShades = rs.Select(b => b.ToHBObject()).ToList();
            }
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.Aperture))
            {
                IEnumerable<ApertureObject> rs = selectedOnly ? OrphanedApertureObjects.Where(b => b.IsSelected(false) > 0) : OrphanedApertureObjects;
                hbModel.OrphanedApertures = rs.Select(b => b.ToHBObject()).ToList();
            }
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.Door))
            {
                IEnumerable<DoorObject> rs = selectedOnly ? OrphanedDoorObjects.Where(b => b.IsSelected(false) > 0) : OrphanedDoorObjects;
                hbModel.OrphanedDoors = rs.Select(b => b.ToHBObject()).ToList();
            }
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.OrphanedFace))
            {
                IEnumerable<OrphanedFaceObject> rs = selectedOnly ? OrphanedFaceObjects.Where(b => b.IsSelected(false) > 0) : OrphanedFaceObjects;
                hbModel.OrphanedFaces = rs.Select(b => b.ToHBObject()).ToList();
            }
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.SensorGrid))
            {
                IEnumerable<SensorGridObject> rs = selectedOnly ? SensorGridObjects.Where(b => b.IsSelected(false) > 0) : SensorGridObjects;
                hbModel.Properties.Radiance.SensorGrids = rs.Select(b => b.ToHBObject()).ToList();
            }
            if (objectTypeFilter.HasFlag(Core.ModelEntity.ObjectType.View))
            {
                IEnumerable<ViewObject> rs = selectedOnly ? ViewObjects.Where(b => b.IsSelected(false) > 0) : ViewObjects;
                hbModel.Properties.Radiance.Views = rs.Select(b => b?.ToHBObject()).ToList();
            }
                #endregion

            return hbModel;
        }

        public HoneybeeSchema.Model GetHBModel(bool selectedOnly = false)
        {
            // AnyObject sets every flag, so this exports all seven converted kinds.
            return GetHBModel(Core.ModelEntity.ObjectType.AnyObject, selectedOnly);
        }
        public HoneybeeSchema.SimulationParameter GetSimulationParameter()
        {
            return SimulationParameter;
        }
        #endregion

        #region Set Methods

        public void SetSimulationParameter(HoneybeeSchema.SimulationParameter simuParam)
        {
            SimulationParameter = simuParam;
        }


        public LegendParameter TryGetLegendParameter(string legendKey)
        {
            string key = legendKey;
            // Returns null for a null or empty key and for a key that is not cached.
            if (string.IsNullOrEmpty(key)) return null;
            _legendCache.TryGetValue(key, out var legend);
            return legend;
        }

        public void ResetLegendLocation()
        {
            foreach (var item in _legendCache)
            {
                // Moves every cached legend to X 10, Y 100 by changing the stored objects, so any
                // other holder of the same LegendParameter sees the move too.
                item.Value.X = 10;
                item.Value.Y = 100;
            }
        }

        public void SetLegendParameter(string legendKey, LegendParameter legend)
        {
            string key = legendKey;
            // Null or empty keys are ignored, so they never enter the cache.
            if (string.IsNullOrEmpty(key)) return;
            _legendCache.TryAddUpdate(key, legend);
        }

        public void ResetAnalyticalObjectsLegendLocation()
        {
            // Resets the legends stored on each analytical mesh's own data, which is separate from
            // _legendCache.
            foreach (AnalyticalMeshObject item in AnalyticalMeshObjects)
            {
                item.Data.ResetLegendLocation();
            }
        }

        public void ReopenModel(RhinoDoc doc)
        {
            // Scans normal, hidden and locked breps, meshes and points in doc and converts those
            // carrying Honeybee data. The ObjRef lists are not changed, because each replacement
            // keeps its Guid.
            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
            settings.HiddenObjects = true;
            settings.LockedObjects = true;
            settings.NormalObjects = true;
            settings.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Mesh | Rhino.DocObjects.ObjectType.Point 
                | Rhino.DocObjects.ObjectType.Brep;

            // ToList takes a snapshot before RecreateHBObjs deletes and adds objects, so those
            // changes do not disturb the enumeration.
            var objs = doc.Objects.GetObjectList(settings).ToList();

            RecreateHBObjs(doc, objs);
        }

        private void RecreateHBObjs(RhinoDoc doc, IEnumerable<RhinoObject> objs)
        {
            foreach (var item in objs)
            {
                var dataType = EntityHelper.TryGetHBDataType(item.Geometry);
                // Objects without Honeybee data, or whose data type is unset, are left untouched.
                if (dataType == DataType.NonHoneybee || dataType == DataType.Unset) continue;

                // The reference is made by Guid; the replacement takes the same Guid further down.
                ObjRef oldItem = new ObjRef(item.Id);

                RhinoObject newObj = null;
                string id = string.Empty;
                if (item is BrepObject)
                {
                    BrepObject brep = item as BrepObject;
                    newObj = reBrepObj(dataType, brep, out string hbId);
                    if (newObj is null) continue;
                    // Giving the new object the old Guid before the delete and the add keeps the
                    // ObjRefs read from the archive pointing at it.
                    newObj.Id = item.Id;
                    // The two true flags delete quietly and ignore object modes, so the locked and
                    // hidden objects the scan includes can be deleted too.
                    doc.Objects.Delete(oldItem, true, true);
                    doc.Objects.AddRhinoObject(newObj as HoneybeeBrepObject);
                    id = hbId;
                }
                else if (item is MeshObject)
                {
                    MeshObject mesh = item as MeshObject;
                    newObj = reMeshObj(dataType, mesh, out string hbId);
                    if (newObj is null) continue;
                    newObj.Id = item.Id;
                    doc.Objects.Delete(oldItem, true, true);
                    doc.Objects.AddRhinoObject(newObj as HoneybeeMeshObject);
                    id = hbId;
                }
                else if (item is PointObject)
                {
                    PointObject pt = item as PointObject;
                    newObj = rePointObj(dataType, pt, out string hbId);
                    if (newObj is null) continue;
                    newObj.Id = item.Id;
                    doc.Objects.Delete(oldItem, true, true);
                    doc.Objects.AddRhinoObject(newObj as HoneybeePointObject);
                    id = hbId;
                }
                // The old object's attributes are duplicated onto the replacement and committed
                // after it has been added.
                newObj.Attributes = item.Attributes.Duplicate();
                newObj.CommitChanges();

                // Analytical results come back with an empty identifier and get no map entry.
                if (!string.IsNullOrEmpty(id))
                {
                    HBIDGuidMap.TryAddUpdate(id, item.Id);
                }
            }
        }

        internal static List<ObjRef> ReadObjRefs(ArchivableDictionary d, string name)
        {
            // A missing key gives an empty list; the stored value is expected to enumerate
            // ObjRefs.
            return d.TryGetValue(name, out var obj) ?
                (obj as IEnumerable<ObjRef>).ToList() : new List<ObjRef>();
        }

        internal static HoneybeeBrepObject reBrepObj(DataType dataType, BrepObject b, out string hbID)
        {
            // Reads a copy of the Honeybee data of the given type from the brep, takes its
            // identifier, and has the data build a Honeybee object around the same geometry. Data
            // types without a case return null and an empty identifier, which RecreateHBObjs
            // skips.
            var brep = b.BrepGeometry;
            HoneybeeBrepObject newObj = null;
            hbID = string.Empty;
            switch (dataType)
            {
                case DataType.Aperture:
                    var ap = EntityHelper.TryGetApertureDataCopy(brep);
                    hbID = ap.Identifier;
                    newObj = ap.RecreateObject(brep);
                    break;
                case DataType.Door:
                    var d = EntityHelper.TryGetDoorDataCopy(brep);
                    hbID = d.Identifier;
                    newObj = d.RecreateObject(brep);
                    break;
                case DataType.Room:
                    var r = EntityHelper.TryGetRoomDataCopy(brep);
                    hbID = r.Identifier;
                    newObj = r.RecreateObject(brep);
                    break;
                case DataType.Face:
                    var f = EntityHelper.TryGetFaceDataCopy(brep);
                    hbID = f.Identifier;
                    newObj = f.RecreateObject(brep);
                    break;
                case DataType.Shade:
                    var s = EntityHelper.TryGetShadeDataCopy(brep);
                    hbID = s.Identifier;
                    newObj = s.RecreateObject(brep);
                    break;
                default:
                    break;
            }
            return newObj;
        }

        internal static HoneybeeMeshObject reMeshObj(DataType dataType, MeshObject m, out string hbID)
        {
            // Analytical results produce an object but leave hbID empty, whereas sensor grids set
            // it.
            var mesh = m.MeshGeometry;
            HoneybeeMeshObject newObj = null;
            hbID = string.Empty;
            switch (dataType)
            {
                case DataType.AnalyticalResult:
                    var am = EntityHelper.TryGetAnalyticalMeshDataCopy(mesh);
                    newObj = am.RecreateObject(mesh);
                    break;
                case DataType.SensorGrid:
                    var sm = EntityHelper.TryGetSensorGridDataCopy(mesh);
                    hbID = sm.Identifier;
                    newObj = sm.RecreateObject(mesh);
                    break;
                default:
                    break;
            }
            return newObj;
        }


        internal static HoneybeePointObject rePointObj(DataType dataType, PointObject p, out string hbID)
        {
            // Only views are handled; the view data rebuilds its object without being passed the
            // point geometry.
            var pt = p.PointGeometry;
            HoneybeePointObject newObj = null;
            hbID = string.Empty;
            switch (dataType)
            {
                case DataType.View:
                    var s = EntityHelper.TryGetViewDataCopy(pt);
                    hbID = s.Identifier;
                    newObj = s.RecreateObject();
                    break;
                default:
                    break;
            }
            return newObj;
        }
        public void SetModelDisplayName(string name)
        {
            HBObject.DisplayName = name;
        }

        public void SetModelProperty(HoneybeeSchema.ModelProperties modelProperties)
        {
            // Assigns the properties as given, without filling null Energy or Radiance the way
            // ResetModelProperties does.
            HBObject.Properties = modelProperties;
        }
        #endregion

        public HoneybeeSchema.Energy.IConstruction GetEnergyConstruction(string id)
        {
            // Returns the first construction with the identifier, or null; it needs the live
            // Energy properties to be set.
            return this.HBModelProperties.Energy.ConstructionList.FirstOrDefault(b => b.Identifier == id);
        }

        public HoneybeeSchema.Radiance.IModifier GetRadianceModifier(string id)
        {
            return this.HBModelProperties.Radiance.ModifierList.FirstOrDefault(b => b.Identifier == id);
        }

        public static HoneybeeSchema.Energy.IConstruction GetCurrentModelEnergyConstruction(string id)
        {
            // Resolves against whichever model the table marks as current, not against this
            // instance.
            return CurrentModel.GetEnergyConstruction(id);
        }
        
        public static HoneybeeSchema.Radiance.IModifier GetCurrentModelRadianceModifier(string id)
        {
            return CurrentModel.GetRadianceModifier(id);
        }

        #region Runtime Modify
        public IEnumerable<ObjRef> Add<T>(RhinoDoc doc, 
            IEnumerable<T> objs, 
            Action doAct = null, Action undoAct = null) where T : RhinoObject
        {
            // Puts top-level Honeybee objects into the document, registers them here and records
            // one undo step; a null or empty input returns an empty result before any undo record
            // is opened. objs is enumerated several times, so a lazy sequence is re-evaluated on
            // each pass.
            if (objs is null || !objs.Any()) return new List<ObjRef>();
            if (objs.Any(b => b.Id == Guid.Empty))
                throw new ArgumentException($"You have to set the ID of RhinoObject first before adding it!");
            // Groups the document changes and the custom undo event below into one user-visible
            // step; the serial is zero when no record was started, which is checked before ending
            // it.
            var record = doc.BeginUndoRecord("Add HBObjs");

            foreach (var item in objs)
            {
                bool isHBBaseObject = EntityHelper.IsHBObj(item);
                if (!isHBBaseObject)
                    throw new ArgumentException($"{item.GetType().Name} is not a valid HoneybeeRhinoObject");

                // Child breps are refused here because only top hosts are tracked in the ObjRef
                // lists.
                if(item is HoneybeeBrepObject hho && !hho.IsTopHost)
                    throw new ArgumentException($"Found a child object, you can only add room or orphaned object to model entity! For child objects, just use doc.Objects.AddRhinoObject().");

                // add the object
                var oldObj = doc.Objects.FindId(item.Id);
                // A new Guid is added to the document. An existing Guid is replaced in place: the
                // old object's attributes are duplicated first and put back on the new object
                // after Replace.
                if (oldObj is null)
                {
                    switch (item)
                    {
                        case HoneybeeBrepObject brepObject:
                            doc.Objects.AddRhinoObject(brepObject);
                            break;
                        case HoneybeeMeshObject meshObject:
                            doc.Objects.AddRhinoObject(meshObject);
                            break;
                        case HoneybeePointObject ptObject:
                            doc.Objects.AddRhinoObject(ptObject);
                            break;
                        default:
                            throw new ArgumentException($"{item.GetType().Name} is not a valid HoneybeeRhinoObject");
                    }
                }
                else
                {
                    // copy the attribute from old object to new object
                    var att = oldObj.Attributes.Duplicate();
                    doc.Objects.Replace(new ObjRef(oldObj.Id), item);
                    item.Attributes = att;
                    item.CommitChanges();
                }
            }

            // doAct runs after the document changes but before the model lists are updated and the
            // events fire.
            doAct?.Invoke();

            // Registers the objects in the ObjRef lists and raises EndAddingObjects or
            // EndUpdatingObjects.
            this.Add(objs);

            // Neither closure redoes or undoes anything itself; each only stores work in
            // AwaitingRedoAction or AwaitingUndoAction. The redo repeats doAct and the
            // registration, and the undo runs undoAct and then unregisters the same objects.
            Action redoAct = () =>
            {
                AwaitingRedoAction = () =>
                {
                    doAct?.Invoke();
                    this.Add(objs);
                };
            };

            Action undoA/*Not redoAct*/ = () =>
            {
                AwaitingUndoAction = () =>
                {
                    undoAct?.Invoke();
                    this.Delete(objs); // counter action
                };
            };

            // Invoked now so that AwaitingRedoAction already holds the re-add when the undo event
            // is recorded.
            redoAct?.Invoke();
            doc.AddCustomUndoEvent($"Add HBObjs ({typeof(T).Name})",
                                    UndoHandler.OnCustomUndo,
                                    new UndoRedoActions(undoA, redoAct));
            if (record != 0) doc.EndUndoRecord(record);
            // One ObjRef per input item, built by Guid.
            return objs.Select(b => new ObjRef(b.Id));
        }

        public void Delete<T>(RhinoDoc doc,
            IEnumerable<T> objs,
            Action doAct = null, Action undoAct = null) where T : RhinoObject
        {
            // Mirrors Add<T>. Items already marked deleted are skipped in the document but still
            // unregistered below, and the stored undo counter action registers them again.
            if (objs is null || !objs.Any()) return;
            if (objs.Any(b => b.Id == Guid.Empty))
                throw new ArgumentException($"You have to set the ID of RhinoObject first before adding it!");
            var record = doc.BeginUndoRecord("Delete HBObjs");

            foreach (var item in objs)
            {
                bool isHBBaseObject = EntityHelper.IsHBObj(item);
                if (!isHBBaseObject)
                    throw new ArgumentException($"{item.GetType().Name} is not a valid HoneybeeRhinoObject");

                if (item is HoneybeeBrepObject hho && !hho.IsTopHost)
                    throw new ArgumentException($"Found a child object, you can only add room or orphaned object to model entity! For child objects, just use doc.Objects.AddRhinoObject().");

                // delete the object
                if (!item.IsDeleted)
                {
                    switch (item)
                    {
                        case HoneybeeBrepObject brepObject:
                            // The true argument deletes quietly.
                            doc.Objects.Delete(brepObject, true);
                            break;
                        case HoneybeeMeshObject meshObject:
                            doc.Objects.Delete(meshObject, true);
                            break;
                        case HoneybeePointObject ptObject:
                            doc.Objects.Delete(ptObject, true);
                            break;
                        default:
                            throw new ArgumentException($"{item.GetType().Name} is not a valid HoneybeeRhinoObject");
                    }
                }
            }

            doAct?.Invoke();

            // Removes the refs and identifier entries and raises EndDeletingObjects for the
            // objects whose refs were actually removed.
            this.Delete(objs);

            Action redoAct = () =>
            {
                AwaitingRedoAction = () =>
                {
                    doAct?.Invoke();
                    this.Delete(objs);
                };
            };

            Action undoA/*Not redoAct*/ = () =>
            {
                AwaitingUndoAction = () =>
                {
                    undoAct?.Invoke();
                    this.Add(objs); // counter action
                };
            };

            redoAct?.Invoke();
            doc.AddCustomUndoEvent($"Delete HBObjs ({typeof(T).Name})",
                                    UndoHandler.OnCustomUndo,
                                    new UndoRedoActions(undoA, redoAct));
            if (record != 0) doc.EndUndoRecord(record);
        }

        public IEnumerable<ObjRef> Update<T>(RhinoDoc doc,
            IEnumerable<T> objs,
            Action doAct = null, Action undoAct = null) where T : RhinoObject
        {
            // Replaces existing document objects with the given ones under the same Guids. Items
            // whose Guid is not found in the document are not added, but they still go through the
            // model-level Update and its event.
            if (objs is null || !objs.Any()) return new List<ObjRef>();
            if (objs.Any(b => b.Id == Guid.Empty))
                throw new ArgumentException($"You have to set the ID of RhinoObject first before replacing it!");
            var record = doc.BeginUndoRecord("Update HBObjs");

            foreach (var item in objs)
            {
                bool isHBBaseObject = EntityHelper.IsHBObj(item);
                if (!isHBBaseObject)
                    throw new ArgumentException($"{item.GetType().Name} is not a valid HoneybeeRhinoObject");

                if (item is HoneybeeBrepObject hho && !hho.IsTopHost)
                    throw new ArgumentException($"Found a child object, you can only add room or orphaned object to model entity! For child objects, just use doc.Objects.AddRhinoObject().");

                // replace the object
                var oldObj = doc.Objects.FindId(item.Id);
                // Attributes are copied before Replace and reapplied after it; brep objects then
                // redraw their meshes so the display reflects the new data.
                if (oldObj is not null)
                {
                    var att = oldObj.Attributes.Duplicate();
                    doc.Objects.Replace(new ObjRef(oldObj.Id), item);
                    item.Attributes = att;
                    item.CommitChanges();

                    (item as HoneybeeBrepObject)?.RedrawMeshes();
                }
            }

            doAct?.Invoke();

            // Only refreshes identifier entries and raises EndUpdatingObjects; list membership
            // does not change.
            this.Update(objs);
            Action redoAct = () =>
            {
                AwaitingRedoAction = () =>
                {
                    doAct?.Invoke();
                    this.Update(objs);
                    foreach (var b in objs.OfType<HoneybeeBrepObject>())
                    {
                        (b)?.RedrawMeshes();
                    }
                };
            };

            Action undoA/*Not redoAct*/ = () =>
            {
                AwaitingUndoAction = () =>
                {
                    undoAct?.Invoke();
                    // For undo, the objects are looked up again by Guid, so Update receives
                    // whatever the document holds when the action runs rather than the objects
                    // given here.
                    var origObjs = objs.Select(b => new ObjRef(b.Id)?.Object()).ToList();
                    this.Update(origObjs);
                    // clear cache mesh
                    foreach (var b in objs.OfType<HoneybeeBrepObject>())
                    {
                        (b)?.RedrawMeshes();
                    }
                };
            };

            doc.AddCustomUndoEvent($"Update HBObjs ({typeof(T).Name})",
                                    UndoHandler.OnCustomUndo,
                                    new UndoRedoActions(undoA, redoAct));
            if (record != 0) doc.EndUndoRecord(record);
            return objs.Select(b => new ObjRef(b.Id));
        }

        #region Runtime Update             
        public void Add(IEnumerable<RhinoObject> objs)
        {
            // Registers each top-level object in the list for its kind without touching the
            // document. A Guid already present counts as an update: passing a room already in
            // _rooms together with a new shade raises EndAddingObjects with the shade and
            // EndUpdatingObjects with the room. Identifier entries are added or overwritten in
            // both cases.
            if (objs is null || !objs.Any()) return;

            ModelEntity model = this;
            List<RhinoObject> addedObjs = new List<RhinoObject>();
            List<RhinoObject> updatedObjs = new List<RhinoObject>();
            foreach (var topObj in objs)
            {
                if (topObj is HoneybeeBrepObject hb && !hb.IsTopHost)
                    throw new ArgumentException($"{hb}[{hb.Id}] is not a top-host (orphaned) object");

                // Throws for object kinds GetObjRefsBasedType does not know. The returned list is
                // the live backing list, so adding to it edits the model directly.
                var list = GetObjRefsBasedType(model, topObj, out string hbID);
                if (list is null) continue;

                var r1 = list.FirstOrDefault(b => b.ObjectId == topObj.Id);

                if (r1 is null)
                {
                    list.Add(new ObjRef(topObj.Id));
                    addedObjs.Add(topObj);
                }
                else
                {
                    updatedObjs.Add(topObj);
                }
                if (!string.IsNullOrEmpty(hbID))
                    model.HBIDGuidMap.TryAddUpdate(hbID, topObj.Id);
            }

            // Each event fires once per call with every object of its group, not once per object.
            if (addedObjs.Any())
                EndAddingObjects?.Invoke(null, new HBObjsEventArgs(addedObjs));
            if (updatedObjs.Any())
                EndUpdatingObjects?.Invoke(null, new HBObjsEventArgs(updatedObjs));
        }


        public void Delete(IEnumerable<RhinoObject> objs)
        {
            // RemoveAll drops every ref with the Guid, so duplicates are cleared too, and the
            // object is reported only when at least one ref was removed. The identifier entry is
            // removed whether or not a ref was found.
            if (objs is null || !objs.Any()) return;

            ModelEntity model = this;
            List<RhinoObject> deletedObjs = new List<RhinoObject>();
            foreach (var topObj in objs)
            {
                var list = GetObjRefsBasedType(model, topObj, out string hbID);
                if (list is null) return;
                int n = list.RemoveAll(b => b.ObjectId == topObj.Id);
                if (n > 0) deletedObjs.Add(topObj);
                if (!string.IsNullOrEmpty(hbID))
                    model.HBIDGuidMap.Remove(hbID);
            }

            if (deletedObjs.Any())
                EndDeletingObjects?.Invoke(null, new HBObjsEventArgs(deletedObjs));
        }
        public void Update(IEnumerable<RhinoObject> objs)
        {
            // List membership is left as is. This refreshes identifier entries and raises
            // EndUpdatingObjects with every given object, after GetObjRefsBasedType has checked
            // that each kind is supported.
            if (objs is null || !objs.Any()) return;

            ModelEntity model = this;
            foreach (var topObj in objs)
            {
                var list = GetObjRefsBasedType(model, topObj, out string hbID);
                if (!string.IsNullOrEmpty(hbID))
                    model.HBIDGuidMap.TryAddUpdate(hbID, topObj.Id);
            }

            if (objs.Any())
                EndUpdatingObjects?.Invoke(null, new HBObjsEventArgs(objs));
        }
        public void Transformed(IEnumerable<RhinoObject> objs)
        {
            // Raises EndTransformObjects with the full input, non-Honeybee objects included,
            // provided at least one Honeybee object is among them.
            if (objs is null || !objs.Any()) return;

            var hbObjs = objs.Where(b => EntityHelper.IsHBObj(b));
            if (!hbObjs.Any()) return;

            if (objs.Any())
                EndTransformObjects?.Invoke(null, new HBObjsEventArgs(objs));
        }

        private static List<ObjRef> GetObjRefsBasedType(ModelEntity modelEntity, RhinoObject topObj, out string hbID)
        {
            // Returns the backing list itself, not a copy. Rooms, faces, apertures, doors, shades
            // and views report their data identifier, analytical meshes and sensor grids leave it
            // empty, and any other type throws ArgumentException.
            List<ObjRef> list = null;
            hbID = string.Empty;
            if (topObj is RoomObject ro)
            {
                list = modelEntity._rooms;
                hbID = ro.Data.Identifier;
            }
            else if (topObj is OrphanedFaceObject oo)
            {
                list = modelEntity._orphanedFaces;
                hbID = oo.Data.Identifier;
            }
            else if (topObj is ApertureObject aa)
            {
                list = modelEntity._orphanedApertures;
                hbID = aa.Data.Identifier;
            }
            else if (topObj is DoorObject d)
            {
                list = modelEntity._orphanedDoors;
                hbID = d.Data.Identifier;
            }
            else if (topObj is ShadeObject s)
            {
                list = modelEntity._orphanedShades;
                hbID = s.Data.Identifier;
            }
            else if (topObj is AnalyticalMeshObject)
            {
                list = modelEntity._analyticalMeshs;
            }
            else if (topObj is SensorGridObject)
            {
                list = modelEntity._sensorGrids;
            }
            else if (topObj is ViewObject v)
            {
                list = modelEntity._views;
                hbID = v.Data.Identifier;
            }
            else
            {
                throw new ArgumentException($"{topObj.GetType()} is not supported to be added to the ModelEntity!");
            }

            return list;
        }
        #endregion

        /// <summary>
        /// Reset whole model from a HoneybeeSchema.Model with overridden ID check
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="model"></param>
        /// <param name="updateProgress"></param>
        /// <param name="errors"></param>
        public void Reset(RhinoDoc doc, HoneybeeSchema.Model model,
            Action<int> updateProgress, out List<InValidHBObj> errors)
        {
            // Passes merge false with the same-identifier check on, so incoming objects whose
            // identifier already exists among the current ones are reported in errors instead of
            // being added.
            Add(doc, model, false, true, updateProgress, out errors);
        }

        /// <summary>
        /// Merge model from a HoneybeeSchema.Model with overridden ID check
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="model"></param>
        /// <param name="updateProgress"></param>
        /// <param name="errors"></param>
        public void Merge(RhinoDoc doc, HoneybeeSchema.Model model, 
            Action<int> updateProgress, out List<InValidHBObj> errors)
        {
            // Passes merge true; the four-argument Add then turns the identifier check on.
            Add(doc, model, true, updateProgress, out errors);
        }

        /// <summary>
        /// Merge model from a HoneybeeSchema.Model
        /// </summary>
        public void Merge(RhinoDoc doc, HoneybeeSchema.Model model, bool checkSameIDObject,
            Action<int> updateProgress, out List<InValidHBObj> errors)
        {
            // Lets the caller switch the same-identifier check off while still merging.
            Add(doc, model, true, checkSameIDObject, updateProgress, out errors);
        }

        public void Add(RhinoDoc doc, HoneybeeSchema.Model model, bool merge,
             Action<int> updateProgress, out List<InValidHBObj> errors)
        {
            // Defaults checkSameIdObj to true.
            Add(doc, model, merge, true, updateProgress, out errors);
        }

        /// <summary>
        /// Add HB Model items from HoneybeeSchema.Model
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="model"></param>
        /// <param name="merge">True to merge</param>
        /// <param name="checkSameIdObj"></param>
        /// <param name="updateProgress"></param>
        /// <param name="errors"></param>
        public void Add(RhinoDoc doc, HoneybeeSchema.Model model, bool merge, bool checkSameIdObj,
             Action<int> updateProgress, out List<InValidHBObj> errors)
        {
            // used for keeping old model for undo
            var curHBModel = GetHBModel();
            // keep track of final model
            var curModel = this;
            // Converts each incoming object kind in turn, collecting failures in errors rather
            // than stopping, then registers the converted objects and merges properties through
            // redoAct. Its undo closures act directly rather than through the Awaiting slots.
            // curHBModel is a full export taken before any change and serves both as the set of
            // existing identifiers and as the state undo restores.
            errors = new List<InValidHBObj>();
            var addedObjs = new List<RhinoObject>();
            // start recording global undo
            var record = doc.BeginUndoRecord("Add HBObjs");

            #region Create HBObjects
            // Null lists on the incoming model are replaced with empty ones, which changes the
            // caller's model object.
            model.Rooms = model.Rooms ?? new List<HoneybeeSchema.Room>();
            if (model.Rooms.Any())
            {
                int rmCount = model.Rooms.Count;
                // The meter spans 0 to the item count; it is shown only for a non-empty list and
                // hidden after the loop.
                StatusBar.ShowProgressMeter(0, rmCount, $"Reading {rmCount} Rooms.", true, true);
                // These are the identifiers of rooms present before this call; rooms added during
                // the call are not included, so two incoming rooms with the same identifier do not
                // conflict with each other.
                var curIDs = curHBModel?.Rooms?.Select(b => b.Identifier);
                foreach (var item in model.Rooms)
                {
                    try
                    {
                        // Conversion runs before the conflict check so that a conflicting object's
                        // geometry can be attached to the error.
                        var rh = item.ToRHRoom(doc);
                        if (rh is null) continue;
                        // A conflict throws its InValidHBObj into the catch below, so the object
                        // is skipped and recorded and the loop carries on with the next one.
                        if (checkSameIdObj && GetConflict(curIDs, item, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        // Reports the count of rooms already registered in this model; the new
                        // objects are registered later, in redoAct.
                        updateProgress?.Invoke(curModel.Rooms.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        // Only InValidHBObj is caught here; other exceptions leave the method.
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }

            // Apertures, doors, faces and shades follow the same convert, check and collect
            // pattern as rooms.
            model.OrphanedApertures = model.OrphanedApertures ?? new List<HoneybeeSchema.Aperture>();
            if (model.OrphanedApertures.Any())
            {
                int apCount = model.OrphanedApertures.Count;
                StatusBar.ShowProgressMeter(0, apCount, $"Reading {apCount} OrphanedApertures.", true, true);
                var curIDs = curHBModel?.OrphanedApertures?.Select(b => b.Identifier);
                foreach (var hb in model.OrphanedApertures)
                {
                    try
                    {
                        var rh = hb.ToRHOrphanedAperture(doc);
                        if (rh is null) continue;
                        if (checkSameIdObj && GetConflict(curIDs, hb, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        updateProgress?.Invoke(curModel.OrphanedApertures.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }

            model.OrphanedDoors = model.OrphanedDoors ?? new List<HoneybeeSchema.Door>();
            if (model.OrphanedDoors.Any())
            {
                int dCount = model.OrphanedDoors.Count;
                StatusBar.ShowProgressMeter(0, dCount, $"Reading {dCount} OrphanedDoors.", true, true);
                var curIDs = curHBModel?.OrphanedDoors?.Select(b => b.Identifier);
                foreach (var hb in model.OrphanedDoors)
                {
                    try
                    {
                        var rh = hb.ToRHOrphanedDoor(doc);
                        if (rh is null) continue;
                        if (checkSameIdObj && GetConflict(curIDs, hb, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        updateProgress?.Invoke(curModel.OrphanedDoors.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }

            model.OrphanedFaces = model.OrphanedFaces ?? new List<HoneybeeSchema.Face>();
            if (model.OrphanedFaces.Any())
            {
                int fc = model.OrphanedFaces.Count;
                StatusBar.ShowProgressMeter(0, fc, $"Reading {fc} OrphanedFaces.", true, true);
                var curIDs = curHBModel?.OrphanedFaces?.Select(b => b.Identifier);
                foreach (var hb in model.OrphanedFaces)
                {
                    try
                    {
                        var rh = hb.ToRHOrphanedFace(doc);
                        if (rh is null) continue;
                        if (checkSameIdObj && GetConflict(curIDs, hb, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        updateProgress?.Invoke(curModel.OrphanedFaces.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }

            model.OrphanedShades = model.OrphanedShades ?? new List<HoneybeeSchema.Shade>();
            if (model.OrphanedShades.Any())
            {
                int sc = model.OrphanedShades.Count;
                StatusBar.ShowProgressMeter(0, sc, $"Reading {sc} OrphanedShades.", true, true);
                var curIDs = curHBModel?.OrphanedShades?.Select(b => b.Identifier);
                foreach (var hb in model.OrphanedShades)
                {
                    try
                    {
                        var rh = hb.ToRHOrphanedShade(doc);
                        if (rh is null) continue;
                        if (checkSameIdObj && GetConflict(curIDs, hb, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        updateProgress?.Invoke(curModel.OrphanedShades.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }
            // Sensor grids and views live in the radiance properties; a missing link in that chain
            // counts as an empty list and nothing is written back to the incoming model.
            var grids = model.Properties?.Radiance?.SensorGrids;
            grids = grids ?? new List<SensorGrid>();
            if (grids.Any())
            {
                int sg = grids.Count;
                StatusBar.ShowProgressMeter(0, sg, $"Reading {sg} SensorGrids.", true, true);
                var curIDs = curHBModel?.Properties?.Radiance?.SensorGrids?.Select(b => b.Identifier);
                foreach (var hb in grids)
                {
                    try
                    {
                        var rh = hb.ToRHSensorGrid(doc);
                        if (rh is null) continue;
                        if (checkSameIdObj && GetConflict(curIDs, hb, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        updateProgress?.Invoke(curModel.SensorGrids.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }

            var views = model.Properties?.Radiance?.Views;
            views = views ?? new List<HoneybeeSchema.View>();
            if (views.Any())
            {
                int v = views.Count;
                StatusBar.ShowProgressMeter(0, v, $"Reading {v} Views.", true, true);
                var curIDs = curHBModel?.Properties?.Radiance?.Views?.Select(b => b.Identifier);
                foreach (var hb in views)
                {
                    try
                    {
                        var rh = hb.ToRHView(doc);
                        if (rh is null) continue;
                        if (checkSameIdObj && GetConflict(curIDs, hb, out var conflictErr) && conflictErr != null)
                        {
                            conflictErr.AttachGeometry(rh.Geometry);
                            throw conflictErr;
                        }
                        addedObjs.Add(rh);
                        updateProgress?.Invoke(curModel.Views.Count);
                    }
                    catch (InValidHBObj hbErr)
                    {
                        errors.Add(hbErr);
                    }
                }
                StatusBar.HideProgressMeter();
            }

            // Works on a duplicate of the incoming model; with merge, the current model's
            // properties are merged into this copy before redo applies it.
            var newMergedModel = model.DuplicateModel();
            if (merge)
                newMergedModel.MergeModelProperties(curHBModel);
            #endregion
            #region Create Undo Action
            // Redo merges the prepared properties into this model and registers the converted
            // objects; it also runs once just below, which is how the addition first takes effect.
            Action redoAct = () =>
            {
                curModel.MergeModelProperties(newMergedModel);
                this.Add(addedObjs);
            };
            Action undoA/*Not redoAct*/ = () =>
            {
                // ResetModelProperties(Model) replaces HBIDGuidMap with an empty map, so the map
                // is saved and put back first; Delete then removes the new objects' entries from
                // it.
                var idMap = curModel.HBIDGuidMap;
                curModel.ResetModelProperties(curHBModel);
                curModel.HBIDGuidMap = idMap;
                this.Delete(addedObjs); // counter action
            };
            #endregion

            redoAct?.Invoke();
            doc.AddCustomUndoEvent($"Add HBModel",
                                    UndoHandler.OnCustomUndo,
                                    new UndoRedoActions(undoA, redoAct));

            if (record != 0)doc.EndUndoRecord(record);
        }
        public void Add(RhinoDoc doc, HoneybeeSchema.ModelProperties properties,
            bool overrideSameIdObject)
        {
            // Merges resource properties into this model as one undo step. The two branches differ
            // only in which side receives MergeWith: with overrideSameIdObject the incoming
            // properties receive the old ones, otherwise the old ones receive the incoming. How
            // same-identifier items are resolved is left to HoneybeeSchema's MergeWith.
            ModelEntity curModel = this;
            var curHBModel = GetHBModel();
            // A duplicate taken before any change; undo restores it.
            var oldProp = curHBModel.Properties.DuplicateModelProperties();
            HoneybeeSchema.ModelProperties newMerged = null;
            if (overrideSameIdObject)
            {
                newMerged = properties.DuplicateModelProperties();
                newMerged.MergeWith(oldProp);
            }
            else
            {
                newMerged = oldProp.DuplicateModelProperties();
                newMerged.MergeWith(properties);
            }

            var record = doc.BeginUndoRecord("Add HB Resources");

            Action redoAct = () =>
            {
                // The ModelProperties overload swaps only the properties, so neither redo nor undo
                // touches HBIDGuidMap or the tracked geometry.
                curModel.ResetModelProperties(newMerged);
            };

            Action undoA/*Not redoAct*/ = () =>
            {
                curModel.ResetModelProperties(oldProp);
            };

            redoAct?.Invoke();
            doc.AddCustomUndoEvent($"Add HBModel Resources",
                                    UndoHandler.OnCustomUndo,
                                    new UndoRedoActions(undoA, redoAct));
            if (record != 0) doc.EndUndoRecord(record);
        }

        private static bool GetConflict(IEnumerable<string> existingIds, HoneybeeSchema.IIDdBase hbObj, out InValidHBObj conflictError)
        {
            // Returns true when existingIds contains the object's identifier; a null existingIds
            // means no conflict. On a conflict, the error names the schema type, display name and
            // identifier, for example Conflict ID with one of existing Room Lobby[Room_1];
            // otherwise the error is null.
            string id = hbObj.Identifier;
            string name = hbObj.DisplayName;
            bool result = existingIds?.Contains(id) ?? false;
            conflictError = result ? new InValidHBObj("ConflictID",
                "Conflict ID with one of existing " + hbObj.GetType().Name
                + " " + name + "[" + id + "]") : null;
            return result;
        }

        #endregion Runtime Modify
    }
}
