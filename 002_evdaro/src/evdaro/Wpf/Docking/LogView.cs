/*
 * Shows the default log in a docked list with its sticky entries above. The view listens to the
 * log only between OnOpened and OnClosed. Each log event is queued onto the view's dispatcher, and
 * new entries are inserted at index 0.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using evdaro.Competition;
using evdaro.Logging;

namespace evdaro.Wpf.Docking;

public class TimeDoubleClickedEventArgs : EventArgs
{
    public Time Timestamp { get; init; } = new();
}

/// <summary>
/// Lists the entries of the default log, newest first, under its sticky entries. A double click
/// on an entry raises <see cref="TimeDoubleClicked"/> with the entry's time.
/// </summary>
public class LogView : UserControl, IDockingView
{
    /// <summary>
    /// Static, so subscribers hear double clicks from every LogView; the sender is the view that
    /// raised it.
    /// </summary>
    public static event EventHandler<TimeDoubleClickedEventArgs>? TimeDoubleClicked;

    private readonly ObservableCollection<LogEntry> _entries = new();
    private readonly ItemsControl _stickyLogs = new() { Margin = new Thickness(2) };
    private Logging.Logging? _log;

    public LogView()
    {
        // The Time column shows, for example, 14:03:07.250.
        var list = new ListView { ItemsSource = _entries, View = new GridView { Columns = { Column("Time", nameof(LogEntry.Timestamp), "HH:mm:ss.fff"), Column("Type", nameof(LogEntry.Type)), Column("Message", nameof(LogEntry.Message)) } } };
        list.MouseDoubleClick += (_, _) =>
        {
            if (list.SelectedItem is LogEntry entry)
                TimeDoubleClicked?.Invoke(this, new TimeDoubleClickedEventArgs { Timestamp = Time.FromDateTime(entry.Timestamp) });
        };
        // Each sticky entry is a bold TextBlock bound to the item itself (a Binding with no path),
        // so it shows the item's text.
        _stickyLogs.ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(TextBlock)) };
        _stickyLogs.ItemTemplate.VisualTree.SetBinding(TextBlock.TextProperty, new Binding());
        _stickyLogs.ItemTemplate.VisualTree.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        // Docked on top and added first, so the list after it fills the remaining space.
        DockPanel.SetDock(_stickyLogs, Dock.Top);
        Content = new DockPanel { Children = { _stickyLogs, list } };
    }

    private static GridViewColumn Column(string header, string path, string? format = null) =>
        new() { Header = header, DisplayMemberBinding = new Binding(path) { StringFormat = format } };

    public string Title => "Log";

    public ImageSource Icon => null!;

    public void OnOpened()
    {
        _log = Logging.Logging.Default;
        if (_log == null)
            return;
        _log.EntryAdded += Log_EntryAdded;
        _log.StickyLogsChanged += Log_StickyLogsChanged;
        // Inserting at index 0 reverses the order of Entries, the same way each later entry lands
        // on top.
        foreach (var entry in _log.Entries)
            _entries.Insert(0, entry);
        // Called directly so the sticky entries present at opening show without waiting for a
        // change.
        Log_StickyLogsChanged(null, EventArgs.Empty);
    }

    public void OnClosed()
    {
        if (_log == null)
            return;
        // Unsubscribing stops the log from updating a closed view.
        _log.EntryAdded -= Log_EntryAdded;
        _log.StickyLogsChanged -= Log_StickyLogsChanged;
        _log = null;
    }

    /// <summary>
    /// BeginInvoke queues the insert on the view's thread, where the collection bound to the
    /// ListView is changed.
    /// </summary>
    private void Log_EntryAdded(object? sender, LogEntry entry) => Dispatcher.BeginInvoke(() => _entries.Insert(0, entry));

    private void Log_StickyLogsChanged(object? sender, EventArgs e)
    {
        // The copy is taken now, so the queued update uses a fixed list; after OnClosed it is null
        // and clears the list.
        var stickyLogs = _log?.StickyLogs.ToList();
        Dispatcher.BeginInvoke(() => _stickyLogs.ItemsSource = stickyLogs);
    }
}
