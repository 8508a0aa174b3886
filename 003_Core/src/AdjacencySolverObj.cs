/*
 * Wraps a Rhino brep for adjacency solving and works on a private duplicate, leaving the caller's
 * brep as OriginalBrep. FilterIntesectedAdjObjects picks nearby neighbours and stores copies of
 * them. It must run before SplitBrep, which intersects the working brep with those copies. For
 * rooms, DetachData moves Honeybee entity data into a temporary dictionary, and RetriveRoomBrep
 * later puts it back. Dispose frees only the neighbour copies' breps.
 */
using Core.Data;
using Core.Objects;

using HoneybeeSchema;

using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public class AdjacencySolverObj : IDisposable
    {
        private List<AdjacencySolverObj> _adjBreps;
        /// <summary>
        /// Computed on first read and reused afterwards; BoundingBox.Unset marks that no box has
        /// been computed yet.
        /// </summary>
        private BoundingBox _boundingBox = BoundingBox.Unset;
        private Dictionary<Guid, HoneybeeBaseData> _tempEntityHolder;

        public BrepFaceList Faces => this.Brep.Faces;

        public Brep Brep { get; private set; }
        public Brep OriginalBrep { get; private set; }
        public string HBID { get; private set; }
        public string HBFullID { get; private set; }
        public BoundingBox BoundingBox 
        {
            get 
            {
                if (_boundingBox.Equals(BoundingBox.Unset))
                    _boundingBox = Brep.GetBoundingBox(false);
                return _boundingBox;
            }
        }

        public bool IsRoom { get; }
        public Guid Guid { get; }

        public AdjacencySolverObj(Brep brep, Guid guid)
        {
            Guid = guid;
            OriginalBrep = brep;
            // Splitting and disposing act on this copy, so the caller's brep is never changed.
            Brep = brep.DuplicateBrep();
            IsRoom = EntityHelper.IsRoom(Brep);

            if (IsRoom)
            {
                // Only rooms get identifiers; for other breps HBID and HBFullID stay null. For
                // example, display name "Office" and identifier "R1" give "Office[R1]".
                var room = EntityHelper.TryGetRoomDataCopy(brep).HBObjectCopy;
                HBID = room.Identifier;
                HBFullID = $"{room.DisplayName}[{room.Identifier}]";
            }
        }

        public AdjacencySolverObj(ObjRef objRef) : this (objRef.Brep(), objRef.ObjectId) { }

        public List<AdjacencySolverObj> FilterIntesectedAdjObjects(IEnumerable<AdjacencySolverObj> adjBreps, double tolerance)
        {
            var currentBbox = BoundingBox;
            var tol = tolerance;
            // Drops any neighbour that duplicates this brep within tolerance, including this
            // object if it is in the list. Keeps neighbours whose boxes intersect within tol.
            var filteredList = adjBreps.Where(b => !b.Brep.IsDuplicate(Brep, tol) && b.BoundingBox.isIntersected(currentBbox, tol)).ToList();
            // Copies are stored so that later splitting and disposal never touch the caller's
            // objects.
            _adjBreps = filteredList.Select(b => b.Duplicate()).ToList();
            return _adjBreps;
        }

        public List<AdjacencySolverObj> GetAdjObjs()
        {
            // Returns a new empty list when filtering has not run.
            return _adjBreps?? new List<AdjacencySolverObj>();
        }

        public List<InValidHBObj> SplitBrep(double tolerance)
        {
            var inValidObjs = new List<InValidHBObj>();
            // Kept unsplit if IntersectWithMasses throws, so Brep is still replaced by a valid
            // copy.
            var brepToSplit = Brep.DuplicateBrep();

            try
            {
                var brepPieces = _adjBreps.Select(b => b.Brep);

                brepToSplit = AdjacencySolver.IntersectWithMasses(brepToSplit, brepPieces, tolerance);

                // check if the room brep is valid
                brepToSplit.CheckIfRoomBrepObjectValid(tolerance);
            }
            catch (InValidHBObj exc)
            {
                // Validation errors are collected instead of thrown, and the working brep is still
                // replaced below.
                inValidObjs.Add(exc);
            }

            Brep.Dispose();
            Brep = brepToSplit;

            return inValidObjs;
        }

        public RoomObject ToRoomObject()
        {
            if (!IsRoom)
                return null;
            // Data is read from OriginalBrep because the working brep may have had its entity data
            // detached.
            var roomData = EntityHelper.TryGetRoomDataCopy(OriginalBrep);
            var roomObj = new RoomObject(Brep, roomData);
            roomObj.Id = Guid;
            return roomObj;
        }
            
        public void DetachData()
        {
            if (!IsRoom)
                return;
            // A fresh dictionary per call; data held from an earlier call is discarded.
            _tempEntityHolder = new Dictionary<Guid, HoneybeeBaseData>();

            Brep = EntityHelper.DetachHBEntityTo(Brep, _tempEntityHolder);
        }

        public List<InValidHBObj> RetriveRoomBrep()
        {
            var inValidObj = new List<InValidHBObj>();
            if (!IsRoom)
                return inValidObj;
            try
            {
                // Reinstalls into a duplicate. On failure the current Brep is kept and the error
                // is returned.
                var brepPiece = EntityHelper.ReinstallHBEntityFrom(Brep.DuplicateBrep(), _tempEntityHolder);
                Brep.Dispose();
                Brep = brepPiece;
            }
            catch(InValidHBObj err)
            {
                inValidObj.Add(err);
            }
            return inValidObj;
        }

        public AdjacencySolverObj Duplicate()
        {
            var dupBrep = Brep.DuplicateBrep();
            var dupObj = new AdjacencySolverObj(dupBrep, Guid);
            // The constructor set OriginalBrep to the duplicate, so this restores the link to the
            // caller's brep.
            dupObj.OriginalBrep = OriginalBrep;
            return dupObj;
        }

        public void Dispose()
        {
            if (_adjBreps == null)
                return;
            foreach (var adjBrep in _adjBreps)
            {
                var brep = adjBrep.Brep;
                if (!brep.Disposed)
                    brep.Dispose();
            }
        }
    }
}
