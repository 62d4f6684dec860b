using System.Globalization;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Raceresult;

/// <summary>
/// A RaceResult exporter that sends its raw data to this computer over TCP.
/// </summary>
[Serializable]
public class RaceresultRawDataExporterTimingSettings : TimingSettings
{
    public RaceresultRawDataExporterTimingSettings()
    {
        Layer = Layer.TcpServer;
        TcpServer.LocalPort = 8183;
    }

    public override string DisplayName => "RaceResult Exporter";
}

/// <summary>
/// Reads the exporter's lines "EventID;TimingPoint;Bib;Time" (time in seconds of the day, as
/// the local web server's exporter endpoint reads them) as passings on the timing point.
/// </summary>
public class RaceresultRawDataExporterTiming : Timing
{
    private static readonly CultureInfo Format = new("en-US");

    public RaceresultRawDataExporterTiming(RaceresultRawDataExporterTimingSettings settings) : base(settings)
    {
    }

    protected override void ParseLine(string line)
    {
        var fields = line.Split(';');
        if (fields.Length < 4 || !decimal.TryParse(fields[3], NumberStyles.Number, Format, out var seconds))
            return;

        OnPassingReceived(new PassingEventArgs(fields[2], Time.FromSeconds(seconds)) { Channel = fields[1], Source = this });
    }
}
