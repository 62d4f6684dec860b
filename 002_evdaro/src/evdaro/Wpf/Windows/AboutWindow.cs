using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Wpf.Windows;

/// <summary>The program's name and version above the given text.</summary>
public static class AboutWindow
{
    public static void Show(string text, Window owner, bool modal)
    {
        var assembly = Assembly.GetEntryAssembly();
        var product = assembly?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly?.GetName().Name ?? "";
        var version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? assembly?.GetName().Version?.ToString() ?? "";
        var content = new StackPanel
        {
            Margin = new Thickness(12),
            MaxWidth = 520,
            Children =
            {
                new TextBlock { Text = product, FontSize = 18, FontWeight = FontWeights.Bold },
                new TextBlock { Text = "Version " + version, Margin = new Thickness(0, 2, 0, 10) },
                new TextBox { Text = text, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, BorderThickness = new Thickness(0), Background = null },
            },
        };
        DialogWindow.Create("About " + product, content, owner, false, () => { }).ShowDialog();
    }
}
