namespace evdaro.Licensing.Xml;

/// <summary>
/// A named field of a licence file.
/// </summary>
public class FieldValue
{
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
}
