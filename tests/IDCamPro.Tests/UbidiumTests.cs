/*
 * Drives a RaceresultUbidium client against an in-process device that serves detections from a
 * text file, one line each. xUnit builds a new instance for each test, so every test gets a new
 * temp file holding StoredPassings and a device started on it. Both are stopped and removed
 * afterwards. A test appends a line to make the device report a new detection. The client's
 * passings and impulses land in two BlockingCollections read with a 10 s limit.
 * ConnectionStateChanged is watched through TaskCompletionSources set up before the call that
 * causes the change.
 */
using System.Collections.Concurrent;
using System.Globalization;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Raceresult;
using Google.Protobuf.WellKnownTypes;
using Microsoft.AspNetCore.Builder;
using Stubs;
using Channels = evdaro.Communication.Timing.Raceresult.RaceResult;

namespace IDCamPro.Tests;

/// <summary>
/// Jobs B1 and B2: passings from a RaceResult Ubidium, here the stand-in device on 127.0.0.1:443
/// (the client fixes the port, so all device tests are in this one class and run one by one).
/// </summary>
public class UbidiumTests : IAsyncLifetime
{
    // The current file of the device when it starts.
    private const string StoredPassings = "S1;2026-05-01T09:00:00.25+02:00;passive\nS2;2026-05-01T09:00:01+02:00;active;0;0\n;2026-05-01T09:00:02+02:00;marker;4;1\n";

    /// <summary>
    /// A line is transponder;time;kind, and active and marker lines add loop;channel, as the
    /// expected names show: S2's 0;0 falls back to the default P, and the marker's 4;1 becomes L4.
    /// </summary>
    private readonly string _file = Path.GetTempFileName();
    private WebApplication _device;
    private readonly BlockingCollection<PassingEventArgs> _passings = new();
    private readonly BlockingCollection<ImpulseEventArgs> _impulses = new();

    public async Task InitializeAsync()
    {
        File.WriteAllText(_file, StoredPassings);
        _device = UbidiumDevice.Create(_file);
        await _device.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _device.StopAsync();
        await _device.DisposeAsync();
        File.Delete(_file);
    }

    private RaceresultUbidium CreateClient()
    {
        var ubidium = new RaceresultUbidium(new RaceresultUbidiumTimingSettings { Hostname = "127.0.0.1", DefaultPassingChannel = "P", DefaultImpulseChannel = "I" });
        ubidium.PassingReceived += (_, e) => _passings.Add(e);
        ubidium.ImpulseReceived += (_, e) => _impulses.Add(e);
        return ubidium;
    }

    /// <summary>
    /// Subscribe before the action so a change raised during Connect is not missed; TrySetResult
    /// keeps the first match, since the state can recur.
    /// </summary>
    private static TaskCompletionSource<bool> Next(RaceresultUbidium ubidium, ConnectionState state)
    {
        var next = new TaskCompletionSource<bool>();
        ubidium.ConnectionStateChanged += (_, e) => { if (e.NewState == state) next.TrySetResult(true); };
        return next;
    }

    private static T Take<T>(BlockingCollection<T> items)
    {
        Assert.True(items.TryTake(out var item, TimeSpan.FromSeconds(10)), "the expected passing did not arrive");
        return item;
    }

    /// <summary>
    /// Each appended detection is passive and carries the same time; only the transponder differs.
    /// </summary>
    private void Detect(string transponder) => File.AppendAllText(_file, transponder + ";2026-05-01T10:00:01.5+02:00;passive\n");

    [Fact]
    public void ConnectDeliversLivePassingsAndMarkers()
    {
        var ubidium = CreateClient();
        var connected = Next(ubidium, ConnectionState.Connected);
        ubidium.Connect();
        // Waits for Connected before appending, since only lines added after the passing request
        // are live.
        connected.Wait();

        File.AppendAllText(_file, "T1;2026-05-01T10:00:01.5+02:00;passive\nT2;2026-05-01T10:00:02+02:00;active;3;1\n;2026-05-01T10:00:03+02:00;marker;0;2\n");

        var passive = Take(_passings);
        Assert.Equal(("T1", "F", false), (passive.Bib, passive.Channel, passive.IsStoredDetection));
        // The device's +02:00 offset is added to UTC, so the local time 10:00:01.5 comes back.
        Assert.Equal(new DateTime(2026, 5, 1, 10, 0, 1, 500), passive.Timestamp.ToDateTime());
        var active = Take(_passings);
        // T2's loop 3 gives L3; the marker's loop 0 and channel 2 give C2.
        Assert.Equal(("T2", "L3", false), (active.Bib, active.Channel, active.IsStoredDetection));
        var marker = Take(_impulses);
        Assert.Equal(("C2", new DateTime(2026, 5, 1, 10, 0, 3)), (marker.Channel, marker.Timestamp.ToDateTime()));
        ubidium.Disconnect();
    }

    [Fact]
    public void RequestPassingsReadsTheStoredPassingsOfTheCurrentFileAndEnds()
    {
        var ubidium = CreateClient();

        // Without Connect, RequestPassings reads the stored lines and flags them
        // IsStoredDetection.
        ubidium.RequestPassings();

        var passive = Take(_passings);
        Assert.Equal(("S1", "F", true), (passive.Bib, passive.Channel, passive.IsStoredDetection));
        Assert.Equal(new DateTime(2026, 5, 1, 9, 0, 0, 250), passive.Timestamp.ToDateTime());
        var active = Take(_passings);
        Assert.Equal(("S2", "P", true), (active.Bib, active.Channel, active.IsStoredDetection));
        Assert.Equal("L4", Take(_impulses).Channel);
        // Once the stored lines have been read the request has ended, so a later detection is not
        // delivered within 1 s.
        Detect("T1");
        Assert.False(_passings.TryTake(out _, TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public async Task DeviceEndingTheStreamsDisconnects()
    {
        var ubidium = CreateClient();
        var connected = Next(ubidium, ConnectionState.Connected);
        var disconnected = Next(ubidium, ConnectionState.Disconnected);
        ubidium.Connect();
        connected.Wait();

        // Stopping the device ends its streams, which the client must report as Disconnected.
        await _device.StopAsync();

        disconnected.Wait();
    }

    [Fact]
    public void ReconnectWhileAPassingIsHandledLeavesOneLiveConnection()
    {
        var ubidium = CreateClient();
        var connected = Next(ubidium, ConnectionState.Connected);
        ubidium.Connect();
        connected.Wait();
        connected = Next(ubidium, ConnectionState.Connected);
        // Calls Reconnect from inside a PassingReceived handler, while T1 is still being handled.
        ubidium.PassingReceived += (_, e) => { if (e.Bib == "T1") ubidium.Reconnect(); };

        Detect("T1");

        Assert.Equal("T1", Take(_passings).Bib);
        connected.Wait();
        // Subscribed only after the new connection, so it can only see a drop of that connection.
        var dropped = Next(ubidium, ConnectionState.Disconnected);
        Detect("T2");
        Assert.Equal("T2", Take(_passings).Bib);
        // No second T2 within 1 s means only one connection is delivering passings, and it has not
        // dropped.
        Assert.False(_passings.TryTake(out _, TimeSpan.FromSeconds(1)));
        Assert.False(dropped.Task.IsCompleted);
        ubidium.Disconnect();
    }

    [Fact]
    public void SwitchingEnabledOffAndOnDisconnectsAndConnects()
    {
        var ubidium = CreateClient();
        var connected = Next(ubidium, ConnectionState.Connected);
        var disconnected = Next(ubidium, ConnectionState.Disconnected);
        ubidium.Connect();
        connected.Wait();
        connected = Next(ubidium, ConnectionState.Connected);

        // Turning Enabled off should disconnect, and turning it back on should reconnect without a
        // call to Connect.
        ubidium.Settings.Enabled = false;
        disconnected.Wait();
        ubidium.Settings.Enabled = true;

        connected.Wait();
        // Connected can come from the status stream before the device has the passing request,
        // and a passing given before that request is not live for it.
        Thread.Sleep(500);
        Detect("T1");
        Assert.Equal("T1", Take(_passings).Bib);
        ubidium.Disconnect();
    }
}

/// <summary>
/// The rules B1 and B2 rest on: the device's time and the channel names.
/// </summary>
public class UbidiumRuleTests
{
    [Fact]
    public void GetTimeAddsTheOffsetAndRoundsToMilliseconds()
    {
        // 08:00:00.1235 UTC plus an offset of 7200 s is 10:00:00.1235, and 123.5 ms rounds to 124
        // ms.
        var time = new global::RaceResult.Ubidium.Time { Utc = Timestamp.FromDateTimeOffset(DateTimeOffset.Parse("2026-05-01T08:00:00.1235Z", CultureInfo.InvariantCulture)), Offset = 7200 };

        Assert.Equal(new DateTime(2026, 5, 1, 10, 0, 0, 124), RaceresultUbidium.GetTime(time).ToDateTime());
    }

    [Theory]
    [InlineData("1", "3", "L3")]
    [InlineData("2", "0", "C2")]
    [InlineData("0", "0", "D")]
    public void ChannelIsTheLoopElseTheChannelElseTheDefault(string channel, string loop, string expected)
    {
        // Both channel rules must give the same name: a nonzero loop gives L plus the loop,
        // otherwise a nonzero channel gives C plus the channel, otherwise the default.
        Assert.Equal(expected, Channels.GetPassingsChannel(channel, loop, "D"));
        Assert.Equal(expected, Channels.GetMarkerChannel(channel, loop, "D"));
    }
}
