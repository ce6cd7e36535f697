// Small working replacement for LitJson (JsonData, JsonMapper) on System.Text.Json.
// A missing key reads as null, as the code expects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LitJson
{
    /// <summary>
    /// Keeps JSON as typed nodes, with an object's keys held in insertion order beside its
    /// dictionary, and converts them to and from System.Text.Json; JsonMapper sends other types
    /// through the serializer with a converter for JsonData.
    /// </summary>
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public partial class JsonData : IEnumerable
    {
        JsonType type;
        object value;
        Dictionary<string, JsonData> obj;
        List<string> keys;
        List<JsonData> list;

        public JsonData() { }
        public JsonData(string v) { type = JsonType.String; value = v; }
        public JsonData(int v) { type = JsonType.Int; value = v; }
        public JsonData(long v) { type = JsonType.Long; value = v; }
        public JsonData(double v) { type = JsonType.Double; value = v; }
        public JsonData(bool v) { type = JsonType.Boolean; value = v; }

        public JsonType GetJsonType() => type;
        public void SetJsonType(JsonType t)
        {
            type = t;
            if (t == JsonType.Object) { obj = new Dictionary<string, JsonData>(); keys = new List<string>(); }
            if (t == JsonType.Array) list = new List<JsonData>();
        }
        public bool IsObject => type == JsonType.Object;
        public bool IsArray => type == JsonType.Array;
        public bool IsString => type == JsonType.String;
        public bool IsInt => type == JsonType.Int;
        public bool IsLong => type == JsonType.Long;
        public bool IsDouble => type == JsonType.Double;
        public bool IsBoolean => type == JsonType.Boolean;

        /// <summary>
        /// A value that is neither array nor object counts 0 here, where LitJson throws
        /// InvalidOperationException for a node that is not a collection.
        /// </summary>
        public int Count => IsArray ? list.Count : IsObject ? obj.Count : 0;
        public ICollection<string> Keys { get { Ensure(JsonType.Object); return keys; } }
        public bool ContainsKey(string key) => IsObject && obj.ContainsKey(key);

        public JsonData this[string key]
        {
            get => IsObject && obj.TryGetValue(key, out var v) ? v : null;
            set { Ensure(JsonType.Object); if (!obj.ContainsKey(key)) keys.Add(key); obj[key] = value; }
        }
        public JsonData this[int index]
        {
            get => IsArray ? list[index] : obj[keys[index]];
            set { if (IsArray) list[index] = value; else obj[keys[index]] = value; }
        }
        public int Add(object v) { Ensure(JsonType.Array); list.Add(Wrap(v)); return list.Count - 1; }
        public void Clear() { if (IsArray) list.Clear(); if (IsObject) { obj.Clear(); keys.Clear(); } }

        void Ensure(JsonType t) { if (type != t) { if (type != JsonType.None) throw new InvalidOperationException("JsonData is not " + t); SetJsonType(t); } }

        static JsonData Wrap(object v) => v switch
        {
            null => null,
            JsonData d => d,
            string s => new JsonData(s),
            int i => new JsonData(i),
            long l => new JsonData(l),
            bool b => new JsonData(b),
            float f => new JsonData((double)f),
            double d2 => new JsonData(d2),
            _ => JsonMapper.ToObject(JsonMapper.ToJson(v)),
        };

        public IEnumerator GetEnumerator() =>
            IsArray ? list.GetEnumerator() : IsObject ? keys.Select(k => new KeyValuePair<string, JsonData>(k, obj[k])).GetEnumerator() : Enumerable.Empty<object>().GetEnumerator();

        public static implicit operator JsonData(string v) => new JsonData(v);
        public static implicit operator JsonData(int v) => new JsonData(v);
        public static implicit operator JsonData(long v) => new JsonData(v);
        public static implicit operator JsonData(double v) => new JsonData(v);
        public static implicit operator JsonData(bool v) => new JsonData(v);
        /// <summary>
        /// Gives null for a null or non-string node, where LitJson throws on a node that does not
        /// hold a string.
        /// </summary>
        public static explicit operator string(JsonData d) => d?.value as string;
        /// <summary>
        /// Converts whatever value is held, so a string such as "12" or a double also becomes an
        /// int, where LitJson throws InvalidCastException unless the node holds an int.
        /// </summary>
        public static explicit operator int(JsonData d) => Convert.ToInt32(d.value, CultureInfo.InvariantCulture);
        public static explicit operator long(JsonData d) => Convert.ToInt64(d.value, CultureInfo.InvariantCulture);
        public static explicit operator double(JsonData d) => Convert.ToDouble(d.value, CultureInfo.InvariantCulture);
        public static explicit operator bool(JsonData d) => (bool)d.value;

        /// <summary>
        /// An uninitialized node prints as an empty string, where LitJson prints "Uninitialized
        /// JsonData".
        /// </summary>
        public override string ToString() => type switch
        {
            JsonType.String => (string)value,
            JsonType.Double => ((double)value).ToString("R", CultureInfo.InvariantCulture),
            JsonType.Object or JsonType.Array => ToJson(),
            JsonType.None => "",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };

        public string ToJson() => ToNode()?.ToJsonString(JsonMapper.Options) ?? "null";

        internal JsonNode ToNode() => type switch
        {
            JsonType.Object => new JsonObject(keys.Select(k => new KeyValuePair<string, JsonNode>(k, obj[k]?.ToNode()))),
            JsonType.Array => new JsonArray(list.Select(x => x?.ToNode()).ToArray()),
            JsonType.String => JsonValue.Create((string)value),
            JsonType.Int => JsonValue.Create((int)value),
            JsonType.Long => JsonValue.Create((long)value),
            JsonType.Double => JsonValue.Create((double)value),
            JsonType.Boolean => JsonValue.Create((bool)value),
            _ => null,
        };

        internal static JsonData FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JsonData(); o.SetJsonType(JsonType.Object);
                    foreach (var p in e.EnumerateObject()) o[p.Name] = FromElement(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JsonData(); a.SetJsonType(JsonType.Array);
                    foreach (var x in e.EnumerateArray()) a.list.Add(FromElement(x));
                    return a;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.Number:
                    if (e.TryGetInt32(out var i)) return new JsonData(i);
                    if (e.TryGetInt64(out var l)) return new JsonData(l);
                    return new JsonData(e.GetDouble());
                case JsonValueKind.True: return new JsonData(true);
                case JsonValueKind.False: return new JsonData(false);
                default: return null;
            }
        }
    }

    public static partial class JsonMapper
    {
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            ReferenceHandler = ReferenceHandler.IgnoreCycles,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonDataConverter() },
        };

        public static JsonData ToObject(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return JsonData.FromElement(doc.RootElement);
        }
        public static T ToObject<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
        public static string ToJson(object obj) => obj is JsonData d ? d.ToJson() : JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), Options);

        sealed class JsonDataConverter : JsonConverter<JsonData>
        {
            public override JsonData Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using var doc = JsonDocument.ParseValue(ref reader);
                return JsonData.FromElement(doc.RootElement);
            }
            public override void Write(Utf8JsonWriter writer, JsonData value, JsonSerializerOptions options) =>
                (value.ToNode() ?? JsonValue.Create((string)null))?.WriteTo(writer, options);
        }
    }
}
