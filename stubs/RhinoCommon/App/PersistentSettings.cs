// Stand-in for RhinoCommon (the CAD host's API): persistent settings of commands and plug-ins (kept in memory for
// the session) and the application settings the plug-in reads. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Rhino
{
    /// <summary>A typed key/value store of settings.</summary>
    public class PersistentSettings
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>Stores a number.</summary>
        public void SetDouble(string key, double value) => _values[key] = value;

        /// <summary>Reads a number, or the default.</summary>
        public double GetDouble(string key, double defaultValue) => TryGetDouble(key, out var v) ? v : defaultValue;

        /// <summary>Reads a number if stored.</summary>
        public bool TryGetDouble(string key, out double value) => TryGet(key, out value);

        /// <summary>Stores a flag.</summary>
        public void SetBool(string key, bool value) => _values[key] = value;

        /// <summary>Reads a flag, or the default.</summary>
        public bool GetBool(string key, bool defaultValue) => TryGetBool(key, out var v) ? v : defaultValue;

        /// <summary>Reads a flag if stored.</summary>
        public bool TryGetBool(string key, out bool value) => TryGet(key, out value);

        /// <summary>Stores a string.</summary>
        public void SetString(string key, string value) => _values[key] = value;

        /// <summary>Reads a string, or the default.</summary>
        public string GetString(string key, string defaultValue) => TryGet(key, out string v) ? v : defaultValue;

        /// <summary>Stores an integer.</summary>
        public void SetInteger(string key, int value) => _values[key] = value;

        /// <summary>Reads an integer, or the default.</summary>
        public int GetInteger(string key, int defaultValue) => TryGet(key, out int v) ? v : defaultValue;

        /// <summary>Stores an enum value.</summary>
        public void SetEnumValue<T>(string key, T value) where T : struct, IConvertible => _values[key] = value;

        /// <summary>Reads an enum value, or the default.</summary>
        public T GetEnumValue<T>(string key, T defaultValue) where T : struct, IConvertible =>
            TryGetEnumValue(key, out T v) ? v : defaultValue;

        /// <summary>Reads an enum value if stored.</summary>
        public bool TryGetEnumValue<T>(string key, out T value) where T : struct, IConvertible => TryGet(key, out value);

        private bool TryGet<T>(string key, out T value)
        {
            if (key != null && _values.TryGetValue(key, out var o) && o is T t)
            {
                value = t;
                return true;
            }
            value = default;
            return false;
        }
    }
}

namespace Rhino.ApplicationSettings
{
    /// <summary>File settings of the application.</summary>
    public static class FileSettings
    {
        private static string[] s_autoSaveBeforeCommands = new string[0];

        /// <summary>Commands before which the document is saved automatically.</summary>
        public static string[] AutoSaveBeforeCommands() => (string[])s_autoSaveBeforeCommands.Clone();

        /// <summary>Sets the commands before which the document is saved automatically.</summary>
        public static void SetAutoSaveBeforeCommands(string[] commands) => s_autoSaveBeforeCommands = commands ?? new string[0];
    }

    /// <summary>Appearance settings of the application.</summary>
    public static class AppearanceSettings
    {
        /// <summary>Colour of objects drawn by layer.</summary>
        public static Color DefaultObjectColor { get; set; } = Color.Black;
    }
}
