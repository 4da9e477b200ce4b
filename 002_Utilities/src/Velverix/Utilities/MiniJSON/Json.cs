/*
 * Deserialize parses with JsonDocument, and ToObject then walks the element tree recursively, so
 * nested objects and arrays become nested dictionaries and lists. Serialize hands the value
 * straight to JsonSerializer.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Velverix.Utilities.MiniJSON
{
    /// <summary>
    /// JSON text to and from Dictionary&lt;string, object&gt; / List&lt;object&gt; / string / long / double /
    /// bool / null, handed on to System.Text.Json.
    /// </summary>
    public static class Json
    {
        /// <summary>Returns null when the text is not valid JSON.</summary>
        public static object Deserialize(string json)
        {
            // JsonDocument.Parse throws ArgumentNullException on null, which the JsonException
            // catch below would not cover.
            if (json == null)
            {
                return null;
            }
            try
            {
                // The document is disposed on leaving this block, so ToObject copies every value
                // out of it before returning.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            // Declaring the value as object makes the serializer use its runtime type, so a
            // dictionary or list is written with its contents.
            return JsonSerializer.Serialize<object>(obj);
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> table = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // If a key repeats, the indexer overwrites it, so the last value wins.
                        table[property.Name] = ToObject(property.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    // Text with a dot or exponent stays a double even when it is whole: 2.0 and
                    // 1e3 give double, while 42 gives long. An integer outside long's range fails
                    // TryGetInt64 and also becomes a double.
                    if (element.GetRawText().IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out integer))
                    {
                        return integer;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null ends up here.
                default:
                    return null;
            }
        }
    }
}
