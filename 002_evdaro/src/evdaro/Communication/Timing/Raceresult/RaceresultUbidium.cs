/*
 * Connects to a RaceResult Ubidium timing device over gRPC and turns its live passing and status
 * streams into the program's generic timing events. Connect opens one channel with two duplex
 * streams and sends a single request on each. It then hands each stream to its own background
 * receive loop, and both loops share one cancellation token kept in a field. Disconnect cancels
 * that token, completes and disposes the streams and closes the channel. The Enabled setting
 * drives Connect and Disconnect through a change handler, and the state becomes Connected only
 * when a first message arrives. RequestPassings runs a separate one-shot channel to replay
 * passings already stored on the device.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using RaceResult.Ubidium;
using static RaceResult.Ubidium.TimingSystem;

namespace evdaro.Communication.Timing.Raceresult;

public class RaceresultUbidium : ITiming
{
    public bool SupportsFlanke => false;

    private RaceresultUbidiumTimingSettings _settings;

    public RaceresultUbidiumTimingSettings Settings
    {
        get => _settings;
        set => _settings = value;
    }

    /// <summary>
    /// Live passing stream of the current connection; set in Connect, completed and disposed in
    /// Disconnect.
    /// </summary>
    private AsyncDuplexStreamingCall<PassingRequest, PassingResponse>? _passingStream;

    private AsyncDuplexStreamingCall<StatusRequest, StatusResponse>? _statusStream;

    /// <summary>
    /// Non-null only from the point in Connect where the streams are open until the next
    /// Disconnect. Disconnect takes it as the sign that there is something to tear down, and nulls
    /// it so a second call does nothing.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    private GrpcChannel? _channel;

    private ConnectionState _connectionState;

    /// <summary>
    /// The public setter changes the state without raising ConnectionStateChanged;
    /// OnConnectionStateChanged does both.
    /// </summary>
    public ConnectionState ConnectionState
    {
        get => _connectionState;
        set => _connectionState = value;
    }

    public RaceresultUbidium(RaceresultUbidiumTimingSettings settings)
    {
        Settings = settings;

        // From here on, toggling Enabled in the settings connects or disconnects this instance;
        // the constructor itself does not connect.
        Settings.PropertyChanged += PropertyChangedHandler;
    }

    private void PropertyChangedHandler(object? sender, PropertyChangedEventArgs e)
    {
        // Only the Enabled property is acted on; other setting changes, such as Url, take effect
        // on the next Connect.
        if(e.PropertyName == "Enabled")
        {
            if(Settings.Enabled)
            {
                Connect();
            }
            else
            {
                Disconnect();
            }
        }
    }

    public void Connect()
    {
        if(!Settings.Enabled)
        {
            return;
        }

        Logging.Logging.Default?.Log("Connecting Ubidium @ " + Settings.Url);

        string url = Settings.Url;

        // Connecting is raised before any network work; Connected follows only from the receive
        // loops once a first message arrives.
        OnConnectionStateChanged(ConnectionState.Connecting);

        try
        {
            HttpClientHandler httpHandler = new HttpClientHandler();
            
            // Self-signed certificates werden akzeptiert
            httpHandler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;

            GrpcChannel channel = _channel = GrpcChannel.ForAddress(url, new GrpcChannelOptions { HttpHandler = httpHandler });
            var client = new TimingSystemClient(channel);
            // The locals duplicate the fields so the receive loops started below keep this
            // connection's streams and token even after Disconnect nulls the token field or a
            // later Connect replaces the fields.
            var passingStream = _passingStream = client.OpenPassingStream();
            var statusStream = _statusStream = client.OpenStatusStream();
            var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();

            // Asks the device to keep pushing status every 10 seconds (Continue = true) instead of
            // answering once.
            _statusStream.RequestStream.WriteAsync(new StatusRequest
            {
                Get = new CmdGetStatus
                {
                    Continue = true,
                    PushTime = Google.Protobuf.WellKnownTypes.Duration.FromTimeSpan(TimeSpan.FromSeconds(10))
                }
            });

            // Requests passings from now on with no end, so only new detections arrive here;
            // stored ones come through RequestPassings.
            _passingStream.RequestStream.WriteAsync(new PassingRequest
            {
                Get = new CmdGetPassings
                {
                    StartRef = CmdGetPassings.Types.StartReference.Now,
                    EndRef = CmdGetPassings.Types.EndReference.UntilStopped,
                }
            });

            // Each loop runs on the thread pool; both use the same token, so one Cancel in
            // Disconnect stops both.
            Task.Run(() => ReceivePassingsAsync(passingStream, cancellationTokenSource.Token));
            Task.Run(() => ReceiveStatusAsync(statusStream, cancellationTokenSource.Token));
        }
        catch(Exception ex)
        {
            Logging.Logging.Default?.Log(ex, "Exception connecting and receiving: " + ex.Message);

            // Disconnect raises Disconnected only when it finds a token source to cancel; the
            // state check raises it here otherwise and keeps it from being raised twice.
            Disconnect();

            if(ConnectionState == ConnectionState.Connecting)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected);
            }
        }
    }

    public event EventHandler<UbidiumPassingEventArgs>? UbidiumPassingReceived;

    /// <summary>
    /// Raises the raw device passing before any mapping, for listeners that need the
    /// Ubidium-specific fields.
    /// </summary>
    private void OnUbidiumPassingReceived(Passing passing)
    {
        UbidiumPassingReceived?.Invoke(this, new UbidiumPassingEventArgs { Passing = passing });
    }

    public event EventHandler<UbidiumStatusEventArgs>? UbidiumStatusReceived;

    private void OnUbidiumStatusReceived(global::RaceResult.Ubidium.Status status)
    {
        UbidiumStatusReceived?.Invoke(this, new UbidiumStatusEventArgs { Status = status });
    }

    /// <summary>
    /// Reads the live passing stream until cancelled. Each message is first forwarded unchanged
    /// through UbidiumPassingReceived, then mapped by its data case. Passive becomes a passing on
    /// channel F, Active a passing whose channel is derived from the device channel and loop id
    /// with the configured default passed in, and Marker an impulse. Any other case is only
    /// forwarded and printed.
    /// </summary>
    private async Task ReceivePassingsAsync(AsyncDuplexStreamingCall<PassingRequest, PassingResponse> passingStream, CancellationToken cancellationToken)
    {
        try
        {
            string deviceId = "";

            while(!cancellationToken.IsCancellationRequested)
            {
                // MoveNext returning false means the device closed the stream; throwing here
                // routes that into the catch so the connection is torn down like on a network
                // error.
                if(!await passingStream.ResponseStream.MoveNext(cancellationToken))
                    throw new EndOfStreamException("The device ended the passing stream");

                // Cancel can land while MoveNext is returning a message; this drops that message
                // instead of raising events after Disconnect.
                if(cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // The first message on either stream marks the connection as Connected; later
                // messages skip the event because the state already matches.
                if(ConnectionState != ConnectionState.Connected)
                {
                    OnConnectionStateChanged(ConnectionState.Connected);
                }

                PassingResponse response = passingStream.ResponseStream.Current;

                // Headers are awaited only while no device id is held yet, so normally just after
                // the first message.
                if(string.IsNullOrEmpty(deviceId))
                {
                    var headers = await passingStream.ResponseHeadersAsync;
                    deviceId = headers?.Get("device-id")?.Value;
                }

                OnUbidiumPassingReceived(response.Passing);

                switch(response.Passing.DataCase)
                {
                    case Passing.DataOneofCase.Passive:
                        var pe = new PassingEventArgs(response.Passing.Transponder.Id, GetTime(response.Passing.Time))
                                 {
                                     Channel = "F"
                                 };

                        OnPassingReceived(pe);

                        break;
                    case Passing.DataOneofCase.Active:
                        // Live active detections are flagged as not stored, in contrast to the
                        // replay in RequestPassings.
                        var pe2 = new PassingEventArgs(response.Passing.Transponder.Id, GetTime(response.Passing.Time))
                                  {
                                      IsStoredDetection = false
                                  };

                        pe2.Channel = RaceResult.GetPassingsChannel(response.Passing.Active.Channel.ToString(), response.Passing.Active.LoopId.ToString(), Settings.DefaultPassingChannel);

                        OnPassingReceived(pe2);

                        break;
                    case Passing.DataOneofCase.Marker:
                        var ie = new ImpulseEventArgs
                                 {
                                     Timestamp = GetTime(response.Passing.Time)
                                 };

                        ie.Channel = RaceResult.GetMarkerChannel(response.Passing.Marker.Channel.ToString(), response.Passing.Marker.LoopId.ToString(), Settings.DefaultImpulseChannel);

                        OnImpulseReceived(ie);

                        break;
                }

                Console.WriteLine(response.Passing.ToString());
            }
        }
        catch(Exception)
        {
            // A cancelled token means Disconnect started this shutdown, so calling it again is
            // skipped. Any other error or end of stream disconnects, raising Disconnected; nothing
            // reconnects from here.
            if(!cancellationToken.IsCancellationRequested)
            {
                Disconnect();
            }
        }
    }

    /// <summary>
    /// Same loop as ReceivePassingsAsync, but for the status stream: it can also move the state to
    /// Connected, and it forwards each status through UbidiumStatusReceived without further
    /// mapping.
    /// </summary>
    private async Task ReceiveStatusAsync(AsyncDuplexStreamingCall<StatusRequest, StatusResponse> statusStream, CancellationToken cancellationToken)
    {
        try
        {
            string deviceId = "";

            while(!cancellationToken.IsCancellationRequested)
            {
                if(!await statusStream.ResponseStream.MoveNext(cancellationToken))
                    throw new EndOfStreamException("The device ended the status stream");

                if(cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if(ConnectionState != ConnectionState.Connected)
                {
                    OnConnectionStateChanged(ConnectionState.Connected);
                }

                StatusResponse response = statusStream.ResponseStream.Current;

                if(string.IsNullOrEmpty(deviceId))
                {
                    var headers = await statusStream.ResponseHeadersAsync;
                    deviceId = headers?.Get("device-id")?.Value;
                }

                OnUbidiumStatusReceived(response.Status);
            }
        }
        catch(Exception)
        {
            if(!cancellationToken.IsCancellationRequested)
            {
                Disconnect();
            }
        }
    }


    /// <summary>
    /// Converts a device timestamp to a Competition.Time rounded to whole milliseconds. Utc.Seconds
    /// plus Offset, both taken as seconds, are added to the Unix epoch. Nanos are cut to tenths of
    /// a millisecond, rounded half away from zero to a whole millisecond and added as 100 ns ticks.
    /// Example: Nanos 123,456,789 gives 1234 tenths; 123.4 rounds to 123, so 1230 tenths times 1000
    /// ticks adds 123 ms. Nanos 123,500,000 gives 1235 and rounds up to 124 ms.
    /// </summary>
    public static Competition.Time GetTime(global::RaceResult.Ubidium.Time time)
    {
        DateTime dateTime = DateTime.UnixEpoch
                                    .AddSeconds(time.Utc.Seconds)
                                    .AddSeconds(time.Offset);

        // Integer division truncates, so anything below a tenth of a millisecond (100,000 ns) is
        // dropped before rounding.
        int tenthMilliseconds = time.Utc.Nanos / 1000 / 100;

        tenthMilliseconds = (int)(Math.Round((double)tenthMilliseconds / 10, MidpointRounding.AwayFromZero) * 10);

        // One tenth of a millisecond is 1000 ticks.
        dateTime = dateTime.AddTicks(tenthMilliseconds * 1000);

        return Competition.Time.FromDateTime(dateTime);
    }

    /// <summary>
    /// Tears down the connection made by Connect. The token is cancelled first so both receive
    /// loops see cancellation and skip calling Disconnect from their catch. The field is nulled so
    /// a repeated call finds nothing to do. Completing the request streams tells the device no more
    /// requests follow; errors there are swallowed so disposal still runs. isReconnect suppresses
    /// the Disconnected event.
    /// </summary>
    public void Disconnect(bool isReconnect = false)
    {
        Logging.Logging.Default?.Log("Disconnecting Ubidium @ " + Settings.Url);

        if(_cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource = null;

            try
            {
                _passingStream.RequestStream.CompleteAsync().Wait();
            }
            catch(Exception) { }

            try
            {
                _statusStream.RequestStream.CompleteAsync().Wait();
            }
            catch(Exception) { }

            _passingStream.Dispose();
            _statusStream.Dispose();
            _channel?.Dispose();

            if(!isReconnect)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected);
            }
        }
    }

    /// <summary>
    /// Stores the new state before raising the event, so handlers reading ConnectionState see the
    /// new value; the event fires even when the state does not change.
    /// </summary>
    public void OnConnectionStateChanged(ConnectionState connectionState)
    {
        ConnectionState oldState = ConnectionState;
        ConnectionState = connectionState;

        ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(connectionState, oldState));
    }

    /// <summary>
    /// Disconnect raises Disconnected in between, and Connect returns early when the device is
    /// disabled, leaving it disconnected.
    /// </summary>
    public void Reconnect()
    {
        Disconnect();
        Connect();
    }

    public string InfoString => $"RaceResult Ubidium ({Settings})";

    public event EventHandler<HeartbeatEventArgs>? HeartbeatReceived;

    public event EventHandler<ChannelStatesEventArgs>? ChannelStatesReceived;

    public event EventHandler<ImpulseEventArgs>? ImpulseReceived;

    public event EventHandler<StageEventArgs>? StageReceived;

    public event EventHandler<PassingEventArgs>? PassingReceived;

    public event EventHandler<RuntimeEventArgs>? RuntimeReceived;

    public event EventHandler<TotaltimeEventArgs>? TotaltimeReceived;

    public event EventHandler<SpeedEventArgs>? SpeedReceived;
    public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
    public event EventHandler<ClientConnectionStateChangedEventArgs>? ClientConnectionStateChanged;
    public event EventHandler<BytesReceivedEventArgs>? BytesReceived;
    public event EventHandler<LineReceivedEventArgs>? LineReceived;
    public event EventHandler<ObjectReceivedEventArgs>? ObjectReceived;
    public event EventHandler<BytesSentEventArgs>? BytesSent;
    public event EventHandler<ObjectSentEventArgs>? ObjectSent;
    public event EventHandler<LineSentEventArgs>? LineSent;

    /// <summary>
    /// Plain event raisers; of these, only OnImpulseReceived and OnPassingReceived are called
    /// within this class.
    /// </summary>
    public void OnHeartbeatReceived(HeartbeatEventArgs e)
    {
        HeartbeatReceived?.Invoke(this, e);
    }

    public void OnChannelStatesReceived(ChannelStatesEventArgs e)
    {
        ChannelStatesReceived?.Invoke(this, e);
    }

    public void OnImpulseReceived(ImpulseEventArgs e)
    {
        ImpulseReceived?.Invoke(this, e);
    }

    public void OnStageReceived(StageEventArgs e)
    {
        StageReceived?.Invoke(this, e);
    }

    public void OnPassingReceived(PassingEventArgs e)
    {
        PassingReceived?.Invoke(this, e);
    }

    public void OnRuntimeReceived(RuntimeEventArgs e)
    {
        RuntimeReceived?.Invoke(this, e);
    }

    public void OnTotaltimeReceived(TotaltimeEventArgs e)
    {
        TotaltimeReceived?.Invoke(this, e);
    }

    public void OnSpeedReceived(SpeedEventArgs e)
    {
        SpeedReceived?.Invoke(this, e);
    }

    public object GetSettings()
    {
        return Settings;
    }

    /// <summary>
    /// The send members have empty bodies; requests reach the device only through the gRPC streams
    /// in Connect and RequestPassings.
    /// </summary>
    public void SendEncapsulated(string line)
    {
    }

    public void Send(byte[] bytes)
    {
    }

    public void SendPlain(string line)
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Send(byte[] bytes, int startIndex, int length)
    {
    }

    public void Send(object obj)
    {
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Replays the passings the device already holds, from the beginning of its current file up to
    /// what exists now. It uses its own channel and stream, apart from the live connection. Every
    /// replayed detection is flagged as stored and is otherwise mapped like the live loop. The loop
    /// ends when the device closes the stream after the last stored passing, since this token is
    /// never cancelled. The method returns right after starting the task, so callers get no
    /// completion signal.
    /// </summary>
    public void RequestPassings()
    {
        try
        {
            string url = Settings.Url;

            HttpClientHandler httpHandler = new HttpClientHandler();

            // Self-signed certificates werden akzeptiert
            httpHandler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;

            GrpcChannel channel = GrpcChannel.ForAddress(url, new GrpcChannelOptions { HttpHandler = httpHandler });
            var client = new TimingSystemClient(channel);
            var passingStream = client.OpenPassingStream();

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            passingStream.RequestStream.WriteAsync(new PassingRequest
            {
                Get = new CmdGetPassings
                {
                    StartRef = CmdGetPassings.Types.StartReference.BeginningOfCurrentFile,
                    EndRef = CmdGetPassings.Types.EndReference.CurrentlyExisting
                }
            });

            Task.Run(async () =>
            {
                try
                {
                    string deviceId = "";

                    while(await passingStream.ResponseStream.MoveNext(cancellationToken))
                    {
                        if(cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // A replay can also move the state to Connected, even when no live
                        // connection is open.
                        if(ConnectionState != ConnectionState.Connected)
                        {
                            OnConnectionStateChanged(ConnectionState.Connected);
                        }

                        PassingResponse response = passingStream.ResponseStream.Current;

                        if(string.IsNullOrEmpty(deviceId))
                        {
                            var headers = await passingStream.ResponseHeadersAsync;
                            deviceId = headers?.Get("device-id")?.Value;
                        }

                        OnUbidiumPassingReceived(response.Passing);

                        switch(response.Passing.DataCase)
                        {
                            case Passing.DataOneofCase.Passive:
                                var pe = new PassingEventArgs(response.Passing.Transponder.Id, GetTime(response.Passing.Time))
                                         {
                                             Channel = "F",
                                             IsStoredDetection = true
                                         };

                                OnPassingReceived(pe);

                                break;
                            case Passing.DataOneofCase.Active:
                                var pe2 = new PassingEventArgs(response.Passing.Transponder.Id, GetTime(response.Passing.Time))
                                          {
                                              IsStoredDetection = true,
                                          };

                                pe2.Channel = RaceResult.GetPassingsChannel(response.Passing.Active.Channel.ToString(), response.Passing.Active.LoopId.ToString(), Settings.DefaultPassingChannel);

                                OnPassingReceived(pe2);

                                break;
                            case Passing.DataOneofCase.Marker:
                                var ie = new ImpulseEventArgs
                                         {
                                             Timestamp = GetTime(response.Passing.Time)
                                         };

                                ie.Channel = RaceResult.GetMarkerChannel(response.Passing.Marker.Channel.ToString(), response.Passing.Marker.LoopId.ToString(), Settings.DefaultImpulseChannel);

                                OnImpulseReceived(ie);

                                break;
                        }

                        Console.WriteLine(response.Passing.ToString());
                    }
                }
                catch(Exception ex)
                {
                    Logging.Logging.Default?.Log(ex, "Exception requesting passings: " + ex.Message);
                }
                finally
                {
                    // Runs whatever the outcome, so the one-shot stream, channel and token source
                    // never outlive the replay.
                    passingStream.Dispose();
                    channel.Dispose();
                    cancellationTokenSource.Dispose();
                }
            });
        }
        catch(Exception ex)
        {
            // Only errors while building the channel, opening the stream or starting the task land
            // here; failures inside the background task are logged by its own catch.
            Logging.Logging.Default?.Log(ex, "Exception requesting passings: " + ex.Message);
        }
    }
}
