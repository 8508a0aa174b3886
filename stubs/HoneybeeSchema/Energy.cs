// Stand-in for HoneybeeSchema (the building-model schema library): energy resources (materials, constructions, sets, programs, HVAC, schedules). Working replacement, see README.
using System.Collections.Generic;
using HoneybeeSchema.Energy;

namespace HoneybeeSchema.Energy
{
    /// <summary>An energy material.</summary>
    public interface IMaterial : IIDdBase { }

    /// <summary>An energy construction (layers of materials).</summary>
    public interface IConstruction : IIDdBase { }

    /// <summary>A construction set (constructions per kind of surface).</summary>
    public interface IBuildingConstructionset : IIDdBase { }

    /// <summary>A program type (loads and schedules of a use).</summary>
    public interface IProgramtype : IIDdBase { }

    /// <summary>An HVAC system.</summary>
    public interface IHvac : IIDdBase { }

    /// <summary>A schedule.</summary>
    public interface ISchedule : IIDdBase { }
}

namespace HoneybeeSchema
{
    /// <summary>Opaque material: thickness [m], conductivity [W/m-K], density [kg/m3], specific heat [J/kg-K].</summary>
    public class EnergyMaterial : IDdBaseModel, IMaterial
    {
        /// <summary>A material from its properties.</summary>
        public EnergyMaterial(string identifier, double thickness, double conductivity, double density, double specificHeat, string displayName = null)
        {
            Identifier = identifier;
            Thickness = thickness;
            Conductivity = conductivity;
            Density = density;
            SpecificHeat = specificHeat;
            DisplayName = displayName;
        }

        /// <summary>Thickness [m].</summary>
        public double Thickness { get; set; }

        /// <summary>Conductivity [W/m-K].</summary>
        public double Conductivity { get; set; }

        /// <summary>Density [kg/m3].</summary>
        public double Density { get; set; }

        /// <summary>Specific heat [J/kg-K].</summary>
        public double SpecificHeat { get; set; }
    }

    /// <summary>Simple glazing system: U-factor [W/m2-K], solar heat gain coefficient, visible transmittance.</summary>
    public class EnergyWindowMaterialSimpleGlazSys : IDdBaseModel, IMaterial
    {
        /// <summary>A glazing system from its properties.</summary>
        public EnergyWindowMaterialSimpleGlazSys(string identifier, double uFactor, double shgc, double vt = 0.54, string displayName = null)
        {
            Identifier = identifier;
            UFactor = uFactor;
            Shgc = shgc;
            Vt = vt;
            DisplayName = displayName;
        }

        /// <summary>U-factor [W/m2-K].</summary>
        public double UFactor { get; set; }

        /// <summary>Solar heat gain coefficient.</summary>
        public double Shgc { get; set; }

        /// <summary>Visible transmittance.</summary>
        public double Vt { get; set; }
    }

    /// <summary>Opaque construction: material identifiers from outside to inside.</summary>
    public class OpaqueConstructionAbridged : IDdBaseModel, IConstruction
    {
        /// <summary>A construction from its layers.</summary>
        public OpaqueConstructionAbridged(string identifier, List<string> materials, string displayName = null)
        {
            Identifier = identifier;
            Materials = materials;
            DisplayName = displayName;
        }

        /// <summary>Material identifiers, outside to inside.</summary>
        public List<string> Materials { get; set; }
    }

    /// <summary>Window construction: material identifiers from outside to inside.</summary>
    public class WindowConstructionAbridged : IDdBaseModel, IConstruction
    {
        /// <summary>A construction from its layers.</summary>
        public WindowConstructionAbridged(string identifier, List<string> materials, string displayName = null)
        {
            Identifier = identifier;
            Materials = materials;
            DisplayName = displayName;
        }

        /// <summary>Material identifiers, outside to inside.</summary>
        public List<string> Materials { get; set; }
    }

    /// <summary>Construction set: construction identifiers per kind of surface (sub-sets kept as free JSON).</summary>
    public class ConstructionSetAbridged : IDdBaseModel, IBuildingConstructionset
    {
        /// <summary>A construction set with an identifier.</summary>
        public ConstructionSetAbridged(string identifier, string displayName = null)
        {
            Identifier = identifier;
            DisplayName = displayName;
        }
    }

    /// <summary>Program type: loads and schedules of a space use (kept as free JSON beyond identity).</summary>
    public class ProgramTypeAbridged : IDdBaseModel, IProgramtype
    {
        /// <summary>A program type with an identifier.</summary>
        public ProgramTypeAbridged(string identifier, string displayName = null)
        {
            Identifier = identifier;
            DisplayName = displayName;
        }
    }

    /// <summary>Ideal air system: an HVAC that meets any load.</summary>
    public class IdealAirSystemAbridged : IDdBaseModel, IHvac
    {
        /// <summary>An ideal air system with an identifier.</summary>
        public IdealAirSystemAbridged(string identifier, string displayName = null)
        {
            Identifier = identifier;
            DisplayName = displayName;
        }
    }

    /// <summary>Service hot water system.</summary>
    public class SHWSystem : IDdBaseModel
    {
        /// <summary>A hot water system with an identifier.</summary>
        public SHWSystem(string identifier, string equipmentType = "Default", double heaterEfficiency = 0.8, string displayName = null)
        {
            Identifier = identifier;
            EquipmentType = equipmentType;
            HeaterEfficiency = heaterEfficiency;
            DisplayName = displayName;
        }

        /// <summary>Kind of heater.</summary>
        public string EquipmentType { get; set; }

        /// <summary>Heater efficiency.</summary>
        public double HeaterEfficiency { get; set; }
    }

    /// <summary>Limits and unit type of schedule values.</summary>
    public class ScheduleTypeLimit : IDdBaseModel
    {
        /// <summary>A type limit with optional bounds.</summary>
        public ScheduleTypeLimit(string identifier, string displayName = null, double? lowerLimit = null, double? upperLimit = null,
            string numericType = "Continuous", string unitType = "Dimensionless")
        {
            Identifier = identifier;
            DisplayName = displayName;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
            NumericType = numericType;
            UnitType = unitType;
        }

        /// <summary>Lowest value.</summary>
        public double? LowerLimit { get; set; }

        /// <summary>Highest value.</summary>
        public double? UpperLimit { get; set; }

        /// <summary>Continuous or Discrete.</summary>
        public string NumericType { get; set; }

        /// <summary>Unit kind (Dimensionless, Temperature, ...).</summary>
        public string UnitType { get; set; }
    }

    /// <summary>One day's values: each value holds from its time ([hour, minute]) to the next.</summary>
    public class ScheduleDay : IDdBaseModel
    {
        /// <summary>A day from values and start times.</summary>
        public ScheduleDay(string identifier, List<double> values, string displayName = null, List<List<int>> times = null, bool interpolate = false)
        {
            Identifier = identifier;
            Values = values;
            DisplayName = displayName;
            Times = times ?? new List<List<int>> { new List<int> { 0, 0 } };
            Interpolate = interpolate;
        }

        /// <summary>The values.</summary>
        public List<double> Values { get; set; }

        /// <summary>Start time of each value, [hour, minute].</summary>
        public List<List<int>> Times { get; set; }

        /// <summary>Whether values are interpolated between times.</summary>
        public bool Interpolate { get; set; }
    }

    /// <summary>A rule applying a day schedule on chosen days (its fields kept as free JSON).</summary>
    public class ScheduleRuleAbridged : HoneybeeObject
    {
    }

    /// <summary>Fields shared by the full and abridged ruleset schedules.</summary>
    public abstract class ScheduleRulesetBase : IDdBaseModel, ISchedule
    {
        /// <summary>The day schedules the ruleset refers to.</summary>
        public List<ScheduleDay> DaySchedules { get; set; }

        /// <summary>Identifier of the day used when no rule applies.</summary>
        public string DefaultDaySchedule { get; set; }

        /// <summary>Rules, highest priority first.</summary>
        public List<ScheduleRuleAbridged> ScheduleRules { get; set; }

        /// <summary>Identifier of the holiday day schedule.</summary>
        public string HolidaySchedule { get; set; }

        /// <summary>Identifier of the summer design day schedule.</summary>
        public string SummerDesigndaySchedule { get; set; }

        /// <summary>Identifier of the winter design day schedule.</summary>
        public string WinterDesigndaySchedule { get; set; }

        /// <summary>Sets the shared fields.</summary>
        protected void Set(string identifier, List<ScheduleDay> daySchedules, string defaultDaySchedule, string displayName, object userData,
            List<ScheduleRuleAbridged> scheduleRules, string holidaySchedule, string summerDesigndaySchedule, string winterDesigndaySchedule)
        {
            Identifier = identifier;
            DaySchedules = daySchedules;
            DefaultDaySchedule = defaultDaySchedule;
            DisplayName = displayName;
            UserData = userData;
            ScheduleRules = scheduleRules;
            HolidaySchedule = holidaySchedule;
            SummerDesigndaySchedule = summerDesigndaySchedule;
            WinterDesigndaySchedule = winterDesigndaySchedule;
        }
    }

    /// <summary>Ruleset schedule naming its type limit by identifier.</summary>
    public class ScheduleRulesetAbridged : ScheduleRulesetBase
    {
        /// <summary>A ruleset from its days and rules.</summary>
        public ScheduleRulesetAbridged(string identifier, List<ScheduleDay> daySchedules, string defaultDaySchedule, string displayName = null,
            object userData = null, List<ScheduleRuleAbridged> scheduleRules = null, string holidaySchedule = null,
            string summerDesigndaySchedule = null, string winterDesigndaySchedule = null, string scheduleTypeLimit = null)
        {
            Set(identifier, daySchedules, defaultDaySchedule, displayName, userData, scheduleRules, holidaySchedule, summerDesigndaySchedule, winterDesigndaySchedule);
            ScheduleTypeLimit = scheduleTypeLimit;
        }

        /// <summary>Identifier of the type limit.</summary>
        public string ScheduleTypeLimit { get; set; }
    }

    /// <summary>Ruleset schedule carrying its type limit object.</summary>
    public class ScheduleRuleset : ScheduleRulesetBase
    {
        /// <summary>A ruleset from its days, rules and type limit.</summary>
        public ScheduleRuleset(string identifier, List<ScheduleDay> daySchedules, string defaultDaySchedule, string displayName = null,
            object userData = null, List<ScheduleRuleAbridged> scheduleRules = null, string holidaySchedule = null,
            string summerDesigndaySchedule = null, string winterDesigndaySchedule = null, ScheduleTypeLimit scheduleTypeLimit = null)
        {
            Set(identifier, daySchedules, defaultDaySchedule, displayName, userData, scheduleRules, holidaySchedule, summerDesigndaySchedule, winterDesigndaySchedule);
            ScheduleTypeLimit = scheduleTypeLimit;
        }

        /// <summary>The type limit.</summary>
        public ScheduleTypeLimit ScheduleTypeLimit { get; set; }
    }

    /// <summary>Simulation settings (run period, outputs, ... kept as free JSON beyond the time step).</summary>
    public class SimulationParameter : HoneybeeObject
    {
        /// <summary>Default settings: 6 time steps per hour.</summary>
        public SimulationParameter(int timestep = 6)
        {
            Timestep = timestep;
        }

        /// <summary>Time steps per hour.</summary>
        public int Timestep { get; set; }

        /// <summary>Deep copy.</summary>
        public SimulationParameter DuplicateSimulationParameter() => Duplicate<SimulationParameter>();

        /// <summary>Reads from JSON.</summary>
        public static SimulationParameter FromJson(string json) => FromJson<SimulationParameter>(json);
    }
}
