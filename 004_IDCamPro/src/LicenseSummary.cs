/*
 * Combines the Dongle2 list from DongleReader into one license view. UpdateDongles ORs the license
 * bits of every attached dongle, marks the dongles that contain the filter, and takes holder and
 * validity from the first of those. Until it runs, ValidDongles, LicenseHolder and LicensesString
 * are null.
 */
using System.Linq;

internal class LicenseSummary
{
    public int Licenses { get; set; }
    public string LicenseHolder { get; set; } = default!;
    public DateTime Validity { get; set; }
    public List<Dongle2> AttachedDongles { get; set; } = default!;
    public List<Dongle2> ValidDongles { get; set; } = default!;
    public string LicensesString { get; set; } = default!;

    public LicenseSummary(List<Dongle2> dongles)
    {
        AttachedDongles = dongles;
    }

    public void UpdateDongles(int licensesFilter)
    {
        Licenses = 0;
        var licenseStrings = new List<string>(); 
        foreach (var dongle in AttachedDongles)
        {
            dongle.LicensesString = ((evdaro.Dongle.Licenses)dongle.Licenses).ToString();
            licenseStrings.Add(dongle.LicensesString);
            Licenses |= dongle.Licenses;
            // A dongle is valid only if it has every filter bit: filter 6 accepts licenses 7 but
            // not 4, and filter 0 accepts all dongles.
            dongle.IsValid = (dongle.Licenses & licensesFilter) == licensesFilter; 
        }

        ValidDongles = AttachedDongles.Where(x=>x.IsValid).ToList();
        
        LicenseHolder = ValidDongles.FirstOrDefault()?.LicenseHolder ?? "";
        Validity = ValidDongles.FirstOrDefault()?.Validity ?? DateTime.MaxValue;
        LicensesString = string.Join(",", licenseStrings); 
    }
}
