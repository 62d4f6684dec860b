// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Layouting;
using GenHTTP.Modules.Webservices.Provider;

namespace GenHTTP.Modules.Webservices;

/// <summary>Marks a public service method as reachable with the given HTTP method under the given path.</summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class ResourceMethodAttribute(RequestMethod method, string path) : Attribute
{
    public RequestMethod Method { get; } = method;

    public string Path { get; } = path;
}

public static class LayoutBuilderExtensions
{
    /// <summary>Serves the <see cref="ResourceMethodAttribute"/> methods of one new instance of <typeparamref name="T"/> under <paramref name="segment"/>.</summary>
    public static LayoutBuilder AddService<T>(this LayoutBuilder layout, string segment) where T : new()
        => layout.AddHandler(segment, new ServiceResourceBuilder(new T()!));
}
