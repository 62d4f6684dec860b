using System.IO;
using System.Net.Http;

namespace evdaro.Licensing.Xml.Online;

/// <summary>
/// The online activation: the licence file that the licence server issued for this computer, read
/// with XmlLicenseInfo, and the request to the server named in the settings.
/// </summary>
internal sealed class OnlineActivation(OnlineActivationSettings settings, string productName, string filename)
{
    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };

    public XmlLicenseInfo? License { get; private set; }

    public LicensingStates State { get; private set; }

    /// <summary>
    /// Why the last request to the licence server brought no licence file.
    /// </summary>
    public string? Message { get; private set; }

    public void Load()
    {
        License = XmlLicenseInfo.LoadFile(filename, productName);
        // A valid licence whose online activation has run out needs a new activation.
        State = License.IsValid && License.OnlineActivationTimeLeft < TimeSpan.Zero ? LicensingStates.OnlineActivationExpired : License.State;
    }

    /// <summary>
    /// Asks the licence server for this computer's licence file, unless a valid one is present or no
    /// server or key is set. The file it issues replaces the old one and is read again.
    /// </summary>
    public async Task ActivateAsync()
    {
        if (State == LicensingStates.ValidLicensePresent || string.IsNullOrEmpty(settings.Server) || string.IsNullOrEmpty(settings.ActivationKey))
            return;

        try
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["product"] = productName,
                ["key"] = settings.ActivationKey,
                ["machine"] = System.Environment.MachineName
            });
            using var response = await client.PostAsync(new Uri(new Uri(settings.Server), "activate"), form);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                Message = text;
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(filename)!);
            await File.WriteAllTextAsync(filename, text);
            Message = null;
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or UriFormatException or IOException)
        {
            Message = e.Message;
            return;
        }

        Load();
    }
}
