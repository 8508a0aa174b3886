// Stand-in for PollinationSDK (client of a cloud job service): a recipe's definition (metadata, typed
// inputs and outputs, aliases per platform) with JSON in and out. Plain replacement, see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PollinationSDK.Interface.Io.Inputs;

namespace PollinationSDK.Interface.Io.Inputs
{
    /// <summary>Kind of the items of an array input.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ItemType
    {
        Generic,
        String,
        Integer,
        Number,
        Boolean,
        Folder,
        File,
        Path,
        JSONObject,
    }

    /// <summary>An input of a recipe.</summary>
    public interface IDag
    {
        /// <summary>Input name.</summary>
        string Name { get; }

        /// <summary>Input description.</summary>
        string Description { get; }

        /// <summary>Whether a value must be given.</summary>
        bool Required { get; }

        /// <summary>Default value, or null.</summary>
        object Default { get; }

        /// <summary>Platform aliases (<see cref="IAlias"/> items).</summary>
        List<object> Alias { get; }

        /// <summary>Throws ArgumentException when the text is not a valid value for this input.</summary>
        void ValidateWithSpec(string value);
    }
}

namespace PollinationSDK.Interface.Io.Outputs
{
    /// <summary>An output of a recipe.</summary>
    public interface IDag
    {
        /// <summary>Output name.</summary>
        string Name { get; }

        /// <summary>Output description.</summary>
        string Description { get; }

        /// <summary>Platform aliases (<see cref="IAlias"/> items).</summary>
        List<object> Alias { get; }
    }
}

namespace PollinationSDK
{
    /// <summary>How an input or output is shown on one platform (name, description, platforms).</summary>
    public interface IAlias
    {
        /// <summary>Name on the platform.</summary>
        string Name { get; }

        /// <summary>Description on the platform.</summary>
        string Description { get; }

        /// <summary>Platforms the alias applies to.</summary>
        List<string> Platform { get; }
    }

    /// <summary>A recipe: metadata, inputs and outputs.</summary>
    public class RecipeInterface
    {
        /// <summary>Name, tag, description and icon.</summary>
        public MetaData Metadata { get; set; } = new MetaData();

        /// <summary>Address of the recipe's source.</summary>
        public string Source { get; set; }

        /// <summary>Inputs: <see cref="Interface.Io.Inputs.IDag"/> items (other kinds are kept as JSON).</summary>
        [JsonProperty(ItemConverterType = typeof(DagConverter))]
        public List<object> Inputs { get; set; } = new List<object>();

        /// <summary>Outputs: <see cref="Interface.Io.Outputs.IDag"/> items (other kinds are kept as JSON).</summary>
        [JsonProperty(ItemConverterType = typeof(DagConverter))]
        public List<object> Outputs { get; set; } = new List<object>();

        /// <summary>Recipe as JSON.</summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Json.Settings);
        }

        /// <summary>Recipe read from JSON.</summary>
        public static RecipeInterface FromJson(string json)
        {
            return JsonConvert.DeserializeObject<RecipeInterface>(json, Json.Settings);
        }
    }

    /// <summary>Recipe metadata.</summary>
    public class MetaData
    {
        /// <summary>Recipe name.</summary>
        public string Name { get; set; }

        /// <summary>Version tag.</summary>
        public string Tag { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Icon address.</summary>
        public string Icon { get; set; }

        /// <summary>Whether this version is deprecated.</summary>
        public bool Deprecated { get; set; }
    }

    /// <summary>Common part of inputs, outputs and aliases: the JSON type name, name, description.</summary>
    public abstract class DagItem
    {
        /// <summary>Sets the type name to the class name.</summary>
        protected DagItem()
        {
            Type = GetType().Name;
        }

        /// <summary>Type name written to JSON as "type".</summary>
        public string Type { get; set; }

        /// <summary>Name.</summary>
        public string Name { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Default value, or null.</summary>
        public object Default { get; set; }

        /// <summary>Whether a value must be given.</summary>
        public bool Required { get; set; }
    }

    /// <summary>Common part of the recipe inputs.</summary>
    public abstract class DagInput : DagItem, IDag
    {
        /// <summary>Platform aliases.</summary>
        [JsonProperty(ItemConverterType = typeof(DagConverter))]
        public List<object> Alias { get; set; }

        /// <summary>JSON schema fragment the value must meet; only its "type" is checked here.</summary>
        public JObject Spec { get; set; }

        /// <summary>Throws ArgumentException when the text cannot be read as this input's kind.</summary>
        public void ValidateWithSpec(string value)
        {
            var kind = (string)Spec?["type"] ?? (this is DAGIntegerInput ? "integer" : this is DAGNumberInput ? "number"
                : this is DAGBooleanInput ? "boolean" : this is DAGJSONObjectInput ? "object" : null);
            var ok = true;
            switch (kind)
            {
                case "integer":
                    ok = long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
                    break;
                case "number":
                    ok = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
                    break;
                case "boolean":
                    ok = bool.TryParse(value, out _);
                    break;
                case "object":
                case "array":
                    try
                    {
                        ok = JToken.Parse(value ?? "").Type == (kind == "object" ? JTokenType.Object : JTokenType.Array);
                    }
                    catch (JsonException)
                    {
                        ok = false;
                    }
                    break;
            }
            if (!ok)
            {
                throw new ArgumentException($"Input [{Name}]: '{value}' is not a valid {kind}.");
            }
        }
    }

    /// <summary>Common part of the input aliases.</summary>
    public abstract class DagInputAlias : DagItem, IAlias
    {
        /// <summary>Platforms the alias applies to.</summary>
        public List<string> Platform { get; set; } = new List<string>();
    }

    /// <summary>Text input.</summary>
    public class DAGStringInput : DagInput { }

    /// <summary>Whole-number input.</summary>
    public class DAGIntegerInput : DagInput { }

    /// <summary>Number input.</summary>
    public class DAGNumberInput : DagInput { }

    /// <summary>True/false input.</summary>
    public class DAGBooleanInput : DagInput { }

    /// <summary>Folder input.</summary>
    public class DAGFolderInput : DagInput { }

    /// <summary>File input.</summary>
    public class DAGFileInput : DagInput { }

    /// <summary>File-or-folder input.</summary>
    public class DAGPathInput : DagInput { }

    /// <summary>JSON object input.</summary>
    public class DAGJSONObjectInput : DagInput { }

    /// <summary>Input of any kind, given as text.</summary>
    public class DAGGenericInput : DagInput { }

    /// <summary>List input.</summary>
    public class DAGArrayInput : DagInput
    {
        /// <summary>Kind of the items.</summary>
        public ItemType ItemsType { get; set; }
    }

    /// <summary>Platform alias of a text input.</summary>
    public class DAGStringInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a whole-number input.</summary>
    public class DAGIntegerInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a number input.</summary>
    public class DAGNumberInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a true/false input.</summary>
    public class DAGBooleanInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a folder input.</summary>
    public class DAGFolderInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a file input.</summary>
    public class DAGFileInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a file-or-folder input.</summary>
    public class DAGPathInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a JSON object input.</summary>
    public class DAGJSONObjectInputAlias : DagInputAlias { }

    /// <summary>Platform alias of an input of any kind.</summary>
    public class DAGGenericInputAlias : DagInputAlias { }

    /// <summary>Platform alias whose value the platform fills in by itself (hidden from the user).</summary>
    public class DAGLinkedInputAlias : DagInputAlias { }

    /// <summary>Platform alias of a list input.</summary>
    public class DAGArrayInputAlias : DagInputAlias
    {
        /// <summary>Kind of the items.</summary>
        public ItemType ItemsType { get; set; }
    }

    /// <summary>A recipe output of any kind; <see cref="DagItem.Type"/> keeps its kind (e.g. DAGFileOutput).</summary>
    public class DAGOutput : DagItem, Interface.Io.Outputs.IDag
    {
        /// <summary>Platform aliases.</summary>
        [JsonProperty(ItemConverterType = typeof(DagConverter))]
        public List<object> Alias { get; set; }
    }

    /// <summary>A platform alias of an output of any kind; <see cref="DagItem.Type"/> keeps its kind.</summary>
    public class DAGOutputAlias : DagItem, IAlias
    {
        /// <summary>Platforms the alias applies to.</summary>
        public List<string> Platform { get; set; } = new List<string>();
    }

    /// <summary>Reads an input, output or alias by its "type" field into the class of that name.</summary>
    internal class DagConverter : JsonConverter
    {
        static readonly Dictionary<string, Type> _types = typeof(DagItem).Assembly.GetTypes()
            .Where(t => typeof(DagItem).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var name = token is JObject obj ? (string)obj["type"] ?? "" : "";
            if (!_types.TryGetValue(name, out var type))
            {
                type = name.EndsWith("OutputAlias") ? typeof(DAGOutputAlias) : name.EndsWith("Output") ? typeof(DAGOutput) : null;
            }
            return type == null ? token : token.ToObject(type, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
