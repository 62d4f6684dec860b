namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The Timy program "Stopwatch": impulses, and the run and total times the Timy works out.
/// Over a serial port it is the timing of its settings type.
/// </summary>
public class AlgeTimyStopwatchTiming : Timing
{
    public AlgeTimyStopwatchTiming(AlgeTimyStopwatchTimingSettings settings) : base(settings)
    {
    }

    public override bool SupportsFlanke => true;

    protected override void ParseLine(string line) => ParseLine(this, line, Settings.Serial.PortName);

    public static void ParseLine(ITiming timing, string line, object src) => Alge.ParseLine(timing, line, src, results: true, speeds: false);
}
