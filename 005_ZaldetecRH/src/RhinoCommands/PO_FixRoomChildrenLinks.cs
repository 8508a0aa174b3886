/*
 * Re-attaches door and aperture objects to the room objects they point to. RunCommand collects the
 * document's normal doors and apertures, passes them with the current model's rooms to
 * RelinkChildrenToRoom, and shows the log lines it returns. RelinkChildrenToRoom ignores orphaned
 * children and groups the rest by their TopObj id. It relinks apertures first, then doors, and for
 * doors it prefers the room instance already returned by aperture relinking. The updated rooms are
 * then pushed into the current model.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Core;
using Core.Objects;
using Rhino.Geometry;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_FixRoomChildrenLinks : Command
    {
        private static PO_FixRoomChildrenLinks _instance;
        public PO_FixRoomChildrenLinks() => _instance = this;
        public static PO_FixRoomChildrenLinks Instance => _instance;
        public override string EnglishName => "PO_FixRoomChildrenLinks";

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            if (!Utility.CheckIfLicensed(out string m))
            {
                RhinoApp.WriteLine(m);
                return Rhino.Commands.Result.Failure;
            }

            try
            {
                IEnumerable<OrphanedFaceObject> orphans = new List<OrphanedFaceObject>();
                var hosts = ModelEntity.CurrentModel.RoomObjects;

                // Restricts the scan to normal objects, leaving out deleted, light, phantom and
                // grip objects.
                var settings = new ObjectEnumeratorSettings
                {
                    DeletedObjects = false,
                    IncludeLights = false,
                    IncludePhantoms = false,
                    IncludeGrips = false,
                    NormalObjects = true,
                };
                var dors = doc.Objects.GetObjectsByType<DoorObject>(settings)
                    .Where(c => c is DoorObject).ToList();
                var apts = doc.Objects.GetObjectsByType<ApertureObject>(settings)
                    .Where(c => c is ApertureObject).ToList();


                var res = RelinkChildrenToRoom(doc, hosts, dors, apts);

                string message = string.Join(Environment.NewLine, res);

                doc.Views.Redraw();
                Utility.ShowMessage(message);
                return Rhino.Commands.Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Rhino.Commands.Result.Failure;
            }
        }

        public static IEnumerable<string> RelinkChildrenToRoom(
            RhinoDoc doc,
            IEnumerable<RoomObject> hosts,
            IEnumerable<DoorObject> dors,
            IEnumerable<ApertureObject> apts)
        {
            var tol = doc.ModelAbsoluteTolerance;
            var log = new List<string>();

            // filter doors and apertures before trying to find parents. any child that's orphaned won't have parent
            var _doorsWithoutWarning = dors.Where(c => !c.Data.IsOrphaned).ToList();
            var _aptWOWarning = apts.Where(c => !c.Data.IsOrphaned).ToList();

            var referencedRooms = new List<RoomObject>();

            // The key is the id of the room each child points at. A group whose key matches no
            // host is skipped without a log entry.
            var grpApts = _aptWOWarning.GroupBy(x => x.TopObj.ObjectId);

            var grpDors = _doorsWithoutWarning.GroupBy(c => c.TopObj.ObjectId);

            foreach (var gp in grpApts)
            {
                var rmID = gp.Key;
                var hBr = hosts.FirstOrDefault(c => c.Id == rmID);
                if (hBr == null) continue;
                // The room returned here is the updated one. It is kept so the door pass and the
                // model update use it.
                var tmpHost = hBr.RelinkApertures(gp, tol);
                referencedRooms.Add(tmpHost);
                log.Add($"{gp.Count()} aperture(s) are relinked to room {hBr.Data.DisplayName} [{hBr.Data.Identifier}]");
            }

            foreach (var gp in grpDors)
            {
                var rmID = gp.Key;
                // assign it back to a newly updated hBr
                var hBr = referencedRooms.FirstOrDefault(c => c.Id == rmID)
                    ?? hosts.FirstOrDefault(c => c.Id == rmID);
                // Doors whose room is not found are skipped without a log entry.
                if (hBr == null) continue;
                var tmpHost = hBr.RelinkDoors(gp, tol);
                referencedRooms.Add(tmpHost);
                log.Add($"{gp.Count()} door(s) are relinked to room {hBr.Data.DisplayName} [{hBr.Data.Identifier}]");
            }

            // get model and update the model
            var model = ModelEntity.CurrentModel;
            // A room touched by both loops can be added twice, and Distinct drops repeats by the
            // type's equality.
            referencedRooms = referencedRooms.Distinct().ToList();
            // Only rooms are passed to Update; the other two arguments are null.
            ModelEntity.CurrentModel.Update(doc, referencedRooms, null, null);

            // If nothing was relinked the log is empty, and the command then shows an empty
            // message.
            return log;
        }
    }
}
