// Stand-in for GH_IO (the visual-programming host's file format): reader and writer interfaces and an in-memory
// chunk that implements both. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace GH_IO.Serialization
{
    /// <summary>Reads named items from a chunk of a saved definition.</summary>
    public interface GH_IReader
    {
        /// <summary>True when an item of this name was written.</summary>
        bool ItemExists(string itemName);

        /// <summary>The string item, or null when missing.</summary>
        string GetString(string itemName);

        /// <summary>Sets value to the string item if it exists.</summary>
        bool TryGetString(string itemName, ref string value);

        /// <summary>The boolean item, or false when missing.</summary>
        bool GetBoolean(string itemName);

        /// <summary>Sets value to the boolean item if it exists.</summary>
        bool TryGetBoolean(string itemName, ref bool value);

        /// <summary>The Guid item, or Guid.Empty when missing.</summary>
        Guid GetGuid(string itemName);

        /// <summary>The bitmap item, or null when missing.</summary>
        Bitmap GetDrawingBitmap(string itemName);
    }

    /// <summary>Writes named items into a chunk of a saved definition.</summary>
    public interface GH_IWriter
    {
        /// <summary>Stores a string.</summary>
        void SetString(string itemName, string value);

        /// <summary>Stores a boolean.</summary>
        void SetBoolean(string itemName, bool value);

        /// <summary>Stores a Guid.</summary>
        void SetGuid(string itemName, Guid value);

        /// <summary>Stores a bitmap (as PNG bytes).</summary>
        void SetDrawingBitmap(string itemName, Bitmap value);
    }

    /// <summary>An in-memory chunk: what is written can be read back from the same object (host side).</summary>
    public class GH_Chunk : GH_IReader, GH_IWriter
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        /// <summary>Creates an empty chunk.</summary>
        public GH_Chunk(string name)
        {
            Name = name;
        }

        /// <summary>The chunk name.</summary>
        public string Name { get; }

        /// <inheritdoc/>
        public bool ItemExists(string itemName) => _items.ContainsKey(itemName);

        /// <inheritdoc/>
        public string GetString(string itemName) => Get<string>(itemName);

        /// <inheritdoc/>
        public bool TryGetString(string itemName, ref string value) => TryGet(itemName, ref value);

        /// <inheritdoc/>
        public bool GetBoolean(string itemName) => Get<bool>(itemName);

        /// <inheritdoc/>
        public bool TryGetBoolean(string itemName, ref bool value) => TryGet(itemName, ref value);

        /// <inheritdoc/>
        public Guid GetGuid(string itemName) => Get<Guid>(itemName);

        /// <inheritdoc/>
        public Bitmap GetDrawingBitmap(string itemName)
        {
            var bytes = Get<byte[]>(itemName);
            return bytes == null ? null : new Bitmap(new MemoryStream(bytes));
        }

        /// <inheritdoc/>
        public void SetString(string itemName, string value) => _items[itemName] = value;

        /// <inheritdoc/>
        public void SetBoolean(string itemName, bool value) => _items[itemName] = value;

        /// <inheritdoc/>
        public void SetGuid(string itemName, Guid value) => _items[itemName] = value;

        /// <inheritdoc/>
        public void SetDrawingBitmap(string itemName, Bitmap value)
        {
            using (var stream = new MemoryStream())
            {
                value.Save(stream, ImageFormat.Png);
                _items[itemName] = stream.ToArray();
            }
        }

        private T Get<T>(string itemName) => _items.TryGetValue(itemName, out var v) && v is T t ? t : default(T);

        private bool TryGet<T>(string itemName, ref T value)
        {
            if (!(_items.TryGetValue(itemName, out var v) && v is T t))
                return false;
            value = t;
            return true;
        }
    }
}
