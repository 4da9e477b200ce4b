// Stand-in for prime31's MiniJSON (global class MiniJSON): JSON text to and from Hashtable / ArrayList /
// string / double / bool / null, handed on to System.Text.Json.
using System.Collections;
using System.Text.Json;

public partial class MiniJSON
{
    /// <summary>Returns null when the text is not valid JSON.</summary>
    public static object jsonDecode(string json)
    {
        if (json == null)
        {
            return null;
        }
        try
        {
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

    public static string jsonEncode(object json)
    {
        return JsonSerializer.Serialize<object>(json);
    }

    private static object ToObject(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    table[property.Name] = ToObject(property.Value);
                }
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(ToObject(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
