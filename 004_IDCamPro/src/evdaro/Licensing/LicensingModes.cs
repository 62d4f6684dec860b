namespace evdaro.Licensing;

/// <summary>
/// What licenses the application: a dongle, an online-activated licence file, a licence server or a
/// manual licence.
/// </summary>
public enum LicensingModes
{
    Dongle,
    OnlineActivation,
    Server,
    Manual
}
