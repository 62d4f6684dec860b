/*
 * Splits a list reference of the form Group|Name at the first bar and rebuilds it for API calls or
 * for display.
 */
using evdaro.Extensions;

namespace evdaro.RaceResult.WebServer.Event;

public class ListModel
{
	private string group;
	private string name;

	public string Group { get => group; set => group = value; }
	public string Name { get => name; set => name = value; }

	/// <summary>
	/// Unlike ToString, this adds the bar even when Group is null, giving "|Name".
	/// </summary>
	public string ApiName => Group + "|" + Name;

	public ListModel(string groupAndName)
	{
		// With no bar, Group stays null and the whole text becomes Name. "A|B|C" gives Group "A"
		// and Name "B|C".
		var sep = groupAndName.IndexOf("|");

		if (sep < 0)
		{
			Name = groupAndName;
			return;
		}

		Group = groupAndName.Substring(0, sep);
		Name = groupAndName.Substring(sep + 1);
	}

	public override string ToString()
	{
		return (Group.IsNotNullOrEmpty() ? Group + "|" : "") + Name;
	}
}
