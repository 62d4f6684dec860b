/// <summary>
/// Holds one dongle's decoded contents; DongleReader fills number, licenses, serial, holder and
/// validity, while LicenseSummary sets LicensesString and IsValid. Expires is false only for
/// DateTime.MaxValue.
/// </summary>
internal class Dongle2
{
    //number assigned by API 
    public int DongleNr { get; set; }
    public int Licenses { get; set; }
    public string LicenseHolder { get; set; } = default!;
    public DateTime Validity { get; set; }
    public int SerialNumber { get; set; }
    public string LicensesString { get; set; } = default!;
    public bool IsValid { get; internal set; }
    public bool Expires { get { return Validity < DateTime.MaxValue; } }

    internal Dongle2(int aNr)
    {
        DongleNr = aNr;
    }
}
