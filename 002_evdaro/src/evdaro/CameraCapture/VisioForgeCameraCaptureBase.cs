using evdaro.Communication;
using VisioForge.Core;
using VisioForge.Core.Types.Events;
using VisioForge.Core.UI.WPF;
using VisioForge.Core.VideoCaptureX;

namespace evdaro.CameraCapture;

/// <summary>
/// A camera captured by the VisioForge engine, which shows the video in its own VideoView and
/// hands each frame over as BGRA pixels. Create it on the UI thread (the view is a control).
/// </summary>
public abstract class VisioForgeCameraCaptureBase : CameraCaptureBase
{
    private VideoCaptureCoreX? _capture;

    protected VisioForgeCameraCaptureBase()
    {
        VideoView = new VideoView();
    }

    public static Task InitSdkAsync() => VisioForgeX.InitSDKAsync();

    public static void DestroySdk() => VisioForgeX.DestroySDK();

    public VideoView? VideoView { get; }

    public int? StreamWidth { get; private set; }
    public int? StreamHeight { get; private set; }

    /// <summary>
    /// The engine's source for this camera, or null when it is not there.
    /// </summary>
    protected abstract Task<object?> CreateSourceAsync();

    public override async Task StartAsync()
    {
        await StopAsync();
        SetConnectionState(ConnectionState.Connecting);

        var source = await CreateSourceAsync();
        var capture = _capture = new VideoCaptureCoreX(VideoView) { Video_Source = source };
        capture.OnVideoFrameBuffer += Capture_OnVideoFrameBuffer;
        capture.OnMotionDetection += (_, e) => OnMotion(e.Level > 0);

        var started = source != null && await capture.StartAsync();
        SetConnectionState(started ? ConnectionState.Connected : ConnectionState.Disconnected);
    }

    public override async Task StopAsync()
    {
        var capture = Interlocked.Exchange(ref _capture, null);
        if (capture != null)
        {
            await capture.StopAsync();
            await capture.DisposeAsync();
        }
        SetConnectionState(ConnectionState.Disconnected);
    }

    /// <summary>
    /// The device's own settings dialog.
    /// </summary>
    protected void ShowDeviceSettings() => _capture?.Video_CaptureDevice_SettingsDialog_Show();

    private void Capture_OnVideoFrameBuffer(object? sender, VideoFrameXBufferEventArgs e)
    {
        StreamWidth = e.Frame.Width;
        StreamHeight = e.Frame.Height;
        OnFrameReceived(new MemoryCameraFrame(e.Frame.Data, e.Frame.Width, e.Frame.Height, e.Frame.Stride, 32));
    }
}
