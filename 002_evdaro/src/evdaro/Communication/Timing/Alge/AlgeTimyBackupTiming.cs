namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The Timy program "Backup": impulses, run and total times, and speeds.
/// Over a serial port it is the timing of its settings type.
/// </summary>
public class AlgeTimyBackupTiming : Timing
{
    public AlgeTimyBackupTiming(AlgeTimyBackupTimingSettings settings) : base(settings)
    {
    }

    public override bool SupportsFlanke => true;

    protected override void ParseLine(string line) => ParseLine(this, line, Settings.Serial.PortName);

    public static void ParseLine(ITiming timing, string line, object src) => Alge.ParseLine(timing, line, src, results: true, speeds: true);
}
