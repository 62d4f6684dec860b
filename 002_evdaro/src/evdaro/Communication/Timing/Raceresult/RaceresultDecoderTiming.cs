using System.Globalization;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Raceresult;

/// <summary>
/// A RaceResult decoder over its TCP protocol (port 3601).
/// </summary>
[Serializable]
public class RaceresultDecoderTimingSettings : TimingSettings
{
    public const string DefaultRecordingChannels = "*";
    public const string DefaultBibChannels = "*";

    public RaceresultDecoderTimingSettings()
    {
        Layer = Layer.Tcp;
        Tcp.Port = 3601;
    }

    /// <summary>
    /// Channel of an active passing that names neither loop nor channel.
    /// </summary>
    public string DefaultPassingChannel { get; set; } = "";

    public override string DisplayName => "RaceResult Decoder";
}

/// <summary>
/// Asks the decoder to push its passings ("SETPUSHPASSINGS;1;0") and raises each pushed passing
/// "#P;No;Transponder;Date;Time;EventID;Hits;MaxRSSI;InternalData;IsActive;Channel;LoopID;…".
/// A passive passing is on channel "F", an active one on its loop or channel (as for the Ubidium).
/// </summary>
public class RaceresultDecoderTiming : Timing
{
    public RaceresultDecoderTiming(RaceresultDecoderTimingSettings settings) : base(settings)
    {
    }

    public override RaceresultDecoderTimingSettings Settings => (RaceresultDecoderTimingSettings)base.Settings;

    protected override void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
    {
        base.OnConnectionStateChanged(e);
        if (e.NewState == ConnectionState.Connected)
            SendEncapsulated("SETPUSHPASSINGS;1;0");
    }

    protected override void ParseLine(string line)
    {
        var fields = line.Split(';');
        if (fields.Length < 5 || fields[0] != "#P" || !Time.TryParseTimeOfDay(fields[4], out var time))
            return;
        if (DateTime.TryParseExact(fields[3], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            time.Date = date;

        var active = fields.Length > 11 && fields[9] == "1";
        OnPassingReceived(new PassingEventArgs(fields[2], time)
        {
            Channel = active ? RaceResult.GetPassingsChannel(fields[10], fields[11], Settings.DefaultPassingChannel) : "F",
            Source = this
        });
    }
}
