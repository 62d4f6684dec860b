using System.ComponentModel;
using System.Resources;

namespace evdaro.Wpf;

/// <summary>
/// Display name of an enum member, looked up in the resources of a strongly typed resource class.
/// The key is a string, or the member itself, which stands for "Type_Member"
/// (TimyUsbPrograms.Alge_TimyPcTimer reads "TimyUsbPrograms_Alge_TimyPcTimer").
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizedEnumDisplayNameAttribute : DisplayNameAttribute
{
    private readonly string _key;
    private readonly ResourceManager _resourceManager;

    public LocalizedEnumDisplayNameAttribute(object key, Type resourceType)
    {
        _key = key is Enum member ? $"{member.GetType().Name}_{member}" : key.ToString()!;
        _resourceManager = new ResourceManager(resourceType);
    }

    public override string DisplayName => _resourceManager.GetString(_key) ?? _key;
}
