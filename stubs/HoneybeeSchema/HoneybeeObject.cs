// Stand-in for HoneybeeSchema (the building-model schema library): base classes, JSON in and out, AnyOf. Working replacement, see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace HoneybeeSchema
{
    /// <summary>Base of every schema object: JSON with a `type` field, value equality by JSON, duplicate by round trip.</summary>
    public abstract class HoneybeeObject
    {
        /// <summary>Shared JSON settings: snake_case names, nulls left out, non-public default constructors allowed.</summary>
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Converters = { new SchemaInterfaceConverter() },
        };

        /// <summary>Fields this stand-in does not model, kept so that they survive a round trip.</summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> _extra;

        /// <summary>The `type` field is written by Type, so it is not kept as an extra field.</summary>
        [OnDeserialized]
        private void DropTypeField(StreamingContext context)
        {
            _extra?.Remove("type");
        }

        /// <summary>The type discriminator written to JSON (the class name).</summary>
        [JsonProperty("type", Order = -10)]
        public virtual string Type => GetType().Name;

        /// <summary>Serializes the object to JSON.</summary>
        public string ToJson(bool indented = false)
        {
            return JsonConvert.SerializeObject(this, indented ? Formatting.Indented : Formatting.None, JsonSettings);
        }

        /// <summary>Reads an object of type T from JSON.</summary>
        protected static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, JsonSettings);
        }

        /// <summary>Deep copy by a JSON round trip.</summary>
        protected T Duplicate<T>() where T : HoneybeeObject
        {
            return (T)JsonConvert.DeserializeObject(ToJson(), GetType(), JsonSettings);
        }

        /// <summary>Equal when of the same type with the same JSON.</summary>
        public override bool Equals(object obj)
        {
            return obj is HoneybeeObject other && other.GetType() == GetType() && other.ToJson() == ToJson();
        }

        /// <summary>Hash of the JSON text.</summary>
        public override int GetHashCode()
        {
            return ToJson().GetHashCode();
        }

        /// <summary>Value equality.</summary>
        public static bool operator ==(HoneybeeObject a, HoneybeeObject b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        /// <summary>Value inequality.</summary>
        public static bool operator !=(HoneybeeObject a, HoneybeeObject b)
        {
            return !(a == b);
        }
    }

    /// <summary>Anything with an identifier and a display name.</summary>
    public interface IIDdBase
    {
        /// <summary>Unique identifier.</summary>
        string Identifier { get; set; }

        /// <summary>Name for display.</summary>
        string DisplayName { get; set; }
    }

    /// <summary>Base of identified objects: identifier, display name and free user data.</summary>
    public abstract class IDdBaseModel : HoneybeeObject, IIDdBase
    {
        /// <summary>Unique identifier.</summary>
        [JsonProperty(Order = -9)]
        public string Identifier { get; set; }

        /// <summary>Name for display.</summary>
        [JsonProperty(Order = -8)]
        public string DisplayName { get; set; }

        /// <summary>Free data (a JSON object, a dictionary or a string).</summary>
        [JsonProperty(Order = -7)]
        public object UserData { get; set; }
    }

    /// <summary>A value that is one of several schema types; JSON picks the alternative by its `type` field.</summary>
    [JsonConverter(typeof(AnyOfConverter))]
    public abstract class AnyOf
    {
        /// <summary>The wrapped object.</summary>
        public object Obj { get; set; }

        /// <summary>The types this value may hold.</summary>
        [JsonIgnore]
        internal abstract Type[] AllowedTypes { get; }

        /// <summary>Checks the value is one of the allowed types.</summary>
        protected static T Wrap<T>(object obj) where T : AnyOf, new()
        {
            var a = new T();
            if (obj != null && !a.AllowedTypes.Any(t => t.IsInstanceOfType(obj)))
                throw new ArgumentException($"{obj.GetType().Name} is not one of {string.Join(", ", a.AllowedTypes.Select(t => t.Name))}");
            a.Obj = obj;
            return a;
        }
    }

    /// <summary>One of two types.</summary>
    public class AnyOf<T1, T2> : AnyOf
    {
        /// <inheritdoc/>
        internal override Type[] AllowedTypes => new[] { typeof(T1), typeof(T2) };

        /// <summary>From the first alternative.</summary>
        public static implicit operator AnyOf<T1, T2>(T1 v) => Wrap<AnyOf<T1, T2>>(v);

        /// <summary>From the second alternative.</summary>
        public static implicit operator AnyOf<T1, T2>(T2 v) => Wrap<AnyOf<T1, T2>>(v);
    }

    /// <summary>One of four types.</summary>
    public class AnyOf<T1, T2, T3, T4> : AnyOf
    {
        /// <inheritdoc/>
        internal override Type[] AllowedTypes => new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) };

        /// <summary>From the first alternative.</summary>
        public static implicit operator AnyOf<T1, T2, T3, T4>(T1 v) => Wrap<AnyOf<T1, T2, T3, T4>>(v);

        /// <summary>From the second alternative.</summary>
        public static implicit operator AnyOf<T1, T2, T3, T4>(T2 v) => Wrap<AnyOf<T1, T2, T3, T4>>(v);

        /// <summary>From the third alternative.</summary>
        public static implicit operator AnyOf<T1, T2, T3, T4>(T3 v) => Wrap<AnyOf<T1, T2, T3, T4>>(v);

        /// <summary>From the fourth alternative.</summary>
        public static implicit operator AnyOf<T1, T2, T3, T4>(T4 v) => Wrap<AnyOf<T1, T2, T3, T4>>(v);
    }

    /// <summary>Writes an AnyOf as its wrapped object; reads it back as the class named by `type` (kept as is if unknown).</summary>
    internal class AnyOfConverter : JsonConverter
    {
        /// <inheritdoc/>
        public override bool CanConvert(Type objectType) => typeof(AnyOf).IsAssignableFrom(objectType);

        /// <inheritdoc/>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ((AnyOf)value).Obj);
        }

        /// <inheritdoc/>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var token = JToken.Load(reader);
            var result = (AnyOf)Activator.CreateInstance(objectType);
            if (!(token is JObject obj) || obj["type"] == null)
            {
                result.Obj = token.ToObject(result.AllowedTypes[0], serializer);
                return result;
            }
            result.Obj = OtherSchemaObject.Read(obj, typeof(HoneybeeObject), serializer);
            if (!result.AllowedTypes.Any(t => t.IsInstanceOfType(result.Obj)) && !(result.Obj is OtherSchemaObject))
                throw new JsonSerializationException($"{result.Obj.GetType().Name} is not one of {string.Join(", ", result.AllowedTypes.Select(t => t.Name))}");
            return result;
        }
    }
}
