// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

using GenHTTP.Api.Protocol;

namespace GenHTTP.Api.Content;

/// <summary>Result of a handler: status code plus an optional body of the given content type.</summary>
public sealed record HandlerResponse(int StatusCode, string? ContentType = null, byte[]? Body = null);

/// <summary>Handles the request for the remaining path segments; returns null if it has no route for them.</summary>
public interface IHandler
{
    HandlerResponse? Handle(IRequest request, RequestMethod method, IReadOnlyList<string> segments);
}

/// <summary>Something that builds a handler (layouts, services).</summary>
public interface IHandlerBuilder
{
    IHandler Build();
}
