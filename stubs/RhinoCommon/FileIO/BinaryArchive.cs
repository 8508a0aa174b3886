// Stand-in for RhinoCommon (the CAD host's API): in-memory document archive (BinaryArchiveWriter/Reader) and file read/write options. Plain replacement, see README.
using System;
using System.Collections.Generic;
using Rhino.Collections;

namespace Rhino.FileIO
{
    /// <summary>Writes plug-in data to a document archive, kept in memory as an ordered list of items.</summary>
    public class BinaryArchiveWriter
    {
        internal readonly List<object> Items = new List<object>();

        /// <summary>Creates an empty archive to write to.</summary>
        public BinaryArchiveWriter()
        {
        }

        /// <summary>True once a write failed (never in memory).</summary>
        public bool WriteErrorOccured { get; private set; }

        /// <summary>Writes a chunk version.</summary>
        public void Write3dmChunkVersion(int major, int minor) => Items.Add(new[] { major, minor });

        /// <summary>Writes an integer.</summary>
        public void WriteInt(int value) => Items.Add(value);

        /// <summary>Writes a string.</summary>
        public void WriteString(string value) => Items.Add(value);

        /// <summary>Writes a copy of a dictionary.</summary>
        public void WriteDictionary(ArchivableDictionary dictionary) => Items.Add(dictionary?.Clone() ?? new ArchivableDictionary());
    }

    /// <summary>Reads back, in order, what a BinaryArchiveWriter wrote.</summary>
    public class BinaryArchiveReader
    {
        private readonly List<object> _items;
        private int _position;

        /// <summary>Creates a reader over everything the writer has written.</summary>
        public BinaryArchiveReader(BinaryArchiveWriter written)
        {
            _items = new List<object>(written?.Items ?? new List<object>());
        }

        /// <summary>True once a read found the wrong kind of item or ran past the end.</summary>
        public bool ReadErrorOccured { get; private set; }

        private T Next<T>()
        {
            if (_position < _items.Count && _items[_position] is T value)
            {
                _position++;
                return value;
            }
            ReadErrorOccured = true;
            return default;
        }

        /// <summary>Reads a chunk version (0.0 on error).</summary>
        public void Read3dmChunkVersion(out int major, out int minor)
        {
            var v = Next<int[]>();
            major = v?[0] ?? 0;
            minor = v?[1] ?? 0;
        }

        /// <summary>Reads an integer.</summary>
        public int ReadInt() => Next<int>();

        /// <summary>Reads a string.</summary>
        public string ReadString() => Next<string>();

        /// <summary>Reads a copy of a dictionary.</summary>
        public ArchivableDictionary ReadDictionary() => Next<ArchivableDictionary>()?.Clone();
    }

    /// <summary>Options of a file read.</summary>
    public class FileReadOptions
    {
        /// <summary>Importing into the current document.</summary>
        public bool ImportMode { get; set; }

        /// <summary>Importing as a reference (worksession).</summary>
        public bool ImportReferenceMode { get; set; }

        /// <summary>Opening as the document.</summary>
        public bool OpenMode { get; set; }

        /// <summary>Creating a new document from the file.</summary>
        public bool NewMode { get; set; }

        /// <summary>Scale geometry when units differ.</summary>
        public bool ScaleGeometry { get; set; }

        /// <summary>Use the ScaleGeometry setting.</summary>
        public bool UseScaleGeometry { get; set; }
    }

    /// <summary>Options of a file write.</summary>
    public class FileWriteOptions
    {
        /// <summary>Write geometry only (no plug-in data).</summary>
        public bool WriteGeometryOnly { get; set; }

        /// <summary>Write only the selected objects.</summary>
        public bool WriteSelectedObjectsOnly { get; set; }
    }
}
