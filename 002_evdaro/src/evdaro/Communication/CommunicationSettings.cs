using System.IO.Ports;

namespace evdaro.Communication;

/// <summary>
/// The transport of a link.
/// </summary>
public enum Layer
{
    /// <summary>Connects to Tcp.Host:Tcp.Port.</summary>
    Tcp,
    /// <summary>Listens on TcpServer.LocalPort for any number of clients.</summary>
    TcpServer,
    /// <summary>Opens the serial port Serial.PortName.</summary>
    Serial
}

/// <summary>
/// How the bytes of a link are cut into messages.
/// </summary>
public enum Serialization
{
    /// <summary>Text lines that end with LineEnd.</summary>
    Plain,
    /// <summary>One object per line, written as XML by its type (a string stands for a line).</summary>
    Xml
}

[Serializable]
public class CommunicationSettings : ICommunicationSettings
{
    public Layer Layer { get; set; } = Layer.Tcp;

    public Serialization Serialization { get; set; } = Serialization.Plain;

    /// <summary>
    /// The bytes that end a line (CR LF unless set).
    /// </summary>
    public byte[] LineEnd { get; set; } = [0x0D, 0x0A];

    public TcpSettings Tcp { get; set; } = new();

    public TcpServerSettings TcpServer { get; set; } = new();

    public SerialSettings Serial { get; set; } = new();

    public override string ToString() => Layer switch
    {
        Layer.TcpServer => $"TCP :{TcpServer.LocalPort}",
        Layer.Serial => Serial.PortName,
        _ => $"TCP {Tcp.Host}:{Tcp.Port}"
    };
}

[Serializable]
public class TcpSettings
{
    public string Host { get; set; } = "";
    public int Port { get; set; }
}

[Serializable]
public class TcpServerSettings
{
    public int LocalPort { get; set; }
}

[Serializable]
public class SerialSettings
{
    public string PortName { get; set; } = "COM1";
    public int BaudRate { get; set; } = 9600;
    public int DataBits { get; set; } = 8;
    public Parity Parity { get; set; } = Parity.None;
    public StopBits StopBits { get; set; } = StopBits.One;
}
