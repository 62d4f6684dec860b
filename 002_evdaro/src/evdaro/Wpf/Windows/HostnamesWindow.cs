using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Wpf.Windows;

public class HostnamesWindowSettings
{
    /// <summary>Whether "localhost" and the loopback addresses are offered.</summary>
    public bool ShowLocalhost { get; set; } = true;

    /// <summary>The host shown at start, and the one picked or typed when the window closes with OK.</summary>
    public string? SelectedHost { get; set; }
}

/// <summary>
/// Offers this machine's name and the addresses of its network interfaces that are up (read
/// locally, no network scan); the user picks one or types another host.
/// </summary>
public static class HostnamesWindow
{
    public static bool? ShowDialog(HostnamesWindowSettings settings, Window? owner)
    {
        var hosts = new List<string> { System.Net.Dns.GetHostName() };
        hosts.AddRange(NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address)
            .Where(a => (settings.ShowLocalhost || !System.Net.IPAddress.IsLoopback(a)) && !(a.AddressFamily == AddressFamily.InterNetworkV6 && a.IsIPv6LinkLocal))
            .OrderBy(a => a.AddressFamily)
            .Select(a => a.ToString()));
        if (settings.ShowLocalhost)
            hosts.Insert(1, "localhost");
        var combo = new ComboBox { IsEditable = true, ItemsSource = hosts.Distinct().ToList(), Text = settings.SelectedHost ?? "", MinWidth = 260, Margin = new Thickness(0, 4, 0, 0) };
        var content = new StackPanel { Margin = new Thickness(8), Children = { new TextBlock { Text = "Host name or address:" }, combo } };
        var ok = false;
        var window = DialogWindow.Create("Host", content, owner, true, () =>
        {
            settings.SelectedHost = combo.Text.Trim();
            ok = true;
        });
        combo.Loaded += (_, _) => combo.Focus();
        window.ShowDialog();
        return ok;
    }
}
