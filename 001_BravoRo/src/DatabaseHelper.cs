/*
 * Turns a list of objects into the text of one SQL INSERT by reflection. The columns come from the
 * first object's public instance properties, and each object adds one quoted VALUES tuple.
 * Properties marked Ignore or SkipBuild are left out of both the columns and the values. Nothing
 * is executed here: callers run the returned string, and an empty string means there were no
 * objects or no properties.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleSQL;
using System;
using System.Globalization;

/// <summary>
/// Builds one INSERT with a VALUES row per object, so many rows go in one statement (a VALUES list,
/// unlike a chain of UNIONs, has no limit on its rows).
/// </summary>
public class DatabaseHelper
{
    /// <summary>
    /// Wraps the single object in a one-item list and reuses the list overload.
    /// </summary>
    public static string BuildInsertStatement<T>(string tableName, T obj) where T : new()
    {
        return BuildInsertStatement(tableName, new List<T>() { obj });
    }

    public static string BuildInsertStatement<T>(string tableName, List<T> objects) where T : new()
    {
        if (objects.Count == 0)
        {
            Debug.LogError("No objects supplied!");
            return string.Empty;
        }

        var fields = objects[0].GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        if (fields == null || fields.Length == 0)
        {
            Debug.LogWarning("No fields to check for class: " + objects[0].GetType().Name);
            return string.Empty;
        }
        // skipNames records the names dropped from the column list, so the value loop can drop the
        // same names for every object and keep values aligned with columns.
        var skipNames = new List<string>();
        string columnNames = string.Empty;
        foreach (var info in fields)
        {
            if (DoSkipMember(info))
            {
                skipNames.Add(info.Name);
                continue;
            }

            columnNames += info.Name + ",";
        }
        // Cuts the trailing comma, so "id,name," becomes "id,name".
        columnNames = columnNames.Substring(0, columnNames.LastIndexOf(','));

        var select = string.Empty;
        bool first = true;
        foreach (var t in objects)
        {
            select += first ? " (" : ", (";
            fields = t.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            // Each value is wrapped in double quotes, and any double quote inside a value is
            // turned into a single quote so it cannot end the wrapping quotes.
            foreach (var field in fields)
            {
                if (skipNames.Contains(field.Name)) {
                    continue;
                }

                select += '"' + FormatValue(field.GetValue(t, null)).Replace("\"", "\'") + "\",";
            }
            // Cuts the tuple's last comma and closes it: two objects with a=1, b=true and a=2,
            // b=false give ("1","1") followed by , ("2","0").
            select = select.Substring(0, select.LastIndexOf(',')) + ")\n";
            first = false;
        }

        // DISTINCT drops rows that are exact duplicates.
        return string.Format("INSERT INTO {0} ({1}) SELECT DISTINCT * FROM (VALUES{2})", tableName, columnNames, select);
    }

    /// <summary>
    /// Booleans become "1" or "0". Anything else uses the invariant culture, so 1.5f is written
    /// "1.5" whatever the device locale, and a null value gives an empty string.
    /// </summary>
    private static string FormatValue(object value)
    {
        if (value is bool)
            return (bool)value ? "1" : "0";
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// GetCustomAttributes(true) also looks at inherited attributes, and either of the two markers
    /// is enough to skip the member.
    /// </summary>
    private static bool DoSkipMember(System.Reflection.MemberInfo info)
    {
        object[] attributes = info.GetCustomAttributes(true);
        foreach (var attr in attributes)
        {
            if (attr is IgnoreAttribute || attr is SkipBuildAttribute)
                return true;
        }

        return false;
    }
}
