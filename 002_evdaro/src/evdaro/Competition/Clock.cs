using System.Buffers.Binary;
using System.Net.Sockets;

namespace evdaro.Competition;

/// <summary>
/// The time the application stamps its frames and markers with, and a check of the local clock
/// against an (S)NTP server.
/// </summary>
public static class Clock
{
    /// <summary>
    /// Host name or address of the NTP server, optionally with ":port" (default 123); null or
    /// empty means no server.
    /// </summary>
    public static string? _ntpServer;

    private static readonly DateTime NtpEra0 = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static readonly DateTime NtpEra1 = new DateTime(2036, 2, 7, 6, 28, 16, DateTimeKind.Utc);

    public static DateTime DateTimeNow => DateTime.Now;

    public static Time Now => Time.FromDateTime(DateTimeNow);

    public static Time TimeNow => Now;

    /// <summary>
    /// Asks the server by SNTP (RFC 4330) and returns its time now, the round trip taken into
    /// account; null without a server, without an answer within 5 s, or with an unusable answer.
    /// </summary>
    public static async Task<DateTimeOffset?> GetTimeFromInternetAsync()
    {
        var server = _ntpServer?.Trim();
        if (string.IsNullOrEmpty(server))
            return null;

        var host = server;
        var port = 123;
        var colon = server.LastIndexOf(':');
        if (colon > 0 && colon == server.IndexOf(':') && int.TryParse(server[(colon + 1)..], out var p))
        {
            host = server[..colon];
            port = p;
        }

        try
        {
            using var udp = new UdpClient();
            udp.Connect(host, port);
            var request = new byte[48];
            request[0] = 0x1B; // no leap warning, version 3, mode 3 (client)

            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var sent = DateTime.UtcNow;
            await udp.SendAsync(request, timeout.Token);
            var answer = (await udp.ReceiveAsync(timeout.Token)).Buffer;
            var received = DateTime.UtcNow;

            // An answer must come from a server (mode 4) that is synchronized (stratum 1-15).
            if (answer.Length < 48 || (answer[0] & 0x07) != 4 || answer[1] == 0 || answer[1] > 15)
                return null;

            var serverReceived = ReadTimestamp(answer, 32);
            var serverSent = ReadTimestamp(answer, 40);
            var offset = ((serverReceived - sent) + (serverSent - received)) / 2;
            return new DateTimeOffset(DateTime.UtcNow + offset).ToLocalTime();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// An NTP timestamp: seconds and fraction (1/2^32 s) since 1900, counted from 2036 again once
    /// the seconds wrapped (the top bit clear).
    /// </summary>
    private static DateTime ReadTimestamp(byte[] packet, int offset)
    {
        var seconds = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(offset));
        var fraction = BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(offset + 4));
        var era = (seconds & 0x80000000) != 0 ? NtpEra0 : NtpEra1;
        return era.AddTicks(seconds * TimeSpan.TicksPerSecond + (long)(fraction * (double)TimeSpan.TicksPerSecond / 4294967296d));
    }
}
