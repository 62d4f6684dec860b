using System.Text.Json.Serialization;

namespace evdaro.Communication.Timing;

/// <summary>
/// Settings of a timing device that is read over a link.
/// </summary>
[Serializable]
public abstract class TimingSettings : CommunicationSettings, ITimingSettings
{
    public bool Enabled { get; set; } = true;

    [JsonIgnore]
    public abstract string DisplayName { get; }

    /// <summary>
    /// A new settings object of the given timing settings type, with its defaults.
    /// </summary>
    public static ITimingSettings CreateTimingSettings(Type type) => (ITimingSettings)Activator.CreateInstance(type)!;

    public override string ToString() => (Enabled ? "" : "(disabled) ") + DisplayName + " " + base.ToString();
}

/// <summary>
/// A timing device read over a link: each received line goes to the device's parser, which
/// raises impulses and passings. A disabled device does not connect.
/// </summary>
public abstract class Timing : Communication, ITiming
{
    protected Timing(TimingSettings settings) : base(settings)
    {
    }

    public virtual bool SupportsFlanke => false;

    public event EventHandler<HeartbeatEventArgs>? HeartbeatReceived;
    public event EventHandler<ChannelStatesEventArgs>? ChannelStatesReceived;
    public event EventHandler<ImpulseEventArgs>? ImpulseReceived;
    public event EventHandler<StageEventArgs>? StageReceived;
    public event EventHandler<PassingEventArgs>? PassingReceived;
    public event EventHandler<RuntimeEventArgs>? RuntimeReceived;
    public event EventHandler<TotaltimeEventArgs>? TotaltimeReceived;
    public event EventHandler<SpeedEventArgs>? SpeedReceived;

    public override void Connect()
    {
        if (((ITimingSettings)Settings).Enabled)
            base.Connect();
    }

    public override void OnLineReceived(LineReceivedEventArgs e)
    {
        base.OnLineReceived(e);
        ParseLine(e.Line);
    }

    /// <summary>
    /// Reads one line of the device's protocol (as received, without the line end).
    /// </summary>
    protected abstract void ParseLine(string line);

    /// <summary>
    /// Channel "1" is "C1"; a channel that is not a number ("M1") keeps its name.
    /// </summary>
    protected static string ChannelName(string channel) =>
        int.TryParse(channel, out var number) ? "C" + number : channel;

    /// <summary>
    /// The bib without leading zeros; "" for none ("0000").
    /// </summary>
    protected static string BibText(string bib) => bib.TrimStart('0');

    public void OnHeartbeatReceived(HeartbeatEventArgs e) => HeartbeatReceived?.Invoke(this, e);
    public void OnChannelStatesReceived(ChannelStatesEventArgs e) => ChannelStatesReceived?.Invoke(this, e);
    public void OnImpulseReceived(ImpulseEventArgs e) => ImpulseReceived?.Invoke(this, e);
    public void OnStageReceived(StageEventArgs e) => StageReceived?.Invoke(this, e);
    public void OnPassingReceived(PassingEventArgs e) => PassingReceived?.Invoke(this, e);
    public void OnRuntimeReceived(RuntimeEventArgs e) => RuntimeReceived?.Invoke(this, e);
    public void OnTotaltimeReceived(TotaltimeEventArgs e) => TotaltimeReceived?.Invoke(this, e);
    public void OnSpeedReceived(SpeedEventArgs e) => SpeedReceived?.Invoke(this, e);
}
