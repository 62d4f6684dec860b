/*
 * Raw timing read with an ID, a bib, a decimal time, a timing point name and an invalid flag. Its
 * setters only assign the backing fields.
 */
using evdaro.Wpf;

namespace evdaro.RaceResult.WebServer.Event;

public class RawDataDto : NotifyPropertyChanged
{
	private int id;
	private int bib;
	private decimal time;
	private string timingPoint;
	private bool isInvalid;

	public int ID { get => id; set => id = value; }

	public int Bib { get => bib; set => bib = value; }

	public decimal Time { get => time; set => time = value; }

	public string TimingPoint { get => timingPoint; set => timingPoint = value; }

	public bool Invalid { get => isInvalid; set => isInvalid = value; }
}
