using VisioForge.Core;
using VisioForge.Core.Types.X.Sources;

namespace evdaro.CameraCapture.Webcam;

[Serializable]
public class WebcamCaptureSettings : ICameraCaptureSettings
{
    /// <summary>
    /// The name of the capture device.
    /// </summary>
    public string Device { get; set; } = "";

    public override string ToString() => Device;
}

/// <summary>
/// A local capture device (webcam, capture card), found by its name.
/// </summary>
public class WebcamCapture : VisioForgeCameraCaptureBase
{
    public WebcamCapture(WebcamCaptureSettings settings)
    {
        Settings = settings;
    }

    public WebcamCaptureSettings Settings { get; }

    public void OpenSettings() => ShowDeviceSettings();

    protected override async Task<object?> CreateSourceAsync()
    {
        var device = (await DeviceEnumerator.Shared.VideoSourcesAsync()).FirstOrDefault(d => d.Name == Settings.Device);
        if (device == null)
            Logging.Logging.Default?.Log(Logging.LogTypes.Warning, "Capture device not found: " + Settings.Device);
        return device == null ? null : new VideoCaptureDeviceSourceSettings(device);
    }
}
