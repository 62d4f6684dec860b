/*
 * Runs one link on a background task chosen by Settings.Layer at Connect: a TCP server serves each
 * accepted client on its own task, while client and serial links are reopened by KeepOpenAsync.
 * Every open stream sits in _streams, the shared list Send writes to and Disconnect closes;
 * ReadAsync adds and removes it. Disconnect cancels the running token and clears _cancellation,
 * which a new Connect needs before it starts.
 */
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using evdaro.Logging;
using evdaro.Wpf;

namespace evdaro.Communication;

/// <summary>
/// A link over TCP (client or server) or a serial port. Received bytes are raised as they come,
/// then cut at Settings.LineEnd into lines (Plain) or XML objects (Xml). A client or serial link
/// that fails or is closed by the other side tries again every few seconds until Disconnect.
/// Events are raised on the link's own threads.
/// </summary>
public class Communication : NotifyPropertyChanged, ICommunication
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Static caches shared by all links: serializers per type, and types per decoded root name. A
    /// name that resolves to no type is cached as null and not looked up again.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, DataContractSerializer> Serializers = new();
    private static readonly ConcurrentDictionary<string, Type?> Types = new();

    /// <summary>
    /// One stream for a client or serial link, one per accepted client on a server. Locked on
    /// itself; each stream is also locked on its own while written.
    /// </summary>
    private readonly List<Stream> _streams = new();
    /// <summary>
    /// Non-null from Connect until Disconnect; it is also the guard that makes a second Connect do
    /// nothing.
    /// </summary>
    private CancellationTokenSource? _cancellation;
    private ConnectionState _connectionState = ConnectionState.Disconnected;

    public Communication(CommunicationSettings settings)
    {
        Settings = settings;
    }

    public virtual CommunicationSettings Settings { get; set; }

    public virtual ConnectionState ConnectionState => _connectionState;

    public virtual string InfoString => Settings?.ToString() ?? "";

    public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
    public event EventHandler<ClientConnectionStateChangedEventArgs>? ClientConnectionStateChanged;
    public event EventHandler<BytesReceivedEventArgs>? BytesReceived;
    public event EventHandler<LineReceivedEventArgs>? LineReceived;
    public event EventHandler<ObjectReceivedEventArgs>? ObjectReceived;
    public event EventHandler<BytesSentEventArgs>? BytesSent;
    public event EventHandler<LineSentEventArgs>? LineSent;
    public event EventHandler<ObjectSentEventArgs>? ObjectSent;

    public virtual object GetSettings() => Settings;

    public virtual void Connect()
    {
        var cancellation = new CancellationTokenSource();
        // The new source is stored only when none is set, so repeated or concurrent calls start a
        // single background task.
        if (Interlocked.CompareExchange(ref _cancellation, cancellation, null) != null)
            return;

        SetConnectionState(ConnectionState.Connecting);
        // Layer and the addresses are taken from this copy; LineEnd, Serialization and the Layer
        // check in ReadAsync read Settings again as they run.
        var settings = Settings;
        var token = cancellation.Token;
        Task.Run(() => settings.Layer switch
        {
            Layer.TcpServer => ListenAsync(settings.TcpServer.LocalPort, token),
            Layer.Serial => KeepOpenAsync(() => OpenSerial(settings.Serial), token),
            _ => KeepOpenAsync(() => OpenTcpAsync(settings.Tcp, token), token)
        });
    }

    public virtual void Disconnect(bool isReconnect = false)
    {
        var cancellation = Interlocked.Exchange(ref _cancellation, null);
        if (cancellation == null)
            return;

        // The streams are closed here as well as cancelled through the token; ReadAsync's later
        // Remove on the cleared list does nothing.
        cancellation.Cancel();
        lock (_streams)
        {
            foreach (var stream in _streams)
                stream.Dispose();
            _streams.Clear();
        }

        // Reconnect passes true so the state goes from its current value straight to Connecting.
        if (!isReconnect)
            SetConnectionState(ConnectionState.Disconnected);
    }

    public virtual void Reconnect()
    {
        Disconnect(true);
        Connect();
    }

    public void Dispose() => Disconnect();

    protected void SetConnectionState(ConnectionState state)
    {
        var old = _connectionState;
        if (old == state)
            return;

        _connectionState = state;
        OnPropertyChanged(nameof(ConnectionState));
        OnConnectionStateChanged(new ConnectionStateChangedEventArgs(state, old));
    }

    protected virtual void OnConnectionStateChanged(ConnectionStateChangedEventArgs e)
    {
        ConnectionStateChanged?.Invoke(this, e);
    }

    public virtual void OnBytesReceived(BytesReceivedEventArgs e) => BytesReceived?.Invoke(this, e);

    public virtual void OnLineReceived(LineReceivedEventArgs e) => LineReceived?.Invoke(this, e);

    public virtual void OnObjectReceived(ObjectReceivedEventArgs e) => ObjectReceived?.Invoke(this, e);

    #region Sending

    public void Send(byte[] bytes) => Send(bytes, 0, bytes.Length);

    /// <summary>
    /// Writes to the open connection; a server writes to each of its clients.
    /// </summary>
    public virtual void Send(byte[] bytes, int startIndex, int length)
    {
        // Copied under the lock so writing happens outside it.
        Stream[] streams;
        lock (_streams)
            streams = _streams.ToArray();

        foreach (var stream in streams)
        {
            try
            {
                // The per-stream lock keeps writes from different threads from interleaving on one
                // stream.
                lock (stream)
                    stream.Write(bytes, startIndex, length);
            }
            catch (Exception ex)
            {
                // A failing stream is logged and skipped; the others are still written.
                Logging.Logging.Default?.Log(ex, "Sending on " + InfoString + " failed");
            }
        }

        // The event gets a copy of just the sent range, and fires even when no stream is open.
        BytesSent?.Invoke(this, new BytesSentEventArgs { Bytes = bytes.AsSpan(startIndex, length).ToArray() });
    }

    /// <summary>
    /// Xml: the object as XML on one line; Plain: its text as a line.
    /// </summary>
    public virtual void Send(object obj)
    {
        if (Settings.Serialization == Serialization.Xml)
            SendLine(ToXml(obj));
        else
            SendLine(obj.ToString() ?? "");

        ObjectSent?.Invoke(this, new ObjectSentEventArgs { Object = obj });
    }

    /// <summary>
    /// The text as it is, without a line end.
    /// </summary>
    public void SendPlain(string line) => Send(Encoding.UTF8.GetBytes(line));

    /// <summary>
    /// The text as one line: followed by LineEnd, and wrapped as a string object on an Xml link.
    /// </summary>
    public void SendEncapsulated(string line)
    {
        // On an Xml link the string goes out as a string object, which the receiving
        // OnMessageReceived raises as a line again.
        SendLine(Settings.Serialization == Serialization.Xml ? ToXml(line) : line);
        LineSent?.Invoke(this, new LineSentEventArgs { Line = line });
    }

    /// <summary>
    /// Example: "OK" with a LineEnd of CR LF is sent as the bytes 4F 4B 0D 0A.
    /// </summary>
    private void SendLine(string text) => Send([.. Encoding.UTF8.GetBytes(text), .. Settings.LineEnd]);

    #endregion

    #region Receiving

    /// <summary>
    /// Opens and reads the connection again and again; a failure is logged once until the
    /// connection is open again.
    /// </summary>
    private async Task KeepOpenAsync(Func<Task<Stream>> open, CancellationToken token)
    {
        // Stays true across attempts, so a link that never opens logs only its first failure; a
        // failure while Connected is always logged.
        var logged = false;
        while (!token.IsCancellationRequested)
        {
            try
            {
                // ReadAsync returns normally when the other side closes, which also leads to a new
                // attempt.
                await ReadAsync(await open(), token);
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                if (!logged || ConnectionState == ConnectionState.Connected)
                    Logging.Logging.Default?.Log(LogTypes.Warning, InfoString + ": " + ex.Message);
                logged = true;
            }
            catch
            {
                // Failures after cancellation end the loop unlogged.
                return;
            }

            if (token.IsCancellationRequested)
                return;

            // Connecting while waiting RetryDelay (3 s) for the next attempt.
            SetConnectionState(ConnectionState.Connecting);
            try
            {
                await Task.Delay(RetryDelay, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private static async Task<Stream> OpenTcpAsync(TcpSettings tcp, CancellationToken token)
    {
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        try
        {
            await socket.ConnectAsync(tcp.Host, tcp.Port, token);
        }
        catch
        {
            // Disposed on a failed connect, so a retrying link does not pile up sockets.
            socket.Dispose();
            throw;
        }
        // The stream owns the socket, so disposing it in ReadAsync or Disconnect closes the socket
        // too.
        return new NetworkStream(socket, true);
    }

    private static Task<Stream> OpenSerial(SerialSettings serial)
    {
        // A port that cannot open throws into KeepOpenAsync, which tries again; only its base
        // stream is read and written.
        var port = new SerialPort(serial.PortName, serial.BaudRate, serial.Parity, serial.DataBits, serial.StopBits);
        port.Open();
        return Task.FromResult(port.BaseStream);
    }

    private async Task ListenAsync(int port, CancellationToken token)
    {
        // A port still held (e.g. by the listener a reconnect just stopped) is tried again, as the
        // other layers retry their connection; the failure is logged once.
        var listener = new TcpListener(IPAddress.Any, port);
        for (var logged = false; ; logged = true)
        {
            try
            {
                listener.Start();
                break;
            }
            catch (Exception ex)
            {
                if (!logged)
                    Logging.Logging.Default?.Log(ex, InfoString + ": cannot listen");
            }

            try
            {
                await Task.Delay(RetryDelay, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        // A server is Connected while it listens, with or without clients; these are reported
        // through ClientConnectionStateChanged.
        SetConnectionState(ConnectionState.Connected);
        try
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync(token);
                // Not awaited, so accepting goes on at once; ServeAsync catches its own errors.
                _ = ServeAsync(client, token);
            }
        }
        catch (Exception) when (token.IsCancellationRequested)
        {
        }
        finally
        {
            // Frees the port for a later Connect; clients end through the token and through
            // Disconnect closing their streams.
            listener.Stop();
        }
    }

    private async Task ServeAsync(TcpClient client, CancellationToken token)
    {
        ClientConnectionStateChanged?.Invoke(this, new ClientConnectionStateChangedEventArgs { ConnectionState = ConnectionState.Connected });
        try
        {
            await ReadAsync(client.GetStream(), token);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            Logging.Logging.Default?.Log(LogTypes.Warning, InfoString + ": " + ex.Message);
        }
        catch
        {
        }
        finally
        {
            client.Dispose();
        }
        ClientConnectionStateChanged?.Invoke(this, new ClientConnectionStateChangedEventArgs { ConnectionState = ConnectionState.Disconnected });
    }

    /// <summary>
    /// Reads one connection until it closes. A client or serial connection sets the link
    /// Connected while it is open.
    /// </summary>
    private async Task ReadAsync(Stream stream, CancellationToken token)
    {
        // The check and Add share the lock with Disconnect, which cancels before locking: a stream
        // opened during Disconnect is either closed there or closed here.
        lock (_streams)
        {
            if (token.IsCancellationRequested)
            {
                stream.Dispose();
                return;
            }
            _streams.Add(stream);
        }

        try
        {
            // A server's state is set by ListenAsync instead.
            if (Settings.Layer != Layer.TcpServer)
                SetConnectionState(ConnectionState.Connected);

            var buffer = new byte[8192];
            var pending = new List<byte>();
            int count;
            while ((count = await stream.ReadAsync(buffer, token)) > 0)
            {
                // A copy, so the buffer can be reused by the next read.
                var bytes = buffer[..count];
                OnBytesReceived(new BytesReceivedEventArgs { Bytes = bytes });
                // pending carries a partial message, or half of a line end, over to the next read.
                pending.AddRange(bytes);
                foreach (var message in Cut(pending, Settings.LineEnd))
                    OnMessageReceived(Encoding.UTF8.GetString(message));
            }
        }
        finally
        {
            lock (_streams)
                _streams.Remove(stream);
            stream.Dispose();
        }
    }

    /// <summary>
    /// Takes every complete message (ending with lineEnd) out of pending.
    /// </summary>
    private static List<byte[]> Cut(List<byte> pending, byte[] lineEnd)
    {
        var messages = new List<byte[]>();
        int start = 0;
        // An empty lineEnd finds nothing, so every byte stays pending. Example with CR LF and
        // "AB\r\nC": the match at 2 yields "AB", start becomes 4 and "C" stays.
        for (int i = 0; lineEnd.Length > 0 && i + lineEnd.Length <= pending.Count; i++)
        {
            int j = 0;
            while (j < lineEnd.Length && pending[i + j] == lineEnd[j])
                j++;
            if (j < lineEnd.Length)
                continue;
            // Empty messages, as between two line ends in a row, are dropped.
            if (i > start)
                messages.Add(pending.GetRange(start, i - start).ToArray());
            start = i + lineEnd.Length;
            // The loop's i++ then makes i equal start, just after the line end.
            i = start - 1;
        }
        pending.RemoveRange(0, start);
        return messages;
    }

    private void OnMessageReceived(string text)
    {
        if (Settings.Serialization != Serialization.Xml)
        {
            OnLineReceived(new LineReceivedEventArgs { Line = text });
            return;
        }

        object obj;
        try
        {
            obj = FromXml(text);
        }
        catch (Exception ex)
        {
            // An unreadable message is dropped; the connection stays open.
            Logging.Logging.Default?.Log(ex, InfoString + ": unreadable object " + text);
            return;
        }

        // Strings come from SendEncapsulated on an Xml link and are raised as lines.
        if (obj is string line)
            OnLineReceived(new LineReceivedEventArgs { Line = line });
        else
            OnObjectReceived(new ObjectReceivedEventArgs { Object = obj });
    }

    #endregion

    #region XML

    /// <summary>
    /// The root element is the type's full name, encoded to a valid XML name, in the empty
    /// namespace; FromXml reads the type back from it.
    /// </summary>
    private static DataContractSerializer GetSerializer(Type type) =>
        Serializers.GetOrAdd(type, t => new DataContractSerializer(t, XmlConvert.EncodeLocalName(t.FullName), ""));

    /// <summary>
    /// The object as XML (data contract) on one line; the root element names its type.
    /// </summary>
    private static string ToXml(object obj)
    {
        var text = new StringBuilder();
        // Entitize writes line breaks inside values as character references, so the message holds
        // no raw CR or LF byte that a LineEnd could cut.
        using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, NewLineHandling = NewLineHandling.Entitize }))
            GetSerializer(obj.GetType()).WriteObject(writer, obj);
        return text.ToString();
    }

    private static object FromXml(string text)
    {
        using var reader = XmlReader.Create(new StringReader(text));
        reader.MoveToContent();
        var name = XmlConvert.DecodeName(reader.LocalName);
        // Tries Type.GetType first, then each loaded assembly in turn.
        var type = Types.GetOrAdd(name, n => Type.GetType(n) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null))
                   ?? throw new InvalidDataException("Unknown type " + name);
        return GetSerializer(type).ReadObject(reader)!;
    }

    #endregion

    public override string ToString() => InfoString;
}
