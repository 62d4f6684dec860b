using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace evdaro.Wpf.Extensions;

public static class VisualExtensions
{
    /// <summary>Opens the element's context menu below it (as a left click on a menu button would).</summary>
    public static void OpenContextMenu(this FrameworkElement element)
    {
        if (element.ContextMenu == null)
            return;
        element.ContextMenu.PlacementTarget = element;
        element.ContextMenu.Placement = PlacementMode.Bottom;
        element.ContextMenu.IsOpen = true;
    }

    /// <summary>The nearest ancestor of type T (visual tree, else logical tree), or null.</summary>
    public static T? FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
    {
        for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
        {
            if (parent is T found)
                return found;
        }
        return null;
    }

    private static DependencyObject? GetParent(DependencyObject element) =>
        (element is Visual or Visual3D ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
}
