// Stand-in for the VisioForge Video Capture SDK: only the members the evdaro camera classes
// call. There is no capture engine behind it: no device is found and no capture starts.
using System.Windows;

namespace VisioForge.Core
{
    using VisioForge.Core.Types.X.Sources;

    public static class VisioForgeX
    {
        /// <summary>No engine to load.</summary>
        public static Task InitSDKAsync() => Task.CompletedTask;

        public static void DestroySDK()
        {
        }
    }

    public class DeviceEnumerator
    {
        public static DeviceEnumerator Shared { get; } = new();

        /// <summary>No engine, so no capture device.</summary>
        public Task<VideoCaptureDeviceInfo[]> VideoSourcesAsync() => Task.FromResult(Array.Empty<VideoCaptureDeviceInfo>());
    }
}

namespace VisioForge.Core.UI.WPF
{
    /// <summary>The engine's video surface; without an engine it stays empty.</summary>
    public class VideoView : FrameworkElement
    {
    }
}

namespace VisioForge.Core.Types.X.Sources
{
    public class VideoCaptureDeviceInfo
    {
        public string Name { get; set; } = "";
    }

    public class VideoCaptureDeviceSourceSettings
    {
        public VideoCaptureDeviceSourceSettings(VideoCaptureDeviceInfo device)
        {
        }
    }

    public class RTSPSourceSettings
    {
        public static Task<RTSPSourceSettings> CreateAsync(Uri uri, string? login, string? password, bool audioEnabled) =>
            Task.FromResult(new RTSPSourceSettings());
    }
}

namespace VisioForge.Core.Types.Events
{
    public class VideoFrameX
    {
        public IntPtr Data { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Stride { get; set; }
    }

    public class VideoFrameXBufferEventArgs : EventArgs
    {
        public VideoFrameX Frame { get; set; } = new();
    }

    public class MotionDetectionExEventArgs : EventArgs
    {
        public float Level { get; set; }
    }
}

namespace VisioForge.Core.VideoCaptureX
{
    using VisioForge.Core.Types.Events;
    using VisioForge.Core.UI.WPF;

    public class VideoCaptureCoreX : IAsyncDisposable
    {
        public VideoCaptureCoreX(VideoView? view)
        {
        }

        public object? Video_Source { get; set; }

        public event EventHandler<VideoFrameXBufferEventArgs>? OnVideoFrameBuffer;

        public event EventHandler<MotionDetectionExEventArgs>? OnMotionDetection;

        /// <summary>No engine: the capture does not start.</summary>
        public Task<bool> StartAsync() => Task.FromResult(false);

        public Task StopAsync() => Task.CompletedTask;

        /// <summary>The device's own settings dialog; without an engine there is no device to show.</summary>
        public void Video_CaptureDevice_SettingsDialog_Show()
        {
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
