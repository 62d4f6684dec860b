// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

namespace GenHTTP.Api.Protocol;

/// <summary>HTTP request methods a resource method can be bound to.</summary>
public enum RequestMethod
{
    GET,
    POST
}

/// <summary>The request being handled; passed to service methods that declare an <see cref="IRequest"/> parameter.</summary>
public interface IRequest
{
    /// <summary>The request body (seekable, positioned at 0), or null if the request has no body.</summary>
    Stream? Content { get; }
}
