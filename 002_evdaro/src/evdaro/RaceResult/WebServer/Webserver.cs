/*
 * Runs a local GenHTTP server on the configured port that exposes RaceResultWebhooksService under
 * /api/raceresult. The same object acts as the shared hub for three events (new competitor,
 * updated competitor and raw data), which both the local webhook endpoints and
 * RemoteRedirectSignalR raise. The webhook service reaches it through the static Instance, because
 * GenHTTP creates the service objects itself.
 */
using System;
using evdaro.Extensions;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Layouting;
using GenHTTP.Modules.Webservices;
using GenHTTP.Modules.Webservices.Provider;
using Host = GenHTTP.Engine.Host;


namespace evdaro.RaceResult.WebServer
{
    public class Webserver
    {
        private static Webserver _instance;
        private readonly WebserverSettings _settings;
        private IServerHost _host;

        public static Webserver Instance
        {
            get => _instance;
            set => _instance = value;
        }

        public WebserverSettings Settings => _settings;

        public Webserver(WebserverSettings settings)
        {
            // The most recently constructed Webserver becomes Instance, and every incoming local
            // webhook is raised on that object.
            Instance = this;
            _settings = settings;
        }

        public void Start()
        {
            // When disabled, no host is created and _host stays null.
            if (!Settings.Enabled) return;
            var service = Layout
                .Create()
                .AddService<RaceResultWebhooksService>("raceresult")
                ;


            // Nesting the service under "api" gives paths such as /api/raceresult/newparticipant.
            var layout = Layout
                .Create()
                .Add("api", service);

            _host = Host
                .Create()
                .Handler(layout)
                .Port(Settings.LocalPortNr)
                .Start();
        }

        public void Stop()
        {
            // Stop relies on an earlier Start having created the host.
            _host.Stop();
        }

        public event EventHandler<NewCompetitorEventArgs> NewCompetitorReceived;

        /// <summary>
        /// The raise methods are internal, so only this assembly's webhook service and remote relay
        /// feed the events.
        /// </summary>
        internal void RaiseNewCompetitor(NewCompetitorEventArgs newCompetitorEventArgs)
        {
            NewCompetitorReceived?.Invoke(this, newCompetitorEventArgs);
        }

        public event EventHandler<UpdateCompetitorEventArgs> UpdateCompetitorReceived;

        internal void RaiseUpdateCompetitor(UpdateCompetitorEventArgs updateCompetitorEventArgs)
        {
            UpdateCompetitorReceived?.Invoke(this, updateCompetitorEventArgs);
        }

        public event EventHandler<NewRawDataEventArgs> NewRawDataReceived;

        internal void RaiseNewRawData(NewRawDataEventArgs newRawDataEventArgs)
        {
            NewRawDataReceived?.Invoke(this, newRawDataEventArgs);
        }
    }
}
