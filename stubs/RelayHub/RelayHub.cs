// A stand-in for the RaceResult relay service: a SignalR hub at /hubs/raceresultexchange whose
// clients join the group of an event (JoinGroup), and the relay's inbound side, the endpoints
// that RaceResult's exporter and participant webhooks post to: each post is forwarded to the
// group of its event as OnNewRawData, OnNewParticipant or OnUpdateParticipant.
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace Stubs;

public sealed class RaceResultExchangeHub : Hub
{
    public Task JoinGroup(string eventId) => Groups.AddToGroupAsync(Context.ConnectionId, eventId);
}

public static class RelayHub
{
    /// <summary>
    /// The relay as a web application listening on the given url; start it with StartAsync or RunAsync.
    /// </summary>
    public static WebApplication Create(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        builder.Services.AddSignalR();
        var app = builder.Build();
        app.MapHub<RaceResultExchangeHub>("/hubs/raceresultexchange");
        var hub = app.Services.GetRequiredService<IHubContext<RaceResultExchangeHub>>();

        // Exporter body: "EventID;TimingPoint;Bib;Time", time in seconds with a decimal point.
        app.MapPost("/api/raceresult/exporter", async (HttpRequest request) =>
        {
            var fields = (await new StreamReader(request.Body).ReadToEndAsync()).Split(';');
            var eventId = int.Parse(fields[0]);
            await hub.Clients.Group(eventId.ToString()).SendAsync("OnNewRawData", new
            {
                EventId = eventId,
                TimingPoint = fields[1],
                Bib = int.Parse(fields[2]),
                Time = decimal.Parse(fields[3], CultureInfo.InvariantCulture)
            });
        });

        // Participant webhooks: the JSON as RaceResult posts it, grouped by its EventID.
        foreach (var (path, method) in new[] { ("newparticipant", "OnNewParticipant"), ("updateparticipant", "OnUpdateParticipant") })
            app.MapPost("/api/raceresult/" + path, (JsonElement webhook) => hub.Clients.Group(webhook.GetProperty("EventID").ToString()).SendAsync(method, webhook));
        return app;
    }
}
