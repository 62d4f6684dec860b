namespace evdaro.Licensing.Xml.Online;

/// <summary>
/// A product licensed by dongle; the value is the licence bits a dongle must have for it.
/// </summary>
public enum DongleProduct
{
    IDCam = (int)Dongle.Licenses.IDCam
}
