/*
 * Turns selected surfaces, polysurfaces, meshes and Honeybee rooms into sensor grid objects and
 * registers them with the current model. RunCommand checks the license and the document unit, then
 * seeds grid size and offset from per-unit defaults, which saved settings override. It lets the
 * user pick objects and edit both values, saves the values back and hands the picks to
 * ConvertToSensorGrids. The Escape handler only sets _escape_key_pressed, which the option loop
 * reads to stop early. ConvertToSensorGrids builds one grid per usable object, adds each to the
 * document, and at the end adds them all to ModelEntity.CurrentModel in one call.
 */
using Core;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using HoneybeeSchema;
using System;
using System.Collections.Generic;
using System.Linq;

using Core.Objects;
using Core.Data;
using Rhino.DocObjects.Custom;
namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddSensorGrid : Command
    {
        /// <summary>
        /// Set by RhinoApp_EscapeKeyPressed while the prompts are open, and reset to false at the
        /// start of each run.
        /// </summary>
        private bool _escape_key_pressed;
        private static PO_AddSensorGrid _instance;

        /// <summary>
        /// Default grid spacing per model unit. The imperial entries match each other (2 ft = 24
        /// in), and so do the metric ones (0.6 m = 60 cm = 600 mm). A unit missing here leaves the
        /// starting value at 0.
        /// </summary>
        private Dictionary<UnitSystem, double> DefaultGridSize = new Dictionary<UnitSystem, double>
        {
            {UnitSystem.Feet, 2 },
            {UnitSystem.Inches, 24 },
            {UnitSystem.Meters, 0.6 },
            {UnitSystem.Centimeters, 60 },
            {UnitSystem.Millimeters, 600 },
        };

        /// <summary>
        /// Default offset per unit, used the same way as DefaultGridSize: 2.5 ft = 30 in, and 0.8 m
        /// = 80 cm = 800 mm.
        /// </summary>
        private Dictionary<UnitSystem, double> DefaultGridOffset = new Dictionary<UnitSystem, double>
        {
            {UnitSystem.Feet, 2.5 },
            {UnitSystem.Inches, 30 },
            {UnitSystem.Meters, 0.8 },
            {UnitSystem.Centimeters, 80 },
            {UnitSystem.Millimeters, 800 },
        };

        public PO_AddSensorGrid()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_AddSensorGrid command.</summary>
        public static PO_AddSensorGrid Instance => _instance;

        public override string EnglishName => "PO_AddSensorGrid";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //Call Check Licence here
            if (!Utility.CheckIfLicensed(out string license))
            {
                RhinoApp.WriteLine(license);
                return Result.Failure;
            }

            try
            {
                UnitSystem unitType = RhinoDoc.ActiveDoc.ModelUnitSystem;
                // A model unit is accepted only when its enum name also appears in the Units enum.
                // Any other unit throws here and ends in Result.Failure through the catch block.
                if (!(Enum.GetNames(typeof(Units)).Contains(unitType.ToString())))
                    throw new ArgumentException($"Unit [{unitType}] is not supported.");

                // TryGetValue leaves 0 when the unit has no entry, so an accepted unit without a
                // default starts at 0.
                bool hasDefaultSize = DefaultGridSize.TryGetValue(unitType, out double gridSize);
                bool hasDefaultOffset = DefaultGridOffset.TryGetValue(unitType, out double offset);

                // A value saved by an earlier run wins over the unit default; the default applies
                // only while no GridSize or Offset setting exists yet.
                gridSize = base.Settings.GetDouble("GridSize", gridSize);
                offset = base.Settings.GetDouble("Offset", offset);

                // Setup the getter
                OptionDouble gsOption = new OptionDouble(gridSize, true, 0);
                OptionDouble offsetOption = new OptionDouble(offset, true, 0);

                // add a cancel operation
                _escape_key_pressed = false;
                // Subscribed before any prompt so that Escape at the option prompt can be
                // detected; it is removed after the option loop.
                RhinoApp.EscapeKeyPressed += RhinoApp_EscapeKeyPressed;

                // Select surfaces
                List<ObjRef> objs = new List<ObjRef>();
                using (GetObject go = new GetObject())
                {
                    go.SetCommandPrompt("Select surfaces, rooms, or grid meshes for generating sensor grids");
                    go.GeometryFilter = ObjectType.Surface | ObjectType.Brep | ObjectType.Mesh;
                    go.GroupSelect = false;
                    go.SubObjectSelect = true;
                    // Asks for at least one object with no upper limit. Sub-object picking lets a
                    // single brep face be chosen, which is handled later through the component
                    // index.
                    go.GetMultiple(1, 0);

                    if (go.CommandResult() != Result.Success) return go.CommandResult();
                    if (go.Objects().Length == 0) return Result.Failure;
                    objs = go.Objects().ToList();

                }

                using (GetOption go = new GetOption())
                {
                    // set the unit
                    go.SetCommandPrompt($"Sensor grid setting ({unitType}):");
                    // iterate
                    while (true)
                    {
                        // Options are cleared and re-added on each pass so the prompt shows the
                        // current values. Choosing an option loops again, while Enter or any other
                        // result leaves the loop and keeps the values.
                        go.ClearCommandOptions();
                        go.AddOptionDouble("GridSize", ref gsOption);
                        go.AddOptionDouble("Offset", ref offsetOption);
                        GetResult res = go.Get();

                        // Escape ends the command here with the getter's result, before any
                        // settings are saved or grids are created.
                        if (_escape_key_pressed) return go.CommandResult();
                        if (res != GetResult.Option)
                            break;
                    }
                }

                // remove events
                RhinoApp.EscapeKeyPressed -= RhinoApp_EscapeKeyPressed;

                // Values are read back from the options, which the prompt updated in place.
                gridSize = gsOption.CurrentValue;
                offset = offsetOption.CurrentValue;

                // save values
                base.Settings.SetDouble("GridSize", gridSize);
                base.Settings.SetDouble("Offset", offset);

                List<ObjRef> preselectedObjs = objs.ToList();

                ConvertToSensorGrids(doc, preselectedObjs, gridSize, offset);

                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        private void RhinoApp_EscapeKeyPressed(object sender, EventArgs e)
        {
            _escape_key_pressed = true;
        }

        /// <summary>
        /// Meshes are converted directly. Rooms, orphaned faces and plain breps are first reduced
        /// to a brep, and each face of that brep is gridded with gridSize and offset. Objects that
        /// yield no geometry or an invalid grid are skipped, so count can be lower than objs.Count.
        /// </summary>
        private void ConvertToSensorGrids(RhinoDoc doc, List<Rhino.DocObjects.ObjRef> objs,
            double gridSize, double offset)
        {
            var tol = doc.ModelAbsoluteTolerance;

            int count = 0;
            var sensorGrids = new List<RhinoObject>();
            foreach (var item in objs)
            {
                RhinoObject rhObj = item.Object();

                Brep block = null;

                // check if the object is a mesh
                if (rhObj is MeshObject meshObj)
                {
                    // The mesh is duplicated so that rebuilding and unifying normals never alters
                    // the selected object's geometry.
                    Mesh mesh = meshObj.MeshGeometry.DuplicateMesh();
                    mesh.RebuildNormals();
                    mesh.UnifyNormals();

                    //generate sensor-grid
                    SensorGrid hbSensorGrid =
                        Core.Convert.ToHBSensorGrid(mesh);
                    SensorGridData data = new SensorGridData(hbSensorGrid);
                    SensorGridObject sensorMesh = new SensorGridObject(mesh, data);
                    if (!sensorMesh.IsValid) continue;
                    doc.Objects.AddRhinoObject(sensorMesh);
                    // Attributes are copied from the source mesh after the object is in the
                    // document, and CommitChanges writes them to it; grids from the brep path
                    // below do not get this copy.
                    sensorMesh.Attributes = meshObj.Attributes.Duplicate();
                    sensorMesh.CommitChanges();
                    sensorGrids.Add(sensorMesh);
                    count += 1;
                    continue;
                }

                // check if the object is a Honeybee Room
                if (rhObj is RoomObject roomObj)
                {
                    // Only floor faces of a room are kept; a room with no floor faces is
                    // skipped.
                    var brepArr = from face in roomObj.BrepGeometry.Faces
                                  where EntityHelper.TryGetFaceDataCopy(face).FaceType == FaceType.Floor
                                  select face.DuplicateFace(false);

                    // Adjacent floor faces are joined within the model tolerance, and only the
                    // first joined brep is used. When the floors join into separate pieces, only
                    // one piece is gridded.
                    var joinedFloors = Brep.JoinBreps(brepArr, tol);
                    if (joinedFloors == null || joinedFloors.Length == 0) continue;
                    block = joinedFloors[0];
                    // Reverses the orientation of the joined floor before its faces are gridded.
                    block.Flip();
                }
                else if (rhObj is OrphanedFaceObject ofaceObj)
                {
                    // find the face
                    var brepArr = from face in ofaceObj.BrepGeometry.Faces
                                  select face.DuplicateFace(false);

                    // All faces of the orphaned face are joined and coplanar faces merged, so a
                    // face split into coplanar pieces is gridded as one face.
                    block = Brep.JoinBreps(brepArr, tol)[0];
                    block.MergeCoplanarFaces(tol);
                }
                else
                {
                    // get the geometry
                    if (EntityHelper.IsHBObj(rhObj.Geometry))
                        continue;

                    Brep rhBrep = Brep.TryConvertBrep(rhObj.Geometry).DuplicateBrep();

                    // An index of -1 means the whole object was picked. Otherwise a sub-object was
                    // picked, and only a brep face is accepted.
                    if (item.GeometryComponentIndex.Index != -1)
                    {
                        if (item.GeometryComponentIndex.ComponentIndexType !=
                            ComponentIndexType.BrepFace)
                            continue;

                        // assuming that the user only picked one face
                        rhBrep = rhBrep.Faces[item.GeometryComponentIndex.Index].DuplicateFace(false);
                    }

                    block = rhBrep;
                }

                // Each face is gridded on its own and the results are appended into one mesh, so
                // one object gives one sensor grid.
                Mesh gridMesh = new Mesh();
                foreach (var f in block.Faces)
                {
                    var brep = f.DuplicateFace(false);
                    var mesh = Core.Convert.ToGridMesh(brep, gridSize, offset, tol);
                    gridMesh.Append(mesh);
                }

                //generate sensor-grid
                SensorGrid grid =
                    Core.Convert.ToHBSensorGrid(gridMesh);
                var sensorGrid = SensorGridObject.FromHbObject(grid);
                if (!sensorGrid.IsValid) continue;
                // Grids made from a room carry the room's identifier so they stay linked to that
                // room.
                if (rhObj is RoomObject r) sensorGrid.SetRoomID(r.Data.Identifier);


                doc.Objects.AddRhinoObject(sensorGrid);
                sensorGrids.Add(sensorGrid);
                count += 1;
            }

            // All created grids are registered with the model in one call after the loop.
            ModelEntity.CurrentModel.Add(
                doc,
                sensorGrids);
            RhinoApp.WriteLine($"{count} SensorGrids are created");
        }
    }
}
