// Stand-in for the NDI SDK's .NET wrapper: only the members NdiCapture calls. Without the NDI
// runtime no source is ever found and no frame is received.
using System.Collections.ObjectModel;

namespace NewTek.NDI;

public class Source
{
    public string Name { get; set; } = "";
}

/// <summary>Watches the network for NDI sources; without the runtime the list stays empty.</summary>
public class Finder : IDisposable
{
    public Finder(bool showLocalSources)
    {
    }

    public ObservableCollection<Source> Sources { get; } = new();

    public void Dispose()
    {
    }
}

public class VideoFrameReceivedEventArgs : EventArgs
{
    public IntPtr Data { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int Stride { get; set; }
}

/// <summary>Receives the video of one source; without the runtime nothing arrives.</summary>
public class Receiver : IDisposable
{
    public Receiver(Source source)
    {
    }

    public event EventHandler<VideoFrameReceivedEventArgs>? VideoFrameReceived;

    public void Dispose()
    {
    }
}
