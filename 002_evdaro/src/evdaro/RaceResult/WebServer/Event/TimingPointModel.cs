/*
 * Timing point record with only a Name, read from the JSON key Name.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class TimingPointModel
{
	private string name;

	[JsonPropertyName("Name")]
	public string Name { get => name; set => name = value; }
}
