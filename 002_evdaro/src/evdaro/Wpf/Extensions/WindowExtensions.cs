using System.Windows;
using evdaro.Wpf.Settings;
using evdaro.Wpf.Themes;

namespace evdaro.Wpf.Extensions;

public static partial class WindowExtensions
{
    /// <summary>
    /// Gives the window the theme of <paramref name="reference"/>, or else the application's theme
    /// (the light one when none is set): its resource dictionary and its background and foreground.
    /// A fresh dictionary is loaded, so windows of other threads can take it too.
    /// </summary>
    public static void SetTheme(this Window window, Window? reference = null)
    {
        var source = ThemeOf(reference?.Resources) ?? ThemeOf(System.Windows.Application.Current?.Resources) ?? ThemeSettings.GetSource(Theme.Light);
        ThemeSettings.Merge(window.Resources, source);
        window.SetResourceReference(Window.BackgroundProperty, "WindowBackgroundBrush");
        window.SetResourceReference(Window.ForegroundProperty, "WindowForegroundBrush");
    }

    private static Uri? ThemeOf(ResourceDictionary? resources) =>
        resources?.MergedDictionaries.LastOrDefault(d => ThemeSettings.IsThemeSource(d.Source))?.Source;

    /// <summary>Restores the window's size and state from <paramref name="settings"/> and keeps them up to date there.</summary>
    public static WindowPersistance AddWindowPersistance(this Window window, WindowPersistanceSettings settings) => new(window, settings);
}
