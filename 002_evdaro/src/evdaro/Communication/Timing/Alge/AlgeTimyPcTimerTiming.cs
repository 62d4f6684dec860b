namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The Timy program "PC-Timer": the Timy sends every impulse with its time of day and leaves the
/// results to the PC, so only channel lines count.
/// </summary>
public class AlgeTimyPcTimerTiming
{
    public static void ParseLine(ITiming timing, string line, object src) => Alge.ParseLine(timing, line, src, results: false, speeds: false);
}
