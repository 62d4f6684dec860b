// A stand-in for a RaceResult Ubidium timing device, so a plain one: the TimingSystem gRPC service
// over HTTP/2 with TLS (a self-signed certificate made at start) on 127.0.0.1:443, serving only
// OpenPassingStream and OpenStatusStream. Its passings come from a text file, one line each, ended
// by a line break: "transponder;time;kind;loop;channel", time in ISO 8601 with the device's UTC
// offset, kind passive, active or marker, loop and channel optional. The lines in the file at
// start are the stored passings of the current file; lines appended later are new detections.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Channels;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using RaceResult.Ubidium;
using Channel = System.Threading.Channels.Channel;
using Status = RaceResult.Ubidium.Status;

namespace Stubs;

public sealed class UbidiumDevice
{
    private readonly string _file;
    private readonly object _lock = new();
    private readonly List<Passing> _passings = new();
    private readonly List<Channel<Passing>> _listeners = new();
    private long _read;

    private UbidiumDevice(string file) => _file = file;

    /// <summary>
    /// The device as a web application; start it with StartAsync or RunAsync.
    /// </summary>
    public static WebApplication Create(string passingsFile)
    {
        var device = new UbidiumDevice(passingsFile);
        device.ReadNewLines();
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddGrpc();
        builder.Services.AddSingleton(device);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 443, listen =>
        {
            listen.Protocols = HttpProtocols.Http2;
            listen.UseHttps(CreateCertificate());
        }));
        var app = builder.Build();
        app.MapGrpcService<TimingSystemService>();
        app.Lifetime.ApplicationStarted.Register(() => Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(100));
            while (await timer.WaitForNextTickAsync(app.Lifetime.ApplicationStopping))
            {
                try { device.ReadNewLines(); }
                catch (Exception e) { app.Logger.LogError(e, "Reading {File}", passingsFile); }
            }
        }));
        return app;
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    private void ReadNewLines()
    {
        lock (_lock)
        {
            using var stream = new FileStream(_file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var bytes = new byte[stream.Length - _read];
            stream.Position = _read;
            stream.ReadExactly(bytes);
            var end = Array.LastIndexOf(bytes, (byte)'\n') + 1;
            _read += end;
            foreach (var line in Encoding.UTF8.GetString(bytes, 0, end).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var passing = Parse(line);
                _passings.Add(passing);
                foreach (var listener in _listeners)
                    listener.Writer.TryWrite(passing);
            }
        }
    }

    private static Passing Parse(string line)
    {
        var fields = line.Split(';');
        var passing = new Passing
        {
            Transponder = new Passing.Types.Transponder { Id = fields[0] },
            Time = ToTime(DateTimeOffset.Parse(fields[1], CultureInfo.InvariantCulture))
        };
        uint loop = fields.Length > 3 ? uint.Parse(fields[3]) : 0, channel = fields.Length > 4 ? uint.Parse(fields[4]) : 0;
        switch (fields[2])
        {
            case "passive": passing.Passive = new Passing.Types.Passive(); break;
            case "active": passing.Active = new Passing.Types.Active { LoopId = loop, Channel = channel }; break;
            case "marker": passing.Marker = new Passing.Types.Marker { LoopId = loop, Channel = channel }; break;
            default: throw new FormatException("kind is not passive, active or marker: " + line);
        }
        return passing;
    }

    private static RaceResult.Ubidium.Time ToTime(DateTimeOffset time) =>
        new() { Utc = Timestamp.FromDateTimeOffset(time), Offset = (int)time.Offset.TotalSeconds };

    /// <summary>
    /// The stored passings from the start reference on and, unless the request ends with those,
    /// a channel that gets the passings that follow (close it with Close).
    /// </summary>
    internal (List<Passing> Stored, Channel<Passing>? Live) Open(CmdGetPassings get)
    {
        lock (_lock)
        {
            var stored = get.StartRef == CmdGetPassings.Types.StartReference.BeginningOfCurrentFile ? _passings.ToList() : new List<Passing>();
            if (get.EndRef == CmdGetPassings.Types.EndReference.CurrentlyExisting)
                return (stored, null);
            var live = Channel.CreateUnbounded<Passing>();
            _listeners.Add(live);
            return (stored, live);
        }
    }

    internal void Close(Channel<Passing> live)
    {
        lock (_lock)
            _listeners.Remove(live);
    }

    internal static Status GetStatus() => new() { Time = ToTime(DateTimeOffset.Now) };
}

/// <summary>
/// The two streams; each takes the first request of its stream and ends when the device stops.
/// </summary>
internal sealed class TimingSystemService(UbidiumDevice device, IHostApplicationLifetime lifetime) : TimingSystem.TimingSystemBase
{
    public override async Task OpenPassingStream(IAsyncStreamReader<PassingRequest> requestStream, IServerStreamWriter<PassingResponse> responseStream, ServerCallContext context)
    {
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, lifetime.ApplicationStopping);
        Channel<Passing>? live = null;
        try
        {
            if (!await requestStream.MoveNext(stop.Token))
                return;
            (var stored, live) = device.Open(requestStream.Current.Get);
            foreach (var passing in stored)
                await responseStream.WriteAsync(new PassingResponse { Passing = passing });
            if (live != null)
                await foreach (var passing in live.Reader.ReadAllAsync(stop.Token))
                    await responseStream.WriteAsync(new PassingResponse { Passing = passing });
        }
        catch (OperationCanceledException) { }
        finally
        {
            if (live != null)
                device.Close(live);
        }
    }

    public override async Task OpenStatusStream(IAsyncStreamReader<StatusRequest> requestStream, IServerStreamWriter<StatusResponse> responseStream, ServerCallContext context)
    {
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, lifetime.ApplicationStopping);
        try
        {
            if (!await requestStream.MoveNext(stop.Token))
                return;
            while (true)
            {
                await responseStream.WriteAsync(new StatusResponse { Status = UbidiumDevice.GetStatus() });
                await Task.Delay(requestStream.Current.Get.PushTime.ToTimeSpan(), stop.Token);
            }
        }
        catch (OperationCanceledException) { }
    }
}
