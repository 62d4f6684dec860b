using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace evdaro.CameraCapture.Discovery;

public class Device
{
    public string IpAddress { get; set; } = "";

    /// <summary>
    /// Twelve hex digits without separators, upper case (as IP cameras print it as their serial).
    /// </summary>
    public string MacAddress { get; set; } = "";
}

public class DeviceDiscoveredEventArgs : EventArgs
{
    public Device Device { get; set; } = null!;
}

public class SearchFinishedEventArgs : EventArgs;

/// <summary>
/// Learns the devices of the local network, IP and MAC address, from the machine's neighbour
/// table (/proc/net/arp, or "arp -a" on Windows). It sends nothing to the network.
/// </summary>
public partial class DeviceDiscovery
{
    public static DeviceDiscovery Instance { get; } = new();

    public event EventHandler<DeviceDiscoveredEventArgs>? DeviceDiscovered;
    public event EventHandler<SearchFinishedEventArgs>? SearchFinished;

    public void BeginSearch() => Task.Run(() =>
    {
        List<Device> devices = [];
        try
        {
            devices = ReadNeighbourTable();
        }
        catch (Exception ex)
        {
            Logging.Logging.Default?.Log(ex, "Reading the neighbour table failed");
        }

        foreach (var device in devices)
            DeviceDiscovered?.Invoke(this, new DeviceDiscoveredEventArgs { Device = device });
        SearchFinished?.Invoke(this, new SearchFinishedEventArgs());
    });

    /// <summary>
    /// The MAC address of a host (name or IP address) in the neighbour table, or "".
    /// </summary>
    internal static async Task<string> GetMacAddressAsync(string host)
    {
        var addresses = IPAddress.TryParse(host, out var ip) ? [ip] : await Dns.GetHostAddressesAsync(host);
        var ips = addresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()).ToList();
        return ReadNeighbourTable().FirstOrDefault(d => ips.Contains(d.IpAddress))?.MacAddress ?? "";
    }

    private static List<Device> ReadNeighbourTable()
    {
        if (!OperatingSystem.IsWindows())
            return Parse(System.IO.File.ReadAllText("/proc/net/arp"));

        using var arp = Process.Start(new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true })!;
        var text = arp.StandardOutput.ReadToEnd();
        arp.WaitForExit();
        return Parse(text);
    }

    /// <summary>
    /// Each line with an IPv4 address and a MAC address; incomplete (all zero), broadcast and
    /// multicast entries are left out.
    /// </summary>
    internal static List<Device> Parse(string table) =>
        NeighbourLine().Matches(table)
            .Select(m => new Device { IpAddress = m.Groups["ip"].Value, MacAddress = Regex.Replace(m.Groups["mac"].Value, "[-:]", "").ToUpperInvariant() })
            .Where(d => d.MacAddress != "000000000000" && (Convert.ToByte(d.MacAddress[..2], 16) & 1) == 0)
            .DistinctBy(d => d.IpAddress)
            .ToList();

    [GeneratedRegex(@"^\s*(?<ip>\d{1,3}(?:\.\d{1,3}){3})\s.*?(?<mac>[0-9A-Fa-f]{2}(?:[-:][0-9A-Fa-f]{2}){5})", RegexOptions.Multiline)]
    private static partial Regex NeighbourLine();
}
