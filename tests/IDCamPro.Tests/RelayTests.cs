/*
 * Starts a relay hub on a free loopback port and a local Webserver, and links them with
 * RemoteRedirectSignalR for event 4711. Lines posted to the relay's exporter endpoint, and bodies
 * posted to its newparticipant and updateparticipant endpoints, must come out as the local
 * Webserver's NewRawDataReceived, NewCompetitorReceived and UpdateCompetitorReceived with Source
 * Remote. Raw data goes into a BlockingCollection, since several lines arrive. The competitor
 * events go into TaskCompletionSources that keep their first result.
 */
using System.Collections.Concurrent;
using System.Text;
using evdaro.RaceResult.WebServer;
using Stubs;

namespace IDCamPro.Tests;

/// <summary>
/// Job D: the remote redirect through the SignalR relay, here the stand-in relay on 127.0.0.1
/// (in the collection of WebserverTests, since a new Webserver replaces Webserver.Instance).
/// </summary>
[Collection(nameof(Webserver))]
public class RelayTests
{
    [Fact]
    public async Task ConnectJoinsTheEventsGroupAndRaisesWhatTheRelaySendsThroughTheLocalWebserver()
    {
        var url = $"http://127.0.0.1:{Ports.GetFreePort()}";
        await using var relay = RelayHub.Create(url);
        await relay.StartAsync();
        // The events are raised on this instance, which is built with default settings.
        var local = new Webserver(new WebserverSettings());
        var rawData = new BlockingCollection<NewRawDataEventArgs>();
        var added = new TaskCompletionSource<NewCompetitorEventArgs>();
        var updated = new TaskCompletionSource<UpdateCompetitorEventArgs>();
        local.NewRawDataReceived += (_, e) => rawData.Add(e);
        local.NewCompetitorReceived += (_, e) => added.TrySetResult(e);
        local.UpdateCompetitorReceived += (_, e) => updated.TrySetResult(e);
        var redirect = new RemoteRedirectSignalR(new RemoteRedirectSignalRSettings { BaseUrl = url }, local);
        var client = new HttpClient { BaseAddress = new Uri(url + "/api/raceresult/") };
        // The webhook body: ID 42 is expected as CompetitorId, BIB as the bib and LASTNAME as the
        // last name.
        const string webhook = """{"EventID":"4711","WebHookID":3,"TimeStamp":"2026-05-01T10:00:00+02:00","Values":{"ID":"42","BIB":"117","LASTNAME":"Muster"}}""";

        redirect.Connect("4711");
        // The group is joined after the connection: probe until the first exporter line comes through.
        for (var n = 0; !rawData.TryTake(out _, 300); n++)
        {
            Assert.True(n < 30, "the relay never forwarded to the event's group");
            // A probe line is event;timing point;bib;seconds for event 4711. Up to 30 probes are
            // sent, each followed by a 300 ms wait, giving the group about 9 s to become live.
            await client.PostAsync("exporter", new StringContent($"4711;Probe;{n};0"));
        }
        // The line for event 999 is posted before the one for 4711. Since the first non-probe line
        // taken must be 4711's, the 999 line is not expected through this event's group.
        await client.PostAsync("exporter", new StringContent("999;Finish;5;1.5"));
        await client.PostAsync("exporter", new StringContent("4711;Finish;117;3600.25"));
        await client.PostAsync("newparticipant", new StringContent(webhook, Encoding.UTF8, "application/json"));
        // The same body with bib 118 in place of 117 serves as the update.
        await client.PostAsync("updateparticipant", new StringContent(webhook.Replace("117", "118"), Encoding.UTF8, "application/json"));

        NewRawDataEventArgs raw;
        // Probes posted in the loop may still arrive after it ends, so they are skipped here.
        do Assert.True(rawData.TryTake(out raw, TimeSpan.FromSeconds(10)), "no exporter line came through");
        while (raw.TimingPoint == "Probe");
        // The fourth field, 3600.25, is read as the time in seconds.
        Assert.Equal((4711, "Finish", 117, 3600.25m, WebServerEventArgs.WebHookSources.Remote), (raw.EventId, raw.TimingPoint, raw.Bib, raw.Time.TotalSeconds, raw.Source));
        var a = added.Wait();
        Assert.Equal(("42", 117, "Muster", WebServerEventArgs.WebHookSources.Remote), (a.CompetitorId, a.Bib, a.Lastname, a.Source));
        var u = updated.Wait();
        Assert.Equal(("42", 118, "Muster", WebServerEventArgs.WebHookSources.Remote), (u.CompetitorId, u.Bib, u.Lastname, u.Source));
        redirect.Disconnect();
    }
}
