using System.Globalization;
using evdaro.Competition;

namespace evdaro.Extensions;

public static class DateTimeExtensions
{
    public static Time ToTime(this DateTime dateTime) => Time.FromDateTime(dateTime);

    /// <summary>
    /// The span as a time of day on today's date.
    /// </summary>
    public static Time ToTime(this TimeSpan span) => new Time().Add(span);

    /// <summary>
    /// True when this moment is at most <paramref name="seconds"/> away from <paramref name="other"/>.
    /// </summary>
    public static bool FallsWithin(this DateTime dateTime, DateTime other, double seconds) => Math.Abs((dateTime - other).TotalSeconds) <= seconds;

    /// <summary>
    /// "1st", "2nd", "3rd", "4th", "11th", "21st"; in German "1.", "2.".
    /// </summary>
    public static string ToOrdinalString(this int number)
    {
        if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "de")
            return number + ".";
        var suffix = (number % 100) is 11 or 12 or 13 ? "th" : (number % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
        return number + suffix;
    }
}
