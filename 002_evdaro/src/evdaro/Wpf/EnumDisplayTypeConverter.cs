using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace evdaro.Wpf;

/// <summary>
/// Shows enum members by the display name their attribute gives (LocalizedEnumDisplayName), so
/// lists and combo boxes of the enum show the localized names.
/// </summary>
public class EnumDisplayTypeConverter : EnumConverter
{
    public EnumDisplayTypeConverter(Type type) : base(type) { }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is Enum && EnumType.GetField(value.ToString()!)?.GetCustomAttribute<DisplayNameAttribute>() is { } attribute)
            return attribute.DisplayName;
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
