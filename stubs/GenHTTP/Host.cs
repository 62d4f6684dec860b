// Stand-in for the GenHTTP library (not served on NuGet here, old pre-9 API), written from its callers
// (RaceResult/WebServer/Webserver.cs and WebserverWebHooksRaceResult.cs). Only the members they use exist.

using System.Net;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;

namespace GenHTTP.Engine;

public static class Host
{
    public static HostBuilder Create() => new();
}

/// <summary>Configures and starts an HTTP server (System.Net.HttpListener) on all interfaces.</summary>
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
        return ListenerServerHost.Start(_handler.Build(), _port);
    }
}

internal sealed class ListenerServerHost : IServerHost
{
    private readonly HttpListener _listener;
    private readonly IHandler _handler;
    private readonly Task _loop;
    private volatile bool _stopped;

    private ListenerServerHost(HttpListener listener, IHandler handler)
    {
        _listener = listener;
        _handler = handler;
        _loop = Task.Run(AcceptLoop);
    }

    public static ListenerServerHost Start(IHandler handler, ushort port)
    {
        HttpListenerException? failure = null;
        foreach (var prefix in new[] { $"http://+:{port}/", $"http://*:{port}/" })
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try
            {
                listener.Start();
                return new ListenerServerHost(listener, handler);
            }
            catch (HttpListenerException e)
            {
                failure = e;
                listener.Close();
            }
        }
        throw failure!;
    }

    public void Stop()
    {
        if (_stopped)
            return;
        _stopped = true;
        _listener.Stop();
        _listener.Close();
        try { _loop.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
    }

    private async Task AcceptLoop()
    {
        while (!_stopped)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception) when (_stopped || !_listener.IsListening)
            {
                return;
            }
            catch (HttpListenerException)
            {
                continue;
            }
            _ = Task.Run(() => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            HandlerResponse? result = null;
            if (Enum.TryParse<RequestMethod>(context.Request.HttpMethod, ignoreCase: false, out var method))
            {
                using var body = ReadBody(context.Request);
                var segments = context.Request.Url!.AbsolutePath
                    .Split('/', StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString)
                    .ToArray();
                result = _handler.Handle(new Request(body), method, segments);
            }
            result ??= new HandlerResponse(404, "text/plain; charset=utf-8", "Not Found"u8.ToArray());

            response.StatusCode = result.StatusCode;
            if (result.ContentType is not null)
                response.ContentType = result.ContentType;
            var bytes = result.Body ?? [];
            response.ContentLength64 = bytes.Length;
            if (bytes.Length > 0)
                response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception)
        {
            try { response.StatusCode = 500; } catch (InvalidOperationException) { }
        }
        finally
        {
            try { response.Close(); } catch (Exception) { }
        }
    }

    private static MemoryStream? ReadBody(HttpListenerRequest request)
    {
        if (!request.HasEntityBody)
            return null;
        var buffer = new MemoryStream();
        request.InputStream.CopyTo(buffer);
        buffer.Position = 0;
        return buffer;
    }

    private sealed class Request(Stream? content) : IRequest
    {
        public Stream? Content { get; } = content;
    }
}
