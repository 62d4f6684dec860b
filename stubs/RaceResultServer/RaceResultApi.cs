// Stand-in for a local RaceResult server's web API, written from its caller EventClient: the
// endpoints it calls under /_{EventId}/api/ (local session, pw=0), the login (EventsClient's
// linked accounts), the event list and the exporter status, start and stop of the timing host. Every request reads or changes the one RaceResultEvent it serves.

using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RaceResultServer;

public static class RaceResultApi
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Serves <paramref name="ev"/> on 127.0.0.1 at the given ports; disposing the result stops it.
    /// </summary>
    public static async Task<WebApplication> StartAsync(RaceResultEvent ev, params int[] ports)
    {
        ev.Participants = ev.Participants.Select(p => new Dictionary<string, JsonNode?>(p, StringComparer.OrdinalIgnoreCase)).ToList();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(k => { foreach (var port in ports) k.Listen(IPAddress.Loopback, port); });
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        var gate = new SemaphoreSlim(1, 1);
        app.Use(async (ctx, next) =>
        {
            // Event calls name this event.
            var path = ctx.Request.Path.Value ?? "";
            if (path.StartsWith("/_") && !path.StartsWith($"/_{ev.Id}/")) { ctx.Response.StatusCode = 404; return; }
            await gate.WaitAsync();
            try { await next(); }
            catch (Exception e) when (e is FormatException or JsonException or IndexOutOfRangeException)
            {
                ctx.Response.StatusCode = 400;
                await ctx.Response.WriteAsync(e.Message);
            }
            finally { gate.Release(); }
        });

        // Login: a login linked to several accounts answers 300 with them until signinas names one.
        app.MapPost("/api/public/login", async (HttpRequest req) =>
        {
            var signInAs = (await req.ReadFormAsync())["signinas"].ToString();
            return ev.LinkedAccounts.Count > 0 && !ev.LinkedAccounts.Any(a => $"{a.ID}" == signInAs) ? Results.Json(ev.LinkedAccounts, statusCode: 300) : Results.Text("0");
        });
        // The event list: the one event.
        app.MapGet("/api/public/eventlist", () => new[] { new { ID = ev.Id } });

        var api = app.MapGroup($"/_{ev.Id}/api");
        api.MapGet("chipfile/get", () => ev.ChipFile);
        api.MapGet("timingpoints/get", () => ev.TimingPoints.Select(n => new { Name = n }));
        api.MapGet("data/list", (string? fields, string? filter) =>
        {
            var names = (fields ?? "Bib").Split(',');
            return ev.Participants.Where(p => Matches(filter, f => Str(Field(p, f)))).Select(p => names.Select(f => Field(p, f)).ToArray());
        });
        api.MapGet("part/savevalue", (int bib, string fieldname, string? value) =>
            Save(ev, bib, [(fieldname, value ?? "")]) ? Results.Ok() : Results.NotFound($"bib {bib}"));
        api.MapPost("part/savefields", async (HttpRequest req) =>
        {
            // [{"Bib":"1","Field":"value",...},...]
            foreach (var row in await JsonSerializer.DeserializeAsync<List<Dictionary<string, JsonNode?>>>(req.Body) ?? [])
            {
                var bib = int.Parse(Str(row.GetValueOrDefault("Bib")), Inv);
                if (!Save(ev, bib, row.Where(kv => kv.Key != "Bib").Select(kv => (kv.Key, Str(kv.Value)))))
                    return Results.NotFound($"bib {bib}");
            }
            return Results.Ok();
        });

        api.MapPost("times/addnew", async (HttpRequest req) =>
        {
            // Lines "TimingPoint\t\tBib\t\tSeconds", all read before any is added.
            var body = await new StreamReader(req.Body).ReadToEndAsync();
            var times = body.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != "").Select(l => l.Split('\t'))
                .Select(c => (tp: c[0], bib: int.Parse(c[2], Inv), time: decimal.Parse(c[4], Inv))).ToList();
            foreach (var t in times)
                AddRawData(ev, t.tp, t.bib, t.time);
            return times.Count;
        });
        api.MapGet("rawdata/addmanual", (string timingPoint, int bib, decimal time) => AddRawData(ev, timingPoint, bib, time).ID);
        api.MapGet("rawdata/get", (string? filter, string? rdFilter) => SelectRawData(ev, filter, rdFilter));
        api.MapGet("rawdata/delete", (string? filter, string? rdFilter) =>
        {
            var gone = SelectRawData(ev, filter, rdFilter);
            return ev.RawData.RemoveAll(gone.Contains);
        });
        api.MapGet("rawdata/deleteid", (int id) => ev.RawData.RemoveAll(r => r.ID == id) > 0 ? Results.Ok() : Results.NotFound($"raw data {id}"));
        api.MapGet("rawdata/setinvalid", (int id, bool invalid) =>
        {
            var rawData = ev.RawData.Find(r => r.ID == id);
            if (rawData == null)
                return Results.NotFound($"raw data {id}");
            rawData.Invalid = invalid;
            return Results.Ok();
        });

        api.MapPost("multirequest", async (HttpRequest req) =>
        {
            // ["Contests","ListNames","Certificates"]: one entry per name asked for.
            var names = await JsonSerializer.DeserializeAsync<string[]>(req.Body) ?? [];
            return names.ToDictionary(n => n, n => n.ToLowerInvariant() switch
            {
                "contests" => ev.Contests,
                "listnames" => ev.Lists.Keys,
                "certificates" => (object?)ev.Certificates,
                _ => null
            });
        });
        api.MapGet("lists/create", (string name, string? contest, string? filter) =>
        {
            if (!ev.Lists.TryGetValue(name, out var fields))
                return Results.NotFound($"list {name}");
            // contest > 0 limits the rows to that contest; the filter's parts are separated by form feeds.
            var rows = ev.Participants.Where(p => (!int.TryParse(contest, out var c) || c <= 0 || Str(Field(p, "Contest")) == c.ToString(Inv))
                && Matches(filter, f => Str(Field(p, f))));
            return Results.Json(rows.Select(p => fields.ToDictionary(f => f, f => Field(p, f))));
        });
        api.MapGet("certificates/create", (string name, int bib) =>
        {
            var p = ev.Participant(bib);
            if (!ev.Certificates.Contains(name) || p == null)
                return Results.NotFound($"certificate {name} for bib {bib}");
            return Results.File(Pdf(name, $"{Str(Field(p, "Firstname"))} {Str(Field(p, "Lastname"))}", $"Bib {bib}"), "application/pdf");
        });
        api.MapGet("exporters/get", () => ev.Exporters.Select(x => new { x.ID, x.Name, x.DestinationType, x.Destination, x.Data }));
        api.MapGet("webhooks/get", () => ev.Webhooks);

        // Timing host (port 35401 of a local server): exporter status by ID, start and stop.
        var timing = app.MapGroup($"/events/{ev.Id}/exporters");
        timing.MapGet("", () => ev.Exporters.ToDictionary(x => x.ID.ToString(Inv), x => new { ExporterID = x.ID, x.Paused, x.Connected, x.TriggerRead, x.TriggerWritten }));
        foreach (var (verb, connect) in new[] { ("start", true), ("stop", false) })
            timing.MapGet("{id:int}/" + verb, (int id) =>
            {
                var exporter = ev.Exporters.Find(x => x.ID == id);
                if (exporter == null)
                    return Results.NotFound($"exporter {id}");
                exporter.Connected = connect;
                return Results.Ok();
            });

        await app.StartAsync();
        return app;
    }

    /// <summary>
    /// Names are only looked up as stored participant values, with any square brackets removed. An
    /// expression that a RaceResult server would compute, such as a formula joining two fields,
    /// finds nothing here and gives null.
    /// </summary>
    private static JsonNode? Field(Dictionary<string, JsonNode?>? participant, string name) => participant?.GetValueOrDefault(name.Trim('[', ']'));

    private static string Str(JsonNode? node) => node?.ToString() ?? "";

    /// <summary>
    /// Sets the fields of one participant (false when the bib has none); a field that holds a
    /// number keeps a number when the new value is one.
    /// </summary>
    private static bool Save(RaceResultEvent ev, int bib, IEnumerable<(string name, string value)> values)
    {
        var p = ev.Participant(bib);
        if (p == null)
            return false;
        foreach (var (name, value) in values)
            p[name] = p.GetValueOrDefault(name)?.GetValueKind() == JsonValueKind.Number && decimal.TryParse(value, Inv, out var number)
                ? JsonValue.Create(number) : JsonValue.Create(value);
        return true;
    }

    private static RawData AddRawData(RaceResultEvent ev, string timingPoint, int bib, decimal time)
    {
        var rawData = new RawData { ID = ev.RawData.Select(r => r.ID).DefaultIfEmpty().Max() + 1, TimingPoint = timingPoint, Bib = bib, Time = time };
        ev.RawData.Add(rawData);
        return rawData;
    }

    private record RdFilter(string[]? TimingPoint, decimal? MinTime, decimal? MaxTime);

    /// <summary>
    /// rdFilter {"TimingPoint":[...],"MinTime":s,"MaxTime":s} bounds the entries; filter tests the entry's bib and participant.
    /// </summary>
    private static List<RawData> SelectRawData(RaceResultEvent ev, string? filter, string? rdFilter)
    {
        var rd = JsonSerializer.Deserialize<RdFilter>(string.IsNullOrEmpty(rdFilter) ? "{}" : rdFilter)!;
        return ev.RawData.Where(r => (rd.TimingPoint == null || rd.TimingPoint.Contains(r.TimingPoint))
            && r.Time >= (rd.MinTime ?? decimal.MinValue) && r.Time <= (rd.MaxTime ?? decimal.MaxValue)
            && Matches(filter, f => f.Trim('[', ']').Equals("Bib", StringComparison.OrdinalIgnoreCase) ? r.Bib.ToString(Inv) : Str(Field(ev.Participant(r.Bib), f)))).ToList();
    }

    /// <summary>
    /// A RaceResult filter of terms <c>Field=value</c> or <c>[Field]&lt;&gt;"value"</c> joined by AND and OR;
    /// parts separated by form feeds must all hold. An empty filter lets everything pass.
    /// </summary>
    private static bool Matches(string? filter, Func<string, string> field) =>
        (filter ?? "").Split('\f').Where(f => f.Trim() != "").All(f =>
            Regex.Split(f, @"\s+OR\s+", RegexOptions.IgnoreCase).Any(or =>
                Regex.Split(or, @"\s+AND\s+", RegexOptions.IgnoreCase).All(term =>
                {
                    // Only = and <> terms parse, and their values are compared as case-insensitive
                    // text, while RaceResult filters also know operators such as < and >. Any
                    // other term throws FormatException, which the middleware returns as 400 with
                    // the message.
                    var m = Regex.Match(term.Trim(), @"^(\[?\w+\]?)\s*(<>|=)\s*""?(.*?)""?$");
                    if (!m.Success)
                        throw new FormatException($"filter term '{term}'");
                    var equal = string.Equals(field(m.Groups[1].Value), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase);
                    return m.Groups[2].Value == "=" ? equal : !equal;
                })));

    /// <summary>
    /// A one-page PDF with the given lines.
    /// </summary>
    private static byte[] Pdf(params string[] lines)
    {
        // The certificate is only these text lines in Helvetica on an A4 page, not the layout
        // designed for that certificate in RaceResult.
        var text = string.Join("\n", lines.Select((l, i) =>
            $"BT /F1 18 Tf 72 {720 - 30 * i} Td ({l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET"));
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
        ];
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(pdf.ToString());
    }
}
