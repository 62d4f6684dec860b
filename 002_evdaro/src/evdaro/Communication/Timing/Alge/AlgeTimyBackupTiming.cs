namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The Timy program "Backup": impulses, run and total times, and speeds.
/// </summary>
public class AlgeTimyBackupTiming
{
    public static void ParseLine(ITiming timing, string line, object src) => Alge.ParseLine(timing, line, src, results: true, speeds: true);
}
