// Stand-in for Syncfusion.Data (paid, not served): the sort-direction contract of SyncfusionBibComparer,
// the column SortComparer that SfDataGrid.SortComparers holds, and ToObservableCollection.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Syncfusion.Data
{
    /// <summary>A comparer told the direction it sorts in (SfDataGrid sets it before sorting).</summary>
    public interface ISortDirection
    {
        ListSortDirection SortDirection { get; set; }
    }

    /// <summary>Sorts the records of the column bound to PropertyName with Comparer.</summary>
    public class SortComparer
    {
        public string PropertyName { get; set; } = "";

        public IComparer<object>? Comparer { get; set; }
    }
}

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>A new collection holding the items (changing one leaves the other as it is).</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);
    }
}
