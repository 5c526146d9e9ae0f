using System;
using System.Collections;
using System.Linq;

/// <summary>
/// Small helpers over collections and strings that the operations and the pages share.
/// </summary>
public static class AxExtensions
{
    /// <summary>True when an item of the (non-generic) collection matches the predicate.</summary>
    public static bool Exists<TCollection, TItem>(this TCollection collection, Func<TItem, bool> predicate) where TCollection : IEnumerable
    {
        return collection != null && collection.Cast<TItem>().Any(predicate);
    }

    /// <summary>True when an item of the typed collection matches the predicate.</summary>
    public static bool Exists<TItem>(this System.Collections.Generic.IEnumerable<TItem> collection, Func<TItem, bool> predicate)
    {
        return collection != null && collection.Any(predicate);
    }

    /// <summary>True for null or empty text.</summary>
    public static bool IsNullOrEmpty(string value)
    {
        return string.IsNullOrEmpty(value);
    }
}
