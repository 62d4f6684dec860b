// Runs the relay stand-in: dotnet run --project stubs/RelayHub -- [url, default http://127.0.0.1:5080]
await Stubs.RelayHub.Create(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").RunAsync();
