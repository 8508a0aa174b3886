/*
 * Abstract base for honeybee Brep objects that host children, such as shades, apertures and doors,
 * held as ObjRefs. It keeps a cached child-ref list that ChildObjectUpdated empties and that
 * subclasses refill. The static ReCreate helpers duplicate child geometry, apply a transform when
 * it is valid, give each copy a new Rhino Guid and honeybee id, and attach it to a new host ref;
 * they return the copies without adding them to the document. Transform replaces the host and its
 * children in the document with transformed copies that keep their data.
 */
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Core.Objects
{
    public abstract class HostBrepObject: HoneybeeBrepObject
    {
        /// <summary>
        /// Starts as null, and the base getter returns it unchanged, so a subclass that never fills
        /// it exposes null.
        /// </summary>
        protected List<ObjRef> _childObjects = null;
        [DataMember]
        public override List<ObjRef> ChildObjects
        {
            get
            {
                return _childObjects;
            }
        }

        protected HostBrepObject() : base() { }

        protected HostBrepObject(Brep b) : base(b)
        { }

        /// <summary>
        /// Clears the list in place; a subclass getter that refills when empty, as DoorObject's
        /// does, rebuilds it on the next read.
        /// </summary>
        public void ChildObjectUpdated()
        {
            ChildObjects?.Clear();
        }

        public override void SelectAndHighlight()
        {
            if (!IsValid) { return; }
            // Selects and highlights the children together with this object.
            var refsToHighlight = ChildObjects.ToList();
            refsToHighlight.Add(new ObjRef(Id));
            refsToHighlight.SelectHighlight();
        }

        /// <summary>
        /// Each shade copy keeps the old honeybee shade object and a duplicated brep. A transform
        /// whose IsValid is false leaves the copy in place. The copies get a new Guid and honeybee
        /// id and name the given host as their direct host.
        /// </summary>
        protected static List<ShadeObject> ReCreateShades(List<ObjRef> oldShds, ObjRef host, Transform transformed)
        {
            var shades = new List<ShadeObject>();
            foreach (var oldShdRef in oldShds)
            {
                var oldShd = oldShdRef.Brep();
                var hbSh = oldShd.TryGetShadeDataCopy().HBObjectCopy;
                var newGeoSh = oldShd.DuplicateBrep();
                if (transformed.IsValid)
                    newGeoSh.Transform(transformed);
                var newShd = new ShadeObject(newGeoSh, hbSh);
                newShd.Id = Guid.NewGuid();
                newShd.ResetHBObjID();
                newShd.Data.SetDirectHost(host);
                shades.Add(newShd);
            }
            return shades;
        }

        protected static List<ApertureObject> ReCreateApertures(List<ObjRef> oldRefApts, ObjRef host, Transform transformed, out List<HoneybeeBrepObject> children)
        {
            var apts = new List<ApertureObject>();
            children = new List<HoneybeeBrepObject>();
            foreach (var oldApt in oldRefApts)
            {
                // The brep is duplicated before it is transformed, so the original in the document
                // stays unchanged.
                var oldGeoApt = oldApt.Brep().DuplicateBrep();
                var oldAptData = oldGeoApt.TryGetApertureDataCopy();
                var newGeoApt = oldGeoApt;
                if (transformed.IsValid)
                    newGeoApt.Transform(transformed);

                var newApt = new ApertureObject(newGeoApt, oldAptData);
                newApt.Id = Guid.NewGuid();
                var newAptRef = new ObjRef(newApt.Id);
                newApt.ResetHBObjID();
                newApt.Data.SetDirectHost(host);
                var newIndoorShds = ReCreateShades(oldAptData.IndoorShadeObjRefsWithoutHistory, newAptRef, transformed);
                var newOutdoorShds = ReCreateShades(oldAptData.OutdoorShadeObjRefsWithoutHistory, newAptRef, transformed);
                children.AddRange(newOutdoorShds);
                children.AddRange(newIndoorShds);
                // Copied shade refs are dropped first; AddShades needs the Id assigned above.
                newApt.Data.ClearAllShades();
                newApt.AddShades(newIndoorShds, true);
                newApt.AddShades(newOutdoorShds, false);
                apts.Add(newApt);
            }
            return apts;
        }

        protected static List<DoorObject> ReCreateDoors(List<ObjRef> oldRefDoors, ObjRef host, Transform transformed, out List<HoneybeeBrepObject> children)
        {
            var dors = new List<DoorObject>();
            children = new List<HoneybeeBrepObject>();
            foreach (var oldDor in oldRefDoors)
            {
                var oldGeoDor = oldDor.Brep().DuplicateBrep();
                var oldDorData = oldGeoDor.TryGetDoorDataCopy();
                var newGeoDor = oldGeoDor;
                if (transformed.IsValid)
                    newGeoDor.Transform(transformed);

                // The DoorObject constructor rechecks planarity and throws if the transformed brep
                // is not single planar.
                var newDor = new DoorObject(newGeoDor, oldDorData);

                newDor.Id = Guid.NewGuid();
                var newDorRef = new ObjRef(newDor.Id);
                newDor.ResetHBObjID();
                newDor.Data.SetDirectHost(host);
                var newIndoorShds = ReCreateShades(oldDorData.IndoorShadeObjRefsWithoutHistory, newDorRef, transformed);
                var newOutdoorShds = ReCreateShades(oldDorData.OutdoorShadeObjRefsWithoutHistory, newDorRef, transformed);
                children.AddRange(newOutdoorShds);
                children.AddRange(newIndoorShds);
                newDor.Data.ClearAllShades();
                newDor.AddShades(newIndoorShds, true);
                newDor.AddShades(newOutdoorShds, false);
                dors.Add(newDor);
            }
            return dors;
        }

        /// <summary>
        /// Transform this object and its children, please note this is not thread safe operation
        /// </summary>
        /// <param name="transformed"></param>
        public void Transform(Transform transformed, bool transformHost=true, List<ObjRef> childRefs = null)
        {
            // An invalid transform throws before anything in the document is replaced.
            if (!transformed.IsValid) { throw new ArgumentException("Invalid input transform"); }

            var transform = transformed;
            var rhinoDoc = Document;

            // cache children
            childRefs = childRefs ?? ChildObjects;
            // Children are resolved before any Replace call; refs that resolve to null or to
            // invalid objects are skipped.
            var children = childRefs.Select(b => b.Object()).Where(b => b != null && b.IsValid).ToList();
            var childApts = children.OfType<ApertureObject>().ToList();
            var childDoors = children.OfType<DoorObject>().ToList();
            var childShades = children.OfType<ShadeObject>().ToList();

            // transform host
            if (transformHost)
            {
                // Rooms and orphaned faces are replaced here with a transformed duplicate that
                // keeps the same data. An aperture or door host instead joins the child lists, so
                // it is moved by the loops below.
                if (this is RoomObject curRm)
                {
                    var rmBrep = curRm.BrepGeometry.DuplicateBrep();
                    var rmData = curRm.Data;
                    rmBrep.Transform(transform);
                    var newRm = new RoomObject(rmBrep, rmData);
                    rhinoDoc.Objects.Replace(new ObjRef(curRm.Id), newRm);
                }
                else if (this is OrphanedFaceObject curOrph)
                {
                    var orphBrep = curOrph.BrepGeometry.DuplicateBrep();
                    var orphData = curOrph.Data;
                    orphBrep.Transform(transform);
                    var newOrph = new OrphanedFaceObject(orphBrep, orphData);
                    rhinoDoc.Objects.Replace(new ObjRef(curOrph.Id), newOrph);
                }
                else if (this is ApertureObject curApp)
                {
                    childApts.Add(curApp);
                }
                else if (this is DoorObject curDr)
                {
                    childDoors.Add(curDr);
                }
            }

            // transform children
            foreach (var app in childApts)
            {
                // Every child is rebuilt from a transformed duplicate and its existing data, then
                // swapped in under its old Id, so refs to it stay valid.
                var aptBrep = app.BrepGeometry.DuplicateBrep();
                var aptData = app.Data;
                aptBrep.Transform(transform);
                var newApt = new ApertureObject(aptBrep, aptData);
                rhinoDoc.Objects.Replace(new ObjRef(app.Id), newApt);
            }
            foreach (var dr in childDoors)
            {
                var drBrep = dr.BrepGeometry.DuplicateBrep();
                var drData = dr.Data;
                drBrep.Transform(transform);
                var newDr = new DoorObject(drBrep, drData);
                rhinoDoc.Objects.Replace(new ObjRef(dr.Id), newDr);
            }
            // Shades are replaced last, after the apertures and doors.
            foreach (var shd in childShades)
            {
                // transform
                var shdBrep = shd.BrepGeometry.DuplicateBrep();
                var shdData = shd.Data;
                shdBrep.Transform(transform);
                var newShd = new ShadeObject(shdBrep, shdData);
                rhinoDoc.Objects.Replace(new ObjRef(shd.Id), newShd);
            }
        }
    }
}
