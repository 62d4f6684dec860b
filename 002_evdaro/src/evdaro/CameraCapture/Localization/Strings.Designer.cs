using System.Globalization;
using System.Resources;

namespace evdaro.CameraCapture.Localization;

/// <summary>
/// The camera kinds' names (Strings.resx), keyed by settings type name without "Capture".
/// </summary>
public class Strings
{
    private static ResourceManager? _resourceManager;

    public static ResourceManager ResourceManager =>
        _resourceManager ??= new ResourceManager("evdaro.CameraCapture.Localization.Strings", typeof(Strings).Assembly);

    public static CultureInfo? Culture { get; set; }
}
