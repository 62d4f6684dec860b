namespace evdaro.Licensing.Xml;

/// <summary>
/// The state of a licence file (or of a dongle); NoLicenseFilePresent is the default.
/// </summary>
public enum LicensingStates
{
    NoLicenseFilePresent,
    LicenseParsingError,
    ValidLicensePresent,
    Trial,
    LicenseExpired,
    LicenseForWrongProduct,
    RestrictionExpired,
    TimeRollback,
    OnlineActivationExpired
}
