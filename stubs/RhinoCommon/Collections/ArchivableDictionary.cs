// Stand-in for RhinoCommon (the CAD host's API): ArchivableDictionary, the ordered key/value user-data store. Plain replacement, see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Collections
{
    /// <summary>
    /// An ordered dictionary of named values (strings, numbers, Guids, enums, nested dictionaries,
    /// lists, any object). Sequences are stored as arrays copied at Set time.
    /// </summary>
    [Serializable]
    public class ArchivableDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>Creates an empty dictionary.</summary>
        public ArchivableDictionary()
        {
        }

        /// <summary>Optional name of the dictionary.</summary>
        public string Name { get; set; }

        /// <summary>Gets a value (null when missing) or sets one.</summary>
        public object this[string key]
        {
            get => _values.TryGetValue(key, out var v) ? v : null;
            set => Set(key, value);
        }


        /// <summary>Sets a string.</summary>
        public bool Set(string key, string value) => SetValue(key, value);

        /// <summary>Sets a number.</summary>
        public bool Set(string key, double value) => SetValue(key, value);

        /// <summary>Sets a Guid.</summary>
        public bool Set(string key, Guid value) => SetValue(key, value);

        /// <summary>Sets a nested dictionary (stored by reference).</summary>
        public bool Set(string key, ArchivableDictionary value) => SetValue(key, value);

        /// <summary>Sets a sequence, stored as an array copied now.</summary>
        public bool Set<T>(string key, IEnumerable<T> values) => SetValue(key, values?.ToArray());

        /// <summary>Sets any other value (for example a document object reference).</summary>
        public bool Set(string key, object value) => SetValue(key, value);

        /// <summary>Stores an enum value by its name.</summary>
        public bool SetEnumValue<T>(string key, T enumValue) where T : struct => SetValue(key, enumValue.ToString());

        private bool SetValue(string key, object value)
        {
            if (key == null)
                return false;
            if (!_values.ContainsKey(key))
                _keys.Add(key);
            _values[key] = value;
            return true;
        }

        /// <summary>Removes a key; false when it was missing.</summary>
        public bool Remove(string key)
        {
            if (!_values.Remove(key))
                return false;
            _keys.Remove(key);
            return true;
        }

        /// <summary>Copies every entry of another dictionary into this one (overwriting equal keys; nested dictionaries deep-copied).</summary>
        public bool AddContentsFrom(ArchivableDictionary source)
        {
            if (source == null || ReferenceEquals(source, this))
                return false;
            foreach (var key in source._keys)
                SetValue(key, CopyValue(source._values[key]));
            return true;
        }

        /// <summary>A deep copy: nested dictionaries and arrays are copied too.</summary>
        public ArchivableDictionary Clone()
        {
            var copy = new ArchivableDictionary { Name = Name };
            copy.AddContentsFrom(this);
            return copy;
        }

        private static object CopyValue(object value)
        {
            switch (value)
            {
                case ArchivableDictionary d:
                    return d.Clone();
                case Array a:
                    return a.Clone();
                default:
                    return value;
            }
        }

        /// <summary>Gets a value of any type.</summary>
        public bool TryGetValue(string key, out object value) => _values.TryGetValue(key ?? string.Empty, out value);

        private bool TryGet<T>(string key, out T value)
        {
            if (TryGetValue(key, out var v) && v is T t)
            {
                value = t;
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>Gets a string.</summary>
        public bool TryGetString(string key, out string value) => TryGet(key, out value);

        /// <summary>Gets a number (integers are widened).</summary>
        public bool TryGetDouble(string key, out double value)
        {
            if (TryGetValue(key, out var v) && (v is double || v is int || v is float))
            {
                value = System.Convert.ToDouble(v);
                return true;
            }
            value = 0;
            return false;
        }

        /// <summary>Gets a Guid.</summary>
        public bool TryGetGuid(string key, out Guid value) => TryGet(key, out value);

        /// <summary>Gets a nested dictionary.</summary>
        public bool TryGetDictionary(string key, out ArchivableDictionary value) => TryGet(key, out value);

        /// <summary>Gets an enum value stored by SetEnumValue (by name) or as the enum itself.</summary>
        public bool TryGetEnumValue<T>(string key, out T enumValue) where T : struct
        {
            enumValue = default;
            if (!TryGetValue(key, out var v) || v == null)
                return false;
            if (v is T t)
            {
                enumValue = t;
                return true;
            }
            return Enum.TryParse(v.ToString(), out enumValue);
        }

        /// <inheritdoc/>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() =>
            _keys.Select(k => new KeyValuePair<string, object>(k, _values[k])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
