using evdaro.Competition;

namespace evdaro.Communication.Timing;

/// <summary>
/// What every timing result carries: when, on which channel, for which bib, and from which
/// source (device or unit).
/// </summary>
public abstract class TimingEventArgs : EventArgs
{
    public Time Timestamp { get; set; } = new();
    public string Channel { get; set; } = "";
    public string Bib { get; set; } = "";
    public object? Source { get; set; }

    public override string ToString() => $"{Timestamp} {Channel} {Bib}".Trim();
}

public class ImpulseEventArgs : TimingEventArgs
{
    /// <summary>
    /// True for the released edge of an impulse, on devices that report both edges.
    /// </summary>
    public bool FlankeIsReleased { get; set; }
}

/// <summary>
/// A transponder passing; <see cref="TimingEventArgs.Bib"/> holds the transponder code until a
/// mapping replaces it.
/// </summary>
public class PassingEventArgs : ImpulseEventArgs
{
    public PassingEventArgs(string bib, Time timestamp)
    {
        Bib = bib;
        Timestamp = timestamp;
    }

    /// <summary>
    /// True for a passing read back from the device's memory rather than seen live.
    /// </summary>
    public bool IsStoredDetection { get; set; }
}

public class HeartbeatEventArgs : EventArgs
{
    public Time Time { get; }

    public HeartbeatEventArgs(Time time)
    {
        Time = time;
    }
}

public class ChannelStatesEventArgs : EventArgs
{
    public Dictionary<string, bool> States { get; set; } = new();
}

public class StageEventArgs : TimingEventArgs
{
    public int Stage { get; set; }
}

public class RuntimeEventArgs : TimingEventArgs
{
    public Time Runtime { get; set; } = new();
}

public class TotaltimeEventArgs : TimingEventArgs
{
    public Time Totaltime { get; set; } = new();
}

public class SpeedEventArgs : TimingEventArgs
{
    public decimal Speed { get; set; }
}
