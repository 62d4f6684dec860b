using evdaro.Licensing.Xml;
using evdaro.Licensing.Xml.Online;

namespace evdaro;

/// <summary>
/// The licence of one product on the attached MATRIX dongles, read with DongleReader: a dongle
/// counts only when it has all of the product's licence bits.
/// </summary>
internal sealed class Dongle
{
    /// <summary>
    /// The licence bits a dongle holds.
    /// </summary>
    [Flags]
    public enum Licenses
    {
        None = 0,
        IDCam = 1
    }

    public LicensingStates State { get; private set; }

    /// <summary>
    /// The holder of the first valid dongle; empty with none.
    /// </summary>
    public string Licensee { get; private set; } = "";

    /// <summary>
    /// The validity of the first valid dongle; MaxValue when it does not expire or with none.
    /// </summary>
    public DateTime Validity { get; private set; } = DateTime.MaxValue;

    /// <summary>
    /// A dongle holds licence bits, holder and validity only, none of the licence parameters.
    /// </summary>
    public IEnumerable<FieldValue> GetParameters(LicenseParameters parameter) => [];

    public void Read(DongleProduct product)
    {
        LicenseSummary summary;
        try
        {
            summary = new DongleReader().GetDongles();
        }
        catch (DllNotFoundException)
        {
            // Without the MATRIX driver (its DLL is not installed) no dongle can be attached.
            summary = new LicenseSummary([]);
        }

        summary.UpdateDongles((int)product);
        Licensee = summary.LicenseHolder;
        Validity = summary.Validity;
        State = summary.AttachedDongles.Count == 0 ? LicensingStates.NoLicenseFilePresent
            : summary.ValidDongles.Count == 0 ? LicensingStates.LicenseForWrongProduct
            : Validity < DateTime.Now ? LicensingStates.LicenseExpired
            : LicensingStates.ValidLicensePresent;
    }
}
