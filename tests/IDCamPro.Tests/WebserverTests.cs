/*
 * Starts a RaceResult web server on a free local port for each test, sends requests through an
 * HttpClient aimed at its api/raceresult/ path, and checks the events it raises or the text it
 * returns. Each event test hooks a TaskCompletionSource to the server event before posting, so a
 * raise during the request is captured, then reads the result afterwards. Servers are stopped in
 * finally blocks so the port is released even when an assertion fails.
 */
using System.Globalization;
using System.Net;
using System.Text;
using evdaro.RaceResult.WebServer;

namespace IDCamPro.Tests;

/// <summary>
/// Jobs C1-C3: the local RaceResult web server (one class, since Webserver.Instance is shared).
/// </summary>
[Collection(nameof(Webserver))]
public class WebserverTests
{
    private static (Webserver server, HttpClient client) Start(bool enabled = true)
    {
        var port = Ports.GetFreePort();
        var server = new Webserver(new WebserverSettings { Enabled = enabled, LocalPortNr = (ushort)port });
        server.Start();
        // The trailing slash matters: relative paths such as "exporter" then resolve under
        // raceresult/ instead of replacing its last segment.
        return (server, new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/api/raceresult/") });
    }

    [Fact]
    public async Task ExporterRawDataRaisesNewRawDataUnderAGermanCulture()
    {
        var culture = CultureInfo.DefaultThreadCurrentCulture;
        // German culture uses a comma as the decimal separator, so the exporter's "3600.25" only
        // yields 3600.25 seconds if the server parses it independently of the thread culture.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        var (server, client) = Start();
        try
        {
            var received = new TaskCompletionSource<NewRawDataEventArgs>();
            // TrySetResult keeps a repeated raise from throwing, since a TaskCompletionSource can
            // complete only once.
            server.NewRawDataReceived += (_, e) => received.TrySetResult(e);

            // The semicolon fields map, in order, to event id 12, timing point Finish, bib 117 and
            // 3600.25 seconds, as asserted below.
            var response = await client.PostAsync("exporter", new StringContent("12;Finish;117;3600.25", Encoding.UTF8, "text/plain"));

            Assert.True(response.IsSuccessStatusCode);
            var e = received.Wait();
            Assert.Equal((12, 117), (e.EventId, e.Bib));
            Assert.Equal("Finish", e.TimingPoint);
            Assert.Equal(3600.25m, e.Time.TotalSeconds);
            Assert.Equal(WebServerEventArgs.WebHookSources.Local, e.Source);
        }
        finally
        {
            server.Stop();
            // Restoring the saved culture keeps the German setting from leaking into other tests.
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    }

    [Fact]
    public async Task ParticipantWebhooksRaiseNewAndUpdateCompetitor()
    {
        var (server, client) = Start();
        try
        {
            var added = new TaskCompletionSource<NewCompetitorEventArgs>();
            var updated = new TaskCompletionSource<UpdateCompetitorEventArgs>();
            server.NewCompetitorReceived += (_, e) => added.TrySetResult(e);
            server.UpdateCompetitorReceived += (_, e) => updated.TrySetResult(e);
            const string body = """{"EventID":"4711","WebHookID":3,"TimeStamp":"2026-05-01T10:00:00+02:00","Values":{"ID":"42","BIB":"117","LASTNAME":"Muster"}}""";

            var first = await client.PostAsync("newparticipant", new StringContent(body, Encoding.UTF8, "application/json"));
            // Only the BIB value contains "117", so the replacement gives the update a distinct
            // bib of 118.
            var second = await client.PostAsync("updateparticipant", new StringContent(body.Replace("117", "118"), Encoding.UTF8, "application/json"));

            Assert.True(first.IsSuccessStatusCode && second.IsSuccessStatusCode);
            var a = added.Wait();
            // ID stays a string while the quoted BIB is compared as the number 117.
            Assert.Equal(("42", 117, "Muster"), (a.CompetitorId, a.Bib, a.Lastname));
            var u = updated.Wait();
            Assert.Equal(("42", 118, "Muster"), (u.CompetitorId, u.Bib, u.Lastname));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public async Task TimeProbeAnswersTheServersTime()
    {
        var (server, client) = Start();
        try
        {
            var text = await client.GetStringAsync("time");

            Assert.True(DateTime.TryParse(text, out var time), text);
            // The one-minute tolerance allows for clock drift and request time between the server
            // and the test.
            Assert.True(Math.Abs((DateTime.Now - time).TotalMinutes) < 1);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public async Task DisabledServerDoesNotListen()
    {
        var (_, client) = Start(enabled: false);

        // With Enabled false, the request is expected to fail at the connection level.
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync("time"));
    }
}
