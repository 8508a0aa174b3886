using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using HoneybeeSchema;
using Rhino.Runtime;
using Core;
using Core.Objects;

namespace Zaldetec.RH.RhinoCommands
{
    public class PO_AddApertureShades : Command
    {
        static PythonScript m_python;

        static PO_AddApertureShades _instance;
        static double _depth;
        static bool _indoor;
        static double _facadeOffset;
        static double _angle;
        static bool _flipStart;
        static bool _vertical;
        static double _distanceBetween;
        static int _shadeCount;
        static bool _skipExistingShadeParent;

        private delegate Result ShadeConverter(RhinoDoc doc, string aptJson);
        Dictionary<UnitSystem, double> DefaultDepth = new Dictionary<UnitSystem, double>()
        {
            { UnitSystem.Feet, 1 },//1 foot
            { UnitSystem.Inches, 12 },//1 foot
            { UnitSystem.Meters, 0.3 },
            { UnitSystem.Centimeters, 30 },
            { UnitSystem.Millimeters, 300 },
        };


        public PO_AddApertureShades()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
        }
        public static PO_AddApertureShades Instance
        {
            get { return _instance; }
        }

        public override string EnglishName => nameof(PO_AddApertureShades);

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string msg;
            if (!Utility.CheckIfLicensed(out msg))
            {
                RhinoApp.WriteLine(msg);
                return Result.Failure;
            }
            try
            {
                List<RoomObject> inputRooms = new List<RoomObject>();
                List<RoomObject> finalRooms = new List<RoomObject>();

                List<ApertureObject> inputApertures = new List<ApertureObject>();
                List<ApertureObject> apertures = new List<ApertureObject>();
                List<ApertureObject> addShadeToOrphanedFace = new List<ApertureObject>();

                List<OrphanedFaceObject> inputOrphanedFace = new List<OrphanedFaceObject>();
                List<OrphanedFaceObject> finalOrphanedFace = new List<OrphanedFaceObject>();

                ShadesMode shades_mode = ShadesMode.LouverShades;
                bool skip_existing_shade_parent = true;

                #region GetInput
                using (var gObject = new GetObject())
                {
                    Rhino.UnitSystem docUnits = RhinoDoc.ActiveDoc.ModelUnitSystem;
                    bool isSupported = Enum.GetNames(typeof(Units)).Contains(docUnits.ToString());
                    if (!isSupported)
                        throw new ArgumentException($"Unit [{docUnits}] is not supported.");



                    #region read previous values

                    bool border_mode = false;
                    bool indoor = false;
                    double angle = 0;
                    bool flipStart = false;
                    bool vertical = false;
                    double facadeOffset = 0;
                    double distanceBetween = 0;
                    int shadeCount = 10;


                    // unit information from previous setting
                    string savedDocUnitString = "";
                    savedDocUnitString = Settings.GetString("docUnitString", savedDocUnitString);

                    // custom defaults for louvers
                    bool foundCustomDefault = DefaultDepth.TryGetValue(docUnits, out var customDefault);

                    // louver limits are based on Unit
                    if (savedDocUnitString == docUnits.ToString())
                    {
                        customDefault = Settings.GetDouble("depth", customDefault);
                    }

                    // borders and indoor flag universal between Unit
                    border_mode = Settings.GetBool("borderMode", border_mode);
                    indoor = Settings.GetBool("indoor", indoor);

                    // rest can use universal defaults
                    facadeOffset = Settings.GetDouble("facadeOffset", facadeOffset);
                    angle = Settings.GetDouble("angle", angle);
                    flipStart = Settings.GetBool("flipStart", flipStart);
                    vertical = Settings.GetBool("vertical", vertical);
                    distanceBetween = Settings.GetDouble("distanceBetween", distanceBetween);
                    shadeCount = Settings.GetInteger("shadeCount", shadeCount);
                    skip_existing_shade_parent = Settings.GetBool("skipExistingShadeParent", skip_existing_shade_parent);

                    #endregion

                    #region Create the options

                    OptionToggle shadesMode = new OptionToggle(border_mode, "LouverShades", "BorderShades");

                    OptionToggle indoorOption = new OptionToggle(indoor, "No", "Yes");
                    var depthOption = new OptionDouble(customDefault);
                    var facadeOffsetOption = new OptionDouble(facadeOffset);
                    var angleOption = new OptionDouble(angle);
                    OptionToggle flipStartOption = new OptionToggle(flipStart, "No", "Yes");
                    OptionToggle verticalOption = new OptionToggle(vertical, "No", "Yes");
                    var distanceBetweenOption = new OptionDouble(distanceBetween, true, 0);
                    var shadeCountOption = new OptionInteger(shadeCount, true, 0);
                    OptionToggle skipExistingShadeParent = new OptionToggle(skip_existing_shade_parent, "No", "Yes");

                    #endregion

                    #region Get Input Objects

                    gObject.SetCommandPrompt("Select apertures, rooms or orphaned faces that contains apertures");
                    gObject.GeometryFilter = ObjectType.Surface | ObjectType.Brep;
                    gObject.GroupSelect = false;
                    gObject.SubObjectSelect = false;
                    gObject.EnableClearObjectsOnEntry(false);
                    gObject.EnableUnselectObjectsOnExit(false);
                    gObject.DeselectAllBeforePostSelect = false;

                    // also 'OrphanedFaceObject' are supported!
                    ObjRef[] objRefs;
                    while (true)
                    {
                        gObject.ClearCommandOptions();
                        gObject.AddOptionToggle("Shades_mode", ref shadesMode);
                        GetResult res = gObject.GetMultiple(1, 0);
                        if (res == GetResult.Option)
                        {
                            gObject.EnablePreSelect(false, true);
                            continue;
                        }

                        if (res != GetResult.Object) return Result.Cancel;
                        else
                        {
                            if (gObject.ObjectsWerePreselected)
                            {
                                gObject.EnablePreSelect(false, true);
                                continue;
                            }
                            break;
                        }
                    }

                    gObject.SetCommandPrompt("Select options");
                    shades_mode = shadesMode.CurrentValue ? ShadesMode.BorderShades : ShadesMode.LouverShades;

                    while (true)
                    {
                        // clear the options, reset all pre selected or selected objects
                        gObject.ClearCommandOptions();
                        gObject.EnableClearObjectsOnEntry(false);
                        gObject.DeselectAllBeforePostSelect = false;
                        gObject.EnablePreSelect(false, true);

                        
                        if (shades_mode == ShadesMode.BorderShades)
                        {
                            gObject.AddOptionToggle("SkipExistingShadeParent", ref skipExistingShadeParent);
                            gObject.AddOptionDouble("Depth", ref depthOption);
                            gObject.AddOptionToggle("Indoor", ref indoorOption);
                        }
                        else
                        {
                            gObject.AddOptionToggle("SkipExistingShadeParent", ref skipExistingShadeParent);
                            gObject.AddOptionDouble("Distance_between", ref distanceBetweenOption);
                            gObject.AddOptionInteger("Shade_count", ref shadeCountOption);
                            gObject.AddOptionDouble("Depth", ref depthOption);
                            gObject.AddOptionDouble("Angle", ref angleOption);
                            gObject.AddOptionDouble("Facade_offset", ref facadeOffsetOption);
                            gObject.AddOptionToggle("Flip_start", ref flipStartOption);
                            gObject.AddOptionToggle("Vertical", ref verticalOption);
                            gObject.AddOptionToggle("Indoor", ref indoorOption);
                        }
                        GetResult res = gObject.GetMultiple(1, 0);
                        if (res == GetResult.Option)
                        {
                            gObject.EnablePreSelect(false, true);
                            continue;
                        }
                        if (res != GetResult.Object) return Result.Cancel;
                        break;
                    }


                    if (gObject.CommandResult() != Rhino.Commands.Result.Success)
                        return gObject.CommandResult();

                    if (gObject.Objects().Count() == 0) return Result.Failure;

                    // save data
                    Settings.SetString("docUnitString", docUnits.ToString());
                    Settings.SetBool("borderMode", shadesMode.CurrentValue);
                    Settings.SetBool("indoor", indoorOption.CurrentValue);
                    Settings.SetDouble("depth", depthOption.CurrentValue);
                    Settings.SetBool("flipStart", flipStartOption.CurrentValue);
                    Settings.SetDouble("angle", angleOption.CurrentValue);
                    Settings.SetDouble("facadeOffset", facadeOffsetOption.CurrentValue);
                    Settings.SetDouble("distanceBetween", distanceBetweenOption.CurrentValue);
                    Settings.SetInteger("shadeCount", shadeCountOption.CurrentValue);
                    Settings.SetBool("vertical", verticalOption.CurrentValue);
                    Settings.SetBool("skipExistingShadeParent", skipExistingShadeParent.CurrentValue);

                    _indoor = indoorOption.CurrentValue;
                    _depth = depthOption.CurrentValue;
                    _angle = angleOption.CurrentValue;
                    _flipStart = flipStartOption.CurrentValue;
                    _facadeOffset = facadeOffsetOption.CurrentValue;
                    _distanceBetween = distanceBetweenOption.CurrentValue;
                    _shadeCount = shadeCountOption.CurrentValue;
                    _vertical = verticalOption.CurrentValue;
                    _skipExistingShadeParent = skipExistingShadeParent.CurrentValue;

                    #endregion

                    #region Filtering

                    objRefs = gObject.Objects();

                    inputRooms = objRefs.Select(c => c.Object()).OfType<RoomObject>().ToList();
                    inputOrphanedFace = objRefs.Select(c => c.Object()).OfType<OrphanedFaceObject>().ToList();
                    inputApertures = objRefs.Select(c => c.Object()).OfType<ApertureObject>()
                                                                   .Where(c => c.IsTopHost).ToList();

                    apertures = objRefs.Select(c => c.Object()).OfType<ApertureObject>()
                                                    .Where(c => c.TopObj.Object() is RoomObject).ToList();

                    finalRooms = apertures
                            .Select(c => c.TopObj.Object()).OfType<RoomObject>()
                            .GroupBy(c => c.Id).Select(g => g.First()).ToList();

                    addShadeToOrphanedFace = objRefs.Select(c => c.Object()).OfType<ApertureObject>()
                                                    .Where(c => c.TopObj.Object() is OrphanedFaceObject).ToList();

                    finalOrphanedFace = addShadeToOrphanedFace
                                        .Select(c => c.TopObj.Object()).OfType<OrphanedFaceObject>()
                                        .GroupBy(c => c.Id).Select(g => g.First()).ToList();

                    #endregion

                }

                #endregion

                if (inputRooms.Any())
                    AddShadesToRoom(doc, inputRooms, shades_mode);

                if (inputOrphanedFace.Any())
                {
                    AddShadesToOrphanFace(doc, inputOrphanedFace, shades_mode);
                }

                if (inputApertures.Any())
                {
                    AddShadesToOrphanedApertures(doc, inputApertures, shades_mode);
                }

                if (apertures.Any())
                {
                    AddShadesToRoom(doc, finalRooms, shades_mode, apertures);
                }

                if (addShadeToOrphanedFace.Any())
                {
                    AddShadesToOrphanFace(doc, finalOrphanedFace, shades_mode, addShadeToOrphanedFace);
                }
                return Result.Success;
            }
            catch (Exception ex)
            {
                Utility.ShowMessage(ex);
                return Result.Failure;
            }
        }

        private static void AddShadesToRoom(RhinoDoc doc, IEnumerable<RoomObject> rooms, ShadesMode shademode, IEnumerable<ApertureObject> selectedAperture = null)
        {
            List<RoomObject> finalRooms = new List<RoomObject>();

            foreach (var room in rooms)
            {
                RoomObject finalRoom = room.DuplicateRoomObject();

                List<ApertureObject> apts = finalRoom.Apertures.Select(c => c.Object()).OfType<ApertureObject>().ToList();

                if (_skipExistingShadeParent)
                    apts = apts.Where(c=> !c.OutdoorShades.Any()).ToList();

                if (selectedAperture != null)
                {
                    apts = apts.Where(c => selectedAperture.Contains(c)).ToList();
                }

                List<ShadeObject> shades = new List<ShadeObject>();

                if (shademode == ShadesMode.BorderShades)
                    shades = ConvertToShades(doc, apts, RunBorderShadeScript);
                else if (shademode == ShadesMode.LouverShades)
                    shades = ConvertToShades(doc, apts, RunLouverShadesScript);

                if (shades.Any())
                {
                    foreach (var shd in shades)
                    {
                        doc.Objects.AddRhinoObject(shd);
                    }

                    finalRoom.Id = room.Id;
                    finalRooms.Add(finalRoom);
                    RhinoApp.WriteLine($"{shades.Count} shades are added to {finalRoom.Data.Identifier}");
                }
            }

            ModelEntity.CurrentModel.Update(doc, finalRooms, null, null);
        }

        private static void AddShadesToOrphanFace(RhinoDoc doc, IEnumerable<OrphanedFaceObject> orphanedFaces, ShadesMode shademode, IEnumerable<ApertureObject> selectedAperture = null)
        {
            List<OrphanedFaceObject> finalOrphanedFace = new List<OrphanedFaceObject>();

            foreach (var face in orphanedFaces)
            {
                OrphanedFaceObject finalFace = face.DuplicateOrphanedFaceObject();

                List<ApertureObject> apts = finalFace.Apertures.Select(c => c.Object()).OfType<ApertureObject>().ToList();

                if (_skipExistingShadeParent)
                    apts = apts.Where(c => !c.OutdoorShades.Any()).ToList();

                if (selectedAperture != null)
                {
                    apts = apts.Where(c => selectedAperture.Contains(c)).ToList();
                }

                List<ShadeObject> shades = new List<ShadeObject>();

                if (shademode == ShadesMode.BorderShades)
                    shades = ConvertToShades(doc, apts, RunBorderShadeScript);
                else if (shademode == ShadesMode.LouverShades)
                    shades = ConvertToShades(doc, apts, RunLouverShadesScript);

                if (shades.Any())
                {
                    foreach (var shd in shades)
                    {
                        doc.Objects.AddRhinoObject(shd);
                    }

                    finalFace.Id = face.Id;
                    finalOrphanedFace.Add(finalFace);
                    RhinoApp.WriteLine($"{shades.Count} shades are added to {finalFace.Data.Identifier}");
                }
            }

            ModelEntity.CurrentModel.Update(doc, finalOrphanedFace, null, null);
        }


        private static void AddShadesToOrphanedApertures(RhinoDoc doc, IEnumerable<ApertureObject> apertures, ShadesMode shademode)
        {
            List<ApertureObject> finalAperture = new List<ApertureObject>();

            var allApts = apertures;

            if (_skipExistingShadeParent)
                allApts = allApts.Where(c => !c.OutdoorShades.Any()).ToList();

            foreach (var aperture in allApts)
            {
                ApertureObject finalApt = aperture.DuplicateApertureObject();
                finalApt.Id = aperture.Id;

                List<ShadeObject> shades = new List<ShadeObject>();
                var aps = new List<ApertureObject>() { finalApt };
                if (shademode == ShadesMode.BorderShades)
                    shades = ConvertToShades(doc, aps, RunBorderShadeScript);
                else if (shademode == ShadesMode.LouverShades)
                    shades = ConvertToShades(doc, aps, RunLouverShadesScript);

                if (shades.Any())
                {
                    foreach (var shd in shades)
                    {
                        doc.Objects.AddRhinoObject(shd);
                    }

                    finalApt.Id = aperture.Id;
                    finalAperture.Add(finalApt);
                    RhinoApp.WriteLine($"{shades.Count} shades are added to {finalApt.Data.Identifier}");
                }
            }

            ModelEntity.CurrentModel.Update(doc, finalAperture, null, null);
        }

        private static List<ShadeObject> ConvertToShades(
            RhinoDoc doc, List<ApertureObject> aperture, ShadeConverter shadeConverter)
        {
            List<ShadeObject> shs = new List<ShadeObject>();

            foreach (var aps in aperture)
            {
                var aptJson = aps.ToHBObject().ToJson();

                // add object
                var res = shadeConverter(doc, aptJson);
                if (res != Result.Success)
                    continue;
                var result = m_python.GetVariable("shades") as IList<object>;
                if (result == null)
                    continue;
                var objectInDoc = result.ToList();
                var outShades = objectInDoc.Cast<Brep>().Select(c => new ShadeObject(c)).ToList();

                foreach (var ss in outShades)
                {
                    ss.Id = Guid.NewGuid();
                }

                aps.AddShades(outShades);
                shs.AddRange(outShades);
            }
            return shs;
        }

        public static Result RunBorderShadeScript(RhinoDoc doc, string aptJson)
        {
            if (m_python == null)
            {
                m_python = PythonScript.Create();
                if (m_python == null)
                {
                    RhinoApp.WriteLine("Error: Unable to create an instance of the python engine");
                    return Result.Failure;
                }
            }
            m_python.SetVariable("hb_json", aptJson);

            m_python.SetVariable("_depth", _depth);
            m_python.SetVariable("_indoor", _indoor);

            string script = $@"
try:  # import the dependencies
    import json
    import honeybee.dictutil as hb_dict_util
    from honeybee.boundarycondition import Outdoors
    from ladybug_geometry.geometry3d.face import Face3D
    from ladybug_rhino.fromgeometry import from_face3d
    from honeybee.face import Aperture
except ImportError as e:
    raise ImportError('\nFailed to import:\n\t{{}}'.format(e))

def generate_shades(aperture, depth, indoor):
    extru_vec = aperture.normal if indoor is False else aperture.normal.reverse()
    extru_vec = extru_vec * depth
    extrusion = []
    for seg in aperture.geometry.boundary_segments:
        shade_geo = Face3D.from_extrusion(seg, extru_vec)
        brep = from_face3d(shade_geo)
        extrusion.append(brep)
    return extrusion

# duplicate aperture
hb_dict = json.loads(hb_json)
hb_obj = hb_dict_util.dict_to_object(hb_dict, False)
if hb_obj: hb_obj = hb_obj.duplicate()

shades = generate_shades(hb_obj, _depth, _indoor)
";

            if (!m_python.ExecuteScript(script))
                return Result.Failure;

            return Result.Success;
        }

        public static Result RunLouverShadesScript(RhinoDoc doc, string aptJson)
        {
            if (m_python == null)
            {
                m_python = PythonScript.Create();
                if (m_python == null)
                {
                    RhinoApp.WriteLine("Error: Unable to create an instance of the python engine");
                    return Result.Failure;
                }
            }
            m_python.SetVariable("hb_json", aptJson);

            m_python.SetVariable("_indoor", _indoor);
            m_python.SetVariable("_angle", _angle);
            m_python.SetVariable("_depth", _depth);
            m_python.SetVariable("_facadeOffset", _facadeOffset);
            m_python.SetVariable("_distanceBetween", _distanceBetween);
            m_python.SetVariable("_flipStart", _flipStart);
            m_python.SetVariable("_shadeCount", _shadeCount);
            m_python.SetVariable("_vertical", _vertical);

            string script = $@"
try:  # import the core dependencies
    import json
    import honeybee.dictutil as hb_dict_util
    from ladybug_geometry.geometry3d.face import Face3D
    from ladybug_rhino.fromgeometry import from_face3d
    from ladybug_geometry.geometry2d.pointvector import Vector2D
    from honeybee.face import Aperture
    from honeybee.orientation import check_matching_inputs, angles_from_num_orient, \
        face_orient_index, inputs_by_index
except ImportError as e:
    raise ImportError('\nFailed to import honeybee:\n\t{{}}'.format(e))

def assign_louvers(ap, depth, count, dist, off, angle, vec, flip, indr):
    tolerance = 0.01
    if depth == 0 or count == 0:
        return None
    ap_geo = ap.geometry if indr is False else ap.geometry.flip()
    if dist is None:
        louvers = ap_geo.contour_fins_by_number(count, depth, off, angle,
                                vec, flip, tolerance)
    else:
        louvers = ap_geo.contour_fins_by_distance_between(dist, depth, off, angle,
                                          vec, flip, tolerance)
    return [from_face3d(_) for _ in louvers]

# duplicate the initial objects
hb_dict = json.loads(hb_json)
hb_obj = hb_dict_util.dict_to_object(hb_dict, False)
if hb_obj: hb_obj = hb_obj.duplicate()

# set defaults for any blank inputs
_facade_offset_ = [_facadeOffset]
_angle_ = [_angle]
flip_start_ = [_flipStart]
indoor_ = [_indoor]
_depth = [_depth]

# process the defaults for _shade_count_ vs _dist_between
_shade_count_ = [_shadeCount]
# if 0.0 use count
_dist_between_ = [_distanceBetween] if _distanceBetween else [None]
vertical_ = [_vertical]

# process the vertical_ input into a direction vector
if len(vertical_) != 0:
    vertical_ = [Vector2D(1, 0) if vert else Vector2D(0, 1)
                 for vert in vertical_]
else:
    vertical_ = [Vector2D(0, 1)]

# gather all of the inputs together
all_inputs = [_depth, _shade_count_, _dist_between_, _facade_offset_, _angle_,
              vertical_, flip_start_, indoor_]

# ensure matching list lengths across all values
all_inputs, num_orient = check_matching_inputs(all_inputs)

# get a list of angles used to categorize the faces
angles = angles_from_num_orient(num_orient)

orient_i = face_orient_index(hb_obj, angles)
depth, count, dist, off, angle, vec, flip, indr = inputs_by_index(orient_i, all_inputs)
shades = assign_louvers(hb_obj, depth, count, dist, off, angle, vec, flip, indr)
";
            if (!m_python.ExecuteScript(script))
                return Result.Failure;

            return Result.Success;
        }
    }
}
