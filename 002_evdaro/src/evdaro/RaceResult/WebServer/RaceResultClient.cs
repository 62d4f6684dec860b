using evdaro.RaceResult.WebServer.Event;
using evdaro.RaceResult.WebServer.Events;

namespace evdaro.RaceResult.WebServer;

/// <summary>
/// Hands out started RaceResult API clients for the current settings. The event client is kept
/// while the settings stay equal, so one login serves many calls.
/// </summary>
public class RaceResultClient
{
    private readonly SemaphoreSlim _lock = new(1, 1);
    private EventClient? _eventClient;
    private EventsClient? _eventsClient;

    public static RaceResultClient Instance { get; private set; } = null!;

    public IRaceResultClientSettings ClientSettings { get; private set; }

    public IRaceResultEventSettings EventSettings { get; private set; }

    /// <summary>
    /// True while a started event client is kept (until GetEventClientAsync finds other settings).
    /// </summary>
    public bool IsConnected => _eventClient != null;

    public RaceResultClient(IRaceResultClientSettings clientSettings, IRaceResultEventSettings eventSettings)
    {
        ClientSettings = clientSettings;
        EventSettings = eventSettings;
        Instance = this;
    }

    /// <summary>
    /// Points the client at other settings and drops the kept event client.
    /// </summary>
    public void Initialize(IRaceResultClientSettings clientSettings, IRaceResultEventSettings eventSettings)
    {
        ClientSettings = clientSettings;
        EventSettings = eventSettings;
        DropEventClient();
    }

    /// <summary>
    /// A started event client for the current settings, or null when it cannot start (the reason
    /// is logged). <paramref name="forceNew"/> starts a new one even when one is kept.
    /// </summary>
    public async Task<EventClient?> GetEventClientAsync(bool forceNew = false)
    {
        await _lock.WaitAsync();
        try
        {
            if (!forceNew && _eventClient != null
                && IRaceResultClientSettings.Equals(_eventClient.ClientSettings, ClientSettings)
                && IRaceResultEventSettings.Equals(_eventClient.EventSettings, EventSettings))
                return _eventClient;

            DropEventClient();
            var client = new EventClient(this, ClientSettings, EventSettings);
            try
            {
                await client.StartAsync();
            }
            catch (Exception ex)
            {
                Logging.Logging.Default?.Log(ex, "RaceResult: " + ex.Message);
                client.Dispose();
                return null;
            }
            _eventClient = client;
            return client;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// A started client for the account's event list; it is kept while the credentials, the
    /// linked account (the login signs in as it) and the server it logs in to stay equal. A failed
    /// login throws, for the caller to show.
    /// </summary>
    public async Task<EventsClient> GetEventsClientAsync(bool forceNew = false)
    {
        await _lock.WaitAsync();
        try
        {
            if (!forceNew && _eventsClient != null && IRaceResultClientSettings.Equals(_eventsClient.ClientSettings, ClientSettings)
                && _eventsClient.EventSettings.LinkedAccountId == EventSettings.LinkedAccountId
                && _eventsClient.EventSettings.BaseUri == EventSettings.BaseUri)
                return _eventsClient;

            _eventsClient?.Dispose();
            _eventsClient = null;
            var client = new EventsClient(this, ClientSettings, EventSettings);
            await client.StartAsync();
            _eventsClient = client;
            return client;
        }
        finally
        {
            _lock.Release();
        }
    }

    private void DropEventClient()
    {
        _eventClient?.Dispose();
        _eventClient = null;
    }
}
