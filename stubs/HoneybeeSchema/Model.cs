// Stand-in for HoneybeeSchema (the building-model schema library): Model, Room, Face, Aperture, Door, Shade, boundary conditions, enums. Working replacement, see README.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace HoneybeeSchema
{
    /// <summary>Model length units; the names equal the CAD host's unit names.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Units
    {
        Meters,
        Millimeters,
        Feet,
        Inches,
        Centimeters,
    }

    /// <summary>Kind of a room face.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FaceType
    {
        Wall,
        Floor,
        RoofCeiling,
        AirBoundary,
    }

    /// <summary>A whole building model: rooms, orphaned objects, library properties.</summary>
    public partial class Model : IDdBaseModel
    {
        /// <summary>For JSON.</summary>
        private Model() { }

        /// <summary>A model with an identifier, properties and an optional display name.</summary>
        public Model(string identifier, ModelProperties properties, string displayName = null, object userData = null,
            List<Room> rooms = null, List<Face> orphanedFaces = null, List<Shade> orphanedShades = null,
            List<Aperture> orphanedApertures = null, List<Door> orphanedDoors = null, Units units = Units.Meters,
            double tolerance = 0.01, double angleTolerance = 1.0)
        {
            Identifier = identifier;
            Properties = properties;
            DisplayName = displayName;
            UserData = userData;
            Rooms = rooms;
            OrphanedFaces = orphanedFaces;
            OrphanedShades = orphanedShades;
            OrphanedApertures = orphanedApertures;
            OrphanedDoors = orphanedDoors;
            Units = units;
            Tolerance = tolerance;
            AngleTolerance = angleTolerance;
        }

        /// <summary>Energy and radiance library properties.</summary>
        public ModelProperties Properties { get; set; }

        /// <summary>Rooms.</summary>
        public List<Room> Rooms { get; set; }

        /// <summary>Faces without a room.</summary>
        public List<Face> OrphanedFaces { get; set; }

        /// <summary>Shades without a parent.</summary>
        public List<Shade> OrphanedShades { get; set; }

        /// <summary>Apertures without a parent.</summary>
        public List<Aperture> OrphanedApertures { get; set; }

        /// <summary>Doors without a parent.</summary>
        public List<Door> OrphanedDoors { get; set; }

        /// <summary>Length unit of the geometry.</summary>
        public Units Units { get; set; } = Units.Meters;

        /// <summary>Absolute tolerance.</summary>
        public double Tolerance { get; set; } = 0.01;

        /// <summary>Angle tolerance in degrees.</summary>
        public double AngleTolerance { get; set; } = 1.0;

        /// <summary>Deep copy.</summary>
        public Model DuplicateModel() => Duplicate<Model>();

        /// <summary>Reads from JSON.</summary>
        public static Model FromJson(string json) => FromJson<Model>(json);

        /// <summary>Merges the other model's library properties into this model's.</summary>
        public void MergeModelProperties(Model other)
        {
            if (other?.Properties == null)
                return;
            Properties = Properties ?? new ModelProperties();
            Properties.MergeWith(other.Properties);
        }

        /// <summary>Adds energy materials to the model's library (those not there by identifier).</summary>
        public void AddMaterials(IEnumerable<Energy.IMaterial> materials)
        {
            Properties = Properties ?? new ModelProperties();
            Properties.Energy = Properties.Energy ?? new ModelEnergyProperties();
            Properties.Energy.AddMaterials(materials);
        }

        /// <summary>Adds radiance modifiers to the model's library (those not there by identifier).</summary>
        public void AddModifiers(IEnumerable<Radiance.IModifier> modifiers)
        {
            Properties = Properties ?? new ModelProperties();
            Properties.Radiance = Properties.Radiance ?? new ModelRadianceProperties();
            Properties.Radiance.AddModifiers(modifiers);
        }
    }

    /// <summary>A model's energy and radiance properties.</summary>
    public class ModelProperties : HoneybeeObject
    {
        /// <summary>Properties with optional energy and radiance parts.</summary>
        public ModelProperties(ModelEnergyProperties energy = null, ModelRadianceProperties radiance = null)
        {
            Energy = energy;
            Radiance = radiance;
        }

        /// <summary>Energy library and settings.</summary>
        public ModelEnergyProperties Energy { get; set; }

        /// <summary>Radiance library, grids and views.</summary>
        public ModelRadianceProperties Radiance { get; set; }

        /// <summary>Deep copy.</summary>
        public ModelProperties DuplicateModelProperties() => Duplicate<ModelProperties>();

        /// <summary>Adds the other's library items that this one lacks (by identifier).</summary>
        public void MergeWith(ModelProperties other)
        {
            if (other == null)
                return;
            if (other.Energy != null)
            {
                Energy = Energy ?? new ModelEnergyProperties();
                Energy.MergeWith(other.Energy);
            }
            if (other.Radiance != null)
            {
                Radiance = Radiance ?? new ModelRadianceProperties();
                Radiance.MergeWith(other.Radiance);
            }
        }
    }

    /// <summary>A room: a closed volume of faces.</summary>
    public class Room : IDdBaseModel
    {
        /// <summary>For JSON.</summary>
        private Room() { }

        /// <summary>A room from its faces and properties.</summary>
        public Room(string identifier, List<Face> faces, RoomPropertiesAbridged properties, string name = null,
            object userData = null, List<Shade> indoorShades = null, List<Shade> outdoorShades = null,
            string story = null)
        {
            Identifier = identifier;
            Faces = faces;
            Properties = properties;
            DisplayName = name;
            UserData = userData;
            IndoorShades = indoorShades;
            OutdoorShades = outdoorShades;
            Story = story;
        }

        /// <summary>The room's faces.</summary>
        public List<Face> Faces { get; set; }

        /// <summary>Energy and radiance properties.</summary>
        public RoomPropertiesAbridged Properties { get; set; }

        /// <summary>Shades inside.</summary>
        public List<Shade> IndoorShades { get; set; }

        /// <summary>Shades outside.</summary>
        public List<Shade> OutdoorShades { get; set; }

        /// <summary>Story name.</summary>
        public string Story { get; set; }

        /// <summary>Deep copy.</summary>
        public Room DuplicateRoom() => Duplicate<Room>();

        /// <summary>Reads from JSON.</summary>
        public static Room FromJson(string json) => FromJson<Room>(json);
    }

    /// <summary>A face of a room (or an orphaned face).</summary>
    public class Face : IDdBaseModel
    {
        /// <summary>For JSON.</summary>
        private Face() { }

        /// <summary>A face from geometry, type, boundary condition and properties.</summary>
        public Face(string identifier, Face3D geometry, FaceType faceType, AnyOf<Ground, Outdoors, Adiabatic, Surface> boundaryCondition,
            FacePropertiesAbridged properties, string displayName = null, object userData = null, List<Aperture> apertures = null,
            List<Door> doors = null, List<Shade> indoorShades = null, List<Shade> outdoorShades = null)
        {
            Identifier = identifier;
            Geometry = geometry;
            FaceType = faceType;
            BoundaryCondition = boundaryCondition;
            Properties = properties;
            DisplayName = displayName;
            UserData = userData;
            Apertures = apertures;
            Doors = doors;
            IndoorShades = indoorShades;
            OutdoorShades = outdoorShades;
        }

        /// <summary>The planar polygon.</summary>
        public Face3D Geometry { get; set; }

        /// <summary>Wall, floor, roof or air boundary.</summary>
        public FaceType FaceType { get; set; }

        /// <summary>Ground, Outdoors, Adiabatic or Surface.</summary>
        public AnyOf<Ground, Outdoors, Adiabatic, Surface> BoundaryCondition { get; set; }

        /// <summary>Energy and radiance properties.</summary>
        public FacePropertiesAbridged Properties { get; set; }

        /// <summary>Windows in the face.</summary>
        public List<Aperture> Apertures { get; set; }

        /// <summary>Doors in the face.</summary>
        public List<Door> Doors { get; set; }

        /// <summary>Shades inside.</summary>
        public List<Shade> IndoorShades { get; set; }

        /// <summary>Shades outside.</summary>
        public List<Shade> OutdoorShades { get; set; }

        /// <summary>Deep copy.</summary>
        public Face DuplicateFace() => Duplicate<Face>();

        /// <summary>Reads from JSON.</summary>
        public static Face FromJson(string json) => FromJson<Face>(json);
    }

    /// <summary>A window (sub-face).</summary>
    public class Aperture : IDdBaseModel
    {
        /// <summary>For JSON.</summary>
        private Aperture() { }

        /// <summary>An aperture from geometry, boundary condition and properties.</summary>
        public Aperture(string identifier, Face3D geometry, AnyOf<Outdoors, Surface> boundaryCondition, AperturePropertiesAbridged properties,
            string displayName = null, object userData = null, List<Shade> indoorShades = null,
            List<Shade> outdoorShades = null)
        {
            Identifier = identifier;
            Geometry = geometry;
            BoundaryCondition = boundaryCondition;
            Properties = properties;
            DisplayName = displayName;
            UserData = userData;
            IndoorShades = indoorShades;
            OutdoorShades = outdoorShades;
        }

        /// <summary>The planar polygon.</summary>
        public Face3D Geometry { get; set; }

        /// <summary>Outdoors or Surface.</summary>
        public AnyOf<Outdoors, Surface> BoundaryCondition { get; set; }

        /// <summary>Energy and radiance properties.</summary>
        public AperturePropertiesAbridged Properties { get; set; }

        /// <summary>Shades inside.</summary>
        public List<Shade> IndoorShades { get; set; }

        /// <summary>Shades outside.</summary>
        public List<Shade> OutdoorShades { get; set; }

        /// <summary>Deep copy.</summary>
        public Aperture DuplicateAperture() => Duplicate<Aperture>();

        /// <summary>Reads from JSON.</summary>
        public static Aperture FromJson(string json) => FromJson<Aperture>(json);
    }

    /// <summary>A door (sub-face).</summary>
    public class Door : IDdBaseModel
    {
        /// <summary>For JSON.</summary>
        private Door() { }

        /// <summary>A door from geometry, boundary condition and properties.</summary>
        public Door(string identifier, Face3D geometry, AnyOf<Outdoors, Surface> boundaryCondition, DoorPropertiesAbridged properties,
            string displayName = null, object userData = null, List<Shade> indoorShades = null,
            List<Shade> outdoorShades = null)
        {
            Identifier = identifier;
            Geometry = geometry;
            BoundaryCondition = boundaryCondition;
            Properties = properties;
            DisplayName = displayName;
            UserData = userData;
            IndoorShades = indoorShades;
            OutdoorShades = outdoorShades;
        }

        /// <summary>The planar polygon.</summary>
        public Face3D Geometry { get; set; }

        /// <summary>Outdoors or Surface.</summary>
        public AnyOf<Outdoors, Surface> BoundaryCondition { get; set; }

        /// <summary>Energy and radiance properties.</summary>
        public DoorPropertiesAbridged Properties { get; set; }

        /// <summary>Shades inside.</summary>
        public List<Shade> IndoorShades { get; set; }

        /// <summary>Shades outside.</summary>
        public List<Shade> OutdoorShades { get; set; }

        /// <summary>Deep copy.</summary>
        public Door DuplicateDoor() => Duplicate<Door>();

        /// <summary>Reads from JSON.</summary>
        public static Door FromJson(string json) => FromJson<Door>(json);
    }

    /// <summary>A shading surface.</summary>
    public class Shade : IDdBaseModel
    {
        /// <summary>For JSON.</summary>
        private Shade() { }

        /// <summary>A shade from geometry and properties.</summary>
        public Shade(string identifier, Face3D geometry, ShadePropertiesAbridged properties, string displayName = null,
            object userData = null, bool isDetached = false)
        {
            Identifier = identifier;
            Geometry = geometry;
            Properties = properties;
            DisplayName = displayName;
            UserData = userData;
            IsDetached = isDetached;
        }

        /// <summary>The planar polygon.</summary>
        public Face3D Geometry { get; set; }

        /// <summary>Energy and radiance properties.</summary>
        public ShadePropertiesAbridged Properties { get; set; }

        /// <summary>Whether it is detached from any building (site context).</summary>
        public bool IsDetached { get; set; }

        /// <summary>Deep copy.</summary>
        public Shade DuplicateShade() => Duplicate<Shade>();

        /// <summary>Reads from JSON.</summary>
        public static Shade FromJson(string json) => FromJson<Shade>(json);
    }

    /// <summary>Boundary condition: outside air (exposure settings kept as extra fields).</summary>
    public class Outdoors : HoneybeeObject
    {
    }

    /// <summary>Boundary condition: in contact with the ground.</summary>
    public class Ground : HoneybeeObject
    {
    }

    /// <summary>Boundary condition: no heat flow.</summary>
    public class Adiabatic : HoneybeeObject
    {
    }

    /// <summary>Boundary condition: adjacent to another object (identifiers of the adjacent sub-face/face/room).</summary>
    public class Surface : HoneybeeObject
    {
        /// <summary>For JSON.</summary>
        private Surface() { }

        /// <summary>Adjacent object identifiers, innermost first.</summary>
        public Surface(List<string> boundaryConditionObjects)
        {
            BoundaryConditionObjects = boundaryConditionObjects;
        }

        /// <summary>Adjacent object identifiers, innermost first.</summary>
        public List<string> BoundaryConditionObjects { get; set; }
    }
}
