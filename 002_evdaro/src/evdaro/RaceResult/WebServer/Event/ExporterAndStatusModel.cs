/*
 * Pairs an exporter with its current status, and reads both flags as false while Status is null,
 * so callers need no null check.
 */
namespace evdaro.RaceResult.WebServer.Event;

public class ExporterAndStatusModel
{
	private ExporterModel exporter;
	private ExporterStatusModel status;

	public ExporterModel Exporter { get => exporter; set => exporter = value; }
	public ExporterStatusModel Status { get => status; set => status = value; }
	public bool IsConnected => Status?.IsConnected ?? false;
	public bool IsPaused => Status?.IsPaused ?? false;
}
