using System.Collections;
using System.Text.Json;

namespace evdaro.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// A copy made through JSON of the object's runtime type, so a copy of an interface-typed
    /// value keeps its concrete type.
    /// </summary>
    public static T DeepCopy<T>(this T value)
    {
        if (value is null)
            return value;
        var type = value.GetType();
        return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(value, type), type)!;
    }

    /// <summary>
    /// True when a public property of the two differs. Nested objects and list items are compared
    /// the same way down to <paramref name="depth"/> levels; values and strings by Equals.
    /// </summary>
    public static bool HasChangesWith<T>(this T value, T other, int depth) => Differ(value, other, depth);

    private static bool Differ(object? a, object? b, int depth)
    {
        if (a is null || b is null)
            return !(a is null && b is null);
        var type = a.GetType();
        if (type != b.GetType())
            return true;
        if (type.IsValueType || a is string)
            return !a.Equals(b);
        if (depth <= 0)
            return false;
        if (a is IEnumerable listA && b is IEnumerable listB)
        {
            var itemsA = listA.Cast<object?>().ToList();
            var itemsB = listB.Cast<object?>().ToList();
            return itemsA.Count != itemsB.Count || itemsA.Where((item, i) => Differ(item, itemsB[i], depth - 1)).Any();
        }
        return type.GetProperties()
                   .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                   .Any(p => Differ(p.GetValue(a), p.GetValue(b), depth - 1));
    }
}
