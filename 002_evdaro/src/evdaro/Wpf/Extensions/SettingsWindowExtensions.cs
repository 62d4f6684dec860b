using System.Windows;
using evdaro.Wpf.Windows;
using Syncfusion.Windows.PropertyGrid;

namespace evdaro.Wpf.Extensions;

public static class SettingsWindowExtensions
{
    /// <summary>
    /// Shows a window in which the object's public properties are edited in place (enums from a
    /// list, collections in an editor). The owner parameter is named @this, as callers name it.
    /// </summary>
    public static void ShowSettingsWindow(this object settings, string? title = null, bool modal = true, Window? @this = null)
    {
        settings.GetSettingsWindow(title, @this).ShowDialog();
    }

    /// <summary>The settings window for the object, not yet shown.</summary>
    public static Window GetSettingsWindow(this object settings, string? title, Window? owner)
    {
        var grid = new PropertyGrid { SelectedObject = settings, Margin = new Thickness(4) };
        grid.ApplyDefaults();
        var window = DialogWindow.Create(title ?? "Settings", grid, owner, false, () => { });
        window.SizeToContent = SizeToContent.Manual;
        window.Width = 520;
        window.Height = 640;
        return window;
    }

    /// <summary>The framework's look of a property grid: properties grouped by category, with the description panel.</summary>
    public static void ApplyDefaults(this PropertyGrid grid)
    {
        grid.EnableGrouping = true;
        grid.DescriptionPanelVisibility = Visibility.Visible;
    }
}
