/*
 * Runs EventClient calls against an in-process RaceResultApi server seeded with one event, and
 * checks what each call reads from it or changes in it. Each server test builds a fresh event with
 * NewEvent and starts its own server on a free loopback port. It then gets its client through
 * RaceResultClient.GetEventClientAsync, as StartAsync does, and disposes the server at the end
 * through await using. Writes in one test therefore never show up in another. GetUrl and the
 * exporter-kind rules need no server and are checked on bare objects.
 */
using System.Net;
using System.Text.Json;
using evdaro.Competition;
using evdaro.RaceResult.WebServer;
using evdaro.RaceResult.WebServer.Event;
using Microsoft.AspNetCore.Builder;
using RaceResultServer;

namespace IDCamPro.Tests;

/// <summary>
/// Jobs E0, E4-E10: EventClient against the local RaceResult server stand-in, reached as the
/// program reaches it, through RaceResultClient.GetEventClientAsync (one class, since
/// RaceResultClient.Instance is shared).
/// </summary>
public class RaceResultApiTests
{
    /// <summary>
    /// Client and event settings in one, as 004's RaceResultSettings; local mode.
    /// </summary>
    public class Settings : IRaceResultClientSettings, IRaceResultEventSettings
    {
        public string ApiKey { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>
        /// Left false, so the client works in local mode against LocalWebServerHost and
        /// LocalWebServerPort; GetUrlAddsTheSessionAsPw sets it to true to see the online form of
        /// the pw parameter.
        /// </summary>
        public bool UseRaceResultOnline { get; set; }
        public string LocalWebServerHost { get; set; } = "127.0.0.1";
        public int LocalWebServerPort { get; set; }
        /// <summary>
        /// Matches the Id of the event NewEvent builds; E0 changes it to "8" to ask for an event
        /// the server does not have.
        /// </summary>
        public string EventId { get; set; } = "7";
        public int? LinkedAccountId { get; set; }
        /// <summary>
        /// Both Equals overloads defer to the interfaces' static comparisons; E0 expects the same
        /// client back while these compare equal, and a new one once EventId changes.
        /// </summary>
        public bool Equals(IRaceResultClientSettings? other) => IRaceResultClientSettings.Equals(this, other);
        public bool Equals(IRaceResultEventSettings? other) => IRaceResultEventSettings.Equals(this, other);
    }

    /// <summary>
    /// The data expressions of the two seeded exporters; only HttpData begins with the event ID.
    /// ExporterKindFollowsDestinationAndData pairs each of them with destinations to see which kind
    /// an exporter is taken for.
    /// </summary>
    private const string TcpData = "[RD_TimingPoint] & \";\" & [BIB] & \";\" & [RD_Time]";
    private const string HttpData = "[Event.ID]&\";\"&[RD_TimingPoint]&\";\"&[Bib]&\";\"&[RD_Time]";

    /// <summary>
    /// Seeds three participants: bib 1 has AB12 in Transponder1, bib 2 has CD34 in Transponder2,
    /// and bib 3 has none, though the chip file maps EF56 to bib 3. Raw data IDs 1 to 3 are Finish
    /// times of bibs in contests 1, 2 and 1, and ID 4 is bib 1's Start at 10 s. E9 and E10 read the
    /// exporters and the webhook back as given.
    /// </summary>
    private static RaceResultEvent NewEvent() => new()
    {
        Id = "7",
        Participants =
        [
            new() { ["Bib"] = 1, ["Contest"] = 1, ["Firstname"] = "Anna", ["Lastname"] = "Muster", ["Transponder1"] = "AB12", ["Transponder2"] = "" },
            new() { ["Bib"] = 2, ["Contest"] = 2, ["Firstname"] = "Ben", ["Lastname"] = "Beispiel", ["Transponder1"] = "", ["Transponder2"] = "CD34" },
            new() { ["Bib"] = 3, ["Contest"] = 1, ["Firstname"] = "Cleo", ["Lastname"] = "Probe", ["Transponder1"] = "", ["Transponder2"] = "" }
        ],
        ChipFile = "EF56;3\n",
        TimingPoints = ["Start", "Finish"],
        RawData =
        [
            new() { ID = 1, Bib = 1, TimingPoint = "Finish", Time = 100 },
            new() { ID = 2, Bib = 2, TimingPoint = "Finish", Time = 200 },
            new() { ID = 3, Bib = 3, TimingPoint = "Finish", Time = 300 },
            new() { ID = 4, Bib = 1, TimingPoint = "Start", Time = 10 }
        ],
        Contests = [new(1, "Marathon", "M"), new(2, "10 km", "10k")],
        Lists = new() { ["Results|Overall"] = ["Bib", "Lastname"], ["Start list"] = ["Bib"] },
        Certificates = ["Finisher"],
        Exporters =
        [
            new() { ID = 1, Name = "Camera TCP", DestinationType = "TCP", Destination = "127.0.0.1:3611", Data = TcpData, Connected = true, TriggerRead = 5 },
            new() { ID = 2, Name = "Camera HTTP", DestinationType = "HTTP", Destination = "http://127.0.0.1:8181/api/raceresult/exporter", Data = HttpData }
        ],
        Webhooks = [new(3, false, 2, "New participant", "http://127.0.0.1:8181/api/raceresult/newparticipant", ["ID", "BIB", "LASTNAME"])]
    };

    /// <summary>
    /// Starts a server for the given event, or a fresh NewEvent when none is given, and returns it
    /// with an EventClient for the same port; the caller owns the server and disposes it.
    /// </summary>
    private static async Task<(WebApplication server, EventClient client)> StartAsync(RaceResultEvent? ev = null, bool timingPort = false)
    {
        var port = Ports.GetFreePort();
        // With timingPort the server is also given port 35401 besides the free one; only E9 asks
        // for it.
        var server = await RaceResultApi.StartAsync(ev ?? NewEvent(), timingPort ? new[] { port, 35401 } : new[] { port });
        var settings = new Settings { LocalWebServerPort = port };
        // E0 expects GetEventClientAsync to return null when it cannot start, so the ! relies on
        // the server just started being reachable.
        return (server, (await new RaceResultClient(settings, settings).GetEventClientAsync())!);
    }

    /// <summary>
    /// Formats mappings as key=value pairs separated by spaces, in the order given; AB12→1 and
    /// CD34→2 give "AB12=1 CD34=2".
    /// </summary>
    private static string Join(IEnumerable<KeyValuePair<string, int>> mappings) => string.Join(" ", mappings.Select(m => $"{m.Key}={m.Value}"));

    [Fact]
    public async Task E0_LocalSessionIsKeptWhileTheSettingsStayEqual()
    {
        var port = Ports.GetFreePort();
        await using var server = await RaceResultApi.StartAsync(NewEvent(), port);
        var settings = new Settings { LocalWebServerPort = port };
        var rr = new RaceResultClient(settings, settings);

        var client = await rr.GetEventClientAsync();

        Assert.True(rr.IsConnected);
        // In local mode the session ID is "0", which GetUrl sends as pw=0.
        Assert.Equal("0", client!.SessionId);
        Assert.Equal(["Start", "Finish"], (await client.GetTimingPointsAsync()).Select(t => t.Name));
        // Unchanged settings give back the same cached client instance.
        Assert.Same(client, await rr.GetEventClientAsync());
        // A different EventId makes the settings unequal, so the next call builds a new client.
        settings.EventId = "8";
        var other = await rr.GetEventClientAsync();
        Assert.NotSame(client, other);
        // The server only knows event 7, so reading timing points for event 8 fails.
        await Assert.ThrowsAsync<Exception>(other!.GetTimingPointsAsync);
    }

    [Fact]
    public async Task E0_GetEventClientIsNullWhenItCannotStart()
    {
        // With no server on the port and an empty EventId, GetEventClientAsync gives null and
        // IsConnected stays false.
        var settings = new Settings { EventId = "", LocalWebServerPort = Ports.GetFreePort() };
        var rr = new RaceResultClient(settings, settings);

        Assert.Null(await rr.GetEventClientAsync());
        Assert.False(rr.IsConnected);
    }

    [Fact]
    public async Task E0_RequestsReachTheServerAtMostTenASecond()
    {
        var port = Ports.GetFreePort();
        // A bare HttpListener takes the place of RaceResultApi; it records when each request
        // arrives and answers every one with an empty JSON array, so only the client's pacing is
        // measured.
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var arrivals = new List<DateTime>();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                lock (arrivals) arrivals.Add(DateTime.UtcNow);
                context.Response.Close("[]"u8.ToArray(), false);
            }
        });
        var settings = new Settings { LocalWebServerPort = port };
        var client = (await new RaceResultClient(settings, settings).GetEventClientAsync())!;

        // All five calls start at once, so any spacing between arrivals must come from the client.
        await Task.WhenAll(Enumerable.Range(0, 5).Select(_ => client.GetTimingPointsAsync()));

        // Spaced 0.1 s apart, five requests would span four gaps, 0.4 s in all; the check asks
        // only for 0.25 s to leave room for timer jitter.
        Assert.True(arrivals.Max() - arrivals.Min() >= TimeSpan.FromSeconds(0.25));
    }

    /// <summary>
    /// In local mode pw is 0 even with session abc. Online, the session is sent as pw, and a null
    /// session gives an empty pw. The parameter is joined with &amp; when the URL already has a
    /// query and with ? otherwise.
    /// </summary>
    [Theory]
    [InlineData(false, "abc", "api/data/list?fields=Bib", "api/data/list?fields=Bib&pw=0")]
    [InlineData(true, "abc", "api/data/list?fields=Bib", "api/data/list?fields=Bib&pw=abc")]
    [InlineData(true, null, "api/chipfile/get", "api/chipfile/get?pw=")]
    public void GetUrlAddsTheSessionAsPw(bool online, string? session, string url, string expected)
    {
        var settings = new Settings { UseRaceResultOnline = online };
        // GetUrl needs no connection, so the first constructor argument is passed as null.
        var client = new EventClient(null!, settings, settings) { SessionId = session };

        Assert.Equal(expected, client.GetUrl(url));
    }

    [Fact]
    public async Task E4_TransponderMappingsComeFromTheParticipantsAndTheChipFile()
    {
        var (server, client) = await StartAsync();
        await using (server)
        {
            // Participant transponders give AB12=1 from Transponder1 and CD34=2 from Transponder2,
            // and bib 3 is left out because both its fields are empty; the chip file alone gives
            // EF56=3.
            Assert.Equal("AB12=1 CD34=2", Join(await client.GetTransponderMappingsFromCompetitorsAsync()));
            Assert.Equal("EF56=3", Join(await client.GetTransponderMappingsAsync()));
        }
    }

    [Fact]
    public async Task ChipFileKeepsOnlyChipSemicolonBibLines()
    {
        var ev = NewEvent();
        // Only AB12;1, with its \r dropped, and GH78;5, with no final newline, are chip;bib pairs.
        // The line without a separator, the non-numeric bib, the line with a third field and the
        // empty line are all skipped.
        ev.ChipFile = "AB12;1\r\nno separator\nCD34;x\nEF56;3;4\n\nGH78;5";
        var (server, client) = await StartAsync(ev);
        await using (server)
            Assert.Equal("AB12=1 GH78=5", Join(await client.GetTransponderMappingsAsync()));
    }

    [Fact]
    public async Task E5_PushedBibTimesReadBackAsRawData()
    {
        var (server, client) = await StartAsync();
        await using (server)
        {
            // 3723.5 s is 1 h 2 min 3.5 s and reads back as 01:02:03.5000; the manual time of
            // 3724.25 s reads back as 01:02:04.2500.
            await client.AddTimeAsync("Start", 2, Time.FromSeconds(3723.5m));
            await client.AddManualTimeAsync("Start", 3, Time.FromSeconds(3724.25m));

            // The seeded Start time of bib 1 at 10 s comes before the two added ones.
            Assert.Equal(["1 00:00:10.0000", "2 01:02:03.5000", "3 01:02:04.2500"], (await client.GetRawDataAsync("Start", null)).Select(r => $"{r.Bib} {r.Time}"));
        }
    }

    [Fact]
    public async Task E6_RawDataIsReadMarkedDeletedAndAddedInBatches()
    {
        var (server, client) = await StartAsync();
        await using (server)
        {
            // Renders each raw data row as ID:Bib, adding ! to a row marked invalid.
            async Task<string> Read(string timingPoint, int? contest = null) =>
                string.Join(" ", (await client.GetRawDataAsync(timingPoint, contest)).Select(r => $"{r.Id}:{r.Bib}{(r.IsValid ? "" : "!")}"));

            // Contest 1 holds bibs 1 and 3, so only the Finish rows with IDs 1 and 3 show.
            Assert.Equal("1:1 3:3", await Read("Finish", 1));
            await client.SetTimeValidity(1, false);
            await client.DeleteRawData(2);
            await client.DeleteTimeAsync("Finish", 3, Time.FromSeconds(300));
            // After ID 1 is marked invalid, ID 2 is deleted by ID and bib 3's 300 s time is
            // deleted by value, only ID 1 remains, flagged with !; invalid rows are still read.
            Assert.Equal("1:1!", await Read("Finish"));
            await client.AddTimesAsync("Finish", [(5, Time.FromSeconds(500)), (6, Time.FromSeconds(600))]);
            await client.AddMarkerAsync("Finish", Time.FromSeconds(700));
            // The two added times get IDs 5 and 6, and the marker gets ID 7 with bib -1,
            // continuing after the seeded ID 4.
            Assert.Equal("1:1! 5:5 6:6 7:-1", await Read("Finish"));
            await client.DeleteAllTimesAsync("Finish", null);
            Assert.Equal("", await Read("Finish"));
            // Deleting all Finish times also removes the invalid row, while the Start row with ID
            // 4 stays.
            Assert.Equal("4:1", await Read("Start"));
            // ID 2 is already gone, so deleting it a second time fails.
            await Assert.ThrowsAsync<Exception>(() => client.DeleteRawData(2));
        }
    }

    [Fact]
    public async Task E7_SavedParticipantFieldsReadBack()
    {
        var (server, client) = await StartAsync();
        await using (server)
        {
            await client.SetFieldAsync(1, "Lastname", "Neu & Co");
            await client.SetFieldsAsync([(2, "City", "Bern"), (3, "City", "Chur \"GR\"")]);

            // Values with &, spaces and double quotes are read back unchanged, and bib 1, which
            // never got a City, reads it as empty.
            var rows = await client.GetFieldsAsync(["Bib", "Lastname", "City"], null);
            Assert.Equal("1:Neu & Co:,2:Beispiel:Bern,3:Probe:Chur \"GR\"", string.Join(",", rows.Select(f => $"{f.Bib}:{f.GetString("Lastname")}:{f.GetString("City")}")));
            // Bib 99 does not exist, so saving a field for it fails.
            await Assert.ThrowsAsync<Exception>(() => client.SetFieldAsync(99, "City", "Bern"));
        }
    }

    [Fact]
    public async Task E8_ContestsListsAndCertificates()
    {
        var (server, client) = await StartAsync();
        // A temp file for the certificate PDF, deleted in finally even when an assertion fails.
        var file = Path.GetTempFileName();
        await using (server)
        {
            try
            {
                Assert.Equal(["Marathon", "10 km"], (await client.GetContestsAsync()).Select(c => c.Name));
                Assert.Equal(["Results|Overall", "Start list"], (await client.GetListsAsync()).Select(l => l.ToString()));
                Assert.Equal(["Finisher"], (await client.GetCertificatesAsync()).Select(c => c.ApiName));

                // Contest 1 holds bibs 1 and 3. The filter Bib<>3 drops bib 3 and Lastname<>""
                // keeps only rows with a last name, which leaves "1 Muster".
                var list = await client.GetListAsync<Dictionary<string, JsonElement>>("Results|Overall", 1, "Bib<>3|Lastname<>\"\"");
                Assert.True(list.IsSuccess);
                Assert.Equal(["1 Muster"], list.Entries.Select(e => $"{e["Bib"]} {e["Lastname"]}"));

                await client.DownloadCertificatePdfAsync("Finisher", file, 1);
                var pdf = File.ReadAllText(file);
                // The file is read as text: it must begin with the %PDF header and hold bib 1's
                // name as a PDF string literal in parentheses.
                Assert.StartsWith("%PDF", pdf);
                Assert.Contains("(Anna Muster)", pdf);
                await Assert.ThrowsAsync<Exception>(() => client.DownloadCertificatePdfAsync("Finisher", file, 99));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    [Fact]
    public async Task E9_ExporterDefinitionsComeWithTheirKindAndStatus()
    {
        var (server, client) = await StartAsync(timingPort: true);
        await using (server)
        {
            var exporters = await client.GetExportersAndStatusAsync();

            // Camera TCP is taken as local TCP with 5 trigger reads and Camera HTTP as local HTTP
            // with 0; only the TCP exporter starts connected, as seeded.
            Assert.Equal(["Camera TCP True False 5", "Camera HTTP False True 0"],
                exporters.Select(x => $"{x.Exporter.Name} {x.Exporter.IsLocalTcpExporter} {x.Exporter.IsLocalHttpExporter} {x.Status.CountTriggerRead}"));
            Assert.Equal([true, false], exporters.Select(x => x.IsConnected));

            // Starting exporter 2 returns the updated list with both connected, and an unknown ID
            // 9 fails.
            Assert.Equal([true, true], (await client.ControlExporterAsync(2, true)).Select(x => x.IsConnected));
            await Assert.ThrowsAsync<Exception>(() => client.ControlExporterAsync(9, false));
        }
    }

    /// <summary>
    /// Port 3612 instead of the seeded 3611 is not local TCP. The second row, HTTP to another host
    /// with TcpData, is not local HTTP. The third row's host with HttpData is remote HTTP, and the
    /// fourth row's host gives no kind at all.
    /// </summary>
    [Theory]
    [InlineData("TCP", "127.0.0.1:3612", TcpData, "")]
    [InlineData("HTTP", "http://pc:8181/api/raceresult/exporter", TcpData, "")]
    [InlineData("HTTP", "https://raceresult.remoteredirect.com/api/raceresult/exporter", HttpData, "remote HTTP")]
    [InlineData("HTTP", "https://other.example/api/raceresult/exporter", HttpData, "")]
    public void ExporterKindFollowsDestinationAndData(string type, string destination, string data, string expected)
    {
        var exporter = new ExporterModel { DestinationType = type, Destination = destination, Data = data };
        // Pairs each kind flag with a label, so the result names every kind that applies, joined
        // by commas; an empty string means none applies.
        var kinds = new[] { (exporter.IsLocalTcpExporter, "local TCP"), (exporter.IsLocalHttpExporter, "local HTTP"), (exporter.IsRemoteHttpExporter, "remote HTTP") };

        Assert.Equal(expected, string.Join(",", kinds.Where(k => k.Item1).Select(k => k.Item2)));
    }

    [Fact]
    public async Task E10_WebhookDefinitions()
    {
        var (server, client) = await StartAsync();
        await using (server)
        {
            // The event holds exactly one webhook, and its ID, disabled flag, type, name, URL and
            // fields must match what was seeded.
            var hook = Assert.Single(await client.GetWebhooksAsync());
            Assert.Equal("3 False 2 New participant http://127.0.0.1:8181/api/raceresult/newparticipant ID,BIB,LASTNAME",
                $"{hook.Id} {hook.IsDisabled} {hook.Type} {hook.Name} {hook.Url} {string.Join(",", hook.Fields)}");
        }
    }
}
