/*
 * Implements a Rhino command that adds windows to the outdoor-facing walls of selected rooms, or
 * of selected orphaned faces, based on a window-to-wall ratio for each compass direction.
 * RunCommand asks the user for the ratios and sizes and saves them to the plug-in settings. It
 * then copies them into static fields and sends each kind of selection to an AddApertures
 * overload. Each overload picks the eligible host walls and passes them to GenApertureBreps. That
 * method reads the static fields and runs a Python script to build window breps, which are then
 * added to the document and attached to their hosts.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.Runtime;

using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    /// <summary>
    /// The static fields below must be set by RunCommand before either AddApertures overload runs,
    /// because GenApertureBreps reads them rather than taking parameters.
    /// </summary>
    public class PO_AddAperturesByWWR : Command
    {
        /// <summary>
        /// Holds the most recently constructed instance, which the Instance property returns.
        /// </summary>
        private static PO_AddAperturesByWWR _instance;

        /// <summary>
        /// The Python engine is created once on first use and reused by every later run, so each
        /// run overwrites the variables it needs before executing the script.
        /// </summary>
        private static PythonScript m_python;

        /// <summary>
        /// Holds exactly four ratios, in north, east, south, west order, which the script maps to
        /// face orientations.
        /// </summary>
        private static IEnumerable<double> _ratio;
        private static bool _subdivide;
        private static double _winHeight;
        private static double _sillHeight;
        private static double _horizSepar;
        private static double _verticalSepar;

        /// <summary>
        /// Default lengths for each unit system; any unit missing from these tables leaves the
        /// TryGetValue out value at 0.
        /// </summary>
        private Dictionary<UnitSystem, double> defaultWindowHeight = new Dictionary<UnitSystem, double> {
            {UnitSystem.Feet, 5.0}, {UnitSystem.Inches, 59.0}, {UnitSystem.Meters, 1.5},
            {UnitSystem.Millimeters, 1.5e3}, {UnitSystem.Centimeters, 1.5e2}
        };

        private Dictionary<UnitSystem, double> defaultSillHeight = new Dictionary<UnitSystem, double> {
            {UnitSystem.Feet, 2.6}, {UnitSystem.Inches, 31.0}, {UnitSystem.Meters, 0.8},
            {UnitSystem.Millimeters, 800}, {UnitSystem.Centimeters, 80.0}
        };

        private Dictionary<UnitSystem, double> defaultHorizSepar = new Dictionary<UnitSystem, double> {
            {UnitSystem.Feet, 9.0}, {UnitSystem.Inches, 118.0}, {UnitSystem.Meters, 3.0},
            {UnitSystem.Millimeters, 3e3}, {UnitSystem.Centimeters, 300.0}
        };

        /// <summary>
        /// Records this object as the shared instance each time one is constructed.
        /// </summary>
        public PO_AddAperturesByWWR()
        {
            _instance = this;
        }

        public static PO_AddAperturesByWWR Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "PO_AddAperturesByWWR"; }
        }

        /// <summary>
        /// Checks the licence, prompts for objects and options, saves the options, and creates
        /// apertures; any exception becomes a shown message and Result.Failure.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Check if the plug-in is licensed

            string e;
            // Without a licence the command stops and prints the message returned through e.
            if(!Core.Utility.CheckIfLicensed(out e))
            {
                RhinoApp.WriteLine(e);
                return Result.Failure;
            }

            Result rhCommandResult = Result.Success;

            try
            {               

                Result rc = Result.Failure;
                var gbRooms = new List<ObjRef>();
                var gbOrphans = new List<OrphanedFaceObject>();

                using (var getObj = new GetObject())
                {
                    // The model unit must match a name in HoneybeeSchema.Units by its string form;
                    // otherwise an ArgumentException is thrown and reported by the catch block.
                    var docU = RhinoDoc.ActiveDoc.ModelUnitSystem;

                    // check if supported unit system is being used
                    var enumInfo = Enum.GetNames(typeof(HoneybeeSchema.Units));
                    var bSupported = enumInfo.Contains(docU.ToString());
                    if (!bSupported)
                        throw new ArgumentException(string.Format("Unit [{0}] is not supported.", docU));


                    // set the default window_height and sill_height based the different unit system
                    defaultWindowHeight.TryGetValue(docU, out var _duwh);
                    defaultSillHeight.TryGetValue(docU, out var _dush);
                    defaultHorizSepar.TryGetValue(docU, out var _duhs);


                    // Ratios are limited to the range 0 to 0.98 through the option bounds; a ratio
                    // of 0 makes the script return no window for that orientation.
                    var _defaultRatio = 0.4;
                    var _upperBoundRatio = 0.98;
                    var _lowerBoundRatio = 0.0;

                    var _northRatio = _defaultRatio;
                    var _eastRatio = _defaultRatio;
                    var _southRatio = _defaultRatio;
                    var _westRatio = _defaultRatio;

                    var _bSubdivide = false;

                    var _sUnit = string.Empty;

                    var _verticalSep = 0.0;

                    // The saved unit string tells whether the saved lengths were stored in the
                    // current model unit.
                    _sUnit = Settings.GetString("docUnitString", _sUnit);
                    _northRatio = Settings.GetDouble("northWWR", _northRatio);
                    _eastRatio = Settings.GetDouble("eastWWR", _eastRatio);
                    _southRatio = Settings.GetDouble("southWWR", _southRatio);
                    _westRatio = Settings.GetDouble("westWWR", _westRatio);
                    _bSubdivide = Settings.GetBool("subdivide", _bSubdivide);

                    _verticalSep = Settings.GetDouble("verticalSepar", _verticalSep);


                    // Saved lengths are reused only if the unit is the same. For example, a height
                    // of 1.5 saved in Meters is ignored in a Millimeters model, which gets the
                    // 1500 default instead.
                    if ( _sUnit == docU.ToString()) {
                        _duwh = Settings.GetDouble("winHeight", _duwh);
                        _dush = Settings.GetDouble("sillHeight", _dush);
                        _duhs = Settings.GetDouble("horizSepar", _duhs);
                    }


                    var northOpt = new OptionDouble(_northRatio, _lowerBoundRatio, _upperBoundRatio);
                    var eastOpt = new OptionDouble(_eastRatio, _lowerBoundRatio, _upperBoundRatio);
                    var southOpt = new OptionDouble(_southRatio, _lowerBoundRatio, _upperBoundRatio);
                    var westOpt = new OptionDouble(_westRatio, _lowerBoundRatio, _upperBoundRatio);

                    var subdivideOpt = new OptionToggle(_bSubdivide, "No", "Yes");
                    var winHeightOpt = new OptionDouble(_duwh);
                    var sillHeightOpt = new OptionDouble(_dush);
                    var horizSeparOpt = new OptionDouble(_duhs);

                    var verticalSeparOpt = new OptionDouble(_verticalSep);


                    getObj.SetCommandPrompt("Select rooms or orphaned faces for adding windows to");
                    // Only polysurfaces can be picked; GroupSelect is off and selections persist
                    // on entry and exit, so preselected objects stay selected when the prompt
                    // appears again.
                    getObj.GeometryFilter = ObjectType.PolysrfFilter;
                    getObj.GroupSelect = false;
                    getObj.EnableClearObjectsOnEntry(false);
                    getObj.EnableUnselectObjectsOnExit(false);
                    getObj.DeselectAllBeforePostSelect = false;

                    // Options are cleared and added again on every pass so the prompt shows the
                    // current values after each change.
                    while (true)
                    {
                        getObj.ClearCommandOptions();

                        getObj.AddOptionDouble("WWR_North", ref northOpt);
                        getObj.AddOptionDouble("WWR_East", ref eastOpt);
                        getObj.AddOptionDouble("WWR_South", ref southOpt);
                        getObj.AddOptionDouble("WWR_West", ref westOpt);
                        getObj.AddOptionToggle("Subdivide", ref subdivideOpt);

                        getObj.AddOptionDouble("Window_Height", ref winHeightOpt);
                        getObj.AddOptionDouble("Sill_Height", ref sillHeightOpt);
                        getObj.AddOptionDouble("Horizontal_Separation", ref horizSeparOpt);
                        getObj.AddOptionDouble("Vertical_Separation", ref verticalSeparOpt);



                        // At least one object is required and there is no upper limit.
                        var gr = getObj.GetMultiple(1, 0);
                        if (gr == GetResult.Option)
                        {
                            // After an option is changed, preselection is turned off so the next
                            // pass waits for an interactive pick.
                            getObj.EnablePreSelect(false, true);
                            continue;
                        }
                        else if (gr != GetResult.Object)
                        {
                            return Rhino.Commands.Result.Cancel;
                        }
                        else if (getObj.ObjectsWerePreselected)
                        {
                            // Preselected objects do not end the prompt at once; the loop runs
                            // again so options can be adjusted first.
                            getObj.EnablePreSelect(false, true);
                            continue;
                        }
                        break;
                    }

                    if (getObj.CommandResult() != Result.Success)
                    {
                        return Result.Failure;
                    }


                    if (getObj.ObjectCount > 0)
                    {
                        var objInfo = getObj.Objects().ToList();

                        // Rooms are kept as ObjRefs so that any sub-face component picks can be
                        // used later; orphaned faces are kept as objects. Invalid objects of
                        // either kind are dropped.
                        var rooms = objInfo.Where(c => c.Object() is RoomObject && c.Object().IsValid);
                        gbRooms = rooms.ToList();

                        var orphans = objInfo
                            .Select(c => c.Object())
                            .OfType<OrphanedFaceObject>()
                            .Where(c => c.IsValid);

                        gbOrphans = orphans.ToList();


                        RhinoApp.WriteLine($"{gbRooms.Count()} rooms and {gbOrphans.Count()} orphaned faces are selected.");

                    }

                    // If nothing eligible was picked, the command ends with Result.Nothing and the
                    // settings stay unchanged.
                    if (!gbRooms.Any() && !gbOrphans.Any())
                    {
                        return Rhino.Commands.Result.Nothing;
                    }


                    // The unit is saved next to the lengths so the check on the next run can tell
                    // whether they still apply.
                    Settings.SetString("docUnitString", docU.ToString());

                    Settings.SetDouble("northWWR", northOpt.CurrentValue);
                    Settings.SetDouble("eastWWR", eastOpt.CurrentValue);
                    Settings.SetDouble("southWWR", southOpt.CurrentValue);
                    Settings.SetDouble("westWWR", westOpt.CurrentValue);
                    Settings.SetBool("subdivide", subdivideOpt.CurrentValue);

                    Settings.SetDouble("winHeight", winHeightOpt.CurrentValue);
                    Settings.SetDouble("sillHeight", sillHeightOpt.CurrentValue);
                    Settings.SetDouble("horizSepar", horizSeparOpt.CurrentValue);
                    Settings.SetDouble("verticalSepar", verticalSeparOpt.CurrentValue);


                    // The ratio order must stay north, east, south, west, because the script maps
                    // list positions to orientations.
                    _ratio = new List<double>
                    {
                        northOpt.CurrentValue,
                        eastOpt.CurrentValue,
                        southOpt.CurrentValue,
                        westOpt.CurrentValue
                    };

                    _subdivide = subdivideOpt.CurrentValue;
                    _winHeight = winHeightOpt.CurrentValue;
                    _sillHeight = sillHeightOpt.CurrentValue;
                    _horizSepar = horizSeparOpt.CurrentValue;
                    _verticalSepar = verticalSeparOpt.CurrentValue;


                    var r1 = Result.Cancel;
                    var r2 = Result.Cancel;

                    // Rooms and orphaned faces are handled separately because their hosts are
                    // found and linked in different ways.
                    if (gbRooms.Any())
                        AddApertures(doc, gbRooms);

                    if (gbOrphans.Any())
                        AddApertures(doc, gbOrphans);

                    if (r1 == Result.Success || r2 == Result.Success) rc = Result.Success;
                    else rc = Result.Cancel;

                    doc.Views.Redraw();
                }


                rhCommandResult = rc;

            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                rhCommandResult = Result.Failure;
            }


            return rhCommandResult;
        }


        /// <summary>
        /// Collects faces from the selected rooms, keeps eligible walls, builds windows from them,
        /// adds them to the document, and links them to the rooms.
        /// </summary>
        private void AddApertures(RhinoDoc doc, List<ObjRef> objRef)
        {
            // Grouping by object id means a room with several sub-face picks is handled once, and
            // each room appears once in rooms.
            var gbObjRefs = objRef.GroupBy(c => c.ObjectId);

            var rooms = new List<RoomObject>();
            var faces = new List<BrepFace>();
            foreach (var objs in gbObjRefs)
            {
                var room = objs.First().Object() as RoomObject;

                // A component index of 0 or more means specific faces were picked; only those
                // faces are used. Picking the whole room gives index -1, so all of its faces are
                // used.
                var subFaceIndexes = objs.Select(c => c.GeometryComponentIndex.Index)
                    .Where(c => c >= 0);
                if (subFaceIndexes.Any())
                {
                    var subFaces = room.BrepGeometry.Faces
                        .Where(c => subFaceIndexes.Contains(c.FaceIndex))
                        .ToList();
                    faces.AddRange(subFaces);
                }
                else
                {
                    var roomFaces = room.BrepGeometry.Faces.ToList();
                    faces.AddRange(roomFaces);
                }

                rooms.Add(room);
            }

            // A face qualifies only if it has no apertures yet, is a Wall, and has an Outdoors
            // boundary condition. Each qualifying face is copied into its own Brep before being
            // sent to the script.
            var hostFaces =
                from face3ds in faces
                let fd = EntityHelper.TryGetFaceDataCopy(face3ds)
                where fd.ApertureObjRefsWithoutHistory.Count <= 0
                let hbFace = fd.HBObjectCopy
                where hbFace.FaceType == HoneybeeSchema.FaceType.Wall
                where hbFace.BoundaryCondition.Obj is HoneybeeSchema.Outdoors
                select face3ds.DuplicateFace(duplicateMeshes: false);

            // The query is deferred, so Any and GenApertureBreps each evaluate the filter again.
            if (!hostFaces.Any()) return;

            var breps = GenApertureBreps(hostFaces);
            if (!breps.Any()) return;

            var newApertures = breps.Select(c =>
            {
                // Each window brep gets a new Guid before it is added to the document.
                var room = new ApertureObject(c) { Id = Guid.NewGuid() };
                return room;
            }).ToList();


            foreach (var nbr in newApertures)
            {
                doc.Objects.AddRhinoObject(nbr);
            }

            // All new apertures are passed together with every processed room, and
            // AddAperturesToRoom links them to their rooms.
            PO_AddApertures.AddAperturesToRoom(doc, rooms, newApertures, false);
        }

        /// <summary>
        /// Uses the same wall filter as the room overload, but works on whole orphaned faces and
        /// checks their ApertureCount.
        /// </summary>
        private void AddApertures(RhinoDoc doc, List<OrphanedFaceObject> faces)
        {
            // ToList creates the list once, so the same face objects are used both for the
            // geometry and when linking the apertures later.
            var hostFaces =
                (from face3ds in faces
                where face3ds.ApertureCount <= 0
                let hbFace = face3ds.HBObjectCopy
                where hbFace.FaceType == HoneybeeSchema.FaceType.Wall
                where hbFace.BoundaryCondition.Obj is HoneybeeSchema.Outdoors
                select face3ds).ToList();

            var hostBreps = hostFaces.Select(c => c.BrepGeometry);

            if (!hostFaces.Any()) return;

            var breps = GenApertureBreps(hostBreps);
            if (!breps.Any()) return;

            var newApertures = breps.Select(c =>
            {
                var room = new ApertureObject(c) { Id = Guid.NewGuid() };
                return room;
            }).ToList();


            foreach (var nbr in newApertures)
            {
                doc.Objects.AddRhinoObject(nbr);
            }

            // The hosts are the filtered orphaned faces, not the full selection, so faces that
            // already have apertures are left unchanged.
            PO_AddApertures.AddAperturesToOrphanedFaces(doc, hostFaces, newApertures, false);
        }


        /// <summary>
        /// Generate window breps by using python
        /// </summary>
        /// <param name="hostFaces">An enumerable list of the host breps</param>
        /// <returns>A list of breps for windows.</returns>
        private static List<Brep> GenApertureBreps(IEnumerable<Brep> hostFaces)
        {

            // The first call prints a notice and creates the engine; if creation fails, an
            // exception is thrown, which RunCommand reports.
            if (m_python == null)
            {
                RhinoApp.WriteLine(
                    "Initializing and loading Python modules. This will take a few seconds for the first time!");
                m_python = PythonScript.Create();

                if (m_python == null)
                {
                    throw new ArgumentException(
                        "Error: Unable to create an instance of the python engine");
                }
            }


            // Each input is written to the engine before the script runs; the script reads them by
            // these exact names.
            m_python.SetVariable("_geos", hostFaces);
            m_python.SetVariable("_ratio", _ratio);
            m_python.SetVariable("_subdivide", _subdivide);

            m_python.SetVariable("_winHeight", _winHeight);
            m_python.SetVariable("_sillHeight", _sillHeight);
            m_python.SetVariable("_horizSepar", _horizSepar);
            m_python.SetVariable("_verticalSepar", _verticalSepar);


            // For each face, the script finds its clockwise angle from the +Y north vector.
            // orient_index then picks one of the angles derived from the number of ratios, and
            // that index selects the matching ratio and lengths. With Subdivide on, each face is
            // split into several rectangles using the height, sill, and separations; with it off,
            // one rectangle is made from the ratio alone. Each resulting Face3D becomes a Brep in
            // apertures.
            string script = @"

try:  # import dependencies
    from ladybug_geometry.geometry3d.face import Face3D
    from ladybug_geometry.geometry2d.pointvector import Vector2D
    from ladybug_rhino.togeometry import to_face3d
    from ladybug_rhino.fromgeometry import from_face3d
    from honeybee.orientation import check_matching_inputs, angles_from_num_orient, \
    inputs_by_index, orient_index
except ImportError as e:
    raise ImportError('\nFailed to import:\n\t{}'.format(e))
north_vector=Vector2D(0, 1)
import math

def create_brep_from_ratio(all_inputs, subdivide, angles, face):
    tolerance = 0.01
    breps = []
    orient = math.degrees(north_vector.angle_clockwise(face.normal))
    orient_i = orient_index(orient, angles)
    rat, hgt, sil, hor, vert = inputs_by_index(orient_i, all_inputs)
    if not rat: return breps
    face3ds = None

    if subdivide:
        face3ds = face.sub_faces_by_ratio_sub_rectangle(rat, hgt, sil, hor, vert, tolerance)
    else:
        face3ds = face.sub_faces_by_ratio_rectangle(rat, tolerance)
    if not face3ds: return breps

    for geo in face3ds:
        brep = from_face3d(geo)
        breps.append(brep)

    return breps

# duplicate the initial objects
_ratio = list(_ratio)

# set defaults for any blank inputs
#conversion = conversion_to_meters()
_win_height_ = [_winHeight]
_sill_height_ = [_sillHeight]
_horiz_separ_ = [_horizSepar]
vert_separ_ = [_verticalSepar]

# gather all of the inputs together
all_inputs = [_ratio, _win_height_, _sill_height_, _horiz_separ_,
              vert_separ_]

all_inputs, num_orient = check_matching_inputs(all_inputs)
angles = angles_from_num_orient(num_orient)

apertures = []



            
for g in _geos:
    fs = to_face3d(g)
    for f in fs:
        brep = create_brep_from_ratio(all_inputs, _subdivide, angles, f)
        apertures.extend(brep)

";

            m_python.ExecuteScript(script);

            // The script's apertures list is read back, and only Brep items are kept.
            var variable = m_python.GetVariable("apertures");
            var aps = variable as IList<object>;

            var breps = aps.OfType<Brep>().ToList();


            return breps;



        }
    }
}
