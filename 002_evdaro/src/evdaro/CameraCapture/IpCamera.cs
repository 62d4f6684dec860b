using evdaro.CameraCapture.Discovery;
using evdaro.Extensions;

namespace evdaro.CameraCapture;

/// <summary>
/// What the network cameras share: a host that is either an address (the camera's standard path
/// is used) or a whole URL.
/// </summary>
internal static class IpCamera
{
    public static Uri GetUri(string host, string scheme, string path) =>
        host.Contains("://") ? new Uri(host) : new Uri($"{scheme}://{host}{path}");

    public static void OpenBrowser(string host) =>
        GetUri(host, "http", "/").GetLeftPart(UriPartial.Authority).StartBrowser();

    /// <summary>
    /// The camera's MAC address, which network cameras print as their serial number.
    /// </summary>
    public static Task<string> GetSerialnumberAsync(string host) =>
        DeviceDiscovery.GetMacAddressAsync(GetUri(host, "http", "/").Host);
}
