/*
 * Bridges the C# side and an embedded IronPython runtime so Honeybee Python libraries can be
 * driven from C#. Every method passes inputs into the runtime by setting named variables (such as
 * _hb_id, _hb_str, objects_), runs a Python script built as a string, and reads the result back by
 * variable name (obj, objects, hb_str, geo, type_name). Models and grids move across as JSON:
 * HoneybeeSchema objects are serialized with ToJson, rebuilt as Python objects, and Python results
 * are dumped with json.dumps and parsed again with FromJson. The property-script helpers build the
 * script text that GetModelFromPythonObjects runs.
 */
using HoneybeeSchema;
using System;
using System.Collections.Generic;
using Rhino.Runtime;
using System.Linq;
using Rhino.Geometry;

namespace Core
{
    /// <summary>
    /// A static helpers to access Python object type and attributes
    /// </summary>
    public static class PythonObjectHelper
    {
        /// <summary>
        /// Calls Utility.GetPythonRuntime on every access, so each method takes the runtime once
        /// into a local and uses that same instance for its set, run and get steps.
        /// </summary>
        internal static PythonScript _pythonRuntime => Utility.GetPythonRuntime();

        /// <summary>
        /// Returns the Python class name of an IronPython object, or an empty string for null or
        /// for any object whose CLR type name lacks the IronPython. prefix.
        /// </summary>
        public static string GetPythonObjectType(object source)
        {
            string typeName = string.Empty;
            if (source == null) return typeName;
            if (!source.GetType().FullName.StartsWith("IronPython."))
                return typeName;
            PythonScript pythonRuntime = null;
            // Any exception from getting the runtime or running the script is swallowed; the
            // finally block still reads type_name, which yields null when the runtime could not be
            // obtained.
            try
            {
                pythonRuntime = Utility.GetPythonRuntime();
                pythonRuntime.SetVariable("objToGetType", source);
                pythonRuntime.ExecuteScript(get_python_type_script);
            }
            catch (Exception)
            {
            }
            finally
            {
                typeName = pythonRuntime?.GetVariable("type_name")?.ToString();
            }
            return typeName;
        }

        #region constant attributes

        /// <summary>
        /// Opaque lookup is tried first; a ValueError from it falls through to the window library,
        /// so an identifier found in neither raises from the second call.
        /// </summary>
        static string _material_by_id = @"
from honeybee_energy.lib.materials import opaque_material_by_identifier, window_material_by_identifier

try:
    obj = opaque_material_by_identifier(_hb_id)
except ValueError:
    obj = window_material_by_identifier(_hb_id)
";

        /// <summary>
        /// Three-level fallback: opaque, then window, then shade constructions, each step reached
        /// only when the previous lookup raises ValueError.
        /// </summary>
        static string _construction_by_id = @"
from honeybee_energy.lib.constructions import opaque_construction_by_identifier, window_construction_by_identifier, shade_construction_by_identifier

try:
    obj = opaque_construction_by_identifier(_hb_id)
except ValueError:
    try:
        obj = window_construction_by_identifier(_hb_id)
    except ValueError:
        obj = shade_construction_by_identifier(_hb_id)
";

        static string _constructionSet_by_id = @"
from honeybee_energy.lib.constructionsets import construction_set_by_identifier
obj = construction_set_by_identifier(_hb_id)
";

        static string _modifier_by_id = @"
from honeybee_radiance.lib.modifiers import modifier_by_identifier
obj = modifier_by_identifier(_hb_id)

";

        static string _modifierSet_by_id = @"
from honeybee_radiance.lib.modifiersets import modifier_set_by_identifier
obj = modifier_set_by_identifier(_hb_id)
";

        /// <summary>
        /// Building program types are searched before plain program types, so an identifier present
        /// in both resolves to the building one.
        /// </summary>
        static string _program_by_id = @"
from honeybee_energy.lib.programtypes import program_type_by_identifier, building_program_type_by_identifier
try:
    obj = building_program_type_by_identifier(_hb_id)
except ValueError:
    obj = program_type_by_identifier(_hb_id)
";


        static string _schedule_by_id = @"
from honeybee_energy.lib.schedules import schedule_by_identifier
obj = schedule_by_identifier(_hb_id)
";

        #endregion

        public static object GetMaterialByIdentifier(string identifier) => GetResourceByIdentifier(_material_by_id, identifier);
        public static object GetConstructionByIdentifier(string identifier) => GetResourceByIdentifier(_construction_by_id, identifier);
        public static object GetConstructionSetByIdentifier(string identifier) => GetResourceByIdentifier(_constructionSet_by_id, identifier);
        public static object GetModifierByIdentifier(string identifier) => GetResourceByIdentifier(_modifier_by_id, identifier);
        public static object GetModifierSetByIdentifier(string identifier) => GetResourceByIdentifier(_modifierSet_by_id, identifier);
        public static object GetProgramByIdentifier(string identifier) => GetResourceByIdentifier(_program_by_id, identifier);
        public static object GetScheduleByIdentifier(string identifier) => GetResourceByIdentifier(_schedule_by_id, identifier);
        /// <summary>
        /// Runs one of the lookup scripts above with the identifier bound to _hb_id and returns
        /// whatever the script left in obj. An empty or null identifier or script returns null
        /// without touching the runtime; lookup errors raised in Python are not caught here.
        /// </summary>
        public static object GetResourceByIdentifier(string script_object_by_id, string identifier)
        {
            if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(script_object_by_id))
                return null;
            var python = _pythonRuntime;
            python.SetVariable("_hb_id", identifier);
            var pythonScript = script_object_by_id;
            python.ExecuteScript(pythonScript);

            var pythonObject = python.GetVariable("obj");
            return pythonObject;
        }

        /// <summary>
        /// Loads the energy or radiance resources of a model and returns the collection named by
        /// the enum value, optionally filtered. The enum member name is pasted in as a Python
        /// variable name, so it must equal one of the names unpacked by the script; for example
        /// Construction gives "objects = Construction.values()".
        /// </summary>
        public static List<object> GetPythonResourceObjs(HoneybeeSchema.Model model, ModelEntity.ResourceObjectType types, string filter = null)
        {
            var python = _pythonRuntime;
            python.SetVariable("_hb_str", model.ToJson());

            var pyscript = @"
import json
";
            // Modifier and ModifierSet come from the radiance properties; every other enum value
            // is looked up among the eight names unpacked from the energy properties.
            if (types == ModelEntity.ResourceObjectType.Modifier || types == ModelEntity.ResourceObjectType.ModifierSet)
            {
                pyscript += $@"
from honeybee_radiance.properties.model import ModelRadianceProperties
hb_dict = json.loads(_hb_str)
Modifier, ModifierSet = ModelRadianceProperties.load_properties_from_dict(hb_dict)
objects = {types}.values()
";
            }
            else
            {
                pyscript += $@"
from honeybee_energy.properties.model import ModelEnergyProperties
hb_dict = json.loads(_hb_str)
Material, Construction, ConstructionSet, ScheduleTypeLimit, Schedule, ProgramType, Hvac, Shw = ModelEnergyProperties.load_properties_from_dict(hb_dict)
objects = {types}.values()
";
            }

            // The filter is a Python expression over the variable obj, spliced into a lambda, e.g.
            // a filter of "obj.identifier == 'A'" keeps only resources with that identifier.
            if (!string.IsNullOrEmpty(filter))
                pyscript += $"objects = filter(lambda obj: {filter}, objects);";

            python.ExecuteScript(pyscript);

            var pythonObject = python.GetVariable("objects");
            // Returns null instead of a list when the Python result is not an IList<object>.
            return (pythonObject as IList<object>)?.ToList();
        }
        /// <summary>
        /// Rebuilds the model as a Python object bound to model, then evaluates python_obj_path as
        /// a Python expression against it, e.g. "model.rooms" returns the room objects.
        /// </summary>
        public static List<object> GetPythonObjs(HoneybeeSchema.Model model, string python_obj_path, string filter = null)
        {
            var python = _pythonRuntime;
            python.SetVariable("_hb_str", model.ToJson());
            var pyscript = "\nimport honeybee.dictutil as hb_dict_util; from honeybee.model import Model; import json; " +
                $"hb_dict = json.loads(_hb_str); model = hb_dict_util.dict_to_object(hb_dict, False);" +
                $"objects = {python_obj_path};\n";

            if (!string.IsNullOrEmpty(filter))
                pyscript += $"objects = filter(lambda obj: {filter}, objects);";
                
            python.ExecuteScript(pyscript);

            var pythonObject = python.GetVariable("objects");
            // The path "model" yields a single model object rather than a list, so it is wrapped
            // to keep the return type uniform.
            if (python_obj_path == "model")
                return new List<object> { pythonObject };
            return (pythonObject as IList<object>)?.ToList();
        }

        /// <summary>
        /// Calls to_dict on the passed object inside Python and returns the JSON text, so the
        /// object must be a single Honeybee object with to_dict, not a list.
        /// </summary>
        public static string GetHBJsonFromPythonobjects(object pythonObjects)
        {
            var python = _pythonRuntime;
            python.SetVariable("objects_", pythonObjects);
            var pyscript = "import json; model = objects_; hb_str = json.dumps(model.to_dict())";
            python.ExecuteScript(pyscript);
            var hbjson = python.GetVariable("hb_str").ToString();
            return hbjson;
        }

        /// <summary>
        /// Chooses a script by path prefix, runs it, and parses the resulting hb_str into a schema
        /// Model.
        /// </summary>
        public static HoneybeeSchema.Model GetModelFromPythonObjects(string python_object_path, object pythonObjects)
        {

            var python = _pythonRuntime;
            python.SetVariable("objects_", pythonObjects);

            string pyscript = string.Empty;
            // Radiance and energy paths go to the property-script helpers; any other path is
            // treated as a Model constructor keyword, e.g. "model.rooms" becomes Model("cModel",
            // rooms = objects_).
            if (python_object_path.StartsWith("model.properties.radiance"))
                pyscript = GetRadiancePropertyScript(python_object_path);
            else if (python_object_path.StartsWith("model.properties.energy"))
                pyscript = GetEnergyPropertyScript(python_object_path);
            else if (python_object_path == "model")
                pyscript = $"import json; from honeybee.model import Model; model = objects_[0]; hb_str = json.dumps(model.to_dict())";
            else
                pyscript = $"import json; from honeybee.model import Model; model = Model(\"cModel\", { python_object_path.Replace("model.", string.Empty)} = objects_); hb_str = json.dumps(model.to_dict())";

            python.ExecuteScript(pyscript);

            var hbjson = python.GetVariable("hb_str").ToString();
            return HoneybeeSchema.Model.FromJson(hbjson);
        }

        /// <summary>
        /// Round-trips the model through Python so the Honeybee add_prefix call renames
        /// identifiers, then parses the renamed model back.
        /// </summary>
        public static HoneybeeSchema.Model AddPrefixToObjectsID(HoneybeeSchema.Model inputModel, string prefix)
        {
            var python = _pythonRuntime;
            python.SetVariable("hbjson", inputModel.ToJson());
            python.SetVariable("prefix", prefix);

            var pyscript = $@"
try:
    from honeybee.model import Model
except ImportError as e:
    raise ImportError('\nFailed to import honeybee')

import json

hb_dict = json.loads(hbjson)
model = Model.from_dict(hb_dict)
model.add_prefix(prefix)
hb_str = json.dumps(model.to_dict())
";
            python.ExecuteScript(pyscript);

            var hbjson = python.GetVariable("hb_str").ToString();
            return HoneybeeSchema.Model.FromJson(hbjson);
        }

        #region script

        static string get_python_type_script = "type_name = objToGetType.__class__.__name__";

        #endregion

        #region Private

        /// <summary>
        /// Builds a script that places objects_ into an empty model named cModel under the radiance
        /// properties and dumps it as hb_str; returns empty text for non-radiance paths.
        /// </summary>
        private static string GetRadiancePropertyScript(string python_object_path)
        {
            if (!python_object_path.StartsWith("model.properties.radiance"))
                return string.Empty;

            // Paths without "modifier" are assigned directly as an attribute, e.g.
            // "model.properties.radiance.x = objects_".
            if (!python_object_path.Contains("modifier"))
            {
                // single dict like exposure settings
                var pipyscript = $"import json; from honeybee.model import Model; model = Model('cModel');{python_object_path} = objects_; hb_str = json.dumps(model.to_dict())";
                return pipyscript;
            }
            else
            {
                // it is modifiers: the structure of radiance properties is 
                //   {'modifiers': {}, 'modifier_sets': {}, 'host': None}
                string prop_name = python_object_path.Split('.').Last();
                string pyscript = $@"
import json
from honeybee.model import Model 
from honeybee_radiance.properties.model import ModelRadianceProperties
modifiers = []
modifier_sets = []
{prop_name} = objects_
";
                // Doubled braces in the interpolated string emit a literal {} in Python, which
                // blanks the energy properties of the output model.
                pyscript += $@"
prop = ModelRadianceProperties.dump_properties_to_dict(modifiers, modifier_sets)
model = Model('cModel').to_dict()
# clean non-related props
model['properties']['energy'] = {{}}
model['properties']['radiance'] = prop
hb_str = json.dumps(model)";

                return pyscript;
            }
        }

        /// <summary>
        /// Same pattern as the radiance version: the last path segment must equal one of the eight
        /// list names, e.g. "model.properties.energy.schedules" fills schedules with objects_ while
        /// the rest stay empty, and the radiance section is blanked.
        /// </summary>
        private static string GetEnergyPropertyScript(string python_object_path)
        {
            if (!python_object_path.StartsWith("model.properties.energy"))
                return string.Empty;

            string prop_name = python_object_path.Split('.').Last();
            string pyscript = $@"
import json
from honeybee.model import Model 
from honeybee_energy.properties.model import ModelEnergyProperties
materials = []
constructions = []
construction_sets = []
schedule_type_limits = []
schedules = []
program_types = []
hvacs = []
shws = []
{prop_name} = objects_

";

            pyscript += $@"
prop = ModelEnergyProperties.dump_properties_to_dict(materials, constructions, construction_sets, schedule_type_limits, schedules, program_types, hvacs, shws)
model = Model('cModel').to_dict()

# clean non-related props
model['properties']['radiance'] = {{}}
model['properties']['energy'] = prop
hb_str = json.dumps(model)";

            return pyscript;
        }

        /// <summary>
        /// Converts one Honeybee object into Rhino geometry for preview; despite its name objects_
        /// is dispatched by isinstance as a single Room, Face, Aperture, Shade, Door or Model, and
        /// any other type raises TypeError. Room faces are joined into breps with the document
        /// tolerance, and shade geometry is appended after all other geometry.
        /// </summary>
        public static IEnumerable<Brep> GetPreviewBrep(object pythonObjects)
        {
            var python = _pythonRuntime;
            python.SetVariable("objects_", pythonObjects);
            string pyscript = $@"
from honeybee.model import Model
from honeybee.room import Room
from honeybee.face import Face
from honeybee.aperture import Aperture
from honeybee.door import Door
from honeybee.shade import Shade


from ladybug_rhino.config import tolerance
from ladybug_rhino.fromgeometry import from_face3d
from ladybug_rhino.grasshopper import all_required_inputs

import Rhino.Geometry as rg


def add_shade(shd, shades):
    shades.append(from_face3d(shd.geometry))

def add_door(door, geo, shades):
    geo.append(from_face3d(door.geometry))
    for shd in door.shades:
        add_shade(shd, shades)

def add_aperture(aperture, geo, shades):
    geo.append(from_face3d(aperture.geometry))
    for shd in aperture.shades:
        add_shade(shd, shades)

def add_face(face, geo, shades):
    geo.append(from_face3d(face.punched_geometry))
    for ap in face.apertures:
        add_aperture(ap, geo, shades)
    for dr in face.doors:
        add_door(dr, geo, shades)
    for shd in face.shades:
        add_shade(shd, shades)

def add_room(room, geo, shades):
    face_breps = []
    for face in room.faces:
        add_face(face, face_breps, shades)
    for shd in room.shades:
        add_shade(shd, shades)
    geo.extend(rg.Brep.JoinBreps(face_breps, tolerance))

def add_model(model, geo, shades):
    for room in model.rooms:
        add_room(room, geo, shades)
    for face in model.orphaned_faces:
        add_face(face, geo, shades)
    for ap in model.orphaned_apertures:
        add_aperture(ap, geo, shades)
    for dr in model.orphaned_doors:
        add_door(dr, geo, shades)
    for shd in model.orphaned_shades:
        add_shade(shd, shades)


geo = []
shades = []

# loop through all objects and add them
hb_obj = objects_

if isinstance(hb_obj, Room):
    add_room(hb_obj, geo, shades)
elif isinstance(hb_obj, Face):
    add_face(hb_obj, geo, shades)
elif isinstance(hb_obj, Aperture):
    add_aperture(hb_obj, geo, shades)
elif isinstance(hb_obj, Shade):
    add_shade(hb_obj, shades)
elif isinstance(hb_obj, Door):
    add_door(hb_obj, geo, shades)
elif isinstance(hb_obj, Model):
    add_model(hb_obj, geo, shades)
else:
    raise TypeError(
        'Unrecognized honeybee object type')
    
# group the shade geometry with the other objects
geo.extend(shades)
";
            python.ExecuteScript(pyscript);

            var pythonObject = python.GetVariable("geo");
            // Keeps only Brep items from geo and returns null when geo is not an IList<object>.
            var breps = (pythonObject as IList<object>)?.OfType<Brep>();
            return breps;
        }

        /// <summary>
        /// Sends the points into Python as tuples and builds a radial sensor grid with dirCount
        /// directions and the given mesh radius, returned as a schema SensorGrid parsed from its
        /// JSON.
        /// </summary>
        public static SensorGrid GenRadialGrid(List<Point3d> pts, int dirCount, double radius)
        {
            var python = _pythonRuntime;
            python.SetVariable("objects_", pts);
            python.SetVariable("dirCount", dirCount);
            python.SetVariable("radius", radius);

            var pyscript = @"
import json
from honeybee_radiance.sensorgrid import SensorGrid

pts = [(pt.X, pt.Y, pt.Z) for pt in objects_]
grid = SensorGrid.from_positions_radial('SensorGrid', pts, dir_count=dirCount,  mesh_radius=radius)
hb_str = json.dumps(grid.to_dict())
";
            python.ExecuteScript(pyscript);
            var hbjson = python.GetVariable("hb_str").ToString();

            var pythonGrid = HoneybeeSchema.SensorGrid.FromJson(hbjson);
            return pythonGrid;

        }
        #endregion
    }
}
