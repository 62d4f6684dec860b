using System.Globalization;
using evdaro.Extensions;

namespace evdaro.Competition;

/// <summary>
/// A time of day in 1/10000 s (Value), as timing devices and RaceResult count it, on a date
/// (today when none is given).
/// </summary>
public class Time : IComparable<Time>
{
    public const long TicksPerSecond = 10000;

    public long Value { get; set; }

    public DateTime Date { get; set; } = DateTime.Today;

    public Time() { }

    public Time(long value)
    {
        Value = value;
    }

    public Time(long value, DateTime date)
    {
        Value = value;
        Date = date.Date;
    }

    public decimal TotalSeconds => (decimal)Value / TicksPerSecond;

    public static Time FromSeconds(decimal seconds) => new Time((long)Math.Round(seconds * TicksPerSecond, MidpointRounding.AwayFromZero));

    public static Time FromDateTime(DateTime dateTime) => new Time(dateTime.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / TicksPerSecond), dateTime);

    /// <summary>
    /// Reads "hh:mm:ss.ffff", "mm:ss.ff" or "ss.f" (',' or '.' before the fraction) as a time of
    /// day on today's date.
    /// </summary>
    public static Time ParseTimeOfDay(string text)
    {
        if (!TryParseTimeOfDay(text, out var time))
            throw new FormatException($"'{text}' is not a time of day.");
        return time;
    }

    public static bool TryParseTimeOfDay(string? text, out Time time)
    {
        time = new Time();
        if (string.IsNullOrWhiteSpace(text))
            return false;

        var parts = text.Trim().Split(':');
        if (parts.Length > 3)
            return false;

        if (!decimal.TryParse(parts[^1].Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var seconds))
            return false;

        for (int i = parts.Length - 2, factor = 60; i >= 0; i--, factor *= 60)
        {
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out var unit))
                return false;
            seconds += (decimal)unit * factor;
        }

        time = FromSeconds(seconds);
        return true;
    }

    public Time Add(TimeSpan span) => new Time(Value + span.Ticks / (TimeSpan.TicksPerSecond / TicksPerSecond), Date);

    public TimeSpan ToTimeSpan() => TimeSpan.FromTicks(Value * (TimeSpan.TicksPerSecond / TicksPerSecond));

    public DateTime ToDateTime() => Date.Add(ToTimeSpan());

    public DateTimeOffset ToDateTimeOffset() => new DateTimeOffset(ToDateTime());

    /// <summary>
    /// True when this time is at most <paramref name="seconds"/> away from <paramref name="other"/>.
    /// </summary>
    public bool FallsWithin(Time other, double seconds) => ToDateTime().FallsWithin(other.ToDateTime(), seconds);

    /// <summary>
    /// "hh:mm:ss", the fraction cut, so the text never shows a later time.
    /// </summary>
    public string ToTimeOfDayString(Precision precision) => ToTimeSpan().ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);

    public int CompareTo(Time? other) => other is null ? 1 : ToDateTime().CompareTo(other.ToDateTime());

    public static bool operator <(Time? a, Time? b) => Compare(a, b) < 0;
    public static bool operator >(Time? a, Time? b) => Compare(a, b) > 0;
    public static bool operator <=(Time? a, Time? b) => Compare(a, b) <= 0;
    public static bool operator >=(Time? a, Time? b) => Compare(a, b) >= 0;

    private static int Compare(Time? a, Time? b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);

    public override bool Equals(object? obj) => obj is Time other && CompareTo(other) == 0;

    public override int GetHashCode() => ToDateTime().GetHashCode();

    public override string ToString() => ToTimeSpan().ToString(@"hh\:mm\:ss\.ffff", CultureInfo.InvariantCulture);
}
