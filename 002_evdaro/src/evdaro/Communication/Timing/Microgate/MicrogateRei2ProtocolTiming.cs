using evdaro.Competition;

namespace evdaro.Communication.Timing.Microgate;

/// <summary>
/// A Microgate timer (Rei2, RaceTime) that sends its times over a serial port in the REI2
/// protocol.
/// </summary>
[Serializable]
public class MicrogateRei2ProtocolTimingSettings : TimingSettings
{
    public const string DefaultRecordingChannels = "C1";
    public const string DefaultBibChannels = "C1";

    public MicrogateRei2ProtocolTimingSettings()
    {
        Layer = Layer.Serial;
        Serial.BaudRate = 19200;
        LineEnd = [0x0D];
    }

    public override string DisplayName => "Microgate REI2";
}

/// <summary>
/// Reads the time lines "event bib channel hh:mm:ss.ffff" as impulses.
/// </summary>
public class MicrogateRei2ProtocolTiming : Timing
{
    public MicrogateRei2ProtocolTiming(MicrogateRei2ProtocolTimingSettings settings) : base(settings)
    {
    }

    protected override void ParseLine(string line)
    {
        var fields = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length < 4 || !int.TryParse(fields[0], out _) || !Time.TryParseTimeOfDay(fields[3], out var time))
            return;

        OnImpulseReceived(new ImpulseEventArgs { Timestamp = time, Bib = BibText(fields[1]), Channel = ChannelName(fields[2]), Source = this });
    }
}
