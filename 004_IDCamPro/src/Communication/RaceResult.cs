/*
 * RaceResult is a RaceResult web-server client built on evdaro's RaceResultClient. It takes its
 * settings from the app config. PushTimeAsync sends a bib marker's time to the configured timing
 * point, but only when both the event credentials and a timing-point name are set. The two
 * Validate methods check the same conditions for the UI. When something is missing they show an
 * error dialog and return false, so callers can stop before connecting.
 */
using evdaro.Extensions;
using evdaro.RaceResult.WebServer;
using evdaro.RaceResult.WebServer.Event;
using IDCamPro.Competition;
using IDCamPro.Entities;
using System.Windows;

namespace IDCamPro.Communication
{
    public class RaceResult : evdaro.RaceResult.WebServer.RaceResultClient
    {
        #region Private members
        private App app;

        private RaceResultSettings _settings;
        #endregion Private members

        #region Public properties
        public RaceResultSettings Settings { get { return _settings; } set { _settings = value; } }

        /// <summary>
        /// ApiKey is not part of this check; an event needs a non-empty password, username and
        /// event id.
        /// </summary>
        public bool IsEventEnabled => Settings.Password.IsNotNullOrEmpty() && Settings.Username.IsNotNullOrEmpty() && Settings.EventId.IsNotNullOrEmpty();

        public bool IsTimePushEnabled => Settings.TimingPointName.IsNotNullOrEmpty();

        public bool IsTimePushEnabledAndValid => IsEventEnabled && IsTimePushEnabled;
        #endregion Public properties

        #region Constructors
        /// <summary>
        /// The same config settings object serves as both the client settings and the event
        /// settings for the base class, and is also kept in Settings.
        /// </summary>
        public RaceResult() : base((Application.Current as App).Helper.Config.Value.RaceResultSettings, (Application.Current as App).Helper.Config.Value.RaceResultSettings)
        {
            app = Application.Current as App;

            Settings = (Application.Current as App).Helper.Config.Value.RaceResultSettings;
        }
        #endregion Constructors

        #region Public methods
        /// <summary>
        /// Does nothing when the event or timing point is not configured, or when the bib is not a
        /// plain integer (for example "12A"). Only the time of day of the marker is sent.
        /// </summary>
        internal async Task PushTimeAsync(BibMarkerEntity entity)
        {
            if (IsTimePushEnabledAndValid)
            {
                var eventClient = await GetEventClientAsync(false);

                if (int.TryParse(entity.Bib, out var bib))
                {
                    // SendTimesAsManualTime selects the manual-time call instead of the regular
                    // time call.
                    if (Settings.SendTimesAsManualTime)
                    {
                        await eventClient.AddManualTimeAsync(Settings.TimingPointName, bib, entity.Timestamp.TimeOfDay.ToTime());
                    }
                    else
                    {
                        await eventClient.AddTimeAsync(Settings.TimingPointName, bib, entity.Timestamp.TimeOfDay.ToTime());
                    }
                }
            }
        }
        #endregion Public methods

        #region Private methods
        internal bool ValidateEventEnabled()
        {
            if (IsEventEnabled == false)
            {
                MessageBox.Show("Es sind nicht alle Pflichtparameter für eine Verbindung mit RaceResult angegeben.", "RaceResult", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            return true;
        }
        
        internal bool ValidateTimePushSettings()
        {
            // Checks run in order and stop at the first failure, so at most one error dialog is
            // shown.
            if (IsEventEnabled == false)
            {
                MessageBox.Show("Es sind nicht alle Pflichtparameter für eine Verbindung mit RaceResult angegeben.", "RaceResult", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            if (IsTimePushEnabled == false)
            {
                MessageBox.Show("Es muss ein TimingPoint für das Senden der Startzeiten angegeben werden.", "Zeitmessstelle", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            return true;
        }
        #endregion Private methods
    }
}
