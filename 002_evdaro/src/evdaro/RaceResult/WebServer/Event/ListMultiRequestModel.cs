/*
 * Request body carrying list names under the JSON key Listnames. It starts as an empty list, not
 * null.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class ListMultiRequestModel
{
	private List<string> listnames = new List<string>();

	[JsonPropertyName("Listnames")]
	public List<string> Listnames { get => listnames; set => listnames = value; }
}
