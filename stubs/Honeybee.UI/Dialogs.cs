// Stand-in for Honeybee.UI (a library of Eto dialogs): the property, library-manager and editor dialogs. Plain replacement, see README.
// Each dialog holds its data in a minimal layout; OK closes it with that data, and ShowModal returns the current
// Result, which stays null unless OK is pressed (nobody presses it here).
using System;
using System.Collections.Generic;
using Eto.Forms;
using HoneybeeSchema;
using HoneybeeSchema.Energy;
using HoneybeeSchema.Radiance;

namespace Honeybee.UI
{
    /// <summary>Edits the properties of rooms; returns the edited rooms.</summary>
    public class Dialog_RoomProperty : Dialog<List<Room>>
    {
        private Func<double> _internalMassPicker;
        private Func<List<double>> _sensorPositionPicker;
        private Func<string> _roomPicker;

        /// <summary>A dialog for the rooms with the library.</summary>
        public Dialog_RoomProperty(ModelProperties libSource, List<Room> rooms) => DialogLayout.Fill(this, "Room Properties", rooms, DialogLayout.Describe(rooms));

        /// <summary>Sets the picker of an internal mass area from the document.</summary>
        public void SetInternalMassPicker(Func<double> picker) => _internalMassPicker = picker;

        /// <summary>Sets the picker of a daylight sensor position [x, y, z].</summary>
        public void SetSensorPositionPicker(Func<List<double>> picker) => _sensorPositionPicker = picker;

        /// <summary>Sets the picker of a room identifier for the ambient coefficient condition.</summary>
        public void SetAmbientCoffConditionRoomPicker(Func<string> picker) => _roomPicker = picker;
    }

    /// <summary>Edits the properties of faces; returns the edited faces.</summary>
    public class Dialog_FaceProperty : Dialog<List<Face>>
    {
        /// <summary>A dialog for the faces with the library.</summary>
        public Dialog_FaceProperty(ModelProperties libSource, List<Face> faces) => DialogLayout.Fill(this, "Face Properties", faces, DialogLayout.Describe(faces));
    }

    /// <summary>Edits the properties of apertures; returns the edited apertures.</summary>
    public class Dialog_ApertureProperty : Dialog<List<Aperture>>
    {
        /// <summary>A dialog for the apertures with the library.</summary>
        public Dialog_ApertureProperty(ModelProperties libSource, List<Aperture> apertures) => DialogLayout.Fill(this, "Aperture Properties", apertures, DialogLayout.Describe(apertures));
    }

    /// <summary>Edits the properties of doors; returns the edited doors.</summary>
    public class Dialog_DoorProperty : Dialog<List<Door>>
    {
        /// <summary>A dialog for the doors with the library.</summary>
        public Dialog_DoorProperty(ModelProperties libSource, List<Door> doors) => DialogLayout.Fill(this, "Door Properties", doors, DialogLayout.Describe(doors));
    }

    /// <summary>Edits the properties of shades; returns the edited shades.</summary>
    public class Dialog_ShadeProperty : Dialog<List<Shade>>
    {
        /// <summary>A dialog for the shades with the library.</summary>
        public Dialog_ShadeProperty(ModelProperties libSource, List<Shade> shades) => DialogLayout.Fill(this, "Shade Properties", shades, DialogLayout.Describe(shades));
    }

    /// <summary>Edits sensor grids; returns the edited grids.</summary>
    public class Dialog_SensorGridProperty : Dialog<List<SensorGrid>>
    {
        /// <summary>A dialog for the grids.</summary>
        public Dialog_SensorGridProperty(List<SensorGrid> grids) => DialogLayout.Fill(this, "Sensor Grid Properties", grids, DialogLayout.Describe(grids));
    }

    /// <summary>Edits views; returns the edited views.</summary>
    public class Dialog_ViewProperty : Dialog<List<View>>
    {
        /// <summary>A dialog for the views.</summary>
        public Dialog_ViewProperty(List<View> views) => DialogLayout.Fill(this, "View Properties", views, DialogLayout.Describe(views));
    }

    /// <summary>Edits simulation settings; returns them.</summary>
    public class Dialog_SimulationParameter : Dialog<SimulationParameter>
    {
        /// <summary>A dialog for the settings.</summary>
        public Dialog_SimulationParameter(SimulationParameter parameter) => DialogLayout.Fill(this, "Simulation Parameter", parameter, parameter?.ToJson());
    }

    /// <summary>Lists the construction sets of a library; returns the chosen ones.</summary>
    public class Dialog_ConstructionSetManager : Dialog<List<IBuildingConstructionset>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_ConstructionSetManager(ref ModelEnergyProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Construction Sets", libSource?.ConstructionSetList, DialogLayout.Describe(libSource?.ConstructionSetList));
    }

    /// <summary>Lists the constructions of a library; returns the chosen ones.</summary>
    public class Dialog_ConstructionManager : Dialog<List<IConstruction>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_ConstructionManager(ref ModelEnergyProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Constructions", libSource?.ConstructionList, DialogLayout.Describe(libSource?.ConstructionList));
    }

    /// <summary>Lists the materials of a library; returns the chosen ones.</summary>
    public class Dialog_MaterialManager : Dialog<List<IMaterial>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_MaterialManager(ref ModelEnergyProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Materials", libSource?.MaterialList, DialogLayout.Describe(libSource?.MaterialList));
    }

    /// <summary>Lists the schedules of a library; returns the chosen ones.</summary>
    public class Dialog_ScheduleRulesetManager : Dialog<List<ISchedule>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_ScheduleRulesetManager(ref ModelEnergyProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Schedules", libSource?.ScheduleList, DialogLayout.Describe(libSource?.ScheduleList));
    }

    /// <summary>Lists the HVAC systems of a library; returns the chosen ones.</summary>
    public class Dialog_HVACManager : Dialog<List<IHvac>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_HVACManager(ref ModelEnergyProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "HVACs", libSource?.HVACList, DialogLayout.Describe(libSource?.HVACList));
    }

    /// <summary>Lists the hot water systems of a library; returns the chosen ones.</summary>
    public class Dialog_SHWManager : Dialog<List<SHWSystem>>
    {
        private readonly Func<string> _roomIdPicker;

        /// <summary>A manager over the library, with a room picker.</summary>
        public Dialog_SHWManager(ref ModelEnergyProperties libSource, bool returnSelectedOnly, Func<string> roomIdPicker = null)
        {
            _roomIdPicker = roomIdPicker;
            var list = new List<SHWSystem>(libSource?.Shws ?? new List<SHWSystem>());
            DialogLayout.Fill(this, "Service Hot Water", list, DialogLayout.Describe(list));
        }
    }

    /// <summary>Lists the program types of a library; returns the chosen ones.</summary>
    public class Dialog_ProgramTypeManager : Dialog<List<IProgramtype>>
    {
        /// <summary>A manager over the model properties.</summary>
        public Dialog_ProgramTypeManager(ref ModelProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Program Types", libSource?.Energy?.ProgramTypeList, DialogLayout.Describe(libSource?.Energy?.ProgramTypeList));
    }

    /// <summary>Lists the modifiers of a library; returns the chosen ones.</summary>
    public class Dialog_ModifierManager : Dialog<List<IModifier>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_ModifierManager(ref ModelRadianceProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Modifiers", libSource?.ModifierList, DialogLayout.Describe(libSource?.ModifierList));
    }

    /// <summary>Lists the modifier sets of a library; returns the chosen ones.</summary>
    public class Dialog_ModifierSetManager : Dialog<List<ModifierSetAbridged>>
    {
        /// <summary>A manager over the library.</summary>
        public Dialog_ModifierSetManager(ref ModelRadianceProperties libSource, bool returnSelectedOnly)
            => DialogLayout.Fill(this, "Modifier Sets", libSource?.ModifierSetList, DialogLayout.Describe(libSource?.ModifierSetList));
    }

    /// <summary>Edits one construction set; returns it.</summary>
    public class Dialog_ConstructionSet : Dialog<ConstructionSetAbridged>
    {
        /// <summary>An editor for the set, with the library.</summary>
        public Dialog_ConstructionSet(ref ModelEnergyProperties libSource, ConstructionSetAbridged constructionSet, bool lockedMode)
            => DialogLayout.Fill(this, "Construction Set", constructionSet, constructionSet?.ToJson());
    }

    /// <summary>Edits one construction; returns it.</summary>
    public class Dialog_Construction : Dialog<IConstruction>
    {
        /// <summary>An editor for the construction, with the library.</summary>
        public Dialog_Construction(ModelEnergyProperties libSource, IConstruction construction, bool lockedMode)
            => DialogLayout.Fill(this, "Construction", construction, (construction as HoneybeeObject)?.ToJson());
    }

    /// <summary>Edits one material; returns it.</summary>
    public class Dialog_Material : Dialog<IMaterial>
    {
        /// <summary>An editor for the material.</summary>
        public Dialog_Material(IMaterial material, bool lockedMode)
            => DialogLayout.Fill(this, "Material", material, (material as HoneybeeObject)?.ToJson());
    }

    /// <summary>Edits one schedule; returns it.</summary>
    public class Dialog_Schedule : Dialog<ScheduleRuleset>
    {
        /// <summary>An editor for the schedule.</summary>
        public Dialog_Schedule(ScheduleRuleset schedule, bool lockedMode)
            => DialogLayout.Fill(this, "Schedule", schedule, schedule?.ToJson());
    }

    /// <summary>Edits one program type; returns it.</summary>
    public class Dialog_ProgramType : Dialog<ProgramTypeAbridged>
    {
        /// <summary>An editor for the program type, with the model properties.</summary>
        public Dialog_ProgramType(ref ModelProperties libSource, ProgramTypeAbridged programType, bool lockedMode)
            => DialogLayout.Fill(this, "Program Type", programType, programType?.ToJson());
    }

    /// <summary>Edits one modifier set; returns it.</summary>
    public class Dialog_ModifierSet : Dialog<ModifierSetAbridged>
    {
        /// <summary>An editor for the modifier set, with the library.</summary>
        public Dialog_ModifierSet(ref ModelRadianceProperties libSource, ModifierSetAbridged modifierSet, bool lockedMode)
            => DialogLayout.Fill(this, "Modifier Set", modifierSet, modifierSet?.ToJson());
    }

    /// <summary>Chooses the constructions of interior surfaces; returns the set.</summary>
    public class Dialog_ConstructionSet_Interior : Dialog<InteriorSet>
    {
        /// <summary>An editor for the set, with the library.</summary>
        public Dialog_ConstructionSet_Interior(ref ModelEnergyProperties libSource, InteriorSet set, bool lockedMode)
            => DialogLayout.Fill(this, "Interior Constructions", set, $"Wall: {set?.Wall}, Floor: {set?.Floor}, Ceiling: {set?.Ceiling}",
                $"Window: {set?.Window}, Door: {set?.Door}, Glass door: {set?.GlassDoor}");
    }

    /// <summary>Chooses the modifiers of interior surfaces; returns the set.</summary>
    public class Dialog_ModifierSet_Interior : Dialog<InteriorSet>
    {
        /// <summary>An editor for the set, with the library.</summary>
        public Dialog_ModifierSet_Interior(ref ModelRadianceProperties libSource, InteriorSet set, bool lockedMode)
            => DialogLayout.Fill(this, "Interior Modifiers", set, $"Wall: {set?.Wall}, Floor: {set?.Floor}, Ceiling: {set?.Ceiling}",
                $"Window: {set?.Window}, Door: {set?.Door}, Glass door: {set?.GlassDoor}");
    }

    /// <summary>Edits a legend; Apply previews through the callback; returns the legend.</summary>
    public class Dialog_Legend : Dialog<LegendParameter>
    {
        /// <summary>An editor for the legend with a preview callback.</summary>
        public Dialog_Legend(LegendParameter parameter, Action<LegendParameter> preview = null)
        {
            DialogLayout.Fill(this, "Legend", parameter, $"{parameter?.Title} [{parameter?.Unit}]: {parameter?.Min} to {parameter?.Max}");
            var apply = new Button { Text = "Apply" };
            apply.Click += (s, e) => preview?.Invoke(parameter);
            ((DynamicLayout)Content).AddSeparateRow(null, apply);
        }
    }

    /// <summary>Sets the display units: the given units are applied to Units.CustomUnitSettings.</summary>
    public class Dialog_UnitSetting : Dialog
    {
        /// <summary>Applies the units and shows them.</summary>
        public Dialog_UnitSetting(Dictionary<Units.UnitType, Enum> units)
        {
            foreach (var item in units ?? new Dictionary<Units.UnitType, Enum>())
                Units.CustomUnitSettings[item.Key] = item.Value;
            var ok = new Button { Text = "OK" };
            ok.Click += (s, e) => Close();
            var lines = new List<string>();
            foreach (var item in Units.CustomUnitSettings)
                lines.Add($"{item.Key}: {item.Value}");
            DialogLayout.Fill(this, "Units", ok, lines.ToArray());
        }
    }

    /// <summary>Lists the errors of a validation report; the shared instance is updated for each validation.</summary>
    public class Dialog_Error : Dialog
    {
        private static Dialog_Error _instance;

        /// <summary>The shared dialog.</summary>
        public static Dialog_Error Instance => _instance = _instance ?? new Dialog_Error();

        private ValidationReport _report;
        private Action<IEnumerable<ValidationError>, bool> _showErrorGeometry;
        private Action _revalidate;

        private Dialog_Error()
        {
            Update(null, null, null);
        }

        /// <summary>Shows a report, with the actions of its buttons.</summary>
        public void Update(ValidationReport report, Action<IEnumerable<ValidationError>, bool> showErrorGeometry, Action revalidate)
        {
            _report = report;
            _showErrorGeometry = showErrorGeometry;
            _revalidate = revalidate;
            var ok = new Button { Text = "OK" };
            ok.Click += (s, e) => Close();
            var lines = new List<string> { report?.FatalError ?? $"{report?.Errors?.Count ?? 0} error(s)" };
            foreach (var err in report?.Errors ?? new List<ValidationError>())
                lines.Add($"{err.ElementType} {err.ElementName ?? err.ElementId}: {err.Message}");
            DialogLayout.Fill(this, "Validation Report", ok, lines.ToArray());
            var show = new Button { Text = "Show all" };
            show.Click += (s, e) => _showErrorGeometry?.Invoke(_report?.Errors ?? new List<ValidationError>(), false);
            var again = new Button { Text = "Validate again" };
            again.Click += (s, e) => _revalidate?.Invoke();
            ((DynamicLayout)Content).AddSeparateRow(null, show, again);
        }
    }
}
