// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;

namespace GenHTTP.Engine;

public static class Host
{
    public static HostBuilder Create() => new();
}

/// <summary>Configures and starts an HTTP server (Kestrel) on all interfaces.</summary>
public sealed class HostBuilder
{
    private IHandlerBuilder? _handler;
    private ushort _port = 8080;

    public HostBuilder Handler(IHandlerBuilder handler)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        return this;
    }

    public HostBuilder Port(ushort port)
    {
        _port = port;
        return this;
    }

    public IServerHost Start()
    {
        if (_handler is null)
            throw new InvalidOperationException("No handler configured; call Handler(...) before Start().");
        return KestrelServerHost.Start(_handler.Build(), _port);
    }
}

internal sealed class KestrelServerHost(WebApplication app) : IServerHost
{
    private bool _stopped;

    public static KestrelServerHost Start(IHandler handler, ushort port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => k.ListenAnyIP(port));
        var app = builder.Build();
        app.Run(context => Serve(handler, context));
        app.StartAsync().GetAwaiter().GetResult();
        return new KestrelServerHost(app);
    }

    public void Stop()
    {
        if (_stopped)
            return;
        _stopped = true;
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    private static async Task Serve(IHandler handler, HttpContext context)
    {
        HandlerResponse? result = null;
        // Only GET and POST parse, and only in exact case, so any other method such as PUT or
        // DELETE gets 404 here. GenHTTP's RequestMethod also has those methods and more.
        if (Enum.TryParse<RequestMethod>(context.Request.Method, ignoreCase: false, out var method))
        {
            using var body = await ReadBody(context);
            var segments = context.Request.Path.Value!.Split('/', StringSplitOptions.RemoveEmptyEntries);
            result = handler.Handle(new Request(body), method, segments);
        }
        result ??= new HandlerResponse(404, "text/plain; charset=utf-8", "Not Found"u8.ToArray());

        context.Response.StatusCode = result.StatusCode;
        if (result.ContentType is not null)
            context.Response.ContentType = result.ContentType;
        var bytes = result.Body ?? [];
        context.Response.ContentLength = bytes.Length;
        await context.Response.Body.WriteAsync(bytes);
    }

    private static async Task<MemoryStream?> ReadBody(HttpContext context)
    {
        if (context.Features.Get<IHttpRequestBodyDetectionFeature>()?.CanHaveBody != true)
            return null;
        var buffer = new MemoryStream();
        await context.Request.Body.CopyToAsync(buffer);
        buffer.Position = 0;
        return buffer;
    }

    private sealed class Request(Stream? content) : IRequest
    {
        public Stream? Content { get; } = content;
    }
}
