using System.ComponentModel;

namespace evdaro.Licensing.Xml.Online;

/// <summary>
/// Where and with which key the licence file is activated online. With no server or no key set,
/// no activation is asked for.
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class OnlineActivationSettings
{
    /// <summary>The licence server's address (http://host:port).</summary>
    public string Server { get; set; } = "";

    /// <summary>The activation key the licence was bought with.</summary>
    public string ActivationKey { get; set; } = "";
}
