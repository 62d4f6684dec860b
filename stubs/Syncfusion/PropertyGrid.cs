// Stand-in for Syncfusion's PropertyGrid (Syncfusion is paid and not served), written from its
// callers (004 SettingsWindow, the evdaro settings window): WinForms' PropertyGrid does the work.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using WinForms = System.Windows.Forms;

namespace Syncfusion.Windows.PropertyGrid;

/// <summary>Edits the public properties of SelectedObject (enums as lists, collections in an editor).</summary>
public class PropertyGrid : ContentControl
{
    private readonly WinForms.PropertyGrid _grid = new() { ToolbarVisible = false, HelpVisible = false, PropertySort = WinForms.PropertySort.Alphabetical };

    public PropertyGrid()
    {
        Content = new WindowsFormsHost { Child = _grid };
    }

    public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
        nameof(SelectedObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d)._grid.SelectedObject = e.NewValue));

    public object? SelectedObject
    {
        get => GetValue(SelectedObjectProperty);
        set => SetValue(SelectedObjectProperty, value);
    }

    /// <summary>Properties grouped by their category (true) or listed alphabetically.</summary>
    public bool EnableGrouping
    {
        get => _grid.PropertySort == WinForms.PropertySort.CategorizedAlphabetical;
        set => _grid.PropertySort = value ? WinForms.PropertySort.CategorizedAlphabetical : WinForms.PropertySort.Alphabetical;
    }

    /// <summary>The panel below the grid that shows the selected property's description.</summary>
    public Visibility DescriptionPanelVisibility
    {
        get => _grid.HelpVisible ? Visibility.Visible : Visibility.Collapsed;
        set => _grid.HelpVisible = value == Visibility.Visible;
    }
}
