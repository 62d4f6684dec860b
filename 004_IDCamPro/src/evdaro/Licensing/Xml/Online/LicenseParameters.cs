namespace evdaro.Licensing.Xml.Online;

/// <summary>
/// Parameters a licence holds as named fields (one field per value).
/// </summary>
public enum LicenseParameters
{
    CameraSerial
}

internal static class LicenseParametersExtensions
{
    /// <summary>
    /// The licence file's fields named after the parameter.
    /// </summary>
    public static List<FieldValue> GetParameters(this XmlLicenseInfo license, LicenseParameters parameter) => license.GetFieldsNamed(parameter.ToString());
}
