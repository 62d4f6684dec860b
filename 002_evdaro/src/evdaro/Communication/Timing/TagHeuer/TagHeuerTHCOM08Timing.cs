using evdaro.Competition;

namespace evdaro.Communication.Timing.TagHeuer;

/// <summary>
/// A TAG Heuer timer that prints its times over a serial port (protocol THCOM08).
/// </summary>
[Serializable]
public class TagHeuerTHCOM08TimingSettings : TimingSettings
{
    public const string DefaultRecordingChannels = "C1";
    public const string DefaultBibChannels = "C1";

    public TagHeuerTHCOM08TimingSettings()
    {
        Layer = Layer.Serial;
        LineEnd = [0x0D];
    }

    public override string DisplayName => "TAG Heuer THCOM08";
}

/// <summary>
/// Reads the new-time lines "TN seq bib channel hh:mm:ss.fffff [days]" as impulses; other
/// records (cancelled or edited times) are left out.
/// </summary>
public class TagHeuerTHCOM08Timing : Timing
{
    public TagHeuerTHCOM08Timing(TagHeuerTHCOM08TimingSettings settings) : base(settings)
    {
    }

    protected override void ParseLine(string line)
    {
        var fields = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length < 5 || fields[0] != "TN" || !Time.TryParseTimeOfDay(fields[4], out var time))
            return;

        OnImpulseReceived(new ImpulseEventArgs { Timestamp = time, Bib = BibText(fields[2]), Channel = ChannelName(fields[3]), Source = this });
    }
}
