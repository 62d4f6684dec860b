/*
 * Checks that a configuration holding a camera and two different kinds of timing settings survives
 * a save and a reload through ApplicationHelper, when the helper is built with the camera and
 * timing JSON converters. Each test instance writes into its own temporary folder, which Dispose
 * deletes. NewHelper builds a fresh helper on that folder, so the second helper reads what the
 * first one wrote when it was closed.
 */
using System.Text.Json.Serialization;
using evdaro.CameraCapture;
using evdaro.CameraCapture.Mjpeg;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Alge;
using evdaro.Communication.Timing.Raceresult;
using evdaro.Settings;
using evdaro.Wpf.Application;

namespace IDCamPro.Tests;

/// <summary>
/// J1/J33: the configuration's cameras and timing ports go through ApplicationHelper with the
/// program's converters. (004's Config itself holds WPF window types, which cannot load here.)
/// </summary>
public class AppConfigurationTests : IDisposable
{
    /// <summary>
    /// Minimal settings type that satisfies the helper's ISettingsWithConfig constraint; the test
    /// reads nothing from it.
    /// </summary>
    public class TestSettings : ISettingsWithConfig
    {
        public string LastLoadedConfigFilename { get; set; }
        public List<string> LastLoadedConfigFilenames { get; set; } = new();
    }

    /// <summary>
    /// Config with only the two lists the test round-trips; both hold interface- or base-typed
    /// entries, so reading them back with their concrete types depends on the converters passed in
    /// NewHelper.
    /// </summary>
    public class TestConfig : IConfig
    {
        public List<ICameraCaptureSettings> Cameras { get; set; } = new();
        public List<IDCamPro.Communication.TimingSettings> TimingPorts { get; set; } = new();
    }

    /// <summary>
    /// A GUID in the name gives each test instance its own folder, so test runs do not share files.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "idcam-config-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    private ApplicationHelper<TestSettings, TestConfig> NewHelper()
    {
        // Types are gathered from both assemblies so the timing converter can resolve either
        // concrete settings type when the file is read back.
        var timingSettingsTypes = ITimingSettings.GetAllTimingSettingsTypes(typeof(evdaro.Communication.Timing.TimingSettings).Assembly, typeof(AlgeTimyUsbTimingSettings).Assembly);
        return new(Settings.ApplicationName, Settings.ApplicationName, [], _dir,
            new List<JsonConverter> { new JsonCameraSettingsConverter(), new JsonTimingSettingsConverter(timingSettingsTypes) }, null, null);
    }

    [Fact]
    public void ACameraAndTwoKindsOfTimingPortReadBackWithTheirTypes()
    {
        var helper = NewHelper();
        helper.Config.Value.Cameras.Add(new MjpegCameraSettings { Host = "127.0.0.1:8080" });
        helper.Config.Value.TimingPorts.Add(new() { BibChannels = "F", Timing = new RaceresultUbidiumTimingSettings { Hostname = "127.0.0.1" } });
        helper.Config.Value.TimingPorts.Add(new() { RecordingChannels = "C1M", Timing = new AlgeTimyUsbTimingSettings { Program = TimyUsbPrograms.Alge_TimyPcTimer, Enabled = false } });
        // Close persists the config; the second helper below only finds the entries because this
        // runs first.
        helper.Close();

        // A new helper on the same folder reads the saved file instead of reusing the in-memory
        // objects.
        var config = NewHelper().Config.Value;

        Assert.Equal("127.0.0.1:8080", Assert.IsType<MjpegCameraSettings>(Assert.Single(config.Cameras)).Host);
        Assert.Equal("F", config.TimingPorts[0].BibChannels);
        Assert.Equal("127.0.0.1", Assert.IsType<RaceresultUbidiumTimingSettings>(config.TimingPorts[0].Timing).Hostname);
        Assert.Equal("C1M", config.TimingPorts[1].RecordingChannels);
        // Enabled was set to false, so this checks that a non-default property value came back,
        // not only the type.
        Assert.False(Assert.IsType<AlgeTimyUsbTimingSettings>(config.TimingPorts[1].Timing).Enabled);
    }
}
