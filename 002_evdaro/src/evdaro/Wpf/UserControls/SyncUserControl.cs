using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using evdaro.Competition;

namespace evdaro.Wpf.UserControls;

/// <summary>
/// Shows the local clock and, newest first, each time a timing device sends next to the local
/// clock at its arrival and their difference. While loaded it is the <see cref="Instance"/> that
/// the timing code hands its times to.
/// </summary>
public class SyncUserControl : UserControl
{
    private sealed record Entry(Time Device, Time Local)
    {
        public string Difference => (Device.ToDateTime() - Local.ToDateTime()).TotalSeconds.ToString("+0.000 s;-0.000 s;0.000 s", CultureInfo.CurrentCulture);
    }

    public static SyncUserControl? Instance { get; private set; }

    private readonly ObservableCollection<Entry> _entries = new();

    public SyncUserControl()
    {
        var clock = new TextBlock { FontSize = 28, Margin = new Thickness(8) };
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        timer.Tick += (_, _) => clock.Text = "Local clock: " + Clock.Now;
        var list = new ListView
        {
            ItemsSource = _entries,
            MinHeight = 300,
            View = new GridView
            {
                Columns =
                {
                    new GridViewColumn { Header = "Device time", DisplayMemberBinding = new Binding(nameof(Entry.Device)), Width = 200 },
                    new GridViewColumn { Header = "Local clock", DisplayMemberBinding = new Binding(nameof(Entry.Local)), Width = 200 },
                    new GridViewColumn { Header = "Difference", DisplayMemberBinding = new Binding(nameof(Entry.Difference)), Width = 150 },
                },
            },
        };
        DockPanel.SetDock(clock, Dock.Top);
        Content = new DockPanel { Children = { clock, list } };
        Loaded += (_, _) =>
        {
            Instance = this;
            timer.Start();
        };
        Unloaded += (_, _) =>
        {
            if (Instance == this)
                Instance = null;
            timer.Stop();
        };
    }

    /// <summary>Takes a device time; callable from any thread. The local clock is read at once.</summary>
    public void OnImpulseOrPassingReceived(Time time)
    {
        var local = Clock.Now;
        Dispatcher.BeginInvoke(() => _entries.Insert(0, new Entry(time, local)));
    }
}
