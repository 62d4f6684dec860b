// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Modules.Layouting;

public static class Layout
{
    public static LayoutBuilder Create() => new();
}

/// <summary>Routes the first remaining path segment to the child registered under that name.</summary>
public sealed class LayoutBuilder : IHandlerBuilder
{
    private readonly Dictionary<string, IHandlerBuilder> _children = new(StringComparer.Ordinal);

    public LayoutBuilder Add(string segment, LayoutBuilder child) => AddHandler(segment, child);

    internal LayoutBuilder AddHandler(string segment, IHandlerBuilder child)
    {
        ArgumentNullException.ThrowIfNull(segment);
        ArgumentNullException.ThrowIfNull(child);
        _children[segment.Trim('/')] = child;
        return this;
    }

    public IHandler Build() => new LayoutHandler(_children.ToDictionary(c => c.Key, c => c.Value.Build(), StringComparer.Ordinal));

    private sealed class LayoutHandler(Dictionary<string, IHandler> children) : IHandler
    {
        public HandlerResponse? Handle(IRequest request, RequestMethod method, IReadOnlyList<string> segments)
        {
            if (segments.Count == 0 || !children.TryGetValue(segments[0], out var child))
                return null;
            return child.Handle(request, method, segments.Skip(1).ToArray());
        }
    }
}
