// Stand-in for Syncfusion's DockingManager (Syncfusion is paid and not served), written from its
// callers (004 MainWindow.xaml, the evdaro DockingPanel): WPF TabControls docked left, right, bottom
// and in the centre, with splitters, a context menu on each tab to move it, and an XML dock state.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Syncfusion.Windows.Tools.Controls;

public enum DockSide { Tabbed, Left, Right, Bottom }

public class DockingManager : ContentControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header", typeof(object), typeof(DockingManager));
    public static readonly DependencyProperty SideInDockedModeProperty = DependencyProperty.RegisterAttached("SideInDockedMode", typeof(DockSide), typeof(DockingManager));

    public static object GetHeader(DependencyObject d) => d.GetValue(HeaderProperty);
    public static void SetHeader(DependencyObject d, object value) => d.SetValue(HeaderProperty, value);
    public static DockSide GetSideInDockedMode(DependencyObject d) => (DockSide)d.GetValue(SideInDockedModeProperty);
    public static void SetSideInDockedMode(DependencyObject d, DockSide value) => d.SetValue(SideInDockedModeProperty, value);

    private const double DefaultSideWidth = 320, DefaultBottomHeight = 220;

    private readonly Grid _grid = new();
    private readonly Dictionary<DockSide, TabControl> _regions = new();
    private readonly Dictionary<FrameworkElement, TabItem> _tabs = new();
    private readonly Dictionary<FrameworkElement, DockSide> _initialSides = new();
    private readonly double[] _sizes = { DefaultSideWidth, DefaultSideWidth, DefaultBottomHeight };

    /// <summary>The docked views; Header and SideInDockedMode (attached) place each one.</summary>
    public ObservableCollection<FrameworkElement> Children { get; } = new();

    public DockingManager()
    {
        // columns: left | splitter | centre | splitter | right; the centre column holds tabbed | splitter | bottom
        foreach (var _ in Enumerable.Range(0, 5))
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
        foreach (var _ in Enumerable.Range(0, 3))
            _grid.RowDefinitions.Add(new RowDefinition());
        AddRegion(DockSide.Left, 0, 0, 3);
        AddRegion(DockSide.Right, 0, 4, 3);
        AddRegion(DockSide.Tabbed, 0, 2, 1);
        AddRegion(DockSide.Bottom, 2, 2, 1);
        AddSplitter(0, 1, 3, GridResizeDirection.Columns);
        AddSplitter(0, 3, 3, GridResizeDirection.Columns);
        AddSplitter(1, 2, 1, GridResizeDirection.Rows);
        Content = _grid;
        Children.CollectionChanged += (_, e) =>
        {
            foreach (FrameworkElement child in e.NewItems ?? Array.Empty<FrameworkElement>())
                _initialSides[child] = GetSideInDockedMode(child);
            KeepSizes();
            Arrange();
        };
    }

    private void AddRegion(DockSide side, int row, int column, int rowSpan)
    {
        var tabs = new TabControl { TabStripPlacement = side == DockSide.Tabbed ? Dock.Top : Dock.Bottom };
        Grid.SetRow(tabs, row);
        Grid.SetColumn(tabs, column);
        Grid.SetRowSpan(tabs, rowSpan);
        _grid.Children.Add(tabs);
        _regions[side] = tabs;
    }

    private void AddSplitter(int row, int column, int rowSpan, GridResizeDirection direction)
    {
        var splitter = new GridSplitter { ResizeDirection = direction, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
        Grid.SetRow(splitter, row);
        Grid.SetColumn(splitter, column);
        Grid.SetRowSpan(splitter, rowSpan);
        _grid.Children.Add(splitter);
    }

    /// <summary>Puts every child into the region of its side, drops removed ones and hides empty regions.</summary>
    private void Arrange()
    {
        foreach (var removed in _tabs.Keys.Except(Children).ToList())
        {
            (_tabs[removed].Parent as TabControl)?.Items.Remove(_tabs[removed]);
            _tabs[removed].Content = null;
            _tabs.Remove(removed);
            _initialSides.Remove(removed);
        }
        foreach (var child in Children)
        {
            if (!_tabs.TryGetValue(child, out var tab))
            {
                tab = _tabs[child] = new TabItem { Content = child, ContextMenu = new ContextMenu() };
                foreach (var side in Enum.GetValues<DockSide>())
                {
                    var item = new MenuItem { Header = side == DockSide.Tabbed ? "Dock in centre" : $"Dock {side.ToString().ToLowerInvariant()}" };
                    item.Click += (_, _) => { KeepSizes(); SetSideInDockedMode(child, side); Arrange(); tab.IsSelected = true; };
                    tab.ContextMenu.Items.Add(item);
                }
            }
            tab.Header = GetHeader(child) ?? child.Name;
            var region = _regions[GetSideInDockedMode(child)];
            if (tab.Parent != region)
            {
                (tab.Parent as TabControl)?.Items.Remove(tab);
                region.Items.Add(tab);
            }
        }
        foreach (var tabs in _regions.Values)
        {
            tabs.Visibility = tabs.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (tabs.SelectedItem == null && tabs.Items.Count > 0)
                tabs.SelectedIndex = 0;
        }
        bool left = _regions[DockSide.Left].HasItems, right = _regions[DockSide.Right].HasItems, bottom = _regions[DockSide.Bottom].HasItems, centre = _regions[DockSide.Tabbed].HasItems;
        _grid.ColumnDefinitions[0].Width = new GridLength(left ? _sizes[0] : 0);
        _grid.ColumnDefinitions[1].Width = new GridLength(left ? 5 : 0);
        _grid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);
        _grid.ColumnDefinitions[3].Width = new GridLength(right ? 5 : 0);
        _grid.ColumnDefinitions[4].Width = new GridLength(right ? _sizes[1] : 0);
        _grid.RowDefinitions[0].Height = centre ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        _grid.RowDefinitions[1].Height = new GridLength(bottom && centre ? 5 : 0);
        _grid.RowDefinitions[2].Height = centre ? new GridLength(bottom ? _sizes[2] : 0) : new GridLength(1, GridUnitType.Star);
    }

    /// <summary>Takes over the sizes the user dragged the splitters to.</summary>
    private void KeepSizes()
    {
        if (_regions[DockSide.Left].HasItems && _grid.ColumnDefinitions[0].ActualWidth > 0) _sizes[0] = _grid.ColumnDefinitions[0].ActualWidth;
        if (_regions[DockSide.Right].HasItems && _grid.ColumnDefinitions[4].ActualWidth > 0) _sizes[1] = _grid.ColumnDefinitions[4].ActualWidth;
        if (_regions[DockSide.Bottom].HasItems && _regions[DockSide.Tabbed].HasItems && _grid.RowDefinitions[2].ActualHeight > 0) _sizes[2] = _grid.RowDefinitions[2].ActualHeight;
    }

    /// <summary>Writes each child's side (by Name), the selected tabs and the region sizes.</summary>
    public void SaveDockState(string file)
    {
        KeepSizes();
        var state = new XElement("DockState",
            new XAttribute("LeftWidth", _sizes[0]), new XAttribute("RightWidth", _sizes[1]), new XAttribute("BottomHeight", _sizes[2]),
            Children.Select(c => new XElement("Child", new XAttribute("Name", c.Name), new XAttribute("Side", GetSideInDockedMode(c)), new XAttribute("Selected", _tabs[c].IsSelected))));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        state.Save(file);
    }

    /// <summary>Restores a state written by SaveDockState; false when the file is missing or unreadable.</summary>
    public bool LoadDockState(string file)
    {
        XElement state;
        try
        {
            state = XElement.Load(file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Xml.XmlException)
        {
            return false;
        }
        _sizes[0] = (double?)state.Attribute("LeftWidth") ?? _sizes[0];
        _sizes[1] = (double?)state.Attribute("RightWidth") ?? _sizes[1];
        _sizes[2] = (double?)state.Attribute("BottomHeight") ?? _sizes[2];
        var selected = new List<FrameworkElement>();
        foreach (var entry in state.Elements("Child"))
        {
            var child = Children.FirstOrDefault(c => c.Name == (string?)entry.Attribute("Name"));
            if (child == null || !Enum.TryParse<DockSide>((string?)entry.Attribute("Side"), out var side))
                continue;
            SetSideInDockedMode(child, side);
            if ((bool?)entry.Attribute("Selected") == true)
                selected.Add(child);
        }
        Arrange();
        selected.ForEach(c => _tabs[c].IsSelected = true);
        return true;
    }

    /// <summary>Puts every child back on the side it was added with, at the default sizes.</summary>
    public void ResetState()
    {
        foreach (var child in Children)
            SetSideInDockedMode(child, _initialSides[child]);
        _sizes[0] = _sizes[1] = DefaultSideWidth;
        _sizes[2] = DefaultBottomHeight;
        Arrange();
    }
}
