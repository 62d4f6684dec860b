/*
 * Event record read from JSON keys ID, EventName, EventDate and CheckedOut, plus two computed
 * strings for display.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class EventModel
{
	private string id;
	private string name;
	private DateTime? date;
	private bool checkedOut;

	[JsonPropertyName("ID")]
	public string Id { get => id; set => id = value; }

	[JsonPropertyName("EventName")]
	public string Name { get => name; set => name = value; }

	[JsonPropertyName("EventDate")]
	public DateTime? Date { get => date; set => date = value; }
	/// <summary>
	/// Empty string when there is no date; otherwise the date part as yyyy-MM-dd, with the time of
	/// day dropped.
	/// </summary>
	public string DateString => Date == null ? "" : Date.Value.ToString("yyyy-MM-dd");

	[JsonPropertyName("CheckedOut")]
	public bool IsCheckedOut { get => checkedOut; set => checkedOut = value; }
	/// <summary>
	/// Returns the label or an empty string, never null.
	/// </summary>
	public string? IsCheckedOutString => IsCheckedOut ? "Checked Out" : "";
}
