using Babel.Licensing;

namespace evdaro.Licensing.Xml;

internal static class XmlLicensing
{
    /// <summary>
    /// Why a licence file was not accepted: the validation status and its message, or the message of
    /// any other error.
    /// </summary>
    public static string GetStateText(Exception exception) =>
        exception is LicenseValidationException validation ? $"{validation.Status}: {validation.Message}" : exception.Message;
}
