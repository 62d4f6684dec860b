using evdaro.CameraCapture.File;
using evdaro.CameraCapture.H264;
using evdaro.CameraCapture.Mjpeg;
using evdaro.CameraCapture.Ndi;
using evdaro.CameraCapture.Webcam;
using evdaro.Communication;

namespace evdaro.CameraCapture;

/// <summary>
/// Settings of one camera; the type picks the kind of capture.
/// </summary>
public interface ICameraCaptureSettings
{
    /// <summary>
    /// The camera kinds offered when adding a camera.
    /// </summary>
    static IEnumerable<Type> VisibleCameraSettingsTypes =>
        [typeof(MjpegCameraSettings), typeof(H264CameraSettings), typeof(WebcamCaptureSettings), typeof(NdiCaptureSettings), typeof(FileImageSettings)];
}

/// <summary>
/// Event arguments of a received frame.
/// </summary>
public class FrameReceivedEventHandler : EventArgs
{
    public CameraFrame Frame { get; set; } = null!;
}

public class CameraConnectionStateChangedEventArgs : EventArgs
{
    public ConnectionState ConnectionState { get; set; }
}

public class MotionDetectionEventArgs : EventArgs
{
    public bool IsMotion { get; set; }
}

/// <summary>
/// A camera: started and stopped by the app, it raises its frames and its connection state on
/// its own threads. StartAsync on a started camera starts it anew.
/// </summary>
public abstract class CameraCaptureBase
{
    public static CameraCaptureBase Create(ICameraCaptureSettings settings) => settings switch
    {
        MjpegCameraSettings mjpeg => new MjpegCamera(mjpeg),
        H264CameraSettings h264 => new H264Camera(h264),
        WebcamCaptureSettings webcam => new WebcamCapture(webcam),
        NdiCaptureSettings ndi => new NdiCapture(ndi),
        FileImageSettings file => new FileImage(file),
        _ => throw new NotSupportedException("Unknown camera settings " + settings?.GetType().Name)
    };

    private bool _isMotion;

    public event EventHandler<FrameReceivedEventHandler>? FrameReceived;
    public event EventHandler<CameraConnectionStateChangedEventArgs>? ConnectionStateChanged;
    public event EventHandler<MotionDetectionEventArgs?>? MotionDetected;

    public ConnectionState ConnectionState { get; private set; } = ConnectionState.Disconnected;

    public string Serialnumber { get; set; } = "";

    /// <summary>
    /// The size of the decoded frames, where it differs from the size the stream reports.
    /// </summary>
    public int DecompressedWidth { get; set; }
    public int DecompressedHeight { get; set; }

    public abstract Task StartAsync();

    public abstract Task StopAsync();

    public virtual Task<string> GetSerialnumberAsync() => Task.FromResult(Serialnumber);

    protected void SetConnectionState(ConnectionState state)
    {
        if (ConnectionState == state)
            return;
        ConnectionState = state;
        ConnectionStateChanged?.Invoke(this, new CameraConnectionStateChangedEventArgs { ConnectionState = state });
    }

    protected void OnFrameReceived(CameraFrame frame) => FrameReceived?.Invoke(this, new FrameReceivedEventHandler { Frame = frame });

    /// <summary>
    /// Raises MotionDetected when motion starts or ends.
    /// </summary>
    protected void OnMotion(bool isMotion)
    {
        if (_isMotion == isMotion)
            return;
        _isMotion = isMotion;
        MotionDetected?.Invoke(this, new MotionDetectionEventArgs { IsMotion = isMotion });
    }
}
