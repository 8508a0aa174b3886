/*
 * Lets the user pick rooms or orphaned faces and adds gridded skylights to their outdoor roof
 * faces at a chosen glazing ratio and skylight size. RunCommand reads and saves the ratio and
 * sizes through the command settings, then copies them into static fields. Each selected object
 * goes to a shared IronPython engine as Honeybee JSON. The script writes its skylight Breps into a
 * "skylights" variable. These are wrapped as ApertureObjects, merged into a copy of the host,
 * added to the document, and pushed to the current model in one Update call per object type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Runtime;

using HarmonySchema = HoneybeeSchema;
using Rhino.Display;
using Rhino.DocObjects;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>
    /// Add skylights by ratio command.
    /// </summary>
    public class PO_AddSkylightsByRatio : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the last command object the host created.
        /// </summary>
        private static PO_AddSkylightsByRatio _instance;
        /// <summary>
        /// Ratio and sizes from the last confirmed prompt. RunRoomSkylightScript and
        /// RunFaceSkylightScript read them as script inputs, so they must be assigned before either
        /// static method runs.
        /// </summary>
        private static double _ratio;
        private static double _xDim;
        private static double _yDim;

        /// <summary>
        /// Created on first use and shared by both script methods. The "skylights" variable read
        /// after each run is the one the latest script left in this engine.
        /// </summary>
        static PythonScript m_python = null;

        // Unit to Skylight default sizes for glazing ratio 0.4
        readonly Dictionary<UnitSystem, double> defaultSkylightSize = new Dictionary<UnitSystem, double>()
        { {UnitSystem.Feet , 9 },
          {UnitSystem.Inches , 118},
          {UnitSystem.Meters , 3},
          {UnitSystem.Centimeters , 300},
          {UnitSystem.Millimeters , 3000}
        };

        public PO_AddSkylightsByRatio()
        {
            _instance = this;
        }

        ///<summary>The only instance of the PO_AddSkylightsByRatio command.</summary>
        public static PO_AddSkylightsByRatio Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "PO_AddSkylightsByRatio"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string msg;
            // An unlicensed session prints the message and ends before any prompt or document
            // change.
            if (!Core.Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }

            try
            {
                var rc = Result.Failure;

                List<Core.Objects.RoomObject> rooms = new List<Core.Objects.RoomObject>();
                List<Core.Objects.OrphanedFaceObject> faces = new List<Core.Objects.OrphanedFaceObject>();

                using (GetObject go = new GetObject())
                {
                    //default size initialization
                    var unit = RhinoDoc.ActiveDoc.ModelUnitSystem;
                    // The document unit is accepted only when its name matches a
                    // HoneybeeSchema.Units member. Otherwise the throw reaches the outer catch,
                    // which shows the exception and returns Failure.
                    var supportedUnits = Enum.GetNames(typeof(HoneybeeSchema.Units)).Contains(unit.ToString());
                    if (!supportedUnits) throw new ArgumentException($"Unit [{unit}] is not supported.");

                    // If the unit passes the check but has no entry in the table, TryGetValue
                    // leaves the default size at 0.
                    defaultSkylightSize.TryGetValue(unit, out double xDimDefault);
                    defaultSkylightSize.TryGetValue(unit, out double yDimDefault);

                    double glazingRatioUpperRange = 0.98;
                    double glazingRatioLowerRange = 0.00;

                    var defaultRatio = 0.40;
                    var ratio = defaultRatio;
                    var xDim = xDimDefault;
                    var yDim = yDimDefault;

                    string unitString = String.Empty;
                    unitString = Settings.GetString("docUnitString", unitString);
                    ratio = Settings.GetDouble("ratio", ratio);

                    // The saved ratio is always reused, but saved sizes only when they were stored
                    // under the current unit. For example, sizes of 3 saved in Meters are ignored
                    // in a Feet document, which starts from 9.
                    if (unitString == unit.ToString())
                    {
                        xDim = Settings.GetDouble("xDim", xDim);
                        yDim = Settings.GetDouble("yDim", yDim);
                    }

                    // The ratio option is clamped between 0 and 0.98, while the sizes take any
                    // value.
                    OptionDouble ratioInput = new OptionDouble(ratio, glazingRatioLowerRange, glazingRatioUpperRange);
                    OptionDouble dimensionX = new OptionDouble(xDim);
                    OptionDouble dimensionY = new OptionDouble(yDim);

                    go.SetCommandPrompt("Select rooms or orphaned faces for adding skylights to");
                    go.GeometryFilter = ObjectType.Brep;
                    go.GroupSelect = false;
                    go.SubObjectSelect = false;
                    go.EnableClearObjectsOnEntry(false);
                    go.EnableUnselectObjectsOnExit(false);
                    go.DeselectAllBeforePostSelect = false;

                    // Loops until objects are accepted. Any result other than Option or Object
                    // (for example Escape) cancels the command.
                    while (true)
                    {
                        go.ClearCommandOptions();
                        go.AddOptionDouble("Ratio", ref ratioInput);
                        go.AddOptionDouble("Dimension_X", ref dimensionX);
                        go.AddOptionDouble("Dimension_Y", ref dimensionY);


                        // At least one object and no upper limit.
                        var res = go.GetMultiple(1, 0);

                        if (res == GetResult.Option)
                        {
                            // After an option change the prompt is shown again. Because clearing
                            // on entry was disabled, objects already picked stay selected.
                            go.EnablePreSelect(false, true);
                            continue;
                        }
                        else if (res == GetResult.Object)
                        {
                            // Preselected objects do not end the loop. Preselection is switched
                            // off and the prompt repeats, so options can still be edited before
                            // the pick is accepted.
                            if (go.ObjectsWerePreselected)
                            {
                                go.EnablePreSelect(false, true);
                                continue;
                            }

                            break;
                        }
                        return Result.Cancel;
                    }

                    if (go.CommandResult() != Result.Success) return Result.Failure;
                    // get the input
                    if (go.ObjectCount > 0)
                    {
                        List<RhinoObject> inputObjs = go.Objects().Select(c => c.Object()).ToList();
                        // Other Breps and invalid objects are dropped here, so a selection with no
                        // valid rooms or faces returns Failure below before any setting is saved.
                        rooms = inputObjs.OfType<Core.Objects.RoomObject>().Where(c => c.IsValid).ToList();
                        faces = inputObjs.OfType<Core.Objects.OrphanedFaceObject>().Where(c => c.IsValid).ToList();
                        RhinoApp.WriteLine($"{rooms.Count()} rooms and {faces.Count()} orphaned faces are selected.");
                    }

                    if (!rooms.Any() && !faces.Any()) return Result.Failure;

                    // The unit string is saved with the sizes so that the unit check above can
                    // tell whether they still apply.
                    Settings.SetString("docUnitString", unit.ToString());
                    Settings.SetDouble("ratio", ratioInput.CurrentValue);
                    Settings.SetDouble("xDim", dimensionX.CurrentValue);
                    Settings.SetDouble("yDim", dimensionY.CurrentValue);

                    _ratio = ratioInput.CurrentValue;
                    _xDim = dimensionX.CurrentValue;
                    _yDim = dimensionY.CurrentValue;

                    var roomStatus = Result.Failure;
                    var faceStatus = Result.Failure;
                    // Rooms and orphaned faces go through separate overloads. Each overload makes
                    // its own model update.
                    if (rooms.Any()) roomStatus = AddSkylightFromScript(doc, rc, rooms);
                    if (faces.Any()) faceStatus = AddSkylightFromScript(doc, rc, faces);
                    // Succeeds if either group reports Success. For example, a failed room pass
                    // with a successful face pass still returns Success.
                    if (roomStatus == Result.Success || faceStatus == Result.Success) rc = Result.Success; else rc = Result.Failure;
                    doc.Views.Redraw();
                }

                return rc;
            }
            catch (Exception ex)
            {
                Core.Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        /// <summary>
        /// Handles orphaned faces one at a time and continues past items whose script fails, that
        /// yield no skylights, or that throw. The return value is the status of the last script
        /// that ran, or the passed-in status when none ran.
        /// </summary>
        private Result AddSkylightFromScript(RhinoDoc doc, Result status, List<Core.Objects.OrphanedFaceObject> faces)
        {
            List<Core.Objects.OrphanedFaceObject> newFaces = new List<Core.Objects.OrphanedFaceObject>();
            foreach (var face in faces)
            {
                // Faces that already have apertures are skipped before any script runs, so they
                // are not sent to the model update.
                if (face.ApertureCount > 0)
                    continue;

                var json = face.ToHBObject().ToJson(false);
                try
                {
                    status = RunFaceSkylightScript(doc, json);
                    if (status != Result.Success) continue;
                    // Reads the Brep list that the face script left in the shared engine.
                    var breps = m_python.GetVariable("skylights") as IList<object>;
                    var skylightBreps = breps.ToList();

                    var skyLightobjs = GetBrepApertures(skylightBreps);
                    if (!skyLightobjs.Any())
                    {
                        continue;
                    }
                    // A face is queued for the update even when AddApertures accepts none of the
                    // skylights, in which case the unchanged face is returned.
                    Core.Objects.OrphanedFaceObject newFace = AddApertureByWWR(doc, face, skyLightobjs);
                    newFaces.Add(newFace);
                }
                catch (Exception ex)
                {
                    // One failing face shows a dialog and does not stop the others.
                    Dialogs.ShowMessage(ex.Message, "Error");
                }
                
            }
            // All changed faces are sent to the model in a single call after the loop.
            Core.ModelEntity.CurrentModel.Update(doc, newFaces);
            return status;
        }

        /// <summary>
        /// Same flow as the face overload, but with no aperture-count pre-check. The room script
        /// only skips individual faces that already have apertures.
        /// </summary>
        private Result AddSkylightFromScript(RhinoDoc doc, Result status, List<Core.Objects.RoomObject> rooms)
        {
            List<Core.Objects.RoomObject> newRooms = new List<Core.Objects.RoomObject>();
            foreach (var room in rooms)
            {
                // convert to json
                var json = room.ToHBObject().ToJson(false);
                try
                {
                    status = RunRoomSkylightScript(doc, json);
                    if (status != Result.Success) continue;
                    var breps = m_python.GetVariable("skylights") as IList<object>;
                    var skylightBreps = breps.ToList();

                    var skyLightobjs = GetBrepApertures(skylightBreps);
                    if (!skyLightobjs.Any())
                    {
                        continue;
                    }
                    Core.Objects.RoomObject newRoom = AddApertureByWWR(doc, room, skyLightobjs);
                    newRooms.Add(newRoom);
                }
                catch (Exception ex)
                {
                    Dialogs.ShowMessage(ex.Message, "Error");
                }

            }
            Core.ModelEntity.CurrentModel.Update(doc, newRooms);
            return status;
        }

        /// <summary>
        /// Merges the skylights into a new room at the document tolerances. If none are accepted,
        /// the original host is returned unchanged.
        /// </summary>
        private Core.Objects.RoomObject AddApertureByWWR(
            RhinoDoc doc,
            Core.Objects.RoomObject host,
            IEnumerable<Core.Objects.ApertureObject> apertures)
        {
            var tol = doc.ModelAbsoluteTolerance;
            var ang = doc.ModelAngleToleranceRadians;

            var newRoom = host.AddApertures(apertures, out List<Core.Objects.ApertureObject> newApertures, out List<Core.AdjacencyTargetPair> adjacencies, tol, ang);
            if (!newApertures.Any()) return host;

            foreach (var aperture in newApertures)
            {
                // Only the apertures that the room reports as added become document objects.
                doc.Objects.AddRhinoObject(aperture);
            }

            // Copies the host's Id so the returned room keeps the identity of the object it
            // replaces.
            newRoom.Id = host.Id;

            RhinoApp.WriteLine($"{newApertures.Count} skylight(s) have been added to room {host.Data.Identifier}");
            return newRoom;
        }

        /// <summary>
        /// Face counterpart of the room overload: it adds accepted apertures to the document and
        /// copies the face's Id onto the result.
        /// </summary>
        private Core.Objects.OrphanedFaceObject AddApertureByWWR(
            RhinoDoc doc,
            Core.Objects.OrphanedFaceObject face,
            IEnumerable<Core.Objects.ApertureObject> apertures)
        {
            var tol = doc.ModelAbsoluteTolerance;
            var ang = doc.ModelAngleToleranceRadians;

            var newOrphanedFace = face.AddApertures(apertures, out List<Core.Objects.ApertureObject> newApertures, tol, ang);
            if (!newApertures.Any()) return face;

            foreach (var aperture in newApertures)
            {
                doc.Objects.AddRhinoObject(aperture);
            }

            newOrphanedFace.Id = face.Id;

            RhinoApp.WriteLine($"{newApertures.Count} skylight(s) have been added to face {face.Data.Identifier}");
            return newOrphanedFace;
        }

        /// <summary>
        /// Lazy sequence that ignores non-Brep script output. Every enumeration builds fresh
        /// ApertureObjects with new Guids, so the Any() check and AddApertures each get different
        /// instances.
        /// </summary>
        private static IEnumerable<Core.Objects.ApertureObject> GetBrepApertures(IEnumerable<object> breps)
        {
            foreach (var obj in breps)
            {
                if (!(obj is Brep geometry))
                    continue;

                var skyLight = new Core.Objects.ApertureObject(geometry);
                skyLight.Id = Guid.NewGuid();
                yield return skyLight;
            }
        }

        /// <summary>
        /// Runs the room script on the JSON. A face qualifies when it has an Outdoors boundary, a
        /// RoofCeiling type and no apertures. It is then split into sub-faces gridded by the ratio
        /// and sizes, for example 0.4 with 9 by 9 in Feet. Those sub-faces are converted to Breps
        /// in "skylights". Returns Failure only if the engine can't be created or ExecuteScript
        /// reports failure.
        /// </summary>
        public static Result RunRoomSkylightScript(RhinoDoc doc, string jsonRoom)
        {
            if (m_python is null)
            {
                m_python = PythonScript.Create();
                if (m_python is null)
                {
                    RhinoApp.WriteLine("Error: Unable to create an instance of the python engine");
                    return Result.Failure;
                }
            }
            m_python.SetVariable("_hb_json", jsonRoom);
            m_python.SetVariable("_ratio", _ratio);
            m_python.SetVariable("_xDim", _xDim);
            m_python.SetVariable("_yDim", _yDim);
            string py_script = @"
try:  # import dependencies
    import json
    import honeybee.dictutil as hb_dict_util
    from honeybee.boundarycondition import Outdoors
    from honeybee.facetype import RoofCeiling
    from ladybug_geometry.geometry3d.face import Face3D
    from ladybug_rhino.fromgeometry import from_face3d
except ImportError as e:
    raise ImportError('\nFailed to import:\n\t{}'.format(e))

def can_host_apeture(face):
    return isinstance(face.boundary_condition, Outdoors) and \
        isinstance(face.type, RoofCeiling)

def create_brep_from_ratio(ratio, x_dim, y_dim, face):
    breps = []
    if can_host_apeture(face) and not face.apertures:
        face3ds = face.geometry.sub_faces_by_ratio_gridded(ratio, x_dim, y_dim)
        for geo in face3ds:
            brep = from_face3d(geo)
            breps.append(brep)
    
    return breps

# create objects first
hb_dict = json.loads(_hb_json)
hb_obj = hb_dict_util.dict_to_object(hb_dict, False)
if not hb_obj: raise ValueError(e) 

# duplicate the initial objects
hb_obj = hb_obj.duplicate()

# set defaults for any blank inputs
#conversion = conversion_to_meters()
ratio, x_dim, y_dim = _ratio, _xDim, _yDim

skylights = []
for face in hb_obj.faces:
    brep = create_brep_from_ratio(ratio, x_dim, y_dim, face)
    if brep:
        skylights.extend(brep)
";
            if (!m_python.ExecuteScript(py_script)) return Result.Failure;
            return Result.Success;
        }

        /// <summary>
        /// Same script, except that the deserialized object itself is tested and gridded as a
        /// single face instead of looping over room faces.
        /// </summary>
        public static Result RunFaceSkylightScript(RhinoDoc doc, string jsonFace)
        {
            if (m_python is null)
            {
                m_python = PythonScript.Create();
                if (m_python is null)
                {
                    RhinoApp.WriteLine("Error: Unable to create an instance of the python engine");
                    return Result.Failure;
                }
            }
            m_python.SetVariable("_hb_json", jsonFace);
            m_python.SetVariable("_ratio", _ratio);
            m_python.SetVariable("_xDim", _xDim);
            m_python.SetVariable("_yDim", _yDim);
            string py_script = @"
try:  # import dependencies
    import json
    import honeybee.dictutil as hb_dict_util
    from honeybee.boundarycondition import Outdoors
    from honeybee.facetype import RoofCeiling
    from ladybug_geometry.geometry3d.face import Face3D
    from ladybug_rhino.fromgeometry import from_face3d
except ImportError as e:
    raise ImportError('\nFailed to import:\n\t{}'.format(e))

def can_host_apeture(face):
    return isinstance(face.boundary_condition, Outdoors) and \
        isinstance(face.type, RoofCeiling)

def create_brep_from_ratio(ratio, x_dim, y_dim, face):
    breps = []
    if can_host_apeture(face) and not face.apertures:
        face3ds = face.geometry.sub_faces_by_ratio_gridded(ratio, x_dim, y_dim)
        for geo in face3ds:
            brep = from_face3d(geo)
            breps.append(brep)
    
    return breps

# create objects first
hb_dict = json.loads(_hb_json)
hb_obj = hb_dict_util.dict_to_object(hb_dict, False)
if not hb_obj: raise ValueError(e) 

# duplicate the initial objects
hb_obj = hb_obj.duplicate()

# set defaults for any blank inputs
#conversion = conversion_to_meters()
ratio, x_dim, y_dim = _ratio, _xDim, _yDim

skylights = []
brep = create_brep_from_ratio(ratio, x_dim, y_dim, hb_obj)
if brep:
    skylights.extend(brep)
";
            if (!m_python.ExecuteScript(py_script)) return Result.Failure;
            return Result.Success;
        }
    }
}
