/*
 * Builds radial sensor grids on selected surfaces, polysurfaces, single brep faces, rooms or
 * orphaned faces. RunCommand checks the license and the model unit. It loads grid size, offset and
 * direction count from saved settings with unit-based defaults, lets the user pick objects and
 * then edit the three values, and saves them back. ConvertToSensorGrids reduces each object to one
 * brep and meshes each of its faces into a grid. It takes the centres of the quad cells as sensor
 * points and asks a helper to build a radial grid from them. Valid grids are added to the
 * document, then registered with the current model in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;

using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddRadialGrid : Command
    {
        public PO_AddRadialGrid()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }

        #region Singleton

        ///<summary>The only instance of this command.</summary>
        public static PO_AddRadialGrid Instance
        {
            get => _instance;
        }
        private static PO_AddRadialGrid _instance;

        #endregion

        #region RhinoCommand
        /// <summary>The command name as it appears on the Rhino command line</summary>
        public override string EnglishName { get { return "PO_AddRadialGrid"; } }
        #endregion

        #region methods

        /// <summary>
        /// Default grid spacing per unit, about one metre in each: 3 ft or 36 in, and 1 m, 100 cm
        /// or 1000 mm.
        /// </summary>
        private static Dictionary<UnitSystem, double> DefaultGridSize = new Dictionary<UnitSystem, double>()
        {
            { UnitSystem.Feet,  3.0 },
            { UnitSystem.Inches,  36.0 },
            { UnitSystem.Meters,  1.0 },
            { UnitSystem.Centimeters,  100.0 },
            { UnitSystem.Millimeters,  1000.0 }
        };

        /// <summary>
        /// Default offset per unit: 1.2 m, 120 cm or 1200 mm, and 4 ft or 48 in for imperial units.
        /// </summary>
        private static Dictionary<UnitSystem, double> DefaultGridOffset = new Dictionary<UnitSystem, double>()
        {
            { UnitSystem.Feet,  4.0 },
            { UnitSystem.Inches,  48.0 },
            { UnitSystem.Meters,  1.2 },
            { UnitSystem.Centimeters,  120.0 },
            { UnitSystem.Millimeters,  1200.0 }
        };
        #endregion

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //test license first
            if (!Utility.CheckIfLicensed(out string expMsg))
            {
                RhinoApp.WriteLine(expMsg);
                return Result.Failure;
            }

            try
            {
                var modelUnit = Rhino.RhinoDoc.ActiveDoc.ModelUnitSystem;
                // The unit's enum name must match a name in the Honeybee Units enum; otherwise the
                // ArgumentException is caught below and shown as a message.
                bool isSupported = Enum.GetNames(
                    typeof(HoneybeeSchema.Units)).Contains(
                    modelUnit.ToString());
                if (!isSupported)
                    throw new ArgumentException(
                        string.Format("Unit [{0}] is not supported.", modelUnit));

                
                // A unit that passes the check but has no entry in these tables leaves the out
                // value at 0.
                bool hasSetting = DefaultGridSize.TryGetValue(modelUnit, out double gridSize);
                bool hasOffsetSetting = DefaultGridOffset.TryGetValue(modelUnit, out double offset);

                int directionCount = 8;
                // Values saved by an earlier run override the unit defaults; the defaults apply
                // only when no setting exists yet.
                gridSize = Settings.GetDouble("GridSize", gridSize);
                offset = Settings.GetDouble("Offset", offset);
                directionCount = Settings.GetInteger("Directions", directionCount);

                // The option limits keep grid size and offset at 0 or more and the direction count
                // at 1 or more on the command line.
                var setGridSize = new OptionDouble(gridSize, true, 0); 
                var setOffset = new OptionDouble(offset, true, 0); 
                var setDirectionCount = new OptionInteger(directionCount, true, 1);

                var objRefs = new List<ObjRef>();
                using (var go = new GetObject())
                {
                    go.SetCommandPrompt("Select surfaces or rooms for generating sensor grids");
                    go.GeometryFilter =
                        ObjectType.Brep | ObjectType.Surface;
                    go.GroupSelect = false;
                    // Sub-object selection lets the user pick a single face of a polysurface;
                    // ConvertToSensorGrids then grids only that face.
                    go.SubObjectSelect = true;
                    go.GetMultiple(1, 0);

                    // Cancelling the pick returns its result unchanged, so the command ends
                    // without touching the settings.
                    if (go.CommandResult() != Result.Success)
                        return go.CommandResult();

                    if (go.Objects().Length == 0)
                        return Result.Failure;

                    objRefs = go.Objects().ToList();
                }
                using (GetOption getOption = new GetOption())
                {
                    getOption.SetCommandPrompt(string.Format("Sensor grid setting ({0}):", modelUnit));

                    // Options are cleared and re-added on each pass; the loop ends on the first
                    // result that is not an option, such as Enter or Escape, and both continue
                    // with the current values.
                    while (true)
                    {
                        getOption.ClearCommandOptions();

                        getOption.AddOptionDouble("GridSize", ref setGridSize);
                        getOption.AddOptionDouble("Offset", ref setOffset);
                        getOption.AddOptionInteger("Directions", ref setDirectionCount);
                        GetResult res = getOption.Get();
                        if (res != GetResult.Option)
                            break;
                    }
                }
                gridSize = setGridSize.CurrentValue;
                offset = setOffset.CurrentValue;
                directionCount = setDirectionCount.CurrentValue;

                // The values are saved before conversion, so they become the starting values of
                // the next run even if conversion throws.
                Settings.SetDouble("GridSize", gridSize);
                Settings.SetDouble("Offset", offset);
                Settings.SetInteger("Directions", directionCount);

                var inputObjRefs = objRefs.ToList();
                
                ConvertToSensorGrids(doc, inputObjRefs, gridSize, offset, directionCount);
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Produces at most one sensor grid per selected reference; references that are skipped or
        /// give an invalid grid add nothing to count.
        /// </summary>
        private void ConvertToSensorGrids
     (RhinoDoc doc, List<ObjRef> objs, double gridSize, double offset, int dirCount)
        {
            double tol = doc.ModelAbsoluteTolerance;
            // radius is 0.45 of the grid size
            double radius = gridSize * 0.45;
            int count = 0;
            var newObjs = new List<RhinoObject>();
            foreach (var ro in objs)
            {
                RhinoObject rObj = ro.Object();
                
                Brep singleBrep = null;
                // For a room, only faces whose face data marks them as Floor are joined; only the
                // first brep from the join is used, and it is flipped before gridding.
                if (rObj is RoomObject brepObj)
                {
                    // join floor faces
                    var subBreps = brepObj.BrepGeometry.Faces.Where(
                        c => c.TryGetFaceDataCopy().FaceType == HoneybeeSchema.FaceType.Floor).Select(c => c.DuplicateFace(false));
                    singleBrep = Brep.JoinBreps(subBreps, tol)[0];
                    singleBrep.Flip();
                }
                else if (rObj is OrphanedFaceObject obj)
                {                    
                    // Orphaned faces are joined and coplanar pieces merged, so a face split into
                    // planar strips is meshed as fewer, larger faces.
                    var subBreps = obj.BrepGeometry.Faces.
                        Select(c => c.DuplicateFace(false));
                    singleBrep = Brep.JoinBreps(subBreps, tol)[0];
                    singleBrep.MergeCoplanarFaces(tol);
                }
                else // not a Honeybee room or face object
                {
                    // Geometry the helper recognises as Honeybee data but that is neither a room
                    // nor an orphaned face is skipped.
                    if (EntityHelper.IsHBObj(rObj.Geometry))
                        continue;

                    var brep = Brep.TryConvertBrep(rObj.Geometry).DuplicateBrep();
                    
                    // An index other than -1 means a sub-object was picked; only a brep face is
                    // handled, and any other component type returns from the whole method rather
                    // than skipping one reference.
                    if(ro.GeometryComponentIndex.Index != -1)
                    {
                        if(ro.GeometryComponentIndex.ComponentIndexType == ComponentIndexType.BrepFace)
                            brep = brep.Faces[ro.GeometryComponentIndex.Index].DuplicateFace(false);
                        else // for now deal with brep face only
                            return;
                    }
                    singleBrep = brep;
                }

                List<Point3d> pts = new List<Point3d>();
                foreach (var face in singleBrep.Faces)
                {
                    var subBrep = face.DuplicateFace(false);
                    // convert a brep to outline than discretize it
                    var mesh = Core.Convert.ToGridMesh(subBrep, gridSize, offset, tol);
                    var meshFaces = mesh.Faces;
                    // Only quad cells give sensor points and triangular cells are skipped, so a
                    // face whose mesh has no quads contributes no points.
                    for (int i = 0, c = meshFaces.Count; i < c; i++)
                    {
                        if (!meshFaces.ElementAt<MeshFace>(i).IsQuad)
                            continue;

                        var cent = meshFaces.GetFaceCenter(i);
                        pts.Add(cent);
                    }
                }



                // The helper receives the points from every face of this object together, with the
                // direction count and radius, so one object yields one grid; for a grid size of
                // 1.0 the radius is 0.45.
                var grid = PythonObjectHelper.GenRadialGrid(pts, dirCount, radius);
                var newSkg = SensorGridObject.FromHbObject(grid);
                if (!newSkg.IsValid)
                {
                    continue;
                }

                // Grids made from a room record the room's identifier; grids from other sources
                // leave it unset.
                if (rObj is RoomObject room)
                    newSkg.SetRoomID(room.Data.Identifier);

                // Each grid is added to the Rhino document here; all of them are passed together
                // to the current model after the loop.
                doc.Objects.AddRhinoObject(newSkg);
                newObjs.Add(newSkg);
                count++;
            }

            ModelEntity.CurrentModel.Add(doc, newObjs);

            RhinoApp.WriteLine(string.Format("{0} SensorGrids are created", count));
        }
    }
}
