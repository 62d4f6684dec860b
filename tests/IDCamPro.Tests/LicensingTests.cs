/*
 * Checks the licence readers without ever producing a valid licence: filtering dongles by licence
 * bits, reading the dongle without its driver, loading a missing or refused licence file, and an
 * online activation refused by a local licence server. The tests use fresh temporary paths and a
 * server on a free loopback port.
 */
using System.ComponentModel;
using evdaro.Licensing.Xml;
using evdaro.Licensing.Xml.Online;
using Stubs;

namespace IDCamPro.Tests;

/// <summary>
/// Job J40, the licence readers the licence button's state rests on: the dongle licence bits, the
/// licence file and the online activation. Nothing here may end in a valid licence.
/// </summary>
public class LicensingTests
{
    private static Dongle2 NewDongle(int licenses, string holder, int year) =>
        new(1) { Licenses = licenses, LicenseHolder = holder, Validity = new DateTime(year, 1, 1) };

    /// <summary>
    /// Filter 1 keeps the dongles with bit 1 set, those with 3 and 1, so two are valid and holder
    /// and validity come from the first kept one, B with 2031; filter 4 is set in none, leaving an
    /// empty holder and DateTime.MaxValue.
    /// </summary>
    [Theory]
    [InlineData(1, "B", 2031, 2)]
    [InlineData(4, "", 0, 0)]
    public void UpdateDonglesKeepsTheDonglesWithAllFilterBitsAndTakesHolderAndValidityFromTheFirst(int filter, string holder, int year, int valid)
    {
        var summary = new LicenseSummary([NewDongle(2, "A", 2030), NewDongle(3, "B", 2031), NewDongle(1, "C", 2032)]);

        summary.UpdateDongles(filter);

        Assert.Equal(valid, summary.ValidDongles.Count);
        // Licenses is 3 in both rows, whatever the filter keeps.
        Assert.Equal(3, summary.Licenses);
        Assert.Equal(holder, summary.LicenseHolder);
        Assert.Equal(year == 0 ? DateTime.MaxValue : new DateTime(year, 1, 1), summary.Validity);
    }

    [Fact]
    public void WithoutTheMatrixDriverNoDongleIsAttached()
    {
        var dongle = new evdaro.Dongle();

        dongle.Read(DongleProduct.IDCam);

        // Without the driver the read ends in the no-licence-file state with an empty licensee.
        Assert.Equal((LicensingStates.NoLicenseFilePresent, ""), (dongle.State, dongle.Licensee));
    }

    [Fact]
    public void LoadFileWithoutAFileReportsNoLicenseFile()
    {
        // A fresh GUID name makes sure the file does not exist.
        var info = XmlLicenseInfo.LoadFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), "IDCamPro");

        Assert.Equal(LicensingStates.NoLicenseFilePresent, info.State);
        Assert.False(info.IsValid);
        Assert.Null(info.Licensee);
        Assert.Contains(nameof(LicensingStates.NoLicenseFilePresent), info.GetSummary());
    }

    [Fact]
    public void LoadFileOfALicenceTheValidatorRefusesReportsAParsingError()
    {
        var filename = Path.GetTempFileName();
        // Minimal licence XML that the validator refuses, so the state is a parsing error rather
        // than a missing file.
        File.WriteAllText(filename, "<License><Product><Name>IDCamPro</Name></Product><Licensee><Name>Someone</Name></Licensee></License>");
        try
        {
            var info = XmlLicenseInfo.LoadFile(filename, "IDCamPro");

            Assert.Equal(LicensingStates.LicenseParsingError, info.State);
            Assert.False(info.IsValid);
            Assert.Null(info.Licensee);
        }
        finally
        {
            File.Delete(filename);
        }
    }

    [Fact]
    public async Task OnlineActivationAsksTheServerInTheSettingsAndKeepsNoLicenceWhenRefused()
    {
        var url = $"http://127.0.0.1:{Ports.GetFreePort()}";
        await using var server = LicenseServer.Create(url);
        await server.StartAsync();
        var filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        // The key is a value the server refuses, and the target file does not exist beforehand, so
        // any file afterwards would come from the activation.
        var activation = new OnlineActivation(new OnlineActivationSettings { Server = url, ActivationKey = "entered-by-the-user" }, "IDCamPro", filename);

        activation.Load();
        await activation.ActivateAsync();

        Assert.Equal(LicensingStates.NoLicenseFilePresent, activation.State);
        // A refused activation writes no licence file but leaves a message for the user.
        Assert.False(File.Exists(filename));
        Assert.NotNull(activation.Message);
        // Help → Settings can open its server and key.
        Assert.True(TypeDescriptor.GetConverter(typeof(OnlineActivationSettings)).GetPropertiesSupported());
    }
}
