namespace evdaro.Licensing.Xml;

public static class StringFormatting
{
    /// <summary>
    /// string.Format; a (translated) format whose placeholders do not fit the arguments gives the
    /// format followed by the arguments instead of an exception.
    /// </summary>
    public static string SafeFormat(string format, object[] args)
    {
        try
        {
            return string.Format(format, args);
        }
        catch (FormatException)
        {
            return format + " " + string.Join(" ", args);
        }
    }
}

public static class TimeSpanFormatting
{
    /// <summary>
    /// The short general form ([-][d:]h:mm:ss[.fraction]), or "-" when there is no time span.
    /// </summary>
    public static string ToReadableStringOrDefault(TimeSpan? span) => span?.ToString("g") ?? "-";
}
