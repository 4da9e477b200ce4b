/*
 * Extension methods that hand JSON encoding and decoding to MiniJSON.
 */
using System.Collections;
using System.Collections.Generic;

public static class MiniJsonExtensions
{

    public static string toJson(this Hashtable obj)
    {
        return MiniJSON.jsonEncode(obj);
    }

    public static string toJson(this Dictionary<string, string> obj)
    {
        return MiniJSON.jsonEncode(obj);
    }

    public static ArrayList arrayListFromJson(this string json)
    {
        // The as cast gives null when the decoded value is not of the requested collection type.
        return MiniJSON.jsonDecode(json) as ArrayList;
    }

    public static Hashtable hashtableFromJson(this string json)
    {
        return MiniJSON.jsonDecode(json) as Hashtable;
    }
}
