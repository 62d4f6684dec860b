using System.ComponentModel;
using System.Windows;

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

    /// <summary>Merges the theme dictionary at <paramref name="source"/> into the resources, replacing an earlier theme.</summary>
    internal static void Merge(ResourceDictionary resources, Uri source)
    {
        var merged = resources.MergedDictionaries;
        foreach (var old in merged.Where(d => IsThemeSource(d.Source)).ToList())
            merged.Remove(old);
        merged.Add(new ResourceDictionary { Source = source });
    }
}
