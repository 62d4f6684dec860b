namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// An ALGE Timy on a serial port (RS 232, 9600 8N1), lines end with CR.
/// </summary>
[Serializable]
public abstract class AlgeTimySerialTimingSettings : TimingSettings
{
    protected AlgeTimySerialTimingSettings()
    {
        Layer = Layer.Serial;
        LineEnd = [0x0D];
    }
}

[Serializable]
public class AlgeTimyPcTimerTimingSettings : AlgeTimySerialTimingSettings
{
    public override string DisplayName => "ALGE Timy PC-Timer";
}

[Serializable]
public class AlgeTimyStopwatchTimingSettings : AlgeTimySerialTimingSettings
{
    public override string DisplayName => "ALGE Timy Stopwatch";
}

[Serializable]
public class AlgeTimyBackupTimingSettings : AlgeTimySerialTimingSettings
{
    public override string DisplayName => "ALGE Timy Backup";
}

/// <summary>
/// An ALGE MT1 read over TCP.
/// </summary>
[Serializable]
public class AlgeMt1TimingSettings : TimingSettings
{
    public AlgeMt1TimingSettings()
    {
        Layer = Layer.Tcp;
        LineEnd = [0x0D];
    }

    public override string DisplayName => "ALGE MT1";
}

/// <summary>
/// Reads the ALGE channel lines of an MT1 as impulses (as the Timy's PC-Timer program sends them).
/// </summary>
public class AlgeMt1Timing : Timing
{
    public AlgeMt1Timing(AlgeMt1TimingSettings settings) : base(settings)
    {
    }

    public override bool SupportsFlanke => true;

    protected override void ParseLine(string line) => AlgeTimyPcTimerTiming.ParseLine(this, line, Settings.Tcp.Host);
}
