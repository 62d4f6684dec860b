using System.Globalization;
using System.Text.RegularExpressions;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Alge;

/// <summary>
/// The ASCII line of the ALGE timers: " 0012 C1M 12:34:56.7890 00" = info character, start number
/// (four digits, blank or 0000 for none), channel (C0 start, C1 finish, C2-C8) with "M" for a time
/// taken by hand, time of day, group. A lower-case channel letter ("c1") marks the released edge of
/// an impulse. Run and total times come on "RT" and "TT" lines (" 0012 RT      1:02.34 00"), speeds
/// on "SP" lines (" 0012 SP     45.678 km/h").
/// </summary>
public static class Alge
{
    public const string DefaultBibChannels = "C1 C1M";

    public const string DefaultRecordingChannels = "C1 C1M";

    private static readonly Regex LineRegex = new(@"^.(?<bib>[ \d]{4}) (?<field>[A-Za-z][A-Za-z\d])(?<marker>M?) +(?<value>\d[\d:.,]*)", RegexOptions.Compiled);

    /// <summary>
    /// The line for a time on a channel, e.g. (12, "C1", "M", 12:34:56.789) gives
    /// " 0012 C1M 12:34:56.7890 00".
    /// </summary>
    public static string GetChannelTimeString(int bib, string channel, string marker, Time time) =>
        $" {bib:D4} {channel + marker,-3} {time} 00";

    /// <summary>
    /// Raises the impulse of a channel line, and where <paramref name="results"/> is set the run and
    /// total time, where <paramref name="speeds"/> is set the speed; other lines are skipped.
    /// </summary>
    internal static void ParseLine(ITiming timing, string line, object src, bool results, bool speeds)
    {
        var match = LineRegex.Match(line);
        if (!match.Success)
            return;

        var field = match.Groups["field"].Value;
        var value = match.Groups["value"].Value;
        var channel = field.ToUpperInvariant() + match.Groups["marker"].Value;
        var bib = match.Groups["bib"].Value.Trim().TrimStart('0');
        Time time;

        switch (field)
        {
            case "SP":
                if (speeds && decimal.TryParse(value.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var speed))
                    timing.OnSpeedReceived(new SpeedEventArgs { Speed = speed, Channel = channel, Bib = bib, Source = src });
                break;
            case "RT":
                if (results && Time.TryParseTimeOfDay(value, out time))
                    timing.OnRuntimeReceived(new RuntimeEventArgs { Runtime = time, Channel = channel, Bib = bib, Source = src });
                break;
            case "TT":
                if (results && Time.TryParseTimeOfDay(value, out time))
                    timing.OnTotaltimeReceived(new TotaltimeEventArgs { Totaltime = time, Channel = channel, Bib = bib, Source = src });
                break;
            default:
                if (Time.TryParseTimeOfDay(value, out time))
                    timing.OnImpulseReceived(new ImpulseEventArgs { Timestamp = time, Channel = channel, Bib = bib, Source = src, FlankeIsReleased = char.IsLower(field[0]) });
                break;
        }
    }
}
