// Stand-in for RhinoCommon (the CAD host's API): the in-memory document – tables, tolerances, units, undo and the
// document events. Plain replacement, see README.
using System;
using System.Collections.Generic;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;

namespace Rhino
{
    /// <summary>Unit systems of a model.</summary>
    public enum UnitSystem
    {
        /// <summary>No unit.</summary>
        None = 0,
        /// <summary>Millimeters.</summary>
        Millimeters = 2,
        /// <summary>Centimeters.</summary>
        Centimeters = 3,
        /// <summary>Meters.</summary>
        Meters = 4,
        /// <summary>Inches.</summary>
        Inches = 8,
        /// <summary>Feet.</summary>
        Feet = 9,
    }

    /// <summary>An open model, kept in memory.</summary>
    public class RhinoDoc
    {
        private static readonly List<RhinoDoc> s_documents = new List<RhinoDoc>();
        private static RhinoDoc s_active;
        private static uint s_nextSerial = 1;
        private static uint s_nextUndoSerial = 1;

        private UndoRecord _activeRecord;
        private readonly Stack<UndoRecord> _undo = new Stack<UndoRecord>();
        private readonly Stack<UndoRecord> _redo = new Stack<UndoRecord>();

        private RhinoDoc(string name)
        {
            Name = name;
            RuntimeSerialNumber = s_nextSerial++;
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Views = new ViewTable(this);
        }

        /// <summary>Raised when an object is added.</summary>
        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        /// <summary>Raised when an object is deleted.</summary>
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        /// <summary>Raised when a deleted object is restored.</summary>
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        /// <summary>Raised when an object is replaced (before its delete and add events).</summary>
        public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
        /// <summary>Raised before objects are transformed.</summary>
        public static event EventHandler<RhinoTransformObjectsEventArgs> BeforeTransformObjects;
        /// <summary>Raised when objects are selected.</summary>
        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        /// <summary>Raised when objects are deselected.</summary>
        public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
        /// <summary>Raised when all objects are deselected.</summary>
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;
        /// <summary>Raised when object attributes change.</summary>
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        /// <summary>Raised when the layer table changes.</summary>
        public static event EventHandler<LayerTableEventArgs> LayerTableEvent;
        /// <summary>Raised when a document is created.</summary>
        public static event EventHandler<DocumentEventArgs> NewDocument;
        /// <summary>Raised when a document has been opened.</summary>
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        /// <summary>Raised when a document starts saving.</summary>
        public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
        /// <summary>Raised when a document closes.</summary>
        public static event EventHandler<DocumentEventArgs> CloseDocument;
        /// <summary>Raised when another document becomes the active one.</summary>
        public static event EventHandler<DocumentEventArgs> ActiveDocumentChanged;

        /// <summary>The active document (host side: settable to activate another one).</summary>
        public static RhinoDoc ActiveDoc
        {
            get => s_active;
            set
            {
                if (s_active == value)
                {
                    return;
                }
                s_active = value;
                ActiveDocumentChanged?.Invoke(null, new DocumentEventArgs(value));
            }
        }

        /// <summary>Host side: creates an empty document, makes it active and raises NewDocument.</summary>
        public static RhinoDoc Create(string modelTemplateFileName)
        {
            var doc = new RhinoDoc(null) { IsCreating = true };
            s_documents.Add(doc);
            ActiveDoc = doc;
            NewDocument?.Invoke(null, new DocumentEventArgs(doc));
            doc.IsCreating = false;
            return doc;
        }

        /// <summary>Finds an open document by its runtime serial number.</summary>
        public static RhinoDoc FromRuntimeSerialNumber(uint serialNumber) => s_documents.Find(d => d.RuntimeSerialNumber == serialNumber);

        /// <summary>Opens a file as a new document; no file reader exists in this stand-in.</summary>
        public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
        {
            wasAlreadyOpen = false;
            RhinoApp.WriteLine($"Unable to open {filePath}: this host stand-in has no file readers.");
            return null;
        }

        /// <summary>Reads a file into the active document; no file reader exists in this stand-in.</summary>
        public static bool ReadFile(string path, FileReadOptions options)
        {
            RhinoApp.WriteLine($"Unable to read {path}: this host stand-in has no file readers.");
            return false;
        }

        /// <summary>The objects of the document.</summary>
        public ObjectTable Objects { get; }

        /// <summary>The layers of the document.</summary>
        public LayerTable Layers { get; }

        /// <summary>The views of the document.</summary>
        public ViewTable Views { get; }

        /// <summary>Document name (null when unsaved).</summary>
        public string Name { get; set; }

        /// <summary>Full path of the document file (null when unsaved).</summary>
        public string Path { get; set; }

        /// <summary>Serial number for this session.</summary>
        public uint RuntimeSerialNumber { get; }

        /// <summary>Absolute model tolerance.</summary>
        public double ModelAbsoluteTolerance { get; set; } = 0.01;

        /// <summary>Angle tolerance in radians.</summary>
        public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;

        /// <summary>Angle tolerance in degrees.</summary>
        public double ModelAngleToleranceDegrees
        {
            get => ModelAngleToleranceRadians * 180.0 / Math.PI;
            set => ModelAngleToleranceRadians = value * Math.PI / 180.0;
        }

        /// <summary>Unit system of the model.</summary>
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;

        /// <summary>True while the document is being read from a file (host side: settable).</summary>
        public bool IsOpening { get; set; }

        /// <summary>True while the document is being created.</summary>
        public bool IsCreating { get; set; }

        /// <summary>True while the document is being initialised.</summary>
        public bool IsInitializing { get; set; }

        /// <summary>Starts an undo record; returns 0 when a record is already open (its events join that one).</summary>
        public uint BeginUndoRecord(string description)
        {
            if (_activeRecord != null)
            {
                return 0;
            }
            _activeRecord = new UndoRecord(s_nextUndoSerial++, description);
            return _activeRecord.SerialNumber;
        }

        /// <summary>Ends the undo record started with <paramref name="undoRecordSerialNumber"/>.</summary>
        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            if (_activeRecord == null || _activeRecord.SerialNumber != undoRecordSerialNumber)
            {
                return false;
            }
            var record = _activeRecord;
            _activeRecord = null;
            if (record.Events.Count > 0)
            {
                Store(record);
            }
            return true;
        }

        /// <summary>Adds a custom undo event to the open undo record.</summary>
        public bool AddCustomUndoEvent(string description, EventHandler<CustomUndoEventArgs> handler) =>
            AddCustomUndoEvent(description, handler, null);

        /// <summary>Adds a custom undo event with a tag to the open undo record (a record of its own when none is open).</summary>
        public bool AddCustomUndoEvent(string description, EventHandler<CustomUndoEventArgs> handler, object tag)
        {
            if (handler == null)
            {
                return false;
            }
            var item = new UndoEvent(handler, tag);
            if (_activeRecord != null)
            {
                _activeRecord.Events.Add(item);
                return true;
            }
            var record = new UndoRecord(s_nextUndoSerial++, description);
            record.Events.Add(item);
            Store(record);
            return true;
        }

        // Records how to revert an object-table change made while an undo record is open.
        internal void RecordUndo(Action revert) => _activeRecord?.Events.Add(new UndoEvent(revert));

        /// <summary>Host side: undoes the last record, reverting its object-table changes and calling its custom undo handlers in reverse order.</summary>
        public bool Undo() => Replay(_undo, _redo, false);

        /// <summary>Host side: redoes the last undone record, calling the handlers its undo registered.</summary>
        public bool Redo() => Replay(_redo, _undo, true);

        private void Store(UndoRecord record)
        {
            _undo.Push(record);
            _redo.Clear();
        }

        private bool Replay(Stack<UndoRecord> from, Stack<UndoRecord> to, bool redo)
        {
            if (from.Count == 0 || _activeRecord != null)
            {
                return false;
            }
            var record = from.Pop();
            // Events the handlers add while replaying form the record of the opposite direction.
            var captured = new UndoRecord(s_nextUndoSerial++, record.Description);
            _activeRecord = captured;
            try
            {
                for (var i = record.Events.Count - 1; i >= 0; i--)
                {
                    var item = record.Events[i];
                    if (item.Revert != null)
                    {
                        item.Revert();
                    }
                    else
                    {
                        item.Handler(this, new CustomUndoEventArgs(this, item.Tag, redo));
                    }
                }
            }
            finally
            {
                _activeRecord = null;
            }
            to.Push(captured);
            return true;
        }

        internal static void OnAdd(RhinoObject obj) => AddRhinoObject?.Invoke(obj.Document, new RhinoObjectEventArgs(obj));

        internal static void OnDelete(RhinoObject obj) => DeleteRhinoObject?.Invoke(obj.Document, new RhinoObjectEventArgs(obj));

        internal static void OnUndelete(RhinoObject obj) => UndeleteRhinoObject?.Invoke(obj.Document, new RhinoObjectEventArgs(obj));

        internal static void OnReplace(RhinoObject oldObj, RhinoObject newObj) =>
            ReplaceRhinoObject?.Invoke(oldObj.Document, new RhinoReplaceObjectEventArgs(oldObj, newObj));

        internal static void OnBeforeTransform(RhinoTransformObjectsEventArgs e) => BeforeTransformObjects?.Invoke(null, e);

        internal static void OnSelect(RhinoDoc doc, RhinoObject[] objects, bool selected)
        {
            var e = new RhinoObjectSelectionEventArgs(doc, objects, selected);
            (selected ? SelectObjects : DeselectObjects)?.Invoke(doc, e);
        }

        internal static void OnDeselectAll(RhinoDoc doc) => DeselectAllObjects?.Invoke(doc, new RhinoDeselectAllObjectsEventArgs());

        internal static void OnModifyAttributes(RhinoObject obj, ObjectAttributes oldAttributes) =>
            ModifyObjectAttributes?.Invoke(obj.Document, new RhinoModifyObjectAttributesEventArgs(obj, oldAttributes));

        internal static void OnLayerTable(RhinoDoc doc) => LayerTableEvent?.Invoke(doc, new LayerTableEventArgs());

        private class UndoRecord
        {
            public UndoRecord(uint serialNumber, string description)
            {
                SerialNumber = serialNumber;
                Description = description;
            }

            public uint SerialNumber { get; }
            public string Description { get; }
            public List<UndoEvent> Events { get; } = new List<UndoEvent>();
        }

        private class UndoEvent
        {
            public UndoEvent(EventHandler<CustomUndoEventArgs> handler, object tag)
            {
                Handler = handler;
                Tag = tag;
            }

            public UndoEvent(Action revert)
            {
                Revert = revert;
            }

            public EventHandler<CustomUndoEventArgs> Handler { get; }
            public object Tag { get; }
            public Action Revert { get; }
        }
    }

    /// <summary>Event data naming a document.</summary>
    public class DocumentEventArgs : EventArgs
    {
        internal DocumentEventArgs(RhinoDoc doc)
        {
            Document = doc;
        }

        /// <summary>The document.</summary>
        public RhinoDoc Document { get; }
    }

    /// <summary>Event data of opening a file.</summary>
    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        internal DocumentOpenEventArgs(RhinoDoc doc, string fileName, bool merge) : base(doc)
        {
            FileName = fileName;
            Merge = merge;
        }

        /// <summary>The file being opened.</summary>
        public string FileName { get; }

        /// <summary>True when the file is merged into the open document.</summary>
        public bool Merge { get; }
    }

    /// <summary>Event data of saving a file.</summary>
    public class DocumentSaveEventArgs : DocumentEventArgs
    {
        internal DocumentSaveEventArgs(RhinoDoc doc, string fileName, bool exportSelected) : base(doc)
        {
            FileName = fileName;
            ExportSelected = exportSelected;
        }

        /// <summary>The file being written.</summary>
        public string FileName { get; }

        /// <summary>True when only the selected objects are written.</summary>
        public bool ExportSelected { get; }
    }
}
