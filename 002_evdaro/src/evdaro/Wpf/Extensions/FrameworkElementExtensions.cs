using System.Windows;

namespace evdaro.Wpf.Extensions;

public static class FrameworkElementExtensions
{
    /// <summary>
    /// Shows the element in a new window sized to it; a modal window returns when it is closed.
    /// </summary>
    public static void ShowAsWindow(this FrameworkElement element, string title, bool modal)
    {
        var window = new Window
        {
            Title = title,
            Content = element,
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };
        if (modal)
            window.ShowDialog();
        else
            window.Show();
    }
}
