/*
 * Holds the settings for the remote relay: an Enabled switch that raises PropertyChanged and
 * defaults to true, and the BaseUrl that RemoteRedirectSignalR extends with the hub path.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using evdaro.Communication;
using evdaro.Settings;

namespace evdaro.RaceResult.WebServer
{
    [System.Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter<RemoteRedirectSignalRSettings>))]
    public class RemoteRedirectSignalRSettings : ICommunicationSettings, INotifyPropertyChanged
    {
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Unlike Enabled, changing BaseUrl raises no PropertyChanged.
        /// </summary>
        public string BaseUrl { get; set; } = @"https://relay.example";
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return BaseUrl + " " + (Enabled ? "" : " (Disabled)");
        }

        private bool _enabled = true;
    }
}
