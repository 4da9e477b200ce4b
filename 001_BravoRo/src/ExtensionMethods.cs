using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods used across the game (lists, vectors, transforms, strings).
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Gets a random element of the list. An empty list throws, or gives the default value when throwIfEmpty is false.
    /// </summary>
    public static T RandomElement<T>(this IList<T> list, bool throwIfEmpty = true)
    {
        if (list == null || list.Count == 0)
        {
            if (throwIfEmpty)
            {
                throw new ArgumentException("RandomElement: the list is empty!");
            }
            return default(T);
        }

        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    /// <summary>
    /// Converts every element of the list to another type.
    /// </summary>
    public static List<TOut> ChangeType<TIn, TOut>(this List<TIn> list)
    {
        List<TOut> result = new List<TOut>(list.Count);
        foreach (TIn item in list)
        {
            result.Add((TOut)Convert.ChangeType(item, typeof(TOut)));
        }
        return result;
    }

    /// <summary>
    /// Rotates the vector by the given angle in degrees (counter-clockwise is positive).
    /// </summary>
    public static Vector2 Rotate(this Vector2 vector, float degrees)
    {
        return MathHelper.RotateVector(vector, degrees * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Resets the local position, rotation and scale of the transform.
    /// </summary>
    public static void Reset(this Transform transform)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Gets the edit (Levenshtein) distance between two strings.
    /// </summary>
    public static int Distance(this string source, string target)
    {
        if (string.IsNullOrEmpty(source))
        {
            return string.IsNullOrEmpty(target) ? 0 : target.Length;
        }
        if (string.IsNullOrEmpty(target))
        {
            return source.Length;
        }

        int[] previous = new int[target.Length + 1];
        int[] current = new int[target.Length + 1];
        for (int j = 0; j <= target.Length; ++j)
        {
            previous[j] = j;
        }

        for (int i = 1; i <= source.Length; ++i)
        {
            current[0] = i;
            for (int j = 1; j <= target.Length; ++j)
            {
                int cost = source[i - 1] == target[j - 1] ? 0 : 1;
                current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
            }
            int[] swap = previous;
            previous = current;
            current = swap;
        }

        return previous[target.Length];
    }
}
