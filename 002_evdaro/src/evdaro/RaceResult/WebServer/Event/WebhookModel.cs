/*
 * Webhook definition read from JSON with an id, a disabled flag, a numeric type, a name, a target
 * URL and an array of field names.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class WebhookModel
{
	private int id;
	private bool isDisabled;
	private int type;
	private string name;
	private string url;
	private string[] fields;

	[JsonPropertyName("ID")]
	public int Id { get => id; set => id = value; }

	[JsonPropertyName("Disabled")]
	public bool IsDisabled { get => isDisabled; set => isDisabled = value; }

	/// <summary>
	/// Kept as a raw integer; this class gives its values no meaning.
	/// </summary>
	[JsonPropertyName("Type")]
	public int Type { get => type; set => type = value; }

	[JsonPropertyName("Name")]
	public string Name { get => name; set => name = value; }

	[JsonPropertyName("URL")]
	public string Url { get => url; set => url = value; }

	/// <summary>
	/// Null when the JSON has no Fields key.
	/// </summary>
	[JsonPropertyName("Fields")]
	public string[] Fields { get => fields; set => fields = value; }
}
