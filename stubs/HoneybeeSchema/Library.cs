// Stand-in for HoneybeeSchema (the building-model schema library): the model energy library, list helpers and the library folders. Working replacement, see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HoneybeeSchema.Energy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HoneybeeSchema
{
    /// <summary>A model's energy library: construction sets, constructions, materials, HVAC, hot water, programs, schedules.</summary>
    public class ModelEnergyProperties : HoneybeeObject
    {
        /// <summary>Properties from their lists (null lists stay null; see FillNulls).</summary>
        public ModelEnergyProperties(List<IBuildingConstructionset> constructionSets = null, List<IConstruction> constructions = null,
            List<IMaterial> materials = null, List<IHvac> hvacs = null, List<SHWSystem> shws = null,
            List<IProgramtype> programTypes = null, List<ISchedule> schedules = null,
            List<ScheduleTypeLimit> scheduleTypeLimits = null, string globalConstructionSet = null)
        {
            ConstructionSets = constructionSets;
            Constructions = constructions;
            Materials = materials;
            Hvacs = hvacs;
            Shws = shws;
            ProgramTypes = programTypes;
            Schedules = schedules;
            ScheduleTypeLimits = scheduleTypeLimits;
            GlobalConstructionSet = globalConstructionSet;
        }

        /// <summary>Construction sets.</summary>
        public List<IBuildingConstructionset> ConstructionSets { get; set; }

        /// <summary>Constructions.</summary>
        public List<IConstruction> Constructions { get; set; }

        /// <summary>Materials.</summary>
        public List<IMaterial> Materials { get; set; }

        /// <summary>HVAC systems.</summary>
        public List<IHvac> Hvacs { get; set; }

        /// <summary>Service hot water systems.</summary>
        public List<SHWSystem> Shws { get; set; }

        /// <summary>Program types.</summary>
        public List<IProgramtype> ProgramTypes { get; set; }

        /// <summary>Schedules.</summary>
        public List<ISchedule> Schedules { get; set; }

        /// <summary>Schedule type limits.</summary>
        public List<ScheduleTypeLimit> ScheduleTypeLimits { get; set; }

        /// <summary>Identifier of the construction set used where none is given.</summary>
        public string GlobalConstructionSet { get; set; }

        /// <summary>Copy of the construction sets.</summary>
        [JsonIgnore]
        public List<IBuildingConstructionset> ConstructionSetList => Library.Objects<IBuildingConstructionset>(ConstructionSets);

        /// <summary>Copy of the constructions.</summary>
        [JsonIgnore]
        public List<IConstruction> ConstructionList => Library.Objects<IConstruction>(Constructions);

        /// <summary>Copy of the materials.</summary>
        [JsonIgnore]
        public List<IMaterial> MaterialList => Library.Objects<IMaterial>(Materials);

        /// <summary>Copy of the HVAC systems.</summary>
        [JsonIgnore]
        public List<IHvac> HVACList => Library.Objects<IHvac>(Hvacs);

        /// <summary>Copy of the hot water systems.</summary>
        [JsonIgnore]
        internal List<SHWSystem> SHWList => Library.Objects<SHWSystem>(Shws);

        /// <summary>Copy of the program types.</summary>
        [JsonIgnore]
        public List<IProgramtype> ProgramTypeList => Library.Objects<IProgramtype>(ProgramTypes);

        /// <summary>Copy of the schedules.</summary>
        [JsonIgnore]
        public List<ISchedule> ScheduleList => Library.Objects<ISchedule>(Schedules);

        /// <summary>A small default library: generic wall/window materials and constructions, one set, an office program,
        /// an ideal air system, a hot water system, an always-on schedule and its type limit. A new object on each call.</summary>
        public static ModelEnergyProperties Default
        {
            get
            {
                var onDay = new ScheduleDay("Always On_Day", new List<double> { 1 });
                return new ModelEnergyProperties(
                    new List<IBuildingConstructionset> { new ConstructionSetAbridged("Default Generic Construction Set") },
                    new List<IConstruction>
                    {
                        new OpaqueConstructionAbridged("Generic Exterior Wall", new List<string> { "Generic Brick", "Generic LW Concrete", "Generic Wall Air Gap", "Generic Gypsum Board" }),
                        new WindowConstructionAbridged("Generic Double Pane", new List<string> { "Generic Double Pane Glazing" }),
                    },
                    new List<IMaterial>
                    {
                        new EnergyMaterial("Generic Brick", 0.1, 0.9, 1920, 790),
                        new EnergyMaterial("Generic LW Concrete", 0.1, 0.53, 1280, 840),
                        new EnergyMaterial("Generic Wall Air Gap", 0.1, 0.667, 1.28, 1000),
                        new EnergyMaterial("Generic Gypsum Board", 0.0127, 0.16, 800, 1090),
                        new EnergyWindowMaterialSimpleGlazSys("Generic Double Pane Glazing", 2.7, 0.4, 0.6),
                    },
                    new List<IHvac> { new IdealAirSystemAbridged("Default_Ideal_Air", "Ideal Air System") },
                    new List<SHWSystem> { new SHWSystem("Default_SHW", displayName: "Default Hot Water") },
                    new List<IProgramtype> { new ProgramTypeAbridged("Generic Office Program") },
                    new List<ISchedule> { new ScheduleRulesetAbridged("Always On", new List<ScheduleDay> { onDay }, onDay.Identifier, scheduleTypeLimit: "Fractional") },
                    new List<ScheduleTypeLimit> { new ScheduleTypeLimit("Fractional", null, 0, 1) });
            }
        }

        /// <summary>Deep copy.</summary>
        public ModelEnergyProperties DuplicateModelEnergyProperties() => Duplicate<ModelEnergyProperties>();

        /// <summary>Replaces null lists by empty ones.</summary>
        public void FillNulls()
        {
            ConstructionSets = ConstructionSets ?? new List<IBuildingConstructionset>();
            Constructions = Constructions ?? new List<IConstruction>();
            Materials = Materials ?? new List<IMaterial>();
            Hvacs = Hvacs ?? new List<IHvac>();
            Shws = Shws ?? new List<SHWSystem>();
            ProgramTypes = ProgramTypes ?? new List<IProgramtype>();
            Schedules = Schedules ?? new List<ISchedule>();
            ScheduleTypeLimits = ScheduleTypeLimits ?? new List<ScheduleTypeLimit>();
        }

        /// <summary>Adds a construction set unless one with its identifier is there.</summary>
        public void AddConstructionSet(IBuildingConstructionset item) => ConstructionSets = Library.Add(ConstructionSets, item, i => i);

        /// <summary>Adds the construction sets not there by identifier.</summary>
        public void AddConstructionSets(IEnumerable<IBuildingConstructionset> items) => Library.AddAll(items, AddConstructionSet);

        /// <summary>Adds a construction unless one with its identifier is there.</summary>
        public void AddConstruction(IConstruction item) => Constructions = Library.Add(Constructions, item, i => i);

        /// <summary>Adds the constructions not there by identifier.</summary>
        public void AddConstructions(IEnumerable<IConstruction> items) => Library.AddAll(items, AddConstruction);

        /// <summary>Adds a material unless one with its identifier is there.</summary>
        public void AddMaterial(IMaterial item) => Materials = Library.Add(Materials, item, i => i);

        /// <summary>Adds the materials not there by identifier.</summary>
        public void AddMaterials(IEnumerable<IMaterial> items) => Library.AddAll(items, AddMaterial);

        /// <summary>Adds an HVAC system unless one with its identifier is there.</summary>
        internal void AddHVAC(IHvac item) => Hvacs = Library.Add(Hvacs, item, i => i);

        /// <summary>Adds the HVAC systems not there by identifier.</summary>
        internal void AddHVACs(IEnumerable<IHvac> items) => Library.AddAll(items, AddHVAC);

        /// <summary>Adds a hot water system unless one with its identifier is there.</summary>
        internal void AddSHW(SHWSystem item) => Shws = Library.Add(Shws, item, i => i);

        /// <summary>Adds the hot water systems not there by identifier.</summary>
        internal void AddSHWs(IEnumerable<SHWSystem> items) => Library.AddAll(items, AddSHW);

        /// <summary>Adds a program type unless one with its identifier is there.</summary>
        public void AddProgramType(IProgramtype item) => ProgramTypes = Library.Add(ProgramTypes, item, i => i);

        /// <summary>Adds the program types not there by identifier.</summary>
        public void AddProgramTypes(IEnumerable<IProgramtype> items) => Library.AddAll(items, AddProgramType);

        /// <summary>Adds a schedule unless one with its identifier is there.</summary>
        public void AddSchedule(ISchedule item) => Schedules = Library.Add(Schedules, item, i => i);

        /// <summary>Adds the schedules not there by identifier.</summary>
        public void AddSchedules(IEnumerable<ISchedule> items) => Library.AddAll(items, AddSchedule);

        /// <summary>Adds a schedule type limit unless one with its identifier is there.</summary>
        public void AddScheduleTypeLimit(ScheduleTypeLimit item) => ScheduleTypeLimits = Library.Add(ScheduleTypeLimits, item, i => i);

        /// <summary>Adds the schedule type limits not there by identifier.</summary>
        internal void AddScheduleTypeLimits(IEnumerable<ScheduleTypeLimit> items) => Library.AddAll(items, AddScheduleTypeLimit);

        /// <summary>Adds everything of the other library that this one lacks (by identifier); existing items are kept.</summary>
        public void MergeWith(ModelEnergyProperties other)
        {
            if (other == null)
                return;
            AddConstructionSets(other.ConstructionSetList);
            AddConstructions(other.ConstructionList);
            AddMaterials(other.MaterialList);
            AddHVACs(other.HVACList);
            AddSHWs(other.SHWList);
            AddProgramTypes(other.ProgramTypeList);
            AddSchedules(other.ScheduleList);
            AddScheduleTypeLimits(other.ScheduleTypeLimits ?? new List<ScheduleTypeLimit>());
            GlobalConstructionSet = GlobalConstructionSet ?? other.GlobalConstructionSet;
        }
    }

    /// <summary>List helpers of the libraries.</summary>
    internal static class Library
    {
        /// <summary>The items of a list that are T (a new list; empty for null).</summary>
        public static List<T> Objects<T>(System.Collections.IEnumerable items)
        {
            return items?.OfType<T>().ToList() ?? new List<T>();
        }

        /// <summary>Adds the item (converted) unless the list holds one with the same identifier; creates the list if null.</summary>
        public static List<TList> Add<TItem, TList>(List<TList> list, TItem item, Func<TItem, TList> convert) where TItem : IIDdBase
        {
            list = list ?? new List<TList>();
            if (item != null && !list.OfType<IIDdBase>().Any(i => i.Identifier == item.Identifier))
                list.Add(convert(item));
            return list;
        }

        /// <summary>Runs add for each item of a possibly null sequence.</summary>
        public static void AddAll<T>(IEnumerable<T> items, Action<T> add)
        {
            foreach (var item in items ?? Enumerable.Empty<T>())
                add(item);
        }
    }

    /// <summary>Reads a schema interface (IMaterial, IConstruction, ...) as the class named by its `type` field.</summary>
    internal class SchemaInterfaceConverter : JsonConverter
    {
        /// <inheritdoc/>
        public override bool CanWrite => false;

        /// <inheritdoc/>
        public override bool CanConvert(Type objectType) => objectType.IsInterface && objectType.Assembly == typeof(HoneybeeObject).Assembly;

        /// <inheritdoc/>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        /// <inheritdoc/>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : OtherSchemaObject.Read(JObject.Load(reader), objectType, serializer);
        }
    }

    /// <summary>An object of a schema type this stand-in does not model: its fields are kept as they are.</summary>
    internal sealed class OtherSchemaObject : IDdBaseModel, IMaterial, IConstruction, IBuildingConstructionset, IProgramtype, IHvac, ISchedule,
        Radiance.IModifier
    {
        /// <summary>The `type` read from JSON.</summary>
        [JsonIgnore]
        public string TypeName { get; set; }

        /// <inheritdoc/>
        public override string Type => TypeName;

        /// <summary>The schema classes by name.</summary>
        public static readonly Dictionary<string, Type> Classes = typeof(HoneybeeObject).Assembly.GetTypes()
            .Where(t => typeof(HoneybeeObject).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(OtherSchemaObject))
            .ToDictionary(t => t.Name);

        /// <summary>Reads an object as the class (assignable to baseType) its `type` names, or as an OtherSchemaObject.</summary>
        public static object Read(JObject obj, Type baseType, JsonSerializer serializer)
        {
            var name = obj["type"]?.ToString();
            if (name != null && Classes.TryGetValue(name, out var target) && baseType.IsAssignableFrom(target))
                return obj.ToObject(target, serializer);
            var other = obj.ToObject<OtherSchemaObject>(serializer);
            other.TypeName = name;
            return other;
        }
    }
}

namespace HoneybeeSchema.Helper
{
    /// <summary>The standard and user libraries and the folder of the simulation tools.</summary>
    public static class EnergyLibrary
    {
        /// <summary>Environment variable that overrides the tools folder.</summary>
        private const string RootFolderVariable = "HONEYBEE_TOOLS_ROOT";

        /// <summary>The simulation tools folder: the environment variable if set, else a folder under the user profile.</summary>
        public static string LadybugToolsRootFolder
        {
            get
            {
                var env = Environment.GetEnvironmentVariable(RootFolderVariable);
                return string.IsNullOrEmpty(env)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ladybug_tools")
                    : env;
            }
        }

        /// <summary>Folder of the user's energy standards (JSON files of materials, constructions, ...).</summary>
        private static string UserStandardsFolder(string domain) => Path.Combine(LadybugToolsRootFolder, "resources", "standards", domain);

        /// <summary>The standard energy library (the default library).</summary>
        public static ModelEnergyProperties StandardEnergyLibrary => ModelEnergyProperties.Default;

        /// <summary>The user's energy library: items read from the JSON files of the user standards folder; empty if none.</summary>
        public static ModelEnergyProperties UserEnergyLibrary
        {
            get
            {
                var lib = new ModelEnergyProperties();
                lib.FillNulls();
                foreach (var item in ReadUserItems("honeybee_energy_standards"))
                {
                    switch (item)
                    {
                        case IMaterial m: lib.AddMaterial(m); break;
                        case IConstruction c: lib.AddConstruction(c); break;
                        case IBuildingConstructionset s: lib.AddConstructionSet(s); break;
                        case IProgramtype p: lib.AddProgramType(p); break;
                        case IHvac h: lib.AddHVAC(h); break;
                        case SHWSystem w: lib.AddSHW(w); break;
                        case ISchedule s: lib.AddSchedule(s); break;
                        case ScheduleTypeLimit t: lib.AddScheduleTypeLimit(t); break;
                    }
                }
                return lib;
            }
        }

        /// <summary>The user's radiance library: modifiers and modifier sets read from the user standards folder; empty if none.</summary>
        public static ModelRadianceProperties UserRadianceLibrary
        {
            get
            {
                var lib = new ModelRadianceProperties(new List<Radiance.IModifier>(), new List<ModifierSetAbridged>(), new List<SensorGrid>(), new List<View>());
                foreach (var item in ReadUserItems("honeybee_radiance_standards"))
                {
                    if (item is Radiance.IModifier m)
                        lib.AddModifier(m);
                    else if (item is ModifierSetAbridged s)
                        lib.AddModifierSet(s);
                }
                return lib;
            }
        }

        /// <summary>Reads every schema object from the *.json files of a standards folder (objects keyed by identifier, or arrays).</summary>
        private static IEnumerable<HoneybeeObject> ReadUserItems(string domain)
        {
            var folder = UserStandardsFolder(domain);
            if (!Directory.Exists(folder))
                yield break;
            foreach (var file in Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories))
            {
                JToken root;
                try
                {
                    root = JToken.Parse(File.ReadAllText(file));
                }
                catch (JsonException)
                {
                    continue;
                }
                var tokens = root is JObject o && o["type"] == null ? o.Properties().Select(p => p.Value) : root is JArray a ? a : new[] { root };
                foreach (var token in tokens.OfType<JObject>())
                {
                    if (OtherSchemaObject.Classes.TryGetValue(token["type"]?.ToString() ?? "", out var type))
                        yield return (HoneybeeObject)token.ToObject(type, JsonSerializer.Create(HoneybeeObject.JsonSettings));
                }
            }
        }
    }
}
