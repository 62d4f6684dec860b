using evdaro.Competition;

namespace evdaro.Communication.Timing.Fds;

/// <summary>
/// An FDS timer that sends its times over a serial port.
/// </summary>
[Serializable]
public class FdsProtocolTimingSettings : TimingSettings
{
    public const string DefaultRecordingChannels = "C1";
    public const string DefaultBibChannels = "C1";

    public FdsProtocolTimingSettings()
    {
        Layer = Layer.Serial;
        LineEnd = [0x0D];
    }

    public override string DisplayName => "FDS";
}

/// <summary>
/// Reads the time lines "channel;bib;hh:mm:ss.ffff" as impulses.
/// </summary>
public class FdsProtocolTiming : Timing
{
    public FdsProtocolTiming(FdsProtocolTimingSettings settings) : base(settings)
    {
    }

    protected override void ParseLine(string line)
    {
        var fields = line.Split(';', StringSplitOptions.TrimEntries);
        if (fields.Length < 3 || !Time.TryParseTimeOfDay(fields[2], out var time))
            return;

        OnImpulseReceived(new ImpulseEventArgs { Timestamp = time, Bib = BibText(fields[1]), Channel = ChannelName(fields[0]), Source = this });
    }
}
