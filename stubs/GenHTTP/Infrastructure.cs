// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

namespace GenHTTP.Api.Infrastructure;

/// <summary>A running server, as returned by <c>Host.Create()...Start()</c>.</summary>
public interface IServerHost
{
    /// <summary>Stops listening and frees the port.</summary>
    void Stop();
}
