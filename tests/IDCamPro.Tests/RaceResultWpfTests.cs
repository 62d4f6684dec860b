/*
 * Checks the event list a username-and-password login yields and the linked accounts such a login
 * offers, both from an in-process RaceResultApi server. Each test starts its own server on a free
 * loopback port and points RaceResultApiTests.Settings at it.
 */
using evdaro.RaceResult.WebServer;
using evdaro.RaceResult.WebServer.Events;
using RaceResultServer;

namespace IDCamPro.Tests;

/// <summary>
/// Area RR-WPF: the data the 003 controls show. E1's event list and E2's linked accounts come
/// from a local login (the stand-in); E3's timing points are tested with E0 in RaceResultApiTests.
/// </summary>
public class RaceResultWpfTests
{
    [Theory]
    [InlineData(null)]
    [InlineData(502)]
    public async Task E1_TheEventListComesFromTheLocalServer(int? linkedAccountId)
    {
        var port = Ports.GetFreePort();
        // For the 502 row the login offers accounts 501 and 502 and the settings pick 502; for the
        // null row it offers none. Either way the list must hold event 7.
        var ev = new RaceResultEvent { Id = "7", LinkedAccounts = linkedAccountId == null ? [] : [new(501, "Club A"), new(502, "Club B")] };
        await using var server = await RaceResultApi.StartAsync(ev, port);
        var settings = new RaceResultApiTests.Settings { Username = "u", Password = "p", LocalWebServerPort = port, LinkedAccountId = linkedAccountId };

        // GetEventsClientAsync logs in with the settings, then GetEventsAsync reads the server's
        // events.
        var events = await (await new RaceResultClient(settings, settings).GetEventsClientAsync()).GetEventsAsync();

        Assert.Equal(["7"], events.Select(e => e.Id));
    }

    [Theory]
    [InlineData(true, "12 Club A|34 Club B")]
    [InlineData(false, null)]
    public async Task E2_LinkedAccountsAreTheLoginsMultipleChoices(bool linked, string? expected)
    {
        var port = Ports.GetFreePort();
        // The event's LinkedAccounts decide what the login offers; with none,
        // GetLinkedAccountsAsync is expected to give null rather than an empty list.
        var ev = new RaceResultEvent { LinkedAccounts = linked ? [new(12, "Club A"), new(34, "Club B")] : [] };
        await using var server = await RaceResultApi.StartAsync(ev, port);
        var settings = new RaceResultApiTests.Settings { Username = "u", Password = "p", LocalWebServerPort = port };

        var accounts = await EventsClient.GetLinkedAccountsAsync(settings, settings);

        // Accounts render as "ID Name" joined by |, and a null result stays null so it can match
        // the second row.
        Assert.Equal(expected, accounts == null ? null : string.Join("|", accounts.Select(a => $"{a.Id} {a.Name}")));
    }

    [Theory]
    [InlineData("", "", "Api Key and Username and password are empty, please enter either.")]
    [InlineData("u", "", "Username or password is empty, please enter both in File - Settings first.")]
    public async Task E2_LinkedAccountsNeedAKeyOrBothCredentials(string user, string password, string message)
    {
        // The API key keeps its empty default and no server is started; each row expects the exact
        // exception message.
        var settings = new RaceResultApiTests.Settings { Username = user, Password = password, LocalWebServerPort = Ports.GetFreePort() };

        Assert.Equal(message, (await Assert.ThrowsAsync<Exception>(() => EventsClient.GetLinkedAccountsAsync(settings, settings))).Message);
    }
}
