using HoneybeeSchema;
using Rhino;
using Rhino.DocObjects;
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Linq;
using System.Reflection;
using Pollination.Key;
using Rhino.Runtime;

namespace Core
{
    public static partial class Utility
    {
        /// <summary>
        /// Update room energy properties with the values of the updated properties
        /// that are not tagged as "No Changes".
        /// </summary>
        /// <param name="currentProp"></param>/// <param name="updatedPropWithNoChangesTag"></param>
        /// <returns></returns>
        public static HoneybeeSchema.RoomEnergyPropertiesAbridged UpdatePartialRoomEnergyProperty(this HoneybeeSchema.RoomEnergyPropertiesAbridged currentProp, HoneybeeSchema.RoomEnergyPropertiesAbridged updatedPropWithNoChangesTag)
        {
            // Carry over values from the current room that were not updated
            var noChange = "No Changes";
            // A null current value starts from an empty object. Otherwise currentProp is modified
            // in place and returned.
            var final = currentProp ?? new HoneybeeSchema.RoomEnergyPropertiesAbridged();
            var updated = updatedPropWithNoChangesTag;

            // "No Changes" marks a field to keep. Any other value, including null, overwrites the
            // current one.
            if (updated.ConstructionSet != noChange)
                final.ConstructionSet = updated.ConstructionSet;

            if (updated.ProgramType != noChange)
                final.ProgramType = updated.ProgramType;

            if (updated.Hvac != noChange)
                final.Hvac = updated.Hvac;

            // Load fields are compared by Identifier, so People and the loads below must not be
            // null in the updated object.
            if (updated.People.Identifier != noChange)
                final.People = updated.People;

            if (updated.ElectricEquipment.Identifier != noChange)
                final.ElectricEquipment = updated.ElectricEquipment;

            if (updated.GasEquipment.Identifier != noChange)
                final.GasEquipment = updated.GasEquipment;

            if (updated.Lighting.Identifier != noChange)
                final.Lighting = updated.Lighting;

            if (updated.Infiltration.Identifier != noChange)
                final.Infiltration = updated.Infiltration;

            if (updated.Ventilation.Identifier != noChange)
                final.Ventilation = updated.Ventilation;

            if (updated.Setpoint.Identifier != noChange)
                final.Setpoint = updated.Setpoint;

            return final;
        }

        /// <summary>
        /// Runs the bundled license checker with the given key.
        /// </summary>
        /// <param name="key"></param>
        public static bool CheckLicense(string key, out string message)
        {
            using(System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                // The checker is expected at talib/talib next to this assembly.
                var file = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Utility).Assembly.Location), "talib", "talib");
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = file;
                // The key is quoted so it reaches the checker as a single argument.
                psi.Arguments = QuoteArgument(key);
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.RedirectStandardOutput = true;
                p.StartInfo = psi;
                p.Start();
                var err = p.StandardError.ReadToEnd();
                message = p.StandardOutput.ReadToEnd();
                // Success needs empty standard error and exit code 0. Standard output is returned
                // as the message either way.
                return string.IsNullOrEmpty(err) && p.ExitCode == 0;
            }
        }

        /// <summary>
        /// This follows the Windows argument quoting rules. Backslashes before a quote are doubled
        /// and the quote is escaped, so a\"b becomes "a\\\"b". Trailing backslashes are doubled so
        /// the closing quote stays unescaped, so x\ becomes "x\\". Null stays null.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return null;
            var escaped = System.Text.RegularExpressions.Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            escaped = System.Text.RegularExpressions.Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        #region Licence
        /// <summary>
        /// Asks the licence client whether this machine is licensed; the message says why not.
        /// </summary>
        public static bool CheckIfLicensed(out string message)
        {
            message = string.Empty;
            return Key.CheckIfLicensed(ref message, false);
        }

        /// <summary>
        /// One-time set-up of the licence client when a plug-in loads.
        /// </summary>
        public static void SetupLicenseLexActivator()
        {
            Key.SetupLexActivator();
        }
        #endregion

        #region Python
        private static PythonScript _pythonRuntime;

        /// <summary>
        /// The shared Python runtime of the host, created on first use.
        /// </summary>
        public static PythonScript GetPythonRuntime()
        {
            if (_pythonRuntime == null)
                _pythonRuntime = PythonScript.Create();
            return _pythonRuntime;
        }

        /// <summary>
        /// Imports the Honeybee Python libraries once, so the first command that needs them does not wait for it.
        /// A failure is only logged: the commands that need Python report it themselves.
        /// </summary>
        public static void PreLoadLBTPython()
        {
            try
            {
                GetPythonRuntime().ExecuteScript("import honeybee\nimport honeybee_energy\nimport honeybee_radiance\nimport ladybug_rhino");
            }
            catch (Exception e)
            {
                Zaldetec.LogHelper.Log?.Warning(e, "Failed to preload the Python libraries");
            }
        }
        #endregion

        #region Messages
        /// <summary>
        /// Shows an error message, with its inner exceptions.
        /// </summary>
        public static void ShowMessage(this Exception e)
        {
            ShowMessage(e, null);
        }

        /// <summary>
        /// Shows an error message, with its inner exceptions, after a line telling what was being done.
        /// </summary>
        public static void ShowMessage(this Exception e, string context)
        {
            var error = e;
            var msg = string.IsNullOrEmpty(context) ? e.Message : $"{context}{Environment.NewLine}{e.Message}";
            while ((error = error.InnerException) != null)
                msg += Environment.NewLine + error.Message;
            Zaldetec.LogHelper.Log?.Error(e, msg);
            Rhino.UI.Dialogs.ShowMessage(msg, "Error");
        }

        /// <summary>
        /// Shows a message to the user.
        /// </summary>
        public static void ShowMessage(string message)
        {
            Rhino.UI.Dialogs.ShowMessage(message, "Message");
        }
        #endregion

        /// <summary>
        /// The loaded assembly of the Rhino plug-in.
        /// </summary>
        public static Assembly GetRhinoPluginAssembly()
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Zaldetec.RH");
        }

        /// <summary>
        /// The display name of a Honeybee object, or its identifier when it has none.
        /// </summary>
        public static string GetDisplayName(IIDdBase obj)
        {
            return string.IsNullOrEmpty(obj.DisplayName) ? obj.Identifier : obj.DisplayName;
        }

        /// <summary>
        /// Lets the user pick a room in the document and returns its identifier (null when cancelled).
        /// </summary>
        public static string SelectRoomIdPicker()
        {
            var res = Rhino.Input.RhinoGet.GetMultipleObjects("Select a room", false, ObjectType.Brep, out var objRefs);
            var room = res == Rhino.Commands.Result.Success ? objRefs.FirstOrDefault(_ => _.IsRoom()) : null;
            return (room?.Object() as Objects.RoomObject)?.Data.Identifier;
        }

        public static Layer CreateLayer(RhinoDoc doc, string layername)
        {
            Layer layer = new Layer();
            layer.Name = layername;
            // If the name already exists, Add adds nothing and the existing layer is found by
            // name.
            doc.Layers.Add(layer);
            layer = doc.Layers.FindName(layer.Name);
            return layer;
        }

        public static void LabelInValid(RhinoDoc doc, List<InValidHBObj> invalidObjs)
        {
            Layer parent = new Layer();
            parent.Name = "InvalidGeometry";
            doc.Layers.Add(parent);
            parent = doc.Layers.FindName(parent.Name);

            Layer l = new Layer();
            l.Name = "Label";
            l.ParentLayerId = parent.Id;
            doc.Layers.Add(l);
            // The child layer is found by its full path, because "Label" alone could match a layer
            // under another parent.
            var lIndex = doc.Layers.FindByFullPath(parent.Name + "::" + l.Name, -1);
            l = doc.Layers[lIndex];

            Layer geo = new Layer();
            geo.Name = "Geometry";
            geo.ParentLayerId = parent.Id;
            // The geometry layer starts hidden and magenta, so only the labels show at first.
            geo.IsVisible = false;
            geo.Color = Color.Magenta;
            doc.Layers.Add(geo);
            var geoIndex = doc.Layers.FindByFullPath(parent.Name + "::" + geo.Name, -1);
            geo = doc.Layers[geoIndex];

            foreach (var item in invalidObjs)
            {
                var g = item.BadGeo;
                // Entries without bad geometry get no text dot either.
                if (g == null)
                    continue;

                var l1 = item.MessageLocation;

                var atlabel = new ObjectAttributes() { LayerIndex = l.Index };
                atlabel.LayerIndex = l.Index;
                var atgeo = new ObjectAttributes() { LayerIndex = geo.Index };
                atgeo.LayerIndex = geo.Index;

                // A label dot is placed at MessageLocation on the Label layer, and the geometry is
                // added to the hidden Geometry layer.
                doc.Objects.AddTextDot(item.Message, l1, atlabel);
                doc.Objects.Add(g, atgeo);
            }
        }

    }
}
