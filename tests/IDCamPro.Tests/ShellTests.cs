/*
 * Checks which configuration file ApplicationHelper opens and what Clock.GetTimeFromInternetAsync
 * makes of an SNTP answer. The helper test keeps its files under a per-instance temp folder that
 * Dispose removes. The NTP tests point Clock._ntpServer at a loopback UDP socket, which answers
 * one request with a hand-built 48-byte packet.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using evdaro.Competition;
using evdaro.Settings;
using evdaro.Wpf.Application;

namespace IDCamPro.Tests;

/// <summary>
/// Area SHELL: which configuration the application helper loads (J1, J33) and the clock's NTP
/// check (J11). One class, since Clock._ntpServer is shared.
/// </summary>
public class ShellTests : IDisposable
{
    public class TestConfig : IConfig
    {
        /// <summary>
        /// Starts at 1 s here, but the tests expect a new configuration to have the 3 s from the
        /// factory NewHelper passes.
        /// </summary>
        public TimeSpan BufferTime { get; set; } = TimeSpan.FromSeconds(1);
    }

    /// <summary>
    /// A folder unique to each test instance, removed with its contents in Dispose.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "idcam-shell-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Passes _dir as the folder under which Configurations/Default.json is expected, plus a
    /// factory for default configurations with BufferTime 3 s; args stand for the command line.
    /// </summary>
    private ApplicationHelper<AppConfigurationTests.TestSettings, TestConfig> NewHelper(params string[] args) =>
        new("IDCamPro", "IDCamPro", args, _dir, [], null, () => new TestConfig { BufferTime = TimeSpan.FromSeconds(3) });

    [Fact]
    public void TheConfigurationComesFromTheCommandLineElseTheLastLoadedElseDefaults()
    {
        var first = NewHelper();
        // With no arguments and nothing loaded before, the helper opens Default.json with the
        // factory's 3 s.
        Assert.Equal(Path.Combine(_dir, "Configurations", "Default.json"), first.Config.Filename);
        Assert.Equal(TimeSpan.FromSeconds(3), first.Config.Value.BufferTime);
        first.Config.Value.BufferTime = TimeSpan.FromSeconds(5);
        first.Settings.Value.LastLoadedConfigFilename = Path.Combine(_dir, "race.json");
        // Close is expected to save the 5 s and the last-loaded name, since the next two helpers
        // read them back.
        first.Close();

        var lastLoaded = NewHelper();
        Assert.Equal(Path.Combine(_dir, "race.json"), lastLoaded.Config.Filename);
        // race.json does not exist yet, so it starts with the factory's 3 s again.
        Assert.Equal(TimeSpan.FromSeconds(3), lastLoaded.Config.Value.BufferTime);
        lastLoaded.Config.Value.BufferTime = TimeSpan.FromSeconds(7);
        lastLoaded.Close();

        // A file named on the command line wins over the last-loaded one, and --verbose is not
        // taken as a file name. The 5 s saved by the first helper is read back, and the opened
        // file moves to the head of the recent list ahead of race.json.
        var fromArgs = NewHelper("--verbose", Path.Combine(_dir, "Configurations", "Default.json"));
        Assert.Equal(TimeSpan.FromSeconds(5), fromArgs.Config.Value.BufferTime);
        Assert.Equal(new[] { fromArgs.Config.Filename, Path.Combine(_dir, "race.json") }, fromArgs.Settings.Value.LastLoadedConfigFilenames.Take(2));
    }

    [Theory]
    [InlineData(2, 4, true)]
    [InlineData(0, 4, false)] // kiss-o'-death
    [InlineData(2, 3, false)] // not a server answer
    public async Task TheNtpCheckReadsTheServerTimeFromAnSntpAnswer(byte stratum, byte mode, bool answered)
    {
        // Port 0 lets the OS pick a free port, which is read back for Clock._ntpServer.
        using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var serverTime = DateTime.UtcNow.AddSeconds(10);
        var responder = Task.Run(async () =>
        {
            var request = await server.ReceiveAsync();
            var answer = new byte[48];
            // First byte: leap indicator 0, version 4 (0x20) and the row's mode in the low three
            // bits, where 4 is a server answer and 3 a client request.
            answer[0] = (byte)(0x20 | mode);
            answer[1] = stratum;
            // Counts seconds from the NTP era start. The loop writes this same time at byte 32
            // (receive) and byte 40 (transmit), each as 32-bit whole seconds and a 32-bit
            // fraction, so 0.5 s gives 2147483648.
            var seconds = (serverTime - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            for (var offset = 32; offset <= 40; offset += 8)
            {
                BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(offset), (uint)seconds);
                BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(offset + 4), (uint)((seconds % 1) * 4294967296d));
            }
            await server.SendAsync(answer, request.RemoteEndPoint);
            // Returns the request so the test can check the mode it was sent in.
            return request.Buffer;
        });
        Clock._ntpServer = $"127.0.0.1:{((IPEndPoint)server.Client.LocalEndPoint!).Port}";

        var time = await Clock.GetTimeFromInternetAsync();

        // The low three bits of the request's first byte hold its mode, 3 for a client.
        Assert.Equal(3, (await responder)[0] & 0x07);
        Assert.Equal(answered, time.HasValue);
        // The answer was set 10 s ahead, so the reported time should be about 10 s ahead of now; 9
        // to 11 allows for the round trip and the truncated seconds.
        if (answered)
            Assert.InRange((time!.Value - DateTimeOffset.Now).TotalSeconds, 9, 11);
    }

    [Fact]
    public async Task TheNtpCheckGivesNoTimeWithoutAServer()
    {
        // An empty server name must give no time.
        Clock._ntpServer = "";

        Assert.Null(await Clock.GetTimeFromInternetAsync());
    }
}
