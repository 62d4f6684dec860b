using System.Net;
using System.Net.Sockets;

namespace IDCamPro.Tests;

internal static class Ports
{
    /// <summary>
    /// A TCP port on 127.0.0.1 that is free at the time of the call.
    /// </summary>
    public static int GetFreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Waits for an event that arrives on another thread.
    /// </summary>
    public static T Wait<T>(this TaskCompletionSource<T> source, int seconds = 10)
    {
        Assert.True(source.Task.Wait(TimeSpan.FromSeconds(seconds)), "the expected event did not arrive");
        return source.Task.Result;
    }
}
