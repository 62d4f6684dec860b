namespace evdaro.Communication.Timing.Raceresult;

/// <summary>
/// Channel names for RaceResult passings and markers: "L{loop id}" for a passing or marker seen
/// on a loop, "C{channel}" for one that only names its channel, and the given default when the
/// device names neither (0 or empty).
/// </summary>
public static class RaceResult
{
    public static string GetPassingsChannel(string channel, string loopId, string defaultChannel) => GetChannel(channel, loopId, defaultChannel);

    public static string GetMarkerChannel(string channel, string loopId, string defaultChannel) => GetChannel(channel, loopId, defaultChannel);

    private static string GetChannel(string channel, string loopId, string defaultChannel)
    {
        if (IsSet(loopId))
            return "L" + loopId.Trim();
        if (IsSet(channel))
            return "C" + channel.Trim();
        return defaultChannel;
    }

    private static bool IsSet(string? value) => !string.IsNullOrWhiteSpace(value) && value.Trim() != "0";
}
