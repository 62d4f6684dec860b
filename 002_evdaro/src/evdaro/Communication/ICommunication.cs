using System.ComponentModel;

namespace evdaro.Communication;

/// <summary>
/// Settings of a link (marker for the settings editors).
/// </summary>
public interface ICommunicationSettings
{
}

/// <summary>
/// Something that connects and shows its connection state.
/// </summary>
public interface ICommunicationControl : INotifyPropertyChanged, IDisposable
{
    ConnectionState ConnectionState { get; }

    string InfoString { get; }

    event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;

    event EventHandler<ClientConnectionStateChangedEventArgs>? ClientConnectionStateChanged;

    void Connect();

    void Disconnect(bool isReconnect = false);

    void Reconnect();

    object GetSettings();
}

/// <summary>
/// A link that sends and receives bytes, lines or objects.
/// </summary>
public interface ICommunication : ICommunicationControl
{
    event EventHandler<BytesReceivedEventArgs>? BytesReceived;
    event EventHandler<LineReceivedEventArgs>? LineReceived;
    event EventHandler<ObjectReceivedEventArgs>? ObjectReceived;
    event EventHandler<BytesSentEventArgs>? BytesSent;
    event EventHandler<LineSentEventArgs>? LineSent;
    event EventHandler<ObjectSentEventArgs>? ObjectSent;

    void Send(byte[] bytes);

    void Send(byte[] bytes, int startIndex, int length);

    void Send(object obj);

    void SendPlain(string line);

    void SendEncapsulated(string line);
}
