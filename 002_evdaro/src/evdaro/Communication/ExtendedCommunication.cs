/*
 * Wraps links so callers can treat them as one communication. ExtendedCommunication passes
 * connecting, state, text and settings on to whatever port object is set, and re-raises that
 * port's state changes. MultipleExtendedCommunication holds a list of these wrappers and remembers
 * whether the set should be connected, so ports added later connect too. Whenever a port changes,
 * is added or is removed, it recomputes its state as the minimum of its ports' states, and it
 * raises its own event only when that minimum changes.
 */
using System.Collections.ObjectModel;
using evdaro.Wpf;

namespace evdaro.Communication;

/// <summary>
/// A wrapper around one port (any link): connecting, the state, the text and the settings are
/// the port's.
/// </summary>
public class ExtendedCommunication : Communication
{
    /// <summary>
    /// This field accepts any object, but members are passed on only when it implements
    /// ICommunicationControl. Otherwise state reads Disconnected, the text is empty and the connect
    /// calls do nothing.
    /// </summary>
    private object? _port;

    public ExtendedCommunication() : base(new CommunicationSettings())
    {
    }

    public object Port
    {
        get => _port!;
        // Unsubscribing from the old port first stops a replaced port from still raising this
        // wrapper's events.
        set
        {
            if (_port is ICommunicationControl old)
                old.ConnectionStateChanged -= Port_ConnectionStateChanged;
            _port = value;
            if (_port is ICommunicationControl port)
                port.ConnectionStateChanged += Port_ConnectionStateChanged;
        }
    }

    private ICommunicationControl? Control => _port as ICommunicationControl;

    public override ConnectionState ConnectionState => Control?.ConnectionState ?? ConnectionState.Disconnected;

    public override string InfoString => Control?.InfoString ?? "";

    public override object GetSettings() => Control?.GetSettings()!;

    public override void Connect() => Control?.Connect();

    public override void Disconnect(bool isReconnect = false) => Control?.Disconnect(isReconnect);

    public override void Reconnect() => Control?.Reconnect();

    private void Port_ConnectionStateChanged(object? sender, ConnectionStateChangedEventArgs e)
    {
        OnPropertyChanged(nameof(ConnectionState));
        OnConnectionStateChanged(e);
    }
}

/// <summary>
/// A set of ports that connect and disconnect together. A port added while the set is connected
/// connects at once. The state is the worst state of the ports.
/// </summary>
public class MultipleExtendedCommunication : NotifyPropertyChanged, ICommunicationControl
{
    private bool _isConnected;
    /// <summary>
    /// This holds the last state that was announced, so UpdateState raises an event only on a real
    /// change.
    /// </summary>
    private ConnectionState _lastState = ConnectionState.Disconnected;

    public ObservableCollection<ExtendedCommunication> Ports { get; } = new();

    public ConnectionState ConnectionState
    {
        get
        {
            // The snapshot keeps the read stable. An empty set counts as Disconnected, and
            // otherwise Min picks the worst state, e.g. Connected plus Connecting gives
            // Connecting.
            var ports = Ports.ToList();
            return ports.Count == 0 ? ConnectionState.Disconnected : ports.Min(p => p.ConnectionState);
        }
    }

    public string InfoString => string.Join(", ", Ports.ToList().Select(p => p.InfoString));

    public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
    public event EventHandler<ClientConnectionStateChangedEventArgs>? ClientConnectionStateChanged;

    public void AddPort(ExtendedCommunication port)
    {
        Ports.Add(port);
        port.ConnectionStateChanged += Port_ConnectionStateChanged;
        if (_isConnected)
            port.Connect();
        UpdateState();
    }

    public void RemovePort(ExtendedCommunication port)
    {
        port.ConnectionStateChanged -= Port_ConnectionStateChanged;
        port.Disconnect();
        Ports.Remove(port);
        UpdateState();
    }

    public void Connect()
    {
        _isConnected = true;
        foreach (var port in Ports.ToList())
            port.Connect();
    }

    public void Disconnect(bool isReconnect = false)
    {
        // A disconnect for a reconnect keeps the set marked as connected, so a port added in the
        // meantime still connects.
        _isConnected = isReconnect;
        foreach (var port in Ports.ToList())
            port.Disconnect(isReconnect);
    }

    public void Reconnect()
    {
        _isConnected = true;
        foreach (var port in Ports.ToList())
            port.Reconnect();
    }

    public object GetSettings() => Ports.ToList().Select(p => p.GetSettings()).ToList();

    public void Dispose() => Disconnect();

    private void Port_ConnectionStateChanged(object? sender, ConnectionStateChangedEventArgs e) => UpdateState();

    private void UpdateState()
    {
        var state = ConnectionState;
        var old = _lastState;
        _lastState = state;
        // InfoString is announced on every call, because adding or removing a port changes the
        // text even when the state stays the same.
        OnPropertyChanged(nameof(InfoString));
        if (state == old)
            return;
        OnPropertyChanged(nameof(ConnectionState));
        ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(state, old));
    }

    public override string ToString() => InfoString;
}
