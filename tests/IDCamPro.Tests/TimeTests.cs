using evdaro.Competition;

namespace IDCamPro.Tests;

public class TimeTests
{
    [Theory]
    [InlineData("13:45:10.25", 49510.25)]
    [InlineData("01:01,5", 61.5)]
    [InlineData("7.0001", 7.0001)]
    public void ParseTimeOfDayReadsHoursMinutesAndFractions(string text, double seconds)
    {
        Assert.Equal((decimal)seconds, Time.ParseTimeOfDay(text).TotalSeconds);
    }

    [Theory]
    [InlineData("")]
    [InlineData("12:xx:00")]
    [InlineData("1:2:3:4")]
    public void ParseTimeOfDayRefusesWhatIsNoTime(string text)
    {
        Assert.Throws<FormatException>(() => Time.ParseTimeOfDay(text));
    }

    [Fact]
    public void SecondsAndDateTimesConvertInTenThousandthsOfASecond()
    {
        var fromSeconds = Time.FromSeconds(3600.25m);
        var fromDateTime = Time.FromDateTime(new DateTime(2026, 5, 1, 1, 0, 0, 250));

        Assert.Equal(36002500, fromSeconds.Value);
        Assert.Equal(fromSeconds.Value, fromDateTime.Value);
        Assert.Equal(new DateTime(2026, 5, 1, 1, 0, 0, 250), fromDateTime.ToDateTime());
        Assert.Equal(new DateTime(2026, 5, 1, 1, 0, 1, 250), fromDateTime.Add(TimeSpan.FromSeconds(1)).ToDateTime());
    }
}
