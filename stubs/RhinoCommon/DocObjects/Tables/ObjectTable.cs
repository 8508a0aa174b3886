// Stand-in for RhinoCommon (the CAD host's API): the object table of the in-memory document – add, find, replace,
// delete, select, hide, lock and transform objects, raising the document events. Plain replacement, see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    /// <summary>The objects of a document (deleted objects are kept aside and not enumerated).</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();
        private readonly Dictionary<Guid, RhinoObject> _byId = new Dictionary<Guid, RhinoObject>();
        private readonly Dictionary<Guid, RhinoObject> _deleted = new Dictionary<Guid, RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            Document = doc;
        }

        private RhinoDoc Document { get; }

        /// <summary>Adds an object (a new id is given when it has none or its id is taken); raises AddRhinoObject.</summary>
        public bool AddRhinoObject(RhinoObject rhinoObject)
        {
            if (rhinoObject == null || (rhinoObject.Document != null && !rhinoObject.IsDeleted))
            {
                return false;
            }
            if (rhinoObject.Id == Guid.Empty || _byId.ContainsKey(rhinoObject.Id))
            {
                rhinoObject.Id = Guid.NewGuid();
            }
            Insert(rhinoObject, _objects.Count);
            Document.RecordUndo(() => Delete(rhinoObject, true, true));
            return true;
        }

        /// <summary>Adds geometry as a new object with the given attributes.</summary>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            var obj = Wrap(geometry);
            if (obj == null)
            {
                return Guid.Empty;
            }
            obj.Attributes = attributes?.Duplicate() ?? new ObjectAttributes { LayerIndex = Document.Layers.CurrentLayerIndex };
            return AddRhinoObject(obj) ? obj.Id : Guid.Empty;
        }

        /// <summary>Adds a brep.</summary>
        public Guid AddBrep(Brep brep) => Add(brep, null);

        /// <summary>Adds a brep with attributes.</summary>
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);

        /// <summary>Adds a mesh with attributes.</summary>
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);

        /// <summary>Adds a curve with attributes.</summary>
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);

        /// <summary>Adds a point with attributes.</summary>
        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes);

        /// <summary>Adds a text dot with attributes.</summary>
        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => Add(new TextDot(text, location), attributes);

        /// <summary>Finds an object by id (deleted objects too, with IsDeleted set).</summary>
        public RhinoObject FindId(Guid id)
        {
            if (_byId.TryGetValue(id, out var obj) || _deleted.TryGetValue(id, out obj))
            {
                return obj;
            }
            return null;
        }

        /// <summary>Finds an object by its runtime serial number.</summary>
        public RhinoObject Find(uint runtimeSerialNumber) =>
            _objects.FirstOrDefault(o => o.RuntimeSerialNumber == runtimeSerialNumber)
            ?? _deleted.Values.FirstOrDefault(o => o.RuntimeSerialNumber == runtimeSerialNumber);

        /// <summary>The objects passing the filter.</summary>
        public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => GetObjectList(filter).ToArray();

        /// <summary>The objects on a layer.</summary>
        public RhinoObject[] FindByLayer(Layer layer) =>
            layer == null ? new RhinoObject[0] : _objects.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray();

        /// <summary>The objects passing the filter.</summary>
        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings)
        {
            var all = settings.DeletedObjects ? _objects.Concat(_deleted.Values) : _objects;
            return all.Where(settings.Accepts).ToList();
        }

        /// <summary>The objects of a class passing the filter.</summary>
        public IEnumerable<T> GetObjectsByType<T>(ObjectEnumeratorSettings settings) where T : RhinoObject =>
            GetObjectList(settings).OfType<T>();

        /// <summary>The selected objects.</summary>
        public IEnumerable<RhinoObject> GetSelectedObjects(bool includeLights, bool includeGrips) =>
            _objects.Where(o => o.IsSelected(false) != 0).ToList();

        /// <summary>Replaces the object with this id by another object keeping the id; raises replace, delete and add.</summary>
        public bool Replace(Guid objectId, RhinoObject newObject)
        {
            if (!_byId.TryGetValue(objectId, out var old) || newObject == null)
            {
                return false;
            }
            if (ReferenceEquals(old, newObject))
            {
                old.CommitAttributes();
                return true;
            }
            newObject.Id = objectId;
            RhinoDoc.OnReplace(old, newObject);
            var index = _objects.IndexOf(old);
            Remove(old, false);
            Insert(newObject, index);
            Document.RecordUndo(() => Replace(objectId, old));
            return true;
        }

        /// <summary>Replaces the referenced object by another object keeping the id.</summary>
        public bool Replace(ObjRef objref, RhinoObject newObject) => objref != null && Replace(objref.ObjectId, newObject);

        /// <summary>Replaces the geometry of an object: a plain object with the old attributes takes its place.</summary>
        public bool Replace(Guid objectId, GeometryBase geometry)
        {
            if (!_byId.TryGetValue(objectId, out var old))
            {
                return false;
            }
            var obj = Wrap(geometry);
            if (obj == null)
            {
                return false;
            }
            obj.Attributes = old.Attributes.Duplicate();
            return Replace(objectId, obj);
        }

        /// <summary>Deletes an object; locked or hidden objects only when modes are ignored. Raises DeleteRhinoObject.</summary>
        public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes)
        {
            if (obj == null || !_byId.TryGetValue(obj.Id, out var found) || !ReferenceEquals(found, obj))
            {
                return false;
            }
            if (!ignoreModes && (obj.IsLocked || obj.IsHidden))
            {
                return false;
            }
            Remove(obj, true);
            Document.RecordUndo(() => Undelete(obj));
            return true;
        }

        /// <summary>Deletes an object.</summary>
        public bool Delete(RhinoObject obj, bool quiet) => Delete(obj, quiet, false);

        /// <summary>Deletes the referenced object.</summary>
        public bool Delete(ObjRef objref, bool quiet, bool ignoreModes) => objref != null && Delete(FindLive(objref.ObjectId), quiet, ignoreModes);

        /// <summary>Deletes the object with this id.</summary>
        public bool Delete(Guid objectId, bool quiet) => Delete(FindLive(objectId), quiet, false);

        /// <summary>Deletes objects by id; returns how many were deleted.</summary>
        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.ToList().Count(id => Delete(id, quiet));

        /// <summary>Restores a deleted object; raises UndeleteRhinoObject.</summary>
        public bool Undelete(RhinoObject obj)
        {
            if (obj == null || !_deleted.TryGetValue(obj.Id, out var found) || !ReferenceEquals(found, obj) || _byId.ContainsKey(obj.Id))
            {
                return false;
            }
            _deleted.Remove(obj.Id);
            _byId[obj.Id] = obj;
            _objects.Add(obj);
            obj.Added(Document);
            RhinoDoc.OnUndelete(obj);
            Document.RecordUndo(() => Delete(obj, true, true));
            return true;
        }

        /// <summary>Selects the object with this id.</summary>
        public bool Select(Guid objectId) => Select(new[] { objectId }, true) == 1;

        /// <summary>Selects or deselects objects by id; returns how many changed state.</summary>
        public int Select(IEnumerable<Guid> objectIds, bool select)
        {
            var changed = new List<RhinoObject>();
            foreach (var obj in objectIds.Select(FindLive).Where(o => o != null).Distinct().ToList())
            {
                if (select && (obj.IsLocked || !obj.Visible))
                {
                    continue;
                }
                if (obj.SetSelected(select, true))
                {
                    changed.Add(obj);
                }
            }
            if (changed.Count > 0)
            {
                RhinoDoc.OnSelect(Document, changed.ToArray(), select);
            }
            return changed.Count;
        }

        /// <summary>Selects or deselects referenced objects; returns how many changed state.</summary>
        public int Select(IEnumerable<ObjRef> objrefs, bool select) => Select(objrefs.Where(r => r != null).Select(r => r.ObjectId), select);

        /// <summary>Deselects every object; raises DeselectAllObjects.</summary>
        public int UnselectAll() => UnselectAll(false);

        /// <summary>Deselects every object (keeping persistent selections when asked); raises DeselectAllObjects.</summary>
        public int UnselectAll(bool ignorePersistentSelections)
        {
            var count = 0;
            foreach (var obj in _objects)
            {
                var state = obj.IsSelected(false);
                if (state != 0 && !(ignorePersistentSelections && state == 2))
                {
                    obj.SetSelected(false, false);
                    count++;
                }
            }
            RhinoDoc.OnDeselectAll(Document);
            return count;
        }

        /// <summary>Hides an object.</summary>
        public bool Hide(RhinoObject obj, bool ignoreLayerMode) => SetMode(obj, true, null);

        // Host side: the Show command, unhiding every hidden object; returns how many.
        internal int ShowAll() => _objects.Where(o => o.IsHidden).ToList().Count(o => SetMode(o, false, null));

        // Host side: the Zoom command's box around the visible objects, the selected ones only when asked.
        internal BoundingBox ZoomBox(bool selectedOnly)
        {
            var box = BoundingBox.Empty;
            foreach (var obj in _objects.Where(o => o.Visible && (!selectedOnly || o.IsSelected(false) != 0)))
            {
                box.Union(obj.Geometry.GetBoundingBox(true));
            }
            return box;
        }

        /// <summary>Locks an object.</summary>
        public bool Lock(RhinoObject obj, bool ignoreLayerMode) => SetMode(obj, null, true);

        /// <summary>Unlocks an object.</summary>
        public bool Unlock(RhinoObject obj, bool ignoreLayerMode) => SetMode(obj, null, false);

        /// <summary>
        /// Transforms an object as the host does: raises BeforeTransformObjects, duplicates it (OnDuplicate), transforms
        /// the copy (OnTransform) and either replaces the original with it or adds it as a new object. Returns the id of
        /// the transformed object.
        /// </summary>
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            var obj = FindLive(objectId);
            if (obj == null)
            {
                return Guid.Empty;
            }
            RhinoDoc.OnBeforeTransform(new RhinoTransformObjectsEventArgs(new[] { obj }, xform, !deleteOriginal));
            var copy = obj.DuplicateObject();
            copy.ApplyTransform(xform);
            if (deleteOriginal)
            {
                return Replace(objectId, copy) ? objectId : Guid.Empty;
            }
            copy.Id = Guid.Empty;
            return AddRhinoObject(copy) ? copy.Id : Guid.Empty;
        }

        /// <summary>Host side: copies an object as the Copy command does (OnDuplicate on the copy); returns the new id.</summary>
        public Guid Duplicate(Guid objectId)
        {
            var obj = FindLive(objectId);
            if (obj == null)
            {
                return Guid.Empty;
            }
            var copy = obj.DuplicateObject();
            copy.Id = Guid.Empty;
            return AddRhinoObject(copy) ? copy.Id : Guid.Empty;
        }

        /// <inheritdoc/>
        public IEnumerator<RhinoObject> GetEnumerator() => _objects.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private RhinoObject FindLive(Guid id) => _byId.TryGetValue(id, out var obj) ? obj : null;

        private void Insert(RhinoObject obj, int index)
        {
            _deleted.Remove(obj.Id);
            _byId[obj.Id] = obj;
            _objects.Insert(Math.Max(0, Math.Min(index, _objects.Count)), obj);
            obj.Added(Document);
            RhinoDoc.OnAdd(obj);
        }

        private void Remove(RhinoObject obj, bool keepForUndelete)
        {
            _byId.Remove(obj.Id);
            _objects.Remove(obj);
            if (keepForUndelete)
            {
                _deleted[obj.Id] = obj;
            }
            obj.Removed(Document);
            RhinoDoc.OnDelete(obj);
        }

        private bool SetMode(RhinoObject obj, bool? hidden, bool? locked)
        {
            if (obj == null)
            {
                return false;
            }
            var attributes = obj.Attributes.Duplicate();
            attributes.Hidden = hidden ?? attributes.Hidden;
            attributes.Locked = locked ?? attributes.Locked;
            if (attributes.Hidden)
            {
                obj.SetSelected(false, false);
            }
            obj.Attributes = attributes;
            obj.CommitAttributes();
            return true;
        }

        private static RhinoObject Wrap(GeometryBase geometry)
        {
            switch (geometry)
            {
                case Brep brep:
                    return new BrepObject(brep);
                case Mesh mesh:
                    return new MeshObject(mesh);
                case Curve curve:
                    return new CurveObject(curve);
                case Point point:
                    return new PointObject(point);
                case Extrusion extrusion:
                    return new ExtrusionObject(extrusion);
                case TextDot dot:
                    return new TextDotObject(dot);
                default:
                    return null;
            }
        }
    }
}
