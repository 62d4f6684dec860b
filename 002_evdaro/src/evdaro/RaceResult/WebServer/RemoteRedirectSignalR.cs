/*
 * Connects to a remote SignalR hub at BaseUrl plus "hubs/raceresultexchange", joins the group
 * named by the current event id, and turns the hub's participant and raw-data messages into events
 * raised on the local Webserver with Source set to Remote. Connect needs both an event id and
 * enabled settings, and the stored event id is reused by every later reconnect. ConnectionState
 * and ConnectionStateChanged report Connecting, Connected and Disconnected. Recovery takes three
 * routes: a closed connection retries after 5 seconds, a failed start retries after 5 seconds
 * through ReconnectSoon, and a failed JoinGroup reconnects at once.
 */
using System;
using System.ComponentModel;
using evdaro.Communication;
using System.Threading.Tasks;
using evdaro.Extensions;
using Microsoft.AspNetCore.SignalR.Client;

namespace evdaro.RaceResult.WebServer
{
    public class RemoteRedirectSignalR : ICommunicationControl, IDisposable, INotifyPropertyChanged
    {
        private HubConnection _connection;
        private readonly Webserver _localWebServer;
        private string _eventId;
        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;

        public RemoteRedirectSignalRSettings Settings { get; set; }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public string InfoString => Settings.ToString();

        private ConnectionState _connectionState;

        public ConnectionState ConnectionState
        {
            get => _connectionState;
            set
            {
                _connectionState = value;
                OnPropertyChanged("ConnectionState");
            }
        }

        public RemoteRedirectSignalR(RemoteRedirectSignalRSettings settings, Webserver localWebServer)
        {
            Settings = settings;
            _localWebServer = localWebServer;
        }

        public void Connect(string eventId)
        {
            _eventId = eventId;
            Connect();
        }

        public void Connect()
        {
            if (_eventId == null || !Settings.Enabled) return;
            OnConnectionStateChanged(ConnectionState.Connecting);
            // The local copy lets the Closed handler tell whether _connection still refers to this
            // connection or has been cleared or replaced since.
            var connection = _connection = new HubConnectionBuilder()
                .WithUrl(Settings.BaseUrl.WithEnding("/") + "hubs/raceresultexchange")
                .Build();
            _connection.Closed += async error =>
            {
                // Disconnect sets the state to Disconnected before it stops the connection, so a
                // deliberate stop ends here and does not start the 5-second reconnect.
                if (ConnectionState != ConnectionState.Disconnected)
                {
                    OnConnectionStateChanged(ConnectionState.Disconnected);
                    await Task.Delay(5000);
                    // A Disconnect or Reconnect during the delay has dropped or replaced this connection.
                    if (_connection == connection)
                    {
                        await connection.DisposeAsync();
                        Connect();
                    }
                }
            };

            // Starting runs on the thread pool, so Connect returns while the state is still
            // Connecting and the outcome arrives later through ConnectionStateChanged.
            Task.Run(async () =>
            {
                try
                {
                    await _connection.StartAsync();
                    OnConnectionStateChanged(ConnectionState.Connected);
                }
                catch (Exception)
                {
                    // ReconnectSoon acts only if the state is still Connecting after its delay.
                    Task.Run(ReconnectSoon);
                    return;
                }

                try
                {
                    // Joining the event's group is what makes the hub send this client the
                    // messages for that event.
                    await _connection.InvokeAsync("JoinGroup", _eventId);
                }
                catch (Exception)
                {
                    Reconnect();
                }
            });

            // Each hub method name is bound to a handler that forwards the payload to the local
            // Webserver.
            _connection.On<ParticipantWebHookDto>("OnNewParticipant", OnNewParticipant);
            _connection.On<ParticipantWebHookDto>("OnUpdateParticipant", OnUpdateParticipant);
            _connection.On<NewRawDataExporterDto>("OnNewRawData", OnNewRawData);
        }

        /// <summary>
        /// Exceptions from stopping are swallowed, including the one thrown when there is no
        /// connection. The finally block clears the field either way, so a pending Closed handler
        /// or retry sees that its connection is gone.
        /// </summary>
        public void Disconnect(bool isReconnect = false)
        {
            if (!isReconnect)
            {
                OnConnectionStateChanged(ConnectionState.Disconnected);
            }
            try
            {
                _connection.StopAsync().Wait();
                _connection.DisposeAsync();
            }
            catch (Exception) { }
            finally
            {
                _connection = null;
            }
        }

        public void Reconnect(string eventId)
        {
            _eventId = eventId;
            Reconnect();
        }

        public void Reconnect()
        {
            Disconnect(false);
            Connect();
        }

        /// <summary>
        /// The 5-second wait spaces out retries against an unreachable hub. A Disconnect during the
        /// wait changes the state and so cancels the retry.
        /// </summary>
        private async Task ReconnectSoon()
        {
            await Task.Delay(5000);

            if (ConnectionState == ConnectionState.Connecting)
            {
                Reconnect();
            }
        }

        public void OnConnectionStateChanged(ConnectionState newState)
        {
            // The old state is read before the property changes so that the event can carry both
            // states.
            var oldState = this.ConnectionState;
            ConnectionState = newState;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(newState, oldState));
        }

        public object GetSettings()
        {
            return Settings;
        }

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Remote participants reach the same Webserver event as the local endpoint, marked Remote
        /// so subscribers can tell the sources apart.
        /// </summary>
        private void OnNewParticipant(ParticipantWebHookDto dto)
        {
            _localWebServer.RaiseNewCompetitor(new NewCompetitorEventArgs()
            {
                Bib = dto.Bib,
                CompetitorId = dto.CompetitorId,
                Lastname = dto.Lastname,
                Source = WebServerEventArgs.WebHookSources.Remote
            });
        }

        private void OnUpdateParticipant(ParticipantWebHookDto dto)
        {
            _localWebServer.RaiseUpdateCompetitor(new UpdateCompetitorEventArgs()
            {
                Bib = dto.Bib,
                CompetitorId = dto.CompetitorId,
                Lastname = dto.Lastname,
                Source = WebServerEventArgs.WebHookSources.Remote
            });
        }


        private void OnNewRawData(NewRawDataExporterDto dto)
        {
            _localWebServer.RaiseNewRawData(new NewRawDataEventArgs()
            {
                EventId = dto.EventId,
                Bib = dto.Bib,
                TimingPoint = dto.TimingPoint,
                Time = dto.Time == null ? null : Competition.Time.FromSeconds(dto.Time.Value),
                Source = WebServerEventArgs.WebHookSources.Remote
            });
        }
    }
}
