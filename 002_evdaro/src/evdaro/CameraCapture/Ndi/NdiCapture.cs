/*
 * Connects to an NDI source by name and raises its video as 32-bit pixel frames. StartAsync polls
 * a finder's source list, using the shared finder from StartFinder when there is one and otherwise
 * a temporary one it disposes afterwards; the found source gets a Receiver whose frame events are
 * raised as frames. StopAsync disposes the receiver and sets Disconnected.
 */
using evdaro.Communication;
using NewTek.NDI;

namespace evdaro.CameraCapture.Ndi;

[Serializable]
public class NdiCaptureSettings : ICameraCaptureSettings
{
    /// <summary>
    /// The NDI source name ("MACHINE (Source)").
    /// </summary>
    public string Name { get; set; } = "";

    public override string ToString() => Name;
}

/// <summary>
/// Receives the video of an NDI source. The source is looked for by name for a few seconds.
/// </summary>
public class NdiCapture : CameraCaptureBase
{
    private static readonly TimeSpan SearchTime = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Shared by all NdiCapture instances between StartFinder and StopFinder.
    /// </summary>
    private static Finder? _finder;
    private Receiver? _receiver;

    public NdiCapture(NdiCaptureSettings settings)
    {
        Settings = settings;
    }

    public NdiCaptureSettings Settings { get; }

    /// <summary>
    /// Starts looking for the NDI sources of the network.
    /// </summary>
    public static void StartFinder() => _finder ??= new Finder(true);

    public static void StopFinder()
    {
        _finder?.Dispose();
        _finder = null;
    }

    public override async Task StartAsync()
    {
        await StopAsync();
        SetConnectionState(ConnectionState.Connecting);

        var finder = _finder ?? new Finder(true);
        Source? source = null;
        // Looks every 250 ms for up to 5 seconds, about 20 tries; names must match exactly.
        for (var until = DateTime.Now + SearchTime; source == null && DateTime.Now < until; await Task.Delay(250))
            source = finder.Sources.ToList().FirstOrDefault(s => s.Name == Settings.Name);
        // Only a finder made for this call is disposed; the shared one keeps running.
        if (finder != _finder)
            finder.Dispose();

        if (source == null)
        {
            Logging.Logging.Default?.Log(Logging.LogTypes.Warning, "NDI source not found: " + Settings.Name);
            SetConnectionState(ConnectionState.Disconnected);
            return;
        }

        _receiver = new Receiver(source);
        // The pixels are copied into a pinned buffer during the event; each frame holds it until
        // Free is called.
        _receiver.VideoFrameReceived += (_, e) => OnFrameReceived(new MemoryCameraFrame(e.Data, e.Width, e.Height, e.Stride, 32));
        SetConnectionState(ConnectionState.Connected);
    }

    public override Task StopAsync()
    {
        // A second call finds null and only repeats the state, which SetConnectionState ignores.
        Interlocked.Exchange(ref _receiver, null)?.Dispose();
        SetConnectionState(ConnectionState.Disconnected);
        return Task.CompletedTask;
    }
}
