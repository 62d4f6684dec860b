using System.Resources;

namespace evdaro.Extensions;

public static class ResourceManagerExtensions
{
    /// <summary>
    /// The localized text of the key, or the key itself when the resources have none.
    /// </summary>
    public static string GetStringOrPlaceholder(this ResourceManager resourceManager, string key) => resourceManager.GetString(key) ?? key;
}
