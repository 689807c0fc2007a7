// Stand-in for the System.Net.Json library the game was built with: a JSON tree (objects, arrays,
// strings, numbers, booleans) that the game parses server answers into and builds requests from.
// Parsing and writing are handed on to System.Text.Json. Only the members src/ calls are here.
//
// Conventions, chosen from how src/ uses them:
// - GetValue() returns the node itself, whose ToString() is the plain value text, so the game's
//   GetValue().ToString() feeds int.Parse/float.Parse/bool.Parse and comparisons like == "True".
// - A value's ToString() is its plain text: strings as they are, numbers in invariant culture with
//   no decimal part when whole ("3", "1.5"), booleans "True"/"False". A collection's ToString() is
//   its JSON text ({...} or [...]), which the game sends over the network.
// - The indexer gives null for a missing key. A JSON null is an empty JsonObjectCollection whose
//   GetValue() is null (User.cs: petInfo != null && petInfo.GetValue() != null;
//   slobby_sceneMaker.cs: jsonData["roomServer"].GetValue() != null).

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace System.Net.Json
{
    public abstract class JsonObject
    {
        public string Name { get; set; }

        public virtual object GetValue()
        {
            return this;
        }

        internal abstract void Write(Utf8JsonWriter writer);

        // The JSON text of this node without its name (a document of its own).
        internal string ToJson()
        {
            var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    public class JsonStringValue : JsonObject
    {
        public string Value { get; set; }

        public JsonStringValue()
        {
        }

        public JsonStringValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            if (Value == null) writer.WriteNullValue();
            else writer.WriteStringValue(Value);
        }

        public override string ToString()
        {
            return Value ?? string.Empty;
        }
    }

    public class JsonNumericValue : JsonObject
    {
        private readonly double value;

        public JsonNumericValue(double value)
        {
            this.value = value;
        }

        public JsonNumericValue(string name, double value)
        {
            Name = name;
            this.value = value;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            // JSON has no NaN or infinity.
            writer.WriteNumberValue(double.IsFinite(value) ? value : 0);
        }

        public override string ToString()
        {
            if (Math.Floor(value) == value && Math.Abs(value) < 9e18)
                return ((long)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    public class JsonBooleanValue : JsonObject
    {
        private readonly bool value;

        public JsonBooleanValue(string name, bool value)
        {
            Name = name;
            this.value = value;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteBooleanValue(value);
        }

        public override string ToString()
        {
            return value ? "True" : "False";
        }
    }

    public abstract class JsonCollection : JsonObject, IEnumerable<JsonObject>
    {
        protected readonly List<JsonObject> items = new List<JsonObject>();

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(JsonObject item)
        {
            items.Add(item);
        }

        public IEnumerator<JsonObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public override string ToString()
        {
            return ToJson();
        }
    }

    public class JsonObjectCollection : JsonCollection
    {
        // Set for a JSON null read by the parser.
        internal bool isNull;

        public JsonObjectCollection()
        {
        }

        public JsonObjectCollection(string name)
        {
            Name = name;
        }

        // The member with this name, or null when there is none.
        public JsonObject this[string name]
        {
            get
            {
                foreach (JsonObject item in items)
                {
                    if (item != null && item.Name == name) return item;
                }
                return null;
            }
        }

        public override object GetValue()
        {
            return isNull ? null : this;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            if (isNull)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            foreach (JsonObject item in items)
            {
                if (item == null) continue;
                writer.WritePropertyName(item.Name ?? string.Empty);
                item.Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    public class JsonArrayCollection : JsonCollection
    {
        public JsonArrayCollection()
        {
        }

        public JsonArrayCollection(string name)
        {
            Name = name;
        }

        public JsonArrayCollection(string name, IEnumerable<JsonObject> items)
        {
            Name = name;
            this.items.AddRange(items);
        }

        public JsonObject this[int index]
        {
            get { return items[index]; }
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JsonObject item in items)
            {
                if (item == null) writer.WriteNullValue();
                else item.Write(writer);
            }
            writer.WriteEndArray();
        }
    }

    public class JsonTextParser
    {
        // Parses JSON text into a tree; throws System.Text.Json.JsonException on bad text.
        public JsonObject Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text ?? string.Empty))
            {
                return Convert(null, document.RootElement);
            }
        }

        private static JsonObject Convert(string name, JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObjectCollection(name);
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj.Add(Convert(property.Name, property.Value));
                    }
                    return obj;
                case JsonValueKind.Array:
                    var array = new JsonArrayCollection(name);
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(Convert(null, item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JsonStringValue(name, element.GetString());
                case JsonValueKind.Number:
                    return new JsonNumericValue(name, element.GetDouble());
                case JsonValueKind.True:
                    return new JsonBooleanValue(name, true);
                case JsonValueKind.False:
                    return new JsonBooleanValue(name, false);
                default:
                    return new JsonObjectCollection(name) { isNull = true };
            }
        }
    }
}
