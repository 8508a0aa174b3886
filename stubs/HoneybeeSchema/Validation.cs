// Stand-in for HoneybeeSchema (the building-model schema library): validation report data and Model.IsValid. Working replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("honeybee-energy")]

namespace HoneybeeSchema
{
    /// <summary>Kind of object a validation error is about.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ObjectTypes
    {
        Shade,
        Aperture,
        Door,
        Face,
        Room,
        SensorGrid,
        View,
        Program,
        ModelOptions,
        QuantitativeMetric,
        Model,
        HoneybeeObject,
        InternalMaterial,
        RoomProperties,
        PlenumProperties,
        AirboxProperties,
        End,
    }

    /// <summary>Kind of parent of an object with a validation error.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ParentTypes
    {
        Aperture,
        Door,
        Face,
        Room,
    }

    /// <summary>A parent of an object with a validation error.</summary>
    public class ValidationParent : HoneybeeObject
    {
        /// <summary>A parent by kind, identifier and name.</summary>
        public ValidationParent(ParentTypes parentType, string id, string name = null)
        {
            ParentType = parentType;
            Id = id;
            Name = name;
        }

        /// <summary>Kind of parent.</summary>
        public ParentTypes ParentType { get; set; }

        /// <summary>Identifier of the parent.</summary>
        public string Id { get; set; }

        /// <summary>Display name of the parent.</summary>
        public string Name { get; set; }
    }

    /// <summary>One validation error: what is wrong and with which object.</summary>
    public class ValidationError : HoneybeeObject
    {
        /// <summary>An error about an object.</summary>
        public ValidationError(string code, ObjectTypes elementType, string elementId, string message, string elementName = null,
            List<ValidationParent> parents = null, List<ValidationParent> topParents = null)
        {
            Code = code;
            ElementType = elementType;
            ElementId = elementId;
            Message = message;
            ElementName = elementName;
            Parents = parents;
            TopParents = topParents;
        }

        /// <summary>Error code.</summary>
        public string Code { get; set; }

        /// <summary>Kind of the object.</summary>
        public ObjectTypes ElementType { get; set; }

        /// <summary>Identifier of the object.</summary>
        public string ElementId { get; set; }

        /// <summary>Display name of the object.</summary>
        public string ElementName { get; set; }

        /// <summary>What is wrong.</summary>
        public string Message { get; set; }

        /// <summary>Parents, innermost first.</summary>
        public List<ValidationParent> Parents { get; set; }

        /// <summary>Top-level parents (the rooms or orphaned objects holding the object).</summary>
        public List<ValidationParent> TopParents { get; set; }
    }

    /// <summary>The result of validating a model.</summary>
    public class ValidationReport : HoneybeeObject
    {
        /// <summary>A report from its errors.</summary>
        public ValidationReport(bool valid, List<ValidationError> errors = null, string fatalError = null, string appVersion = null, string schemaVersion = null)
        {
            Valid = valid;
            Errors = errors ?? new List<ValidationError>();
            FatalError = fatalError;
            AppVersion = appVersion;
            SchemaVersion = schemaVersion;
        }

        /// <summary>Whether the model is valid.</summary>
        public bool Valid { get; set; }

        /// <summary>The errors found.</summary>
        public List<ValidationError> Errors { get; set; }

        /// <summary>An error that stopped validation, if any.</summary>
        public string FatalError { get; set; }

        /// <summary>Version of the validating program.</summary>
        public string AppVersion { get; set; }

        /// <summary>Version of the schema.</summary>
        public string SchemaVersion { get; set; }

        /// <summary>Reads from JSON.</summary>
        public static ValidationReport FromJson(string json) => FromJson<ValidationReport>(json);
    }

    public partial class Model
    {
        private static readonly Regex _idPattern = new Regex("^[.A-Za-z0-9_-]{1,100}$");

        /// <summary>Checks identifiers (present, at most 100 of letters, digits, '.', '_', '-'; unique per kind of object),
        /// geometry (polygons of at least 3 points) and rooms (at least one face). With throwException the errors are thrown
        /// as one ArgumentException, one line each; otherwise false is returned.</summary>
        public bool IsValid(bool throwException = false)
        {
            var errors = CollectErrors();
            if (errors.Count > 0 && throwException)
                throw new ArgumentException("Invalid model:" + Environment.NewLine + string.Join(Environment.NewLine, errors.Select(e => e.Message)));
            return errors.Count == 0;
        }

        /// <summary>All errors of the model.</summary>
        internal List<ValidationError> CollectErrors()
        {
            var errors = new List<ValidationError>();
            var seen = new Dictionary<ObjectTypes, HashSet<string>>();
            if (!_idPattern.IsMatch(Identifier ?? ""))
                errors.Add(new ValidationError("000001", ObjectTypes.Model, Identifier, $"Model identifier '{Identifier}' is missing or not valid."));

            void Check(IDdBaseModel obj, ObjectTypes type, Face3D geometry, List<ValidationParent> parents)
            {
                var top = parents.Count > 0 ? new List<ValidationParent> { parents.Last() } : null;
                var name = $"{type} '{obj.Identifier}'";
                if (!_idPattern.IsMatch(obj.Identifier ?? ""))
                    errors.Add(new ValidationError("000001", type, obj.Identifier, $"{name}: identifier is missing or not valid.", obj.DisplayName, parents, top));
                else if (!(seen.TryGetValue(type, out var ids) ? ids : seen[type] = new HashSet<string>()).Add(obj.Identifier))
                    errors.Add(new ValidationError("000002", type, obj.Identifier, $"{name}: identifier is duplicated.", obj.DisplayName, parents, top));
                if (type != ObjectTypes.Room && type != ObjectTypes.SensorGrid && type != ObjectTypes.View
                    && (geometry?.Boundary == null || geometry.Boundary.Count < 3 || geometry.Boundary.Any(p => p == null || p.Count != 3)))
                    errors.Add(new ValidationError("000003", type, obj.Identifier, $"{name}: geometry needs at least 3 points of 3 coordinates.", obj.DisplayName, parents, top));
            }

            void CheckShades(IEnumerable<Shade> shades, List<ValidationParent> parents)
            {
                foreach (var s in shades ?? Enumerable.Empty<Shade>())
                    Check(s, ObjectTypes.Shade, s.Geometry, parents);
            }

            void CheckFace(Face f, List<ValidationParent> parents)
            {
                Check(f, ObjectTypes.Face, f.Geometry, parents);
                var inner = new List<ValidationParent> { new ValidationParent(ParentTypes.Face, f.Identifier, f.DisplayName) };
                inner.AddRange(parents);
                foreach (var a in f.Apertures ?? new List<Aperture>())
                    CheckAperture(a, inner);
                foreach (var d in f.Doors ?? new List<Door>())
                    CheckDoor(d, inner);
                CheckShades(f.IndoorShades, inner);
                CheckShades(f.OutdoorShades, inner);
            }

            void CheckAperture(Aperture a, List<ValidationParent> parents)
            {
                Check(a, ObjectTypes.Aperture, a.Geometry, parents);
                var inner = new[] { new ValidationParent(ParentTypes.Aperture, a.Identifier, a.DisplayName) }.Concat(parents).ToList();
                CheckShades(a.IndoorShades, inner);
                CheckShades(a.OutdoorShades, inner);
            }

            void CheckDoor(Door d, List<ValidationParent> parents)
            {
                Check(d, ObjectTypes.Door, d.Geometry, parents);
                var inner = new[] { new ValidationParent(ParentTypes.Door, d.Identifier, d.DisplayName) }.Concat(parents).ToList();
                CheckShades(d.IndoorShades, inner);
                CheckShades(d.OutdoorShades, inner);
            }

            var none = new List<ValidationParent>();
            foreach (var r in Rooms ?? new List<Room>())
            {
                Check(r, ObjectTypes.Room, null, none);
                if (r.Faces == null || r.Faces.Count == 0)
                    errors.Add(new ValidationError("000004", ObjectTypes.Room, r.Identifier, $"Room '{r.Identifier}': has no faces.", r.DisplayName));
                var parents = new List<ValidationParent> { new ValidationParent(ParentTypes.Room, r.Identifier, r.DisplayName) };
                foreach (var f in r.Faces ?? new List<Face>())
                    CheckFace(f, parents);
                CheckShades(r.IndoorShades, parents);
                CheckShades(r.OutdoorShades, parents);
            }
            foreach (var f in OrphanedFaces ?? new List<Face>())
                CheckFace(f, none);
            foreach (var a in OrphanedApertures ?? new List<Aperture>())
                CheckAperture(a, none);
            foreach (var d in OrphanedDoors ?? new List<Door>())
                CheckDoor(d, none);
            CheckShades(OrphanedShades, none);
            foreach (var g in Properties?.Radiance?.SensorGrids ?? new List<SensorGrid>())
                Check(g, ObjectTypes.SensorGrid, null, none);
            foreach (var v in Properties?.Radiance?.Views ?? new List<View>())
                Check(v, ObjectTypes.View, null, none);
            return errors;
        }
    }
}
