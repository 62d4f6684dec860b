using System.Buffers.Binary;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using evdaro.Competition;
using evdaro.Extensions;
using evdaro.Logging;
using evdaro.Settings;
using evdaro.Wpf.Application;

namespace IDCamPro.Tests;

/// <summary>
/// Area SHELL: the application helper's files (J1, J2, J33), sticky logs (J37), the clock and its
/// NTP check (J11), and the time rules the shell and the competition lists rest on. One class,
/// since Clock._ntpServer is shared.
/// </summary>
public class ShellTests : IDisposable
{
    public class Channel(string name)
    {
        public string Name { get; } = name;
    }

    /// <summary>Writes a channel as its name, as the app's converters write their types.</summary>
    public class ChannelConverter : JsonConverter<Channel>
    {
        public override Channel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new(reader.GetString()!);

        public override void Write(Utf8JsonWriter writer, Channel value, JsonSerializerOptions options) => writer.WriteStringValue(value.Name);
    }

    public class TestSettings : ISettingsWithConfig
    {
        public string LastLoadedConfigFilename { get; set; }
        public List<string> LastLoadedConfigFilenames { get; set; } = new();
        public string NtpServer { get; set; }
    }

    public class TestConfig : IConfig
    {
        public List<Channel> Channels { get; set; } = new();
        public TimeSpan BufferTime { get; set; } = TimeSpan.FromSeconds(1);
    }

    private readonly string _dir = Path.Combine(Path.GetTempPath(), "idcam-shell-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    private ApplicationHelper<TestSettings, TestConfig> NewHelper(params string[] args) =>
        new("IDCamPro", "IDCamPro", args, _dir, new List<JsonConverter> { new ChannelConverter() }, null, () => new TestConfig { BufferTime = TimeSpan.FromSeconds(3) });

    [Fact]
    public void SettingsAndConfigurationSurviveCloseAndRestartThroughTheConverters()
    {
        var helper = NewHelper();
        helper.Settings.Value.NtpServer = "ntp.example";
        helper.Config.Value.Channels.Add(new Channel("C1"));
        helper.Config.Value.BufferTime = TimeSpan.FromSeconds(2.5);
        helper.Close();

        Assert.Contains("\"C1\"", File.ReadAllText(helper.Config.Filename));
        var reloaded = NewHelper();
        Assert.Equal("ntp.example", reloaded.Settings.Value.NtpServer);
        Assert.Equal("C1", Assert.Single(reloaded.Config.Value.Channels).Name);
        Assert.Equal(TimeSpan.FromSeconds(2.5), reloaded.Config.Value.BufferTime);
        Assert.Equal(helper.Config.Filename, reloaded.Config.Filename);
    }

    [Fact]
    public void TheConfigurationComesFromTheCommandLineElseTheLastLoadedElseDefaults()
    {
        var first = NewHelper();
        Assert.Equal(Path.Combine(_dir, "Configurations", "Default.json"), first.Config.Filename);
        Assert.Equal(TimeSpan.FromSeconds(3), first.Config.Value.BufferTime);
        first.Config.Value.BufferTime = TimeSpan.FromSeconds(5);
        first.Settings.Value.LastLoadedConfigFilename = Path.Combine(_dir, "race.json");
        first.Close();

        var lastLoaded = NewHelper();
        Assert.Equal(Path.Combine(_dir, "race.json"), lastLoaded.Config.Filename);
        Assert.Equal(TimeSpan.FromSeconds(3), lastLoaded.Config.Value.BufferTime);
        lastLoaded.Config.Value.BufferTime = TimeSpan.FromSeconds(7);
        lastLoaded.Close();

        var fromArgs = NewHelper("--verbose", Path.Combine(_dir, "Configurations", "Default.json"));
        Assert.Equal(TimeSpan.FromSeconds(5), fromArgs.Config.Value.BufferTime);
        Assert.Equal(new[] { fromArgs.Config.Filename, Path.Combine(_dir, "race.json") }, fromArgs.Settings.Value.LastLoadedConfigFilenames.Take(2));
    }

    [Fact]
    public void FileNamesFollowTheDocumentsFolder()
    {
        var helper = NewHelper();
        File.WriteAllText(Path.Combine(_dir, "Layout.xml"), "<layout/>");

        Assert.Equal(Path.Combine(_dir, "Competitions", "Current.idc"), helper.GetCompetitionsFilename("Current"));
        Assert.True(Directory.Exists(helper.CompetitionsPath));
        Assert.Equal(Path.Combine(_dir, "Grid.xml"), helper.GetDocumentsFilename("Grid.xml"));
        Assert.StartsWith(_dir, helper.KeyboardBindingsFilename);
        Assert.Equal(Path.Combine(_dir, "Layout.xml"), helper.GetFilename(helper.DocumentsPath, "Layout.xml"));
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "DefaultDockingConfiguration.xml"), helper.GetFilename(helper.DocumentsPath, "DefaultDockingConfiguration.xml"));
    }

    [Fact]
    public void LogEntriesGoToTheDocumentsFolderAndStickyLogsAreKeptByKey()
    {
        var log = NewHelper().GetLogging();
        var changes = 0;
        log.StickyLogsChanged += (_, _) => changes++;

        log.Log(LogTypes.Warning, "Competition system is 2.0 seconds out of sync.");
        log.AddStickyLog("Diskspace", LogTypes.Warning, "Only 4.0 GB free");
        log.AddStickyLog("Diskspace", LogTypes.Warning, "Only 3.0 GB free");

        Assert.Same(log, Logging.Default);
        Assert.Contains("[Warning] Competition system is 2.0 seconds out of sync.", File.ReadAllText(Path.Combine(_dir, "IDCamPro.log")));
        Assert.Equal("Only 3.0 GB free", Assert.Single(log.StickyLogs).Message);
        log.RemoveStickyLog("Diskspace");
        log.RemoveStickyLog("Diskspace");
        Assert.Empty(log.StickyLogs);
        Assert.Equal(3, changes);
    }

    [Theory]
    [InlineData(Precision.Seconds, "13:45:10")]
    [InlineData(Precision.Hundredths, "13:45:10.25")]
    [InlineData(Precision.TenThousandths, "13:45:10.2599")]
    public void TimeOfDayStringsCutTheFractionAndParseBack(Precision precision, string text)
    {
        var time = Time.ParseTimeOfDay("13:45:10.2599");

        Assert.Equal(text, time.ToTimeOfDayString(precision));
        Assert.True(Time.ParseTimeOfDay(text) <= time);
    }

    [Fact]
    public void MomentsFallWithinTheIntervalIncludingItsEnds()
    {
        var t = new DateTime(2026, 5, 1, 12, 0, 0);

        Assert.True(t.FallsWithin(t.AddSeconds(-3), 3));
        Assert.False(t.FallsWithin(t.AddSeconds(3.001), 3));
        Assert.Equal(Time.FromDateTime(t).Value, new TimeSpan(12, 0, 0).ToTime().Value);
        Assert.True(Clock.Now.FallsWithin(Time.FromDateTime(DateTime.Now), 1));
    }

    [Theory]
    [InlineData("0117", true, 117)]
    [InlineData(" 42 ", true, 42)]
    [InlineData("12A", false, 0)]
    [InlineData(null, false, 0)]
    public void BibsKeepTheirTextAndParseWholeNumbers(string? text, bool parsed, int number)
    {
        var bib = Bib.FromString(text);

        Assert.Equal(parsed, bib.WasParsedSuccessfully);
        Assert.Equal(number, bib.BibInteger);
        Assert.Equal(text ?? "", bib.OriginalBibString);
    }

    [Fact]
    public void SortedInsertKeepsArrivalOrderOfEqualItems()
    {
        var list = new ObservableCollection<(int Key, string Name)> { (1, "a"), (3, "b") };
        var byKey = Comparer<(int Key, string Name)>.Create((x, y) => x.Key.CompareTo(y.Key));

        list.AddSortedFromBehind((2, "c"), byKey);
        list.AddSortedFromBehind((3, "d"), byKey);
        list.AddSortedFromBehind((0, "e"), byKey);

        Assert.Equal("eacbd", string.Concat(list.Select(i => i.Name)));
    }

    [Theory]
    [InlineData(1, "1st")]
    [InlineData(2, "2nd")]
    [InlineData(13, "13th")]
    [InlineData(23, "23rd")]
    public void OrdinalsHaveTheirEnglishSuffix(int number, string text)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        try
        {
            Assert.Equal(text, number.ToOrdinalString());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData(2, 4, true)]
    [InlineData(0, 4, false)] // kiss-o'-death
    [InlineData(2, 3, false)] // not a server answer
    public async Task TheNtpCheckReadsTheServerTimeFromAnSntpAnswer(byte stratum, byte mode, bool answered)
    {
        using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var serverTime = DateTime.UtcNow.AddSeconds(10);
        var responder = Task.Run(async () =>
        {
            var request = await server.ReceiveAsync();
            var answer = new byte[48];
            answer[0] = (byte)(0x20 | mode);
            answer[1] = stratum;
            var seconds = (serverTime - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            for (var offset = 32; offset <= 40; offset += 8)
            {
                BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(offset), (uint)seconds);
                BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(offset + 4), (uint)((seconds % 1) * 4294967296d));
            }
            await server.SendAsync(answer, request.RemoteEndPoint);
            return request.Buffer;
        });
        Clock._ntpServer = $"127.0.0.1:{((IPEndPoint)server.Client.LocalEndPoint!).Port}";

        var time = await Clock.GetTimeFromInternetAsync();

        Assert.Equal(3, (await responder)[0] & 0x07);
        Assert.Equal(answered, time.HasValue);
        if (answered)
            Assert.InRange((time!.Value - DateTimeOffset.Now).TotalSeconds, 9, 11);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public async Task TheNtpCheckGivesNoTimeWithoutAServer(string? server)
    {
        Clock._ntpServer = server;

        Assert.Null(await Clock.GetTimeFromInternetAsync());
    }
}
