using System.ComponentModel;

namespace evdaro.Wpf.Themes;

public enum Theme
{
    Light,
    Dark
}

/// <summary>The user's theme; SetTheme merges its resource dictionary (Themes/{Theme}.xaml).</summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class ThemeSettings
{
    public Theme Theme { get; set; } = Theme.Light;

    public override string ToString() => Theme.ToString();

    private const string ThemeFolder = "/evdaro;component/src/evdaro/Wpf/Themes/";

    internal static Uri GetSource(Theme theme) => new($"pack://application:,,,{ThemeFolder}{theme}.xaml");

    internal static bool IsThemeSource(Uri? source) => source?.OriginalString.Contains(ThemeFolder) == true;
}
