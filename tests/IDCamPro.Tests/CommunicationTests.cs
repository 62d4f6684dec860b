/*
 * Tests the communication links and the timing devices: a TCP server link exchanging lines and
 * serialized objects with a TCP client, a server link waiting for its port to become free, a
 * decoder pushing passings over TCP, single device lines turned into impulses or passings, and a
 * timing for every timing settings type. Events are captured in TaskCompletionSource results or
 * polled with WaitFor. Each test that connects disconnects its links in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Alge;
using evdaro.Communication.Timing.Fds;
using evdaro.Communication.Timing.Microgate;
using evdaro.Communication.Timing.Raceresult;
using evdaro.Communication.Timing.TagHeuer;
using IDCamPro.Exchange;

namespace IDCamPro.Tests;

/// <summary>
/// J30, J31 (links), J8, J10 (timing devices).
/// </summary>
public class CommunicationTests
{
    /// <summary>
    /// Built once for the class and passed to ITiming.Create, which the tests use to create a
    /// timing from a settings object.
    /// </summary>
    private static readonly List<Type> TimingTypes = ITiming.GetAllTimingTypes(typeof(evdaro.Communication.Timing.Timing).Assembly);

    private static void WaitFor(Func<bool> condition)
    {
        // Polls every 20 ms and fails the test once 10 seconds pass without the condition turning
        // true.
        for (var until = DateTime.Now.AddSeconds(10); !condition(); Thread.Sleep(20))
            Assert.True(DateTime.Now < until, "timed out");
    }

    /// <summary>
    /// The links of J31 (CameraExchangeSettings: a camera's plain lines) and J30 (ExchangeSettings:
    /// the peer's XML objects) as the program configures them, each with a peer of its kind.
    /// </summary>
    [Theory]
    [InlineData(typeof(IDCamPro.Communication.CameraExchangeSettings), Serialization.Plain, "\n")]
    [InlineData(typeof(IDCamPro.Communication.ExchangeSettings), Serialization.Xml, "\r\n")]
    public void TcpServerLinkCarriesLinesAndObjectsBothWays(Type settingsType, Serialization serialization, string lineEnd)
    {
        var port = Ports.GetFreePort();
        // Only the listening port is overridden; layer, serialization and line end come from the
        // settings type's own defaults.
        var settings = (CommunicationSettings)Activator.CreateInstance(settingsType)!;
        settings.TcpServer.LocalPort = port;
        var server = new evdaro.Communication.Communication(settings);
        // The client is set up by hand with the theory row's serialization and line end, so it
        // speaks the same format as the server.
        var client = new evdaro.Communication.Communication(new CommunicationSettings { Layer = Layer.Tcp, Tcp = { Host = "127.0.0.1", Port = port }, Serialization = serialization, LineEnd = Encoding.ASCII.GetBytes(lineEnd) });
        var serverLine = new TaskCompletionSource<string>();
        var clientLine = new TaskCompletionSource<string>();
        var serverObject = new TaskCompletionSource<object>();
        var clientObject = new TaskCompletionSource<object>();
        var accepted = new TaskCompletionSource<ConnectionState>();
        server.LineReceived += (_, e) => serverLine.TrySetResult(e.Line);
        server.ObjectReceived += (_, e) => serverObject.TrySetResult(e.Object);
        server.ClientConnectionStateChanged += (_, e) => accepted.TrySetResult(e.ConnectionState);
        client.LineReceived += (_, e) => clientLine.TrySetResult(e.Line);
        client.ObjectReceived += (_, e) => clientObject.TrySetResult(e.Object);
        try
        {
            // Order matters: the server must be listening before the client connects, and the
            // accepted event confirms the server saw the client.
            server.Connect();
            WaitFor(() => server.ConnectionState == ConnectionState.Connected);
            client.Connect();
            Assert.Equal(ConnectionState.Connected, accepted.Wait());
            WaitFor(() => client.ConnectionState == ConnectionState.Connected);

            // Lines are tested both ways for each row; the object exchange below runs only for the
            // Xml row.
            client.SendEncapsulated("LEN 12 Muster GER");
            Assert.Equal("LEN 12 Muster GER", serverLine.Wait());
            server.SendEncapsulated("SW 1234");
            Assert.Equal("SW 1234", clientLine.Wait());

            if (serialization == Serialization.Xml)
            {
                client.Send(new SeekTimestamp { Timestamp = new TimeSpan(0, 14, 3, 12, 500) });
                Assert.Equal(new TimeSpan(0, 14, 3, 12, 500), Assert.IsType<SeekTimestamp>(serverObject.Wait()).Timestamp);
                // The answer to RequestFrame: JPEG bytes that hold the line end, and an empty slot.
                server.Send(new Frame { Images = { new FrameImage { Timestamp = new TimeSpan(0, 14, 3, 12, 500), Bytes = [0xFF, 0xD8, 0x0D, 0x0A, 0xFF, 0xD9] }, null } });
                var frame = Assert.IsType<Frame>(clientObject.Wait());
                // The CR LF bytes must come back whole inside the image, and the null slot must
                // stay null rather than be dropped, so index 1 still exists.
                Assert.Equal([0xFF, 0xD8, 0x0D, 0x0A, 0xFF, 0xD9], frame.Images[0]!.Bytes);
                Assert.Null(frame.Images[1]);
            }
        }
        finally
        {
            client.Disconnect();
            server.Disconnect();
        }
        // Checked after the finally block so it also covers Disconnect on the server.
        Assert.Equal(ConnectionState.Disconnected, server.ConnectionState);
    }

    [Fact]
    public void TcpServerLinkListensOnceItsPortIsFreed()
    {
        var port = Ports.GetFreePort();
        // Another listener takes the port first, so the server link cannot bind yet; once the
        // holder stops, the link is expected to bind without a new Connect.
        var holder = new TcpListener(IPAddress.Any, port);
        holder.Start();
        var server = new evdaro.Communication.Communication(new CommunicationSettings { Layer = Layer.TcpServer, TcpServer = { LocalPort = port } });
        try
        {
            server.Connect();
            // Gives the link time to try binding, so Connecting here means it kept retrying rather
            // than failing.
            Thread.Sleep(500);
            Assert.Equal(ConnectionState.Connecting, server.ConnectionState);

            holder.Stop();
            WaitFor(() => server.ConnectionState == ConnectionState.Connected);
        }
        finally
        {
            // Stops the holder also when an assertion failed before the first Stop.
            holder.Stop();
            server.Disconnect();
        }
    }

    [Fact]
    public void RaceresultDecoderPushesPassingsOverTcp()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var settings = new RaceresultDecoderTimingSettings { Tcp = { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port } };
        // The timing connects to the test's listener as a client, so the test plays the decoder's
        // side.
        var timing = ITiming.Create(settings, TimingTypes);
        var passings = new List<PassingEventArgs>();
        var received = new TaskCompletionSource<bool>();
        timing.PassingReceived += (_, e) =>
        {
            passings.Add(e);
            if (passings.Count == 2)
                received.TrySetResult(true);
        };
        try
        {
            timing.Connect();
            using var decoder = listener.AcceptTcpClient();
            var reader = new StreamReader(decoder.GetStream());
            // On connecting the timing sends this command first; the test reads it before
            // replying.
            Assert.Equal("SETPUSHPASSINGS;1;0", reader.ReadLine());
            var writer = new StreamWriter(decoder.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            // The reply acknowledges the command, then two passing lines follow; the assertions
            // below show the first mapped to channel F and the second to L7.
            writer.WriteLine("SETPUSHPASSINGS;00");
            writer.WriteLine("#P;17;NKBRS52;2026-05-01;10:12:13.456;0;5;-60;0;0;0;0;0;0;0;0;0;Box;1;1;1");
            writer.WriteLine("#P;18;1234567;2026-05-01;10:12:14.001;0;3;-70;0;1;2;7;0;0;0;0;0;Box;1;1;1");
            received.Wait();
        }
        finally
        {
            timing.Disconnect();
            listener.Stop();
        }

        // Timestamp.ToString gives the time of day with four fractional digits, and its Date part
        // carries the passing's date.
        Assert.Equal(("NKBRS52", "F", "10:12:13.4560", new DateTime(2026, 5, 1)), (passings[0].Bib, passings[0].Channel, passings[0].Timestamp.ToString(), passings[0].Timestamp.Date));
        Assert.Equal(("1234567", "L7", "10:12:14.0010"), (passings[1].Bib, passings[1].Channel, passings[1].Timestamp.ToString()));
    }

    /// <summary>
    /// Each row feeds one raw line to a timing type; null expectations mean the line raises neither
    /// an impulse nor a passing. In the first row 10:15:23.12345 becomes 10:15:23.1235, so the
    /// fifth digit is rounded away; in the exporter row 3600.25 seconds becomes 01:00:00.2500.
    /// </summary>
    [Theory]
    [InlineData(typeof(TagHeuerTHCOM08TimingSettings), " TN 0012 0117 1 10:15:23.12345 00016", "C1", "117", "10:15:23.1235")]
    [InlineData(typeof(TagHeuerTHCOM08TimingSettings), "TN 0013 0000 M1 10:15:24.5", "M1", "", "10:15:24.5000")]
    [InlineData(typeof(TagHeuerTHCOM08TimingSettings), "T- 0012 0117 1 10:15:23.12345 00016", null, null, null)]
    [InlineData(typeof(MicrogateRei2ProtocolTimingSettings), "0004 0023 01 09:00:01.2345", "C1", "23", "09:00:01.2345")]
    [InlineData(typeof(MicrogateRei2ProtocolTimingSettings), "RUN 0023 01 09:00:01.2345", null, null, null)]
    [InlineData(typeof(FdsProtocolTimingSettings), "0;5;12:00:00.001", "C0", "5", "12:00:00.0010")]
    [InlineData(typeof(FdsProtocolTimingSettings), "1;5;--:--", null, null, null)]
    [InlineData(typeof(AlgeTimyPcTimerTimingSettings), " 0012 C1M 12:34:56.7890 00", "C1M", "12", "12:34:56.7890")]
    [InlineData(typeof(AlgeMt1TimingSettings), " 0000 C0  08:00:00.0000 00", "C0", "", "08:00:00.0000")]
    [InlineData(typeof(RaceresultRawDataExporterTimingSettings), "12;Finish;117;3600.25", "Finish", "117", "01:00:00.2500")]
    [InlineData(typeof(RaceresultRawDataExporterTimingSettings), "12;Finish;117", null, null, null)]
    public void DeviceLinesBecomeImpulsesOrPassings(Type settingsType, string line, string? channel, string? bib, string? time)
    {
        // CreateTimingSettings builds a default settings object of the row's type, and Create
        // picks the matching timing from the shared list.
        var timing = ITiming.Create(TimingSettings.CreateTimingSettings(settingsType), TimingTypes);
        ImpulseEventArgs? result = null;
        // Both handlers write the same variable, since a PassingEventArgs is assignable to
        // ImpulseEventArgs; whichever event fires last wins.
        timing.ImpulseReceived += (_, e) => result = e;
        timing.PassingReceived += (_, e) => result = e;

        ((evdaro.Communication.Communication)timing).OnLineReceived(new LineReceivedEventArgs { Line = line });

        // Null propagation turns the case of no event into (null, null, null), matching the rows
        // that reject their line.
        Assert.Equal((channel, bib, time), (result?.Channel, result?.Bib, result?.Timestamp.ToString()));
    }

    [Fact]
    public void EveryOfferedTimingSettingsTypeCreatesItsTiming()
    {
        var settingsTypes = ITimingSettings.GetAllTimingSettingsTypes(typeof(evdaro.Communication.Timing.Timing).Assembly);

        // Guards against an empty list, in which case the loop below would pass without creating
        // anything.
        Assert.Contains(typeof(RaceresultDecoderTimingSettings), settingsTypes);
        foreach (var type in settingsTypes)
        {
            // Throws for a settings type that no timing takes.
            ITiming.Create(TimingSettings.CreateTimingSettings(type), TimingTypes);
        }
    }
}
