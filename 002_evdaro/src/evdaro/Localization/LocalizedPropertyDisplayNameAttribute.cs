using System.ComponentModel;
using System.Resources;
using evdaro.Extensions;

namespace evdaro.Localization;

/// <summary>
/// Display name of a property, looked up under <c>key</c> in the resources of a strongly typed
/// resource class (the key itself when they have none).
/// </summary>
public class LocalizedPropertyDisplayNameAttribute : DisplayNameAttribute
{
    private readonly string _key;
    private readonly ResourceManager _resourceManager;

    public LocalizedPropertyDisplayNameAttribute(string key, Type resourceType)
    {
        _key = key;
        _resourceManager = new ResourceManager(resourceType);
    }

    public override string DisplayName => _resourceManager.GetStringOrPlaceholder(_key);
}
