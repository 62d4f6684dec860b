/*
 * Gives the texts of the licence state and licence menu from the T resources: each property calls
 * Get, which asks the shared resource manager for the entry bearing that property's name, in the
 * current UI culture, so adding a text means adding a property and a resource entry of the same
 * name.
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace evdaro.Licensing.Xml.Online;

/// <summary>
/// The texts of the licence state and licence menu (T.resx).
/// </summary>
public static class T
{
    public static ResourceManager ResourceManager { get; } = new("evdaro.Licensing.Xml.Online.T", typeof(T).Assembly);

    /// <summary>
    /// CallerMemberName fills in the caller's name, so Invalid reads entry "Invalid".
    /// </summary>
    private static string Get([CallerMemberName] string name = "") => ResourceManager.GetString(name)!;

    public static string Invalid => Get();
    public static string InvalidCamera => Get();
    public static string License => Get();
    public static string LicenseInformationExpired => Get();
    public static string LicenseInformationOnlineActivationExpired => Get();
    public static string LicenseInformationParsingError => Get();
    public static string LicenseInformationRestricted => Get();
    public static string LicenseInformationTitle => Get();
    public static string LicenseInformationValid => Get();
    public static string LicenseInformationWrongProduct => Get();
    public static string LicenseWindowInformationTrial => Get();
    public static string LicenseWindowInformationTrialLicensee => Get();
    public static string LicenseWindowInformationValid => Get();
    public static string LicenseWindowInformationWarning => Get();
    public static string LicensedManually => Get();
    public static string LicensedToDongle => Get();
    /// <summary>
    /// Reads entry "LicesedTo"; the resource key must be spelt the same.
    /// </summary>
    public static string LicesedTo => Get();
    public static string RestrictionMode => Get();
    public static string RestrictionModeWarning => Get();
}
