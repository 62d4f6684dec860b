using evdaro.RaceResult.WebServer;
using evdaro.RaceResult.WebServer.Event;
using evdaro.Wpf;

namespace IDCamPro.Communication
{
    /// <summary>
    /// Serialized with the application configuration; it serves as client settings, event settings
    /// and timing point settings at once.
    /// </summary>
    [Serializable]
    public class RaceResultSettings : NotifyPropertyChanged, IRaceResultClientSettings, IRaceResultEventSettings, ITimingPointSettings
    {
        #region Private members
        /// <summary>
        /// Defaults to the online service rather than a local web server.
        /// </summary>
        private bool _useRaceResultOnline = true;

        private string _eventId;

        private string _timingPointName;

        private int? _linkedAccountId;
        #endregion Private members

        #region Public properties
        /// <summary>
        /// Username on RaceResult Cloud
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password on RaceResult Cloud
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Api key
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Type of connection (RaceResult Cloud or Local)
        /// </summary>
        public bool UseRaceResultOnline
        {
            get
            {
                return _useRaceResultOnline;
            }

            set
            {
                _useRaceResultOnline = value;

                OnPropertyChanged(nameof(UseRaceResultOnline));
            }
        }

        /// <summary>
        /// Hostname of the local web server
        /// </summary>
        public string LocalWebServerHost { get; set; }
        #endregion Public properties

        #region Constructors
        public RaceResultSettings()
        {
        }
        #endregion Constructors

        #region Public properties
        /// <summary>
        /// Waittime online
        /// </summary>
        public TimeSpan WaitTimeOnline { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// HttpClient timeout
        /// </summary>
        public TimeSpan HttpClientLoginTimeout { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Port of the local web server, used when UseRaceResultOnline is false; defaults to 80.
        /// </summary>
        public int LocalWebServerPort { get; set; } = 80;

        /// <summary>
        /// Id of the RaceResult event
        /// </summary>
        public string EventId
        {
            get
            {
                return _eventId;
            }

            set
            {
                _eventId = value;

                OnPropertyChanged(nameof(EventId));
            }
        }

        /// <summary>
        /// Name of the timing point 
        /// </summary>
        public string TimingPointName
        {
            get
            {
                return _timingPointName;
            }

            set
            {
                _timingPointName = value;

                OnPropertyChanged(nameof(TimingPointName));
            }
        }

        /// <summary>
        /// Send times as manual time/race result
        /// </summary>
        public bool SendTimesAsManualTime { get; set; }

        /// <summary>
        /// If logging in a specific team, it is recommended to enter this ID. It can be found by viewing the users of a team in the team management, and is the number of the user shown there.
        /// </summary>
        public int? LinkedAccountId
        {
            get
            {
                return _linkedAccountId;
            }
            set
            {
                _linkedAccountId = value;
                OnPropertyChanged(nameof(LinkedAccountId));
            }
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Compares only the members that make up the client settings, through the interface's
        /// equality helper.
        /// </summary>
        public bool Equals(IRaceResultClientSettings other)
        {
            return IRaceResultClientSettings.Equals(this, other);
        }

        /// <summary>
        /// Compares only the members that make up the event settings, so either comparison can
        /// differ from the other.
        /// </summary>
        public bool Equals(IRaceResultEventSettings other)
        {
            return IRaceResultEventSettings.Equals(this, other);
        }
        #endregion Public methods
    }
}
