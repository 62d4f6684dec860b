/*
 * Runtime status of one exporter as read from JSON. It holds the exporter's id, paused and
 * connected flags, and counters of triggers read and written.
 */
using System.Text.Json.Serialization;

namespace evdaro.RaceResult.WebServer.Event;

public class ExporterStatusModel
{
	private int id;
	private bool isPaused;
	private bool isConnected;
	private int triggerRead;
	private int triggerWritten;

	/// <summary>
	/// The JSON key ExporterID differs from the property name, so without the attribute
	/// deserialization would leave Id at 0.
	/// </summary>
	[JsonPropertyName("ExporterID")]
	public int Id { get => id; set => id = value; }

	[JsonPropertyName("Paused")]
	public bool IsPaused { get => isPaused; set => isPaused = value; }

	[JsonPropertyName("Connected")]
	public bool IsConnected { get => isConnected; set => isConnected = value; }

	[JsonPropertyName("TriggerRead")]
	public int CountTriggerRead { get => triggerRead; set => triggerRead = value; }

	[JsonPropertyName("TriggerWritten")]
	public int CountTriggerWritten { get => triggerWritten; set => triggerWritten = value; }
}
