/*
 * Generic result wrapper holding a success flag and a list of entries, which is null until set.
 */
namespace evdaro.RaceResult.WebServer.Event;

public class ListResponse<T>
{
	private bool isSuccess;
	private List<T> entries;

	public bool IsSuccess { get => isSuccess; set => isSuccess = value; }
	public List<T> Entries { get => entries; set => entries = value; }
}
