using System.ComponentModel;
using System.Resources;
using evdaro.Extensions;

namespace evdaro.Wpf;

/// <summary>
/// Display name of an enum member, looked up in the resources of a strongly typed resource class.
/// The key is the member itself, which stands for "Type_Member"
/// (TimyUsbPrograms.Alge_TimyPcTimer reads "TimyUsbPrograms_Alge_TimyPcTimer").
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizedEnumDisplayNameAttribute : DisplayNameAttribute
{
    private readonly Enum _member;
    private readonly ResourceManager _resourceManager;

    public LocalizedEnumDisplayNameAttribute(object key, Type resourceType)
    {
        _member = (Enum)key;
        _resourceManager = new ResourceManager(resourceType);
    }

    public override string DisplayName => _member.ToLocalizedString(_resourceManager);
}
