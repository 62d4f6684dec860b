/*
 * Gives the licence summary texts from the Strings resources: each property calls Get, which asks
 * the one shared resource manager for the entry named exactly like that property, in the current
 * UI culture.
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace evdaro.Licensing.Localization;

/// <summary>
/// The texts of a licence file's summary (Strings.resx).
/// </summary>
public static class Strings
{
    /// <summary>
    /// Base name and assembly must match the embedded Strings resources, or lookups throw.
    /// </summary>
    public static ResourceManager ResourceManager { get; } = new("evdaro.Licensing.Localization.Strings", typeof(Strings).Assembly);

    /// <summary>
    /// CallerMemberName supplies the property name, so LocalizedText03 reads entry
    /// "LocalizedText03"; renaming a property changes its key.
    /// </summary>
    private static string Get([CallerMemberName] string name = "") => ResourceManager.GetString(name)!;

    public static string LocalizedText03 => Get();
    public static string LocalizedText05 => Get();
    public static string LocalizedText07 => Get();
    public static string LocalizedText08 => Get();
    public static string LocalizedText09 => Get();
    public static string LocalizedText10 => Get();
    public static string LocalizedText11 => Get();
    public static string LocalizedText12 => Get();
    public static string LocalizedText13 => Get();
    public static string LocalizedText14 => Get();
    public static string LocalizedText16 => Get();
    public static string LocalizedText20 => Get();
    public static string LocalizedText21 => Get();
}
