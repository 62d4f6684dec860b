// A stand-in for the maker's licence server: POST /activate (form fields product, key, machine)
// is where the online activation asks for a computer's licence file. This stand-in issues no
// licence: it answers every activation with 403 and the reason as text.

namespace Stubs;

public static class LicenseServer
{
    /// <summary>
    /// The server as a web application listening on the given url; start it with StartAsync or RunAsync.
    /// </summary>
    public static WebApplication Create(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.MapPost("/activate", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return Results.Text($"Activation of {form["product"]} refused: the licence server stand-in issues no licences.", statusCode: 403);
        });
        return app;
    }
}
