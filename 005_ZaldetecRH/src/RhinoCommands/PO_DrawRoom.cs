/*
 * Draws a solid box on a plane and converts it into a room object. The starting elevation and
 * height come from saved settings, with a fallback to a per-unit default height. Both are reset
 * whenever the document's unit system differs from the one saved on the previous run. After
 * drawing, the values left in CustomDraw are saved so the next run starts from them. If the
 * conversion reports invalid items, they are passed to LabelInValid, listed in an error dialog,
 * and the command fails.
 */
using Core;
using HoneybeeSchema;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_DrawRoom : Command
    {
        /// <summary>
        /// Holds a default room height of about three metres, expressed in each listed unit. For
        /// any unit not listed here, TryGetValue leaves the default height at 0.
        /// </summary>
        private Dictionary<UnitSystem, double> DefaultHeight = new Dictionary<UnitSystem, double>
        {
            { UnitSystem.Meters, 3.0 },
            { UnitSystem.Millimeters, 3000.0 },
            { UnitSystem.Centimeters, 300.0 },
            { UnitSystem.Inches, 120.0 },
            { UnitSystem.Feet, 10.0 },
        };
        public PO_DrawRoom()
        {
            Instance = this;
        }

        public static PO_DrawRoom Instance { get; private set; }

        public override string EnglishName => nameof(PO_DrawRoom);

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Brep brep;

            if (!Utility.CheckIfLicensed(out var licenseMessage))
            {
                RhinoApp.WriteLine(licenseMessage);
                return Result.Failure;
            }

            try
            {
                var currentUnit = Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem;
                var tol = doc.ModelAbsoluteTolerance;

                // A unit is accepted only if its UnitSystem name also appears among the names of
                // the Units enum.
                var isSupported = System.Enum.GetNames(typeof(Units)).Contains(currentUnit.ToString());
                if (!isSupported) throw new ArgumentException($"Unit [{currentUnit}] is not supported.");
                DefaultHeight.TryGetValue(currentUnit, out var defaultHeight);
                var elevation = Settings.GetDouble("Elevation", 0);
                var height = Settings.GetDouble("defaultHeight", defaultHeight);
                var savedUnit = Settings.GetEnumValue("unit", UnitSystem.None);

                // clear elevation height if it is unit change
                if (savedUnit != currentUnit)
                {
                    elevation = 0;
                    height = defaultHeight;
                }

                CustomDraw.ElevationHeight = elevation;
                CustomDraw.Height = height;

                var plane = doc.Views.ActiveView.ActiveViewport.ConstructionPlane();
                // if in perspective mode, or anythign but XY plane, construct a planar plane
                if (plane.Normal != Vector3d.ZAxis) {
                    plane = Plane.WorldXY;
                    plane.OriginZ = elevation;
                }

                var rs = CustomDraw.DrawSolidOnPlane(plane, out brep);
                if (rs != Result.Success) return rs;

                // The values are read back from CustomDraw after drawing, so whatever it holds
                // then is what gets saved. This happens before the solid check, so a non-solid
                // result still updates the settings.
                Settings.SetDouble("Elevation", CustomDraw.ElevationHeight);
                Settings.SetDouble("defaultHeight", CustomDraw.Height);
                Settings.SetEnumValue("unit", currentUnit);

                if (!brep.IsSolid) throw new ArgumentException("Failed to create a solid geometry.");

                var roomId = doc.Objects.AddBrep(brep);
                // The brep is added first and then converted by reference. If the conversion
                // reports invalid items, the added object is not removed from the document.
                PO_AddRooms.ConvertToRoom(doc, new List<ObjRef> { new ObjRef(roomId) }, false, 30, out var invalid);

                if (invalid.Any())
                {
                    Utility.LabelInValid(doc, invalid);
                    var text = string.Join(Environment.NewLine, invalid.Select(c => c.FormatedErrorMessage));
                    Rhino.UI.Dialogs.ShowTextDialog(text, "Error");
                    return Result.Failure;
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(ex.ToString());
                return Result.Failure;
            }
        }
    }
}
