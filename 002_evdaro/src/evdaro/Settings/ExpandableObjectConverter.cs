using System.ComponentModel;

namespace evdaro.Settings;

/// <summary>
/// Shows a settings object of type <typeparamref name="T"/> as an expandable entry in a property
/// grid, with the object's text as its summary.
/// </summary>
public class ExpandableObjectConverter<T> : ExpandableObjectConverter
{
}
