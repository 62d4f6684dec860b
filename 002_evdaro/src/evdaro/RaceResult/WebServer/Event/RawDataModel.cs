/*
 * Raw read holding an id, a bib, a Time value and a validity flag. The flag is IsValid here, the
 * opposite sense of RawDataDto's Invalid.
 */
using evdaro.Competition;
using evdaro.Wpf;

namespace evdaro.RaceResult.WebServer.Event;

public class RawDataModel : NotifyPropertyChanged
{
	private int id;
	private int bib;
	private Time time;
	private bool isValid;

	public int Id { get => id; set => id = value; }

	public int Bib { get => bib; set => bib = value; }

	public Time Time { get => time; set => time = value; }

	public bool IsValid { get => isValid; set => isValid = value; }
}
