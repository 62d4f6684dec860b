using System.Net;
using System.Net.Sockets;
using System.Text;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Raceresult;
using evdaro.Competition;
using evdaro.Extensions;
using evdaro.RaceResult.WebServer;
using IDCamPro.Communication;
using IDCamPro.Entities;
using IDCamPro.Exchange;
using IDCamPro.Models;

namespace IDCamPro.Tests;

/// <summary>
/// J7, J8, J9, J30, J31: the recording triggers up to the parts that need the running App
/// (dispatcher, recorder, competition), as the program configures and joins them.
/// </summary>
[Collection(nameof(Webserver))]
public class RecordingTests
{
    private static void WaitFor(Func<bool> condition)
    {
        for (var until = DateTime.Now.AddSeconds(10); !condition(); Thread.Sleep(20))
            Assert.True(DateTime.Now < until, "timed out");
    }

    /// <summary>
    /// The mapping as RaceResult's import fills it (a file load needs the App for its error log).
    /// </summary>
    private static TransponderMappingHolder Mapping(string code, int bib)
    {
        var mapping = new TransponderMappingHolder("");
        mapping.ImportEntries([new("XYZ", 1), new(code, bib)]);
        return mapping;
    }

    [Fact]
    public void ExchangeLinkCarriesLenLinesAndTheExchangeObjectsBothWays()
    {
        var port = Ports.GetFreePort();
        var exchange = new evdaro.Communication.Communication(new ExchangeSettings { TcpServer = { LocalPort = port } });
        var peer = new evdaro.Communication.Communication(new ExchangeSettings { Layer = Layer.Tcp, Tcp = { Host = "127.0.0.1", Port = port } });
        var lines = new List<string>();
        var objects = new List<object>();
        var answer = new TaskCompletionSource<object>();
        exchange.LineReceived += (_, e) => lines.Add(e.Line);
        exchange.ObjectReceived += (_, e) => objects.Add(e.Object);
        peer.ObjectReceived += (_, e) => answer.TrySetResult(e.Object);
        var connected = new TaskCompletionSource<bool>();
        exchange.ClientConnectionStateChanged += (_, _) => connected.TrySetResult(true);
        try
        {
            exchange.Connect();
            WaitFor(() => exchange.ConnectionState == ConnectionState.Connected);
            peer.Connect();
            connected.Wait();
            WaitFor(() => peer.ConnectionState == ConnectionState.Connected);

            peer.SendEncapsulated("LEN 12 Muster GER");
            peer.Send(new SeekTimestamp { Timestamp = new TimeSpan(0, 14, 3, 12, 500) });
            peer.Send(new RequestFrame());
            peer.Send(new StartRecording());
            peer.Send(new StopRecording());
            WaitFor(() => objects.Count == 4);
            exchange.Send(new Frame { Images = { new FrameImage { Timestamp = new TimeSpan(0, 14, 3, 12, 500), Bytes = [0xFF, 0xD8, 0x0A, 0xFF, 0xD9] }, null } });

            var frame = Assert.IsType<Frame>(answer.Wait());
            Assert.Equal(["LEN 12 Muster GER"], lines);
            Assert.Equal(new TimeSpan(0, 14, 3, 12, 500), Assert.IsType<SeekTimestamp>(objects[0]).Timestamp);
            Assert.Equal([typeof(RequestFrame), typeof(StartRecording), typeof(StopRecording)], objects.Skip(1).Select(o => o.GetType()));
            Assert.Equal(2, frame.Images.Count);
            Assert.Equal([0xFF, 0xD8, 0x0A, 0xFF, 0xD9], frame.Images[0]!.Bytes);
            Assert.Null(frame.Images[1]);
        }
        finally
        {
            peer.Disconnect();
            exchange.Disconnect();
        }
    }

    [Fact]
    public void CameraExchangeHandsOnWhatASenderWrites()
    {
        var port = Ports.GetFreePort();
        var cameraExchange = new evdaro.Communication.Communication(new CameraExchangeSettings { TcpServer = { LocalPort = port } });
        var text = new StringBuilder();
        var line = new TaskCompletionSource<string>();
        cameraExchange.BytesReceived += (_, e) => text.Append(Encoding.UTF8.GetString(e.Bytes));
        cameraExchange.LineReceived += (_, e) => line.TrySetResult(e.Line);
        try
        {
            cameraExchange.Connect();
            WaitFor(() => cameraExchange.ConnectionState == ConnectionState.Connected);
            using var camera = new TcpClient("127.0.0.1", port);
            camera.GetStream().Write("Motion TRIGGER port 1\n"u8);

            Assert.Equal("Motion TRIGGER port 1", line.Wait());
            Assert.Contains("trigger", text.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
        finally
        {
            cameraExchange.Disconnect();
        }
    }

    /// <summary>
    /// A decoder port as Timing creates it from the port's settings: its passing falls on the
    /// default bib and recording channels, the transponder maps to its bib, and the markers carry
    /// the bib, the transponder and the end of the fixed-length recording.
    /// </summary>
    [Fact]
    public void DecoderPassingOverTcpBecomesTheMappedBibMarkerAndARecording()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var settings = new IDCamPro.Communication.TimingSettings { Timing = new RaceresultDecoderTimingSettings { Tcp = { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } } };
        var port = ITiming.Create(settings.Timing, ITiming.GetAllTimingTypes(typeof(evdaro.Communication.Timing.Timing).Assembly));
        var passing = new TaskCompletionSource<PassingEventArgs>();
        port.PassingReceived += (_, e) => passing.TrySetResult(e);
        try
        {
            port.Connect();
            using var decoder = listener.AcceptTcpClient();
            new StreamReader(decoder.GetStream()).ReadLine();
            new StreamWriter(decoder.GetStream()) { AutoFlush = true }.Write("#P;17;NKBRS52;2026-05-01;10:12:13.456;0;5;-60;0;0;0;0;0;0;0;0;0;Box;1;1;1\r\n");
            passing.Wait();
        }
        finally
        {
            port.Disconnect();
            listener.Stop();
        }

        var e = passing.Task.Result;
        Assert.Contains(e.Channel, settings.BibChannels);
        Assert.Contains(e.Channel, settings.RecordingChannels);
        var transponder = e.Bib;
        e.Bib = Mapping("NKBRS52", 117).FindBib(e.Bib)!;
        var bib = new BibMarkerEntity(e, transponder);
        var record = new RecordMarkerEntity(e) { End = e.Timestamp.Add(settings.RecordingDuration) };
        Assert.Equal(("117", "NKBRS52", "F", new DateTime(2026, 5, 1, 10, 12, 13, 456)), (bib.Bib, bib.Code, bib.Channel, bib.Timestamp));
        Assert.Equal((RecordingTypes.Transponder, new DateTime(2026, 5, 1, 10, 12, 13, 956)), (record.Type, record.End!.ToDateTime()));
    }

    [Fact]
    public async Task WebhookPassingOfTheLocalWebServerBecomesAMappedBibMarker()
    {
        var settings = new WebServerSettings { Enabled = true, LocalPortNr = (ushort)Ports.GetFreePort() };
        var server = new Webserver(settings);
        var received = new TaskCompletionSource<NewRawDataEventArgs>();
        server.NewRawDataReceived += (_, e) => received.TrySetResult(e);
        server.Start();
        try
        {
            using var client = new HttpClient();
            await client.PostAsync($"http://127.0.0.1:{settings.LocalPortNr}/api/raceresult/exporter", new StringContent("12;Finish;117;3600.25", Encoding.UTF8, "text/plain"));
            received.Wait();
        }
        finally
        {
            server.Stop();
        }

        var e = received.Task.Result;
        var args = new PassingEventArgs(e.Bib.ToString(), e.Time) { Channel = e.TimingPoint };
        Assert.Equal(("*", "*"), (settings.BibChannels, settings.RecordingChannels));
        args.Bib = Mapping("117", 17).FindBib(args.Bib)!;
        var bib = new BibMarkerEntity(args);
        Assert.Equal(("17", "Finish", DateTime.Today.AddSeconds(3600.25)), (bib.Bib, bib.Channel, bib.Timestamp));
    }

    /// <summary>
    /// J7: the restart time typed in and the clock's time of day are compared on the same day.
    /// </summary>
    [Theory]
    [InlineData("10:00:00", 9, 59, 59, false)]
    [InlineData("10:00:00", 10, 0, 0, true)]
    public void RestartTimeIsReachedByTheTimeOfDay(string input, int hour, int minute, int second, bool reached)
    {
        Assert.Equal(reached, DateTime.Today.Add(new TimeSpan(hour, minute, second)).ToTime() >= Time.ParseTimeOfDay(input));
    }
}
