using System.ComponentModel;
using System.Globalization;

namespace evdaro.Settings;

/// <summary>
/// Shows a settings object as an expandable entry in a property grid, with the object's text as
/// its summary.
/// </summary>
public class ExpandableObjectConverter<T> : ExpandableObjectConverter
{
    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType) =>
        destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is T)
            return value.ToString();
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
