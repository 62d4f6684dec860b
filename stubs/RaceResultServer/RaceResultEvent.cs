// Stand-in for a local RaceResult server: the one event it holds in memory, read and changed by
// the endpoints of RaceResultApi.

using System.Globalization;
using System.Text.Json.Nodes;

namespace RaceResultServer;

public class RaceResultEvent
{
    public string Id { get; set; } = "1";

    /// <summary>
    /// Participant fields by name (Bib, Contest, Firstname, Lastname, Transponder1, Transponder2, ...).
    /// </summary>
    public List<Dictionary<string, JsonNode?>> Participants { get; set; } = [];

    /// <summary>
    /// The chip file as the server hands it out, lines "chip;bib".
    /// </summary>
    public string ChipFile { get; set; } = "";

    public List<string> TimingPoints { get; set; } = [];

    /// <summary>
    /// Raw data; added times are kept here at their timing point.
    /// </summary>
    public List<RawData> RawData { get; set; } = [];

    public List<Contest> Contests { get; set; } = [];

    /// <summary>
    /// Lists by "Group|Name", each with the fields of its rows.
    /// </summary>
    public Dictionary<string, string[]> Lists { get; set; } = new();

    public List<string> Certificates { get; set; } = [];

    public List<Exporter> Exporters { get; set; } = [];

    public List<Webhook> Webhooks { get; set; } = [];

    /// <summary>
    /// The accounts the login is linked to; with any, a login must sign in as one of them.
    /// </summary>
    public List<Account> LinkedAccounts { get; set; } = [];

    internal Dictionary<string, JsonNode?>? Participant(int bib) =>
        Participants.Find(p => p.GetValueOrDefault("Bib")?.ToString() == bib.ToString(CultureInfo.InvariantCulture));
}

public class RawData
{
    public int ID { get; set; }
    public int Bib { get; set; }
    public string TimingPoint { get; set; } = "";
    public decimal Time { get; set; }
    public bool Invalid { get; set; }
}

public record Contest(int ID, string Name, string NameShort);

public class Exporter
{
    public int ID { get; set; }
    public string Name { get; set; } = "";
    public string DestinationType { get; set; } = "";
    public string Destination { get; set; } = "";
    public string Data { get; set; } = "";
    public bool Connected { get; set; }
    public bool Paused { get; set; }
    public int TriggerRead { get; set; }
    public int TriggerWritten { get; set; }
}

public record Account(int ID, string Name);

public record Webhook(int ID, bool Disabled, int Type, string Name, string URL, string[] Fields);
