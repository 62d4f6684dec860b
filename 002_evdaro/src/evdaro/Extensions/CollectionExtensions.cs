using System.Collections.ObjectModel;

namespace evdaro.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Inserts the item behind the last one that does not sort after it, searching from the end,
    /// which is quick for items that mostly arrive in order; equal items keep their arrival order.
    /// </summary>
    public static void AddSortedFromBehind<T>(this ObservableCollection<T> collection, T item, IComparer<T> comparer)
    {
        var index = collection.Count;
        while (index > 0 && comparer.Compare(collection[index - 1], item) > 0)
            index--;
        collection.Insert(index, item);
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
            action(item);
    }

    /// <summary>
    /// The first item after <paramref name="current"/> that matches (searched from the start when
    /// <paramref name="current"/> is not listed), or null.
    /// </summary>
    public static T? NextOrNull<T>(this IList<T> items, T current, Func<T, bool> predicate) where T : class => items.Skip(items.IndexOf(current) + 1).FirstOrDefault(predicate);
}
