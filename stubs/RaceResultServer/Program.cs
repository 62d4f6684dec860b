// Stand-in for a local RaceResult server: serves one event on 127.0.0.1.
// Usage: RaceResultServer <port> [event.json]   (event.json: a RaceResultEvent; without it an empty event "1")
// The exporter status is also served on the timing port 35401, where EventClient looks for it.

using System.Text.Json;
using Microsoft.Extensions.Hosting;
using RaceResultServer;

var ev = args.Length > 1 ? JsonSerializer.Deserialize<RaceResultEvent>(File.ReadAllText(args[1]))! : new RaceResultEvent();
var app = await RaceResultApi.StartAsync(ev, int.Parse(args[0]), 35401);
Console.WriteLine($"RaceResult stand-in: event {ev.Id} on http://127.0.0.1:{args[0]}/_{ev.Id}/ (Ctrl+C ends)");
await app.WaitForShutdownAsync();
