using VisioForge.Core.Types.X.Sources;

namespace evdaro.CameraCapture.H264;

[Serializable]
public class H264CameraSettings : ICameraCaptureSettings
{
    /// <summary>
    /// The camera's address (its RTSP stream /axis-media/media.amp is read) or the stream's URL.
    /// </summary>
    public string Host { get; set; } = "";

    public override string ToString() => Host;
}

/// <summary>
/// Reads a camera's H.264 stream over RTSP.
/// </summary>
public class H264Camera : VisioForgeCameraCaptureBase
{
    public H264Camera(H264CameraSettings settings)
    {
        H264CameraSettings = settings;
    }

    public H264CameraSettings H264CameraSettings { get; }

    public void OpenBrowser() => IpCamera.OpenBrowser(H264CameraSettings.Host);

    public override Task<string> GetSerialnumberAsync() => IpCamera.GetSerialnumberAsync(H264CameraSettings.Host);

    protected override async Task<object?> CreateSourceAsync() =>
        await RTSPSourceSettings.CreateAsync(IpCamera.GetUri(H264CameraSettings.Host, "rtsp", "/axis-media/media.amp"), null, null, false);
}
