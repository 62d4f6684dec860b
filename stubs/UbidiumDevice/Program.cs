// Runs the Ubidium stand-in: dotnet run --project stubs/UbidiumDevice -- <passings file>
await Stubs.UbidiumDevice.Create(args[0]).RunAsync();
