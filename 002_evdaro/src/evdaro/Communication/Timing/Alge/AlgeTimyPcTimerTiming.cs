namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The Timy program "PC-Timer": the Timy sends every impulse with its time of day and leaves the
/// results to the PC, so only channel lines count.
/// Over a serial port it is the timing of its settings type.
/// </summary>
public class AlgeTimyPcTimerTiming : Timing
{
    public AlgeTimyPcTimerTiming(AlgeTimyPcTimerTimingSettings settings) : base(settings)
    {
    }

    public override bool SupportsFlanke => true;

    protected override void ParseLine(string line) => ParseLine(this, line, Settings.Serial.PortName);

    public static void ParseLine(ITiming timing, string line, object src) => Alge.ParseLine(timing, line, src, results: false, speeds: false);
}
