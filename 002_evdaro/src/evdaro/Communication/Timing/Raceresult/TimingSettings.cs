/*
 * Defines two EventArgs types that carry a received Passing or Status to event handlers, plus the
 * settings object for one Ubidium device. The settings class implements ITimingSettings and
 * INotifyPropertyChanged. It computes Url from Hostname on every read, so assigning Hostname also
 * changes Url, but PropertyChanged names only Hostname.
 */
using evdaro.Communication;
using evdaro.Communication.Timing;
using System;
using System.Text.Json.Serialization;
using RaceResult.Ubidium;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.Communication.Timing.Raceresult
{
    /// <summary>
    /// Passing starts out null until a handler's sender assigns it, so subscribers should not
    /// assume it is set.
    /// </summary>
    public class UbidiumPassingEventArgs : EventArgs
    {
        private Passing _passing;

        public Passing Passing
        {
            get => _passing;
            set => _passing = value;
        }

    }

    public class UbidiumStatusEventArgs : EventArgs
    {
        private Status _status;

        public Status Status
        {
            get => _status;
            set => _status = value;
        }

    }


    

    /// <summary>
    /// Timing settings for one Ubidium device. Setting Enabled or Hostname raises PropertyChanged;
    /// changes to the channels raise no notification.
    /// </summary>
    public class RaceresultUbidiumTimingSettings : ITimingSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// This placeholder stays in effect until a real host is assigned; Url then builds from it
        /// unchanged.
        /// </summary>
        private string _hostname = "IpOfUbidiumDevice";
        private bool _enabled = true;
        private string _defaultPassingChannel = "";
        private string _defaultImpulseChannel = "";

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                OnPropertyChanged();
            }
        }

        public string Hostname
        {
            get
            {
                return _hostname;
            }
            set
            {
                _hostname = value;
                OnPropertyChanged();
            }
        }

        public string Url
        {
            get
            {
                return "https://" + Hostname + ":443";
            }
        }

        public string DisplayName
        {
            get
            {
                return "Ubidium";
            }
        }

        public string DefaultPassingChannel
        {
            get
            {
                return _defaultPassingChannel;
            }
            set
            {
                _defaultPassingChannel = value;
            }
        }

        public string DefaultImpulseChannel
        {
            get
            {
                return _defaultImpulseChannel;
            }
            set
            {
                _defaultImpulseChannel = value;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Enabled setter raises
        /// "Enabled". The event fires on every assignment, even when the value is unchanged.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // Returns an empty string instead of null when Hostname has been set to null.
            return Hostname ?? "";
        }

    }
}
