// Stand-in for the Syncfusion data grid (Syncfusion.UI.Xaml.Grid; paid, not served): SfDataGrid on
// WPF's DataGrid with the members, events, column types and helpers that 004 uses. A row index here is
// the record's index in the grid's Items, a column index the column's display index.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public class SfDataGrid : DataGrid
    {
        public SfDataGrid()
        {
            // Like the Syncfusion grid: read-only, no deleting and no new-record row unless switched on.
            IsReadOnly = true;
            CanUserDeleteRows = false;
            CanUserAddRows = false;
        }

        public bool AllowEditing { get => !IsReadOnly; set => IsReadOnly = !value; }

        /// <summary>The Delete key removes the selected records (the grid is read-only for WPF's own delete).</summary>
        public bool AllowDeleting { get; set; }

        /// <summary>Comparers for columns, by the column's SortMemberPath.</summary>
        public Collection<SortComparer> SortComparers { get; } = [];

        public new event EventHandler<GridSelectionChangedEventArgs>? SelectionChanged;

        /// <summary>Raised once a committed cell edit has been written to the record.</summary>
        public event EventHandler<CurrentCellEndEditEventArgs>? CurrentCellEndEdit;

        /// <summary>Raised before the selected records are deleted; Cancel keeps them.</summary>
        public event EventHandler<RecordDeletingEventArgs>? RecordDeleting;

        public void ScrollInView(RowColumnIndex index)
        {
            if (index.RowIndex < 0 || index.RowIndex >= Items.Count)
                return;
            var column = Columns.FirstOrDefault(c => c.DisplayIndex == index.ColumnIndex);
            if (column == null)
                ScrollIntoView(Items[index.RowIndex]);
            else
                ScrollIntoView(Items[index.RowIndex], column);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            if (e.Cancel || e.EditAction != DataGridEditAction.Commit)
                return;
            var index = new RowColumnIndex(e.Row.GetIndex(), e.Column.DisplayIndex);
            // The cell writes its value to the record after this event.
            Dispatcher.InvokeAsync(() => CurrentCellEndEdit?.Invoke(this, new CurrentCellEndEditEventArgs(index)));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!AllowDeleting || e.Key != Key.Delete || SelectedItems.Count == 0 || e.OriginalSource is TextBox)
            {
                base.OnPreviewKeyDown(e);
                return;
            }

            // The handler may remove the records from the source itself; what is left is removed here.
            var items = SelectedItems.Cast<object>().ToList();
            var args = new RecordDeletingEventArgs(items);
            RecordDeleting?.Invoke(this, args);
            if (!args.Cancel && ItemsSource is IList source)
                foreach (var item in items.Where(source.Contains))
                    source.Remove(item);
            e.Handled = true;
        }

        protected override void OnSorting(DataGridSortingEventArgs e)
        {
            var comparer = SortComparers.FirstOrDefault(s => s.PropertyName == e.Column.SortMemberPath)?.Comparer;
            if (comparer == null || CollectionViewSource.GetDefaultView(ItemsSource) is not ListCollectionView view)
            {
                base.OnSorting(e);
                return;
            }
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            foreach (var column in Columns)
                column.SortDirection = null;
            e.Column.SortDirection = direction;
            if (comparer is ISortDirection sortDirection)
                sortDirection.SortDirection = direction;
            view.CustomSort = Comparer<object>.Create(comparer.Compare);
            e.Handled = true;
        }
    }

    public class GridSelectionChangedEventArgs : EventArgs;

    public class CurrentCellEndEditEventArgs(RowColumnIndex rowColumnIndex) : EventArgs
    {
        public RowColumnIndex RowColumnIndex { get; } = rowColumnIndex;
    }

    public class RecordDeletingEventArgs(List<object> items) : CancelEventArgs
    {
        public List<object> Items { get; } = items;
    }

    /// <summary>A text column bound to the record's MappingName property.</summary>
    public class GridTextColumn : DataGridTextColumn
    {
        public string MappingName
        {
            get => SortMemberPath;
            set
            {
                SortMemberPath = value;
                Binding = new Binding(value);
            }
        }

        public string HeaderText { get => Header as string ?? ""; set => Header = value; }

        public bool AllowEditing { get => !IsReadOnly; set => IsReadOnly = !value; }
    }

    /// <summary>A date-time column shown in CustomPattern (a .NET date-time format).</summary>
    public class GridDateTimeColumn : GridTextColumn
    {
        private string _customPattern = "";

        public string CustomPattern
        {
            get => _customPattern;
            set
            {
                _customPattern = value;
                Binding = new Binding(MappingName) { StringFormat = value };
            }
        }
    }
}

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    public static class SelectionHelper
    {
        /// <summary>The record shown in the row, or null when there is none.</summary>
        public static object? GetRecordAtRowIndex(SfDataGrid grid, int rowIndex) =>
            rowIndex >= 0 && rowIndex < grid.Items.Count ? grid.Items[rowIndex] : null;
    }

    public static class GridIndexResolver
    {
        /// <summary>The row that shows the record, or -1 when it is not shown.</summary>
        public static int ResolveToRowIndex(SfDataGrid grid, object record) => grid.Items.IndexOf(record);

        /// <summary>The first data column.</summary>
        public static int ResolveToStartColumnIndex(SfDataGrid grid) => 0;
    }
}

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public readonly record struct RowColumnIndex(int RowIndex, int ColumnIndex);
}
