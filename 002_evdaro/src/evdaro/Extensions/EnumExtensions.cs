using System.Resources;

namespace evdaro.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The text under "Type_Member" (TimyUsbPrograms_Alge_TimyPcTimer), or the member name when the
    /// resources have none.
    /// </summary>
    public static string ToLocalizedString(this Enum value, ResourceManager resourceManager) =>
        resourceManager.GetString($"{value.GetType().Name}_{value}") ?? value.ToString();

    /// <summary>
    /// The text under the key, or the key itself when the resources have none.
    /// </summary>
    public static string ToLocalizedString(this string key, ResourceManager resourceManager) =>
        resourceManager.GetStringOrPlaceholder(key);
}
