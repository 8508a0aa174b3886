/*
 * Hides every unlocked object except the selected rooms, the rooms adjacent to them and the child
 * objects of both, then selects and zooms to what stays visible. Adjacency is read from each room
 * face's boundary condition. For a Surface condition, its last boundary condition object is looked
 * up in HBIDGuidMap to get the neighbour's Rhino object id.
 */
using System;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_IsolateAdjacencies : Command
    {
        public PO_IsolateAdjacencies() => Instance = this;
        public static PO_IsolateAdjacencies Instance { get; private set; }
        public override string EnglishName => "PO_IsolateAdjacencies";

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {

            try
            {
                var res = RhinoGet.GetMultipleObjects("Select rooms", false,
                    ObjectType.Brep, out ObjRef[] objRefs);

                if (res != Rhino.Commands.Result.Success)
                    return res;

                // Selected Breps that are not RoomObjects are dropped. If none remain the command
                // returns Failure.
                var rms = objRefs.Select(c => c.Object()).OfType<RoomObject>();

                if (!rms.Any())
                    return Rhino.Commands.Result.Failure;

                var map = ModelEntity.CurrentModel.HBIDGuidMap;

                // Faces whose boundary condition is not a Surface contribute nothing. For Surface
                // faces, the last BoundaryConditionObjects entry is the identifier looked up in
                // the map.
                var adjc = rms.SelectMany(r => r.BrepGeometry.Faces.Select(c =>
                    EntityHelper.TryGetFaceDataCopy(c).HBObjectCopy.BoundaryCondition.Obj
                    ).OfType<HoneybeeSchema.Surface>().Select(c => c.BoundaryConditionObjects.LastOrDefault())
                ).Distinct();

                // Identifiers missing from the map become Guid.Empty and are filtered out.
                var adIDs = adjc.Select(c => map.TryGetValue(c, out Guid v) ? v : Guid.Empty).Distinct()
                    .Where(c => c != Guid.Empty);

                var adRooms = adIDs.Select(c => new ObjRef(c).Object()).OfType<RoomObject>();

                var adChildIDs = adRooms.SelectMany(c => c.ChildObjects).Select(c => c.ObjectId);
                var chidlIDs = rms.SelectMany(c => c.ChildObjects).Select(c => c.ObjectId);

                var sel = rms.Select(c => c.Id).Concat(chidlIDs);

                var allIds = adIDs.Concat(adChildIDs);
                allIds = allIds.Concat(sel).Distinct();

                // Locked objects are never hidden, even when they are not in the kept set.
                var remRooms = doc.Objects.Where(c => !allIds.Contains(c.Id) && !c.IsLocked);

                foreach (var item in remRooms)
                {
                    doc.Objects.Hide(item, true);
                }

                // SelAll skips hidden objects, so the zoom fits the selected rooms, their
                // neighbours and their children, plus any locked objects left visible.
                RhinoApp.RunScript("_SelAll _Zoom _Selected", false);

                return Rhino.Commands.Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Rhino.Commands.Result.Failure;
            }
        }
    }
}
