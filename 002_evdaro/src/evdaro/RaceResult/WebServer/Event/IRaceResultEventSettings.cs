/*
 * Connection settings for an event that choose between the online RaceResult service and a local
 * web server. They also supply default base URIs and a static equality check that compares field
 * by field.
 */
namespace evdaro.RaceResult.WebServer.Event;

public interface IRaceResultEventSettings : IEquatable<IRaceResultEventSettings>
{
	bool UseRaceResultOnline { get; set; }
	string LocalWebServerHost { get; set; }
	int LocalWebServerPort { get; set; }
	string EventId { get; set; }
	int? LinkedAccountId { get; set; }

	/// <summary>
	/// Online mode ignores host and port; local mode builds a plain-http URI from
	/// LocalWebServerHost and LocalWebServerPort.
	/// </summary>
	Uri BaseUri => new Uri(UseRaceResultOnline ? "https://events.raceresult.com" : $"http://{LocalWebServerHost}:{LocalWebServerPort}");
	/// <summary>
	/// Local timing always uses port 35401, whatever LocalWebServerPort holds.
	/// </summary>
	Uri BaseTimingUri => new Uri(UseRaceResultOnline ? "https://timing.raceresult.com" : "http://" + LocalWebServerHost + ":35401");

	/// <summary>
	/// Null equals only null, because an instance's UseRaceResultOnline is never null. Strings
	/// compare with ordinal equality.
	/// </summary>
	public static bool Equals(IRaceResultEventSettings? x, IRaceResultEventSettings? y)
	{
		return x?.UseRaceResultOnline == y?.UseRaceResultOnline && x?.EventId == y?.EventId && x?.LocalWebServerHost == y?.LocalWebServerHost && x?.LocalWebServerPort == y?.LocalWebServerPort && x?.LinkedAccountId == y?.LinkedAccountId;
	}
}
