using System;
using System.Collections.Generic;

/// <summary>
/// List-building forms of Select and Where over any sequence, dictionaries included; string helpers.
/// </summary>
public static class BFExtensions
{
    public static List<R> BFSelect<T, R>(this IEnumerable<T> items_, Func<T, R> selector_)
    {
        var result = new List<R>();
        foreach (var item in items_)
            result.Add(selector_(item));
        return result;
    }

    public static List<T> BFWhere<T>(this IEnumerable<T> items_, Func<T, bool> predicate_)
    {
        var result = new List<T>();
        foreach (var item in items_)
            if (predicate_(item))
                result.Add(item);
        return result;
    }

    /// <summary>
    /// The text with its first letter in upper case.
    /// </summary>
    public static string UCFirst(this string text_)
    {
        return string.IsNullOrEmpty(text_) ? text_ : char.ToUpperInvariant(text_[0]) + text_.Substring(1);
    }
}
