/*
 * Tests competition features without a running WPF App: transponder-to-bib mappings imported from
 * CSV and XLSX files or fetched from a RaceResult web API served locally, duplicate detection,
 * pushing a bib marker's time to that API, and the ordering of the bib column. Each test instance
 * works in its own temporary folder, deleted by Dispose, and Write puts lines into a file there.
 * The API server is started per test on a free port, and LocalSettings points the client at it
 * instead of the online service.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using evdaro.RaceResult.WebServer;
using IDCamPro.Communication;
using IDCamPro.Competition;
using IDCamPro.Entities;
using IDCamPro.Models;
using IDCamPro.UserControls;
using RaceResultServer;
using Syncfusion.XlsIO;

namespace IDCamPro.Tests;

/// <summary>
/// Competition jobs J19, J28, J29, J32 through the program's classes that run without WPF: the
/// transponder mapping holder, 004's RaceResult push against the RaceResult stand-in and the bib
/// column's sort comparer.
/// </summary>
public class CompetitionTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private string Write(string name, params string[] lines)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    /// <summary>
    /// A holder with these mappings (LoadFile and Save log through the App on error, so they
    /// cannot run here).
    /// </summary>
    private static TransponderMappingHolder Holder(params (string Code, int Bib)[] mappings)
    {
        var holder = new TransponderMappingHolder("");
        holder.ImportEntries(mappings.Select(m => KeyValuePair.Create(m.Code, m.Bib)).ToList());
        return holder;
    }

    /// <summary>
    /// Renders the mapping as space-separated entries for comparison; the expected strings show
    /// each as code-&gt;bib, in the order the codes were first added.
    /// </summary>
    private static string Show(TransponderMappingHolder holder) => string.Join(" ", holder.Mapping);

    /// <summary>
    /// Points the client at the local web server on the given port rather than the online service.
    /// </summary>
    private static RaceResultSettings LocalSettings(int port) => new()
    {
        UseRaceResultOnline = false, LocalWebServerHost = "127.0.0.1", LocalWebServerPort = port,
        EventId = "7", Username = "u", Password = "p", TimingPointName = "Finish"
    };

    [Fact]
    public void J28_CsvImportTriesSeparatorsAndMapsExtraCodesToTheBib()
    {
        var holder = Holder(("A1", 5));
        // Rows use ';', tab and ',' as separators; "D4; 4 ;E5" trims the bib to 4 and maps the
        // extra code E5 to it as well, the line without a separator adds nothing, and A1's bib 5
        // is overwritten with 1.
        holder.ImportFile(Write("import.CSV", "A1;1", "B2\t2", "C3,3", "D4; 4 ;E5", "no separator"));

        Assert.Equal("A1->1 B2->2 C3->3 D4->4 E5->4", Show(holder));
        Assert.Equal("4", holder.FindBib("E5"));
        // Lookups are case-sensitive: e5 finds nothing although E5 is mapped.
        Assert.Null(holder.FindBib("e5"));
    }

    [Fact]
    public void J28_XlsxImportReadsCodeAndBibFromTheFirstTwoColumns()
    {
        var path = Path.Combine(_dir, "import.xlsx");
        using (var engine = new ExcelEngine())
        {
            var workbook = engine.Excel.Workbooks.Create();
            var sheet = workbook.Worksheets[0];
            sheet[1, 1].Value = "A1";
            // Value2 stores a number and Value a string, so both cell kinds are read; " B2 " comes
            // back trimmed to B2.
            sheet[1, 2].Value2 = 12;
            sheet[2, 1].Value = " B2 ";
            sheet[2, 2].Value = "13";
            workbook.SaveAs(path);
        }
        var holder = Holder();
        holder.ImportFile(path);

        Assert.Equal("A1->12 B2->13", Show(holder));
    }

    [Fact]
    public void J28_DuplicatesByBibAreReportedAndRepeatedCodesKeepTheLastBib()
    {
        var holder = Holder(("A1", 1), ("B2", 1), ("C3", 2));
        // Grouped by bib: only bib 1 has two codes, A1 and B2; bib 2 with a single code is not
        // reported.
        Assert.Equal(["1: A1 B2"], holder.GetDuplicatedBibsKeys().Select(g => $"{g.Key}: {string.Join(" ", g.Select(m => m.Code))}"));

        // (mappings added or changed, codes that were new here)
        Assert.Equal((3, 1), holder.AddMany([new("A1", 1), new("C3", 5), new("D4", 4), new("D4", 6)]));
        // Trace: A1->1 is unchanged, C3 changes to 5, D4 is added with 4 and then changed to 6,
        // giving 3 added or changed and 1 new code; the second D4 wins.
        Assert.Equal("A1->1 B2->1 C3->5 D4->6", Show(holder));
    }

    [Fact]
    public async Task J28_RaceMappingFromRaceResultIsAddedToTheMappings()
    {
        // Participant 1 has its code in Transponder1 and participant 2 in Transponder2; the chip
        // file maps EF56 to 3 and AB12 to 4.
        var ev = new RaceResultEvent
        {
            Id = "7",
            Participants =
            [
                new() { ["Bib"] = 1, ["Transponder1"] = "AB12", ["Transponder2"] = "" },
                new() { ["Bib"] = 2, ["Transponder1"] = "", ["Transponder2"] = "CD34" }
            ],
            ChipFile = "EF56;3\nAB12;4\n"
        };
        var port = Ports.GetFreePort();
        await using var server = await RaceResultApi.StartAsync(ev, port);
        var settings = LocalSettings(port);
        var client = (await new RaceResultClient(settings, settings).GetEventClientAsync())!;
        var holder = Holder(("CD34", 9));

        // As "Mapping gara" does: competitors first, then the chip file.
        Assert.Equal((2, 1), holder.AddMany(await client.GetTransponderMappingsFromCompetitorsAsync()));
        // Trace: competitors give AB12->1 (new) and CD34->2 (changed from 9), so 2 changes and 1
        // new code; the chip file then gives EF56->3 (new) and AB12->4 (changed), again 2 and 1.
        Assert.Equal((2, 1), holder.AddMany(await client.GetTransponderMappingsAsync()));
        Assert.Equal("CD34->2 AB12->4 EF56->3", Show(holder));
    }

    /// <summary>
    /// The marker's time 01:02:03.5 is 3723.5 seconds after midnight, the value expected in the raw
    /// data; a non-numeric bib or an empty timing point sends nothing, whether or not times go as
    /// manual times.
    /// </summary>
    [Theory]
    [InlineData(false, "12", "Finish", "12 Finish 3723.5")]
    [InlineData(true, "12", "Finish", "12 Finish 3723.5")]
    [InlineData(false, "12a", "Finish", "")]
    [InlineData(true, "12", "", "")]
    public async Task J32_ManualBibMarkerArrivesAsTimeOfDayAtTheTimingPoint(bool manualTime, string bib, string timingPoint, string expected)
    {
        var ev = new RaceResultEvent { Id = "7" };
        var port = Ports.GetFreePort();
        await using var server = await RaceResultApi.StartAsync(ev, port);
        var settings = LocalSettings(port);
        settings.TimingPointName = timingPoint;
        settings.SendTimesAsManualTime = manualTime;
        // 004's constructor reads the settings from the running App; what it sets up is the base
        // client and Settings, done here the same way.
        var raceResult = (Communication.RaceResult)RuntimeHelpers.GetUninitializedObject(typeof(Communication.RaceResult));
        // Runs the base RaceResultClient constructor on the uninitialized object through
        // reflection, using the first constructor the type returns.
        typeof(RaceResultClient).GetConstructors()[0].Invoke(raceResult, [settings, settings]);
        raceResult.Settings = settings;

        await raceResult.PushTimeAsync(new BibMarkerEntity { Bib = bib, Timestamp = new DateTime(2020, 1, 2, 1, 2, 3, 500) });

        // InvariantCulture keeps the decimal point in 3723.5 independent of the machine's culture.
        Assert.Equal(expected, string.Join(" ", ev.RawData.Select(r => string.Create(CultureInfo.InvariantCulture, $"{r.Bib} {r.TimingPoint} {r.Time}"))));
    }

    [Theory]
    [InlineData("2", "10", ListSortDirection.Descending, 1)]
    [InlineData("2a", "10", ListSortDirection.Ascending, 1)]
    [InlineData("7", "7", ListSortDirection.Descending, 0)]
    public void J19_BibColumnSortsNumbersByValueAndOthersAsText(string x, string y, ListSortDirection direction, int expected)
    {
        var comparer = new SyncfusionBibComparer { SortDirection = direction };

        Assert.Equal(expected, comparer.Compare(new BibMarkerViewModel { Timestamp = default, Bib = x }, new BibMarkerViewModel { Timestamp = default, Bib = y }));
    }
}
