namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The Timy program "Stopwatch": impulses, and the run and total times the Timy works out.
/// </summary>
public class AlgeTimyStopwatchTiming
{
    public static void ParseLine(ITiming timing, string line, object src) => Alge.ParseLine(timing, line, src, results: true, speeds: false);
}
