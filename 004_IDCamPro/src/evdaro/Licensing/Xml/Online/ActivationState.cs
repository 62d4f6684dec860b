namespace evdaro.Licensing.Xml.Online;

/// <summary>
/// The licence state an application shows: none, a trial, a licence bound to camera serials (Full),
/// a licence without them, a dongle or a manual licence.
/// </summary>
public enum ActivationState
{
    None,
    Trial,
    Full,
    Licensed,
    Dongle,
    Manual
}
