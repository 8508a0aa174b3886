/*
 * Reads the active document's model unit system, checks that its name is also a name in
 * HoneybeeSchema.Units, and maps it to matching length, area and volume units. Those three units
 * go into a table that seeds a modal unit settings dialog. After the dialog closes, the global
 * renderer's mesh cache is cleared. Any exception, including an unsupported unit, is reported
 * through Utility.ShowMessage and the command fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using HoneybeeSchema;
using Honeybee.UI;
using static Honeybee.UI.Units;
using Core.Render;
using Core;
using Rhino.UI;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_UnitsSetting : Command
    {
        public PO_UnitsSetting()
        {
            // Each construction overwrites the static Instance, so it always refers to the most
            // recently created command object.
            Instance = this;
        }

        public static PO_UnitsSetting Instance { get; private set; }
        public override string EnglishName => "PO_UnitsSetting";

        /// <summary>
        /// Covers five unit systems. A name that passes the HoneybeeSchema.Units check but has no
        /// entry here makes mapper[u] throw KeyNotFoundException, which the catch below reports.
        /// </summary>
        readonly Dictionary<UnitSystem, (LengthUnit lu, AreaUnit au, VolumeUnit vu)> mapper = new Dictionary<UnitSystem, (LengthUnit lu, AreaUnit au, VolumeUnit vu)>() {
            { UnitSystem.Millimeters, (LengthUnit.Millimeters, AreaUnit.SquareMillimeters, VolumeUnit.CubicMillimeters) },
            { UnitSystem.Centimeters, (LengthUnit.Centimeters, AreaUnit.SquareCentimeters, VolumeUnit.CubicCentimeters) },
            { UnitSystem.Meters,  (LengthUnit.Meters, AreaUnit.SquareMeters, VolumeUnit.CubicMeters) },
            { UnitSystem.Feet, (LengthUnit.Feet, AreaUnit.SquareFeet, VolumeUnit.CubicFeet) },
            { UnitSystem.Inches,  (LengthUnit.Inches, AreaUnit.SquareInches, VolumeUnit.CubicInches) }
        };



        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                var u = doc.ModelUnitSystem;
                var unitTypes = Enum.GetNames(typeof(HoneybeeSchema.Units));
                // The comparison is by enum name. For example, UnitSystem.Meters becomes "Meters",
                // and that string must appear among the HoneybeeSchema.Units names.
                if (!unitTypes.Contains(u.ToString())) throw new ArgumentException($"Unit [{u}] is not supported.");

                // set current units
                var (lengthUnit, areaUnit, volumeUnit) = mapper[u];

                var unitTable = new Dictionary<Honeybee.UI.Units.UnitType, Enum>()
                {
                    { Honeybee.UI.Units.UnitType.Length, lengthUnit },
                    { Honeybee.UI.Units.UnitType.Area, areaUnit },
                    { Honeybee.UI.Units.UnitType.Volume, volumeUnit },
                };

                // add or update the settings to Honeybee.UI
                Dialog_UnitSetting unitSettings = new Dialog_UnitSetting(unitTable);
                unitSettings.ShowModal(RhinoEtoApp.MainWindow);

                // This runs only after the modal dialog has returned, whatever the user did in it.
                GlobalRenderer.ClearMeshCache();
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }
    }
}
