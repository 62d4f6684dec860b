/*
 * Exporter definition read from JSON, plus checks that sort it into local TCP, local HTTP or
 * remote HTTP by destination type, address and the Data expression it writes. The three regexes
 * are static and compiled, so all instances share them. They match case-insensitively and are not
 * anchored, so a match anywhere in the string counts.
 */
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace evdaro.RaceResult.WebServer.Event;

public class ExporterModel
{
	private int id;
	private string name;
	private string destinationType;
	private string destination;
	private string data;
	/// <summary>
	/// Expects Event.ID, RD_TimingPoint, BIB and RD_Time joined by "&amp;" with ";" literals
	/// between them, allowing whitespace around each part.
	/// </summary>
	private static Regex rxRaceResultOnline = new Regex(@"\s*\[Event\.ID\]\s*&\s*"";""\s*&\s*\[RD_TimingPoint\]\s*&\s*"";""\s*&\s*\[BIB\]\s*&\s*"";""\s*&\s*\[RD_Time\]\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	/// <summary>
	/// Same chain without Event.ID. Because it is unanchored, a Data string that starts with the
	/// Event.ID part also matches.
	/// </summary>
	private static Regex rxLocalTcpIp = new Regex(@"\s*\[RD_TimingPoint\]\s*&\s*"";""\s*&\s*\[BIB\]\s*&\s*"";""\s*&\s*\[RD_Time\]\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	/// <summary>
	/// Any host on port 8181 with this API path. Text after the path still matches.
	/// </summary>
	private static Regex rxLocalHttp = new Regex(@"http://.*:8181/api/raceresult/exporter", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	[JsonPropertyName("ID")]
	public int Id { get => id; set => id = value; }

	[JsonPropertyName("Name")]
	public string Name { get => name; set => name = value; }

	[JsonPropertyName("DestinationType")]
	public string DestinationType { get => destinationType; set => destinationType = value; }

	[JsonPropertyName("Destination")]
	public string Destination { get => destination; set => destination = value; }

	[JsonPropertyName("Data")]
	public string Data { get => data; set => data = value; }

	/// <summary>
	/// Exact, case-sensitive comparisons, so "http" or "tcp" count as neither type.
	/// </summary>
	public bool IsHttp => DestinationType == "HTTP";
	public bool IsTcpIp => DestinationType == "TCP";
	public string DisplayInfo => $"{DestinationType}: {Destination} => {Data}";
	/// <summary>
	/// The destination must end in port 3611 and Data must hold the four-part chain.
	/// </summary>
	public bool IsLocalTcpExporter => IsTcpIp && Destination.EndsWith(":3611") && rxLocalTcpIp.IsMatch(Data);
	public bool IsLocalHttpExporter => IsHttp && rxLocalHttp.IsMatch(Destination) && rxRaceResultOnline.IsMatch(Data);
	/// <summary>
	/// Requires this exact remote URL and the Data chain that includes Event.ID.
	/// </summary>
	public bool IsRemoteHttpExporter => IsHttp && Destination == "https://raceresult.remoteredirect.com/api/raceresult/exporter" && rxRaceResultOnline.IsMatch(Data);
}
