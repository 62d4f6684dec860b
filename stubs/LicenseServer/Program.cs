// Runs the licence server stand-in: dotnet run --project stubs/LicenseServer -- [url, default http://127.0.0.1:5090]
await Stubs.LicenseServer.Create(args.Length > 0 ? args[0] : "http://127.0.0.1:5090").RunAsync();
