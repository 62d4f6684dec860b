/*
 * Turns timing events from hardware ports and from the local RaceResult web server into
 * competition actions. TimingDispatcher builds one Timing per configured port, reconnects them,
 * listens to the web server, and republishes impulses and passings through its own events. For
 * each event, the handler first forwards it and then checks its channel against the start, bib and
 * recording channel lists. From that it raises a start impulse, adds a bib marker after
 * transponder mapping, or enqueues a recording marker. It then logs one line whose symbols show
 * which actions fired. When no competition is loaded, the handlers forward the event and return
 * without acting or logging.
 */
using Syncfusion.Windows.Shared;
using Syncfusion.XlsIO.Implementation;
using System;
using System.Linq;
using evdaro.Communication.Timing;
using System.IO.Ports;
using evdaro.Competition;
using evdaro.Logging;
using evdaro.Wpf.UserControls;
using evdaro.Extensions;
using IDCamPro.Competition;
using Microsoft.Win32;
using evdaro.Wpf;
using evdaro.Communication;
using evdaro.Communication.Timing.Alge;
using System.Windows.Threading;
using evdaro.CameraCapture.Discovery;
using System.IO;
using IDCamPro.Cameras;
using IDCamPro.Entities;
using evdaro.RaceResult.WebServer;
using evdaro.CameraCapture.Webcam;

namespace IDCamPro.Communication
{
    /// <summary>
    /// Owns the Timing ports built from config and is the single place where consumers subscribe to
    /// impulses and passings from every source.
    /// </summary>
    public class TimingDispatcher : MultipleExtendedCommunication
    {
        App App;

        public TimingDispatcher()
        {
            App = System.Windows.Application.Current as App;
        }

        /// <summary>
        /// Rebuilds the port list from config, so it can be called again after settings change.
        /// </summary>
        public void Initialize()
        {
            // The list is copied first because RemovePort changes Ports while it is being
            // enumerated.
            foreach(var port in Ports.ToList())
            {
                RemovePort(port);
            }

            foreach(var config in App.Helper.Config.Value.TimingPorts)
            {
                // Null config entries are skipped and do not create a port.
                if (config != null)
                {
                    var timingPort = new Timing(this, config);
                    AddPort(timingPort);
                }
            }
            Reconnect();

            // Unsubscribing before subscribing keeps a single handler attached, however often
            // Initialize runs. Removing a handler that was never attached does nothing.
            App.LocalRaceResultWebServer.NewRawDataReceived -= LocalRaceResultWebServer_NewRawDataReceived;
            App.LocalRaceResultWebServer.NewRawDataReceived += LocalRaceResultWebServer_NewRawDataReceived;
        }

        private void LocalRaceResultWebServer_NewRawDataReceived(object? sender, NewRawDataEventArgs e)
        {
            // The whole handler runs on the application's dispatcher thread through Invoke, so the
            // raising thread waits until markers and logging are done.
            App.Dispatcher.Invoke(() =>
            {
                var txt = $"⏱ {e.TimingPoint} ({e.Bib}) @ {e.Time}";
                var sev = LogTypes.Information;

                // an den timing stream aussenden
                var args = new PassingEventArgs(e.Bib.ToString(), e.Time)
                {
                    Channel = e.TimingPoint
                };
                // Forwarding happens before the competition check, so subscribers receive
                // web-server passings even when no competition is loaded.
                OnPassingReceived(sender, args);

                // Being out of sync only changes the log severity and text; the actions below
                // still run. The tolerance comes from settings rather than the fixed 1 used by
                // hardware ports.
                if (!e.Time.FallsWithin(Clock.Now, App.Helper.Settings.Value.OutOfSyncWarningSeconds))
                {
                    sev = LogTypes.Warning;
                    txt += " ⚠ Out of Sync";
                }

                var competition = App.CompetitionDispatcher.Competition;
                // Returning here also skips the log line.
                if (competition == null) // wir können keine Marker anlegen
                {
                    return;
                }

                // welche Timing Aktionen auslösen?
                var ws = App.Helper.Config.Value.LocalRaceResultWebServer;

                // erst einmal alle Aktionen anschauen ob enthalten
                var startImpulse = false;
                // "*" accepts every timing point. Otherwise the setting is searched as text,
                // ignoring case, so a timing point matches wherever it appears in it: with "Start
                // Finish", "fin" also matches.
                if (ws.StartChannels == "*" || ws.StartChannels.Contains(e.TimingPoint, StringComparison.CurrentCultureIgnoreCase))
                {
                    OnStartImpulse(new evdaro.Communication.Timing.ImpulseEventArgs() { Timestamp = e.Time, Channel = e.TimingPoint });
                    startImpulse = true;
                }

                var bibMarker = false;
                if (ws.BibChannels == "*" || ws.BibChannels.Contains(e.TimingPoint, StringComparison.CurrentCultureIgnoreCase))
                {
                    // wenn vorhanden Transponder mapping anwenden
                    var bib = App.TransponderMapping.FindBib(e.Bib.ToString());
                    if (bib.IsNotNullOrEmpty())
                    {
                        args.Bib = bib;
                        txt += " 🗺";
                    }

                    competition.AddBibMarker(new BibMarkerEntity(args));
                    txt += " ⓘ";
                    bibMarker = true;
                }

                var recording = false;
                if (ws.RecordingChannels == "*" || ws.RecordingChannels.Contains(e.TimingPoint, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The end is measured from the moment of receipt plus RecordingDuration, not
                    // from e.Time. With the default of 1 s, receipt at 12:00:05.2 gives an end of
                    // 12:00:06.2.
                    App.FrameRecorder.EnqueueStartRecording(new RecordMarkerEntity(args) { End = Clock.Now.Add(ws.RecordingDuration) });
                    txt += " 🎥";
                    recording = true;
                }

                // A timing point that fired no action is tagged "(x)". It only counts as a warning
                // when ShowUnconfiguredChannelsAsWarning is set.
                if (!startImpulse && !bibMarker && !recording)
                {
                    txt += " (x)";
                    if (App.Helper.Config.Value.ShowUnconfiguredChannelsAsWarning)
                    {
                        sev = LogTypes.Warning;
                    }
                }
                App.Log.Log(sev, txt);
            });
        }

        public event EventHandler<evdaro.Communication.Timing.ImpulseEventArgs> ImpulseReceived;

        public void OnImpulseReceived(object sender, evdaro.Communication.Timing.ImpulseEventArgs e)
        {
            ImpulseReceived?.Invoke(sender, e);
        }

        public event EventHandler<evdaro.Communication.Timing.PassingEventArgs> PassingReceived;

        public void OnPassingReceived(object sender, evdaro.Communication.Timing.PassingEventArgs e)
        {
            PassingReceived?.Invoke(sender, e);
        }

        public void OnStartImpulse(evdaro.Communication.Timing.ImpulseEventArgs e)
        {
        }
    }

    /// <summary>
    /// One physical timing connection. It applies its own TimingSettings to every event from its
    /// port and reports up to the parent dispatcher.
    /// </summary>
    public class Timing : evdaro.Communication.ExtendedCommunication
    {
        App App;

        public TimingSettings Settings
        {
            get => _settings;
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// The edge-mode marker opened by a press impulse and closed by the next release; null
        /// while no edge is open.
        /// </summary>
        RecordMarkerViewModel? _recorderMarkerViewModel;

        readonly TimingDispatcher _parent;
        TimingSettings _settings;

        public ITiming Port
        {
            get => (ITiming)base.Port;
            set => base.Port = value;
        }

        public Timing(TimingDispatcher parent, TimingSettings timingSettings)
        {
            App = System.Windows.Application.Current as App;

            _parent = parent;
            Settings = timingSettings;
            // A missing timing type is filled in on the passed settings object itself, so the
            // config entry keeps the default afterwards.
            if (timingSettings.Timing == null)
            {
                timingSettings.Timing = new AlgeTimyPcTimerTimingSettings();
            }
            // The concrete timing implementation is chosen from the settings type, limited to the
            // application's supported types.
            Port = ITiming.Create(timingSettings.Timing, App.SupportedTimingTypes);

            Port.ImpulseReceived += Port_ImpulseReceived;
            Port.PassingReceived += Port_PassingReceived;
        }

        private void Port_PassingReceived(object sender, evdaro.Communication.Timing.PassingEventArgs e)
        {
            // The sync control may not be open, in which case Instance is null and the
            // notification is skipped.
            var userControl = SyncUserControl.Instance;
            userControl?.OnImpulseOrPassingReceived(e.Timestamp);

            var txt = $"⮕ {e.Channel} ({e.Bib}) @ {e.Timestamp}";
            var sev = LogTypes.Information;
            // The delay tolerance here is fixed at 1, while the web server path uses the
            // configured out-of-sync seconds.
            if (!e.Timestamp.FallsWithin(Clock.Now, 1))
            {
                sev = LogTypes.Warning;
                txt += " ⚠ Verzögert";
            }

            // an den timing stream aussenden
            _parent.OnPassingReceived(sender, e);

            var competition = App.CompetitionDispatcher.Competition;
            if (competition == null)
                return;

            var startImpulse = false;
            // Channels are matched as whole entries of the space-separated list, so "C1" does not
            // match "C10". Unlike the web server, case matters here.
            if (Settings.StartChannels == "*" || Settings.StartChannels.Split(' ').Contains(e.Channel))
            {
                // A passing on a start channel is repackaged as an impulse with the same timestamp
                // and channel.
                _parent.OnStartImpulse(new evdaro.Communication.Timing.ImpulseEventArgs() { Timestamp = e.Timestamp, Channel = e.Channel });
                startImpulse = true;
                txt += " ▶";
            }

            String? detectedBib = null;
            var bibMarker = false;
            if (Settings.BibChannels == "*" || Settings.BibChannels.Split(' ').Contains(e.Channel))
            {
                // wenn vorhanden Transponder mapping anwenden
                if (App.TransponderMapping.HasMappings)
                {
                    // The raw transponder number is kept only when mappings exist. It is passed to
                    // the bib marker next to the mapped bib, and stays null otherwise.
                    detectedBib = e.Bib;

                    var bib = App.TransponderMapping.FindBib(e.Bib);
                    if (bib.IsNotNullOrEmpty())
                    {
                        e.Bib = bib;
                        txt += " ⓘ";
                    }
                    else
                    {
                        txt += " X";
                        // An unknown transponder still produces a bib marker, carrying the raw
                        // number as its bib.
                        App.Log.Log(LogTypes.Warning, "Transpondernummer " + e.Bib + "nicht gefunden!");
                    }
                }

                competition.AddBibMarker(new BibMarkerEntity(e, detectedBib));
                bibMarker = true;
                txt += " +";
            }

            var recording = false;
            if (Settings.RecordingChannels == "*" || Settings.RecordingChannels.Split(' ').Contains(e.Channel))
            {
                var time = e.Timestamp;
                // The end is the passing's own timestamp plus RecordingDuration. A passing at
                // 10:00:00.000 with the default 0.5 s ends at 10:00:00.500.
                App.FrameRecorder.EnqueueStartRecording(new RecordMarkerEntity(e) { End = time.Add(Settings.RecordingDuration) });
                recording = true;
                txt += " 🎥";
            }

            // Unlike impulses, an unconfigured passing is always logged as a warning, whatever the
            // config flag says.
            if (!startImpulse && !bibMarker && !recording)
            {
                txt += " ❔";
                sev = LogTypes.Warning;
            }
            App.Log.Log(sev, txt);
        }

        private void Port_ImpulseReceived(object? sender, evdaro.Communication.Timing.ImpulseEventArgs e)
        {
            var userControl = SyncUserControl.Instance;
            userControl?.OnImpulseOrPassingReceived(e.Timestamp);

            var txt = $"⇨ {e.Channel} ({e.Bib}) @ {e.Timestamp}";
            var sev = LogTypes.Information;
            if (!e.Timestamp.FallsWithin(Clock.Now, 1))
            {
                sev = LogTypes.Warning;
                txt += " ⚠ Verzögert";
            }

            // an den timing stream aussenden
            _parent.OnImpulseReceived(sender, e);

            var competition = App.CompetitionDispatcher.Competition;
            if (competition == null)
                return;

            // welche Timing Aktionen auslösen?
            var startImpulse = false;
            if (Settings.StartChannels == "*" || Settings.StartChannels.Split(' ').Contains(e.Channel))
            {
                // The original impulse arguments are passed on unchanged.
                _parent.OnStartImpulse(e);
                txt += " ▶";
                startImpulse = true;
            }

            var recording = false;
            if (Settings.RecordingChannels == "*" || Settings.RecordingChannels.Split(' ').Contains(e.Channel))
            {
                // In edge mode a press opens a marker and a release closes it with the release
                // timestamp. A release with no open marker, or a press while one is open, changes
                // nothing.
                if (Settings.UseFlanke)
                {
                    if (e.FlankeIsReleased) // Marker beenden
                    {
                        if (_recorderMarkerViewModel != null)
                        {
                            _recorderMarkerViewModel.End = e.Timestamp;
                            App.FrameRecorder.EnqueueStopRecording(_recorderMarkerViewModel);
                            txt += " 🎦";
                            _recorderMarkerViewModel = null;
                        }
                    }
                    else if (_recorderMarkerViewModel == null)
                    {
                        _recorderMarkerViewModel = App.FrameRecorder.EnqueueStartRecording(new RecordMarkerEntity(e) { Type = RecordingTypes.ImpulseEdge });
                        txt += " 🎥";
                    }
                }
                else // Marker Fixlänge
                {
                    // In fixed-length mode the end is counted from the time of handling, not from
                    // e.Timestamp.
                    var time = Clock.Now;
                    App.FrameRecorder.EnqueueStartRecording(new RecordMarkerEntity(e) { End = time.Add(Settings.RecordingDuration) });
                    txt += " 🎬";
                }
                // The flag is set even when an edge event changed nothing, so the impulse is not
                // reported as unconfigured.
                recording = true;
            }

            var bibMarker = false;
            // With "*" every impulse creates a bib marker, even with an empty bib. A listed
            // channel also needs a bib that is non-empty and not "▭".
            if (Settings.BibChannels == "*" ||
               (Settings.BibChannels.Split(' ').Contains(e.Channel) && !e.Bib.IsNullOrEmpty() && (e.Bib != "▭")))
            {
                // wenn vorhanden Transponder mapping anwenden
                var bib = App.TransponderMapping.FindBib(e.Bib);
                // Unlike passings, there is no HasMappings check and no warning. An unmapped bib
                // is simply kept as received.
                if (bib.IsNotNullOrEmpty())
                {
                    e.Bib = bib;
                    txt += " ⓘ";
                }

                competition.AddBibMarker(new BibMarkerEntity(e));
                bibMarker = true;
                txt += " +";
            }

            if (!startImpulse && !bibMarker && !recording)
            {
                txt += " ❔";
                if (App.Helper.Config.Value.ShowUnconfiguredChannelsAsWarning)
                {
                    sev = LogTypes.Warning;
                }
            }

            App.Log.Log(sev, txt);
        }
    }

    [Serializable]
    public class TimingSettings : NotifyPropertyChanged
    {
        /// <summary>
        /// These defaults apply when a port is created. Lists are separated by spaces, and each
        /// entry is matched as a whole channel name.
        /// </summary>
        string _startChannels = "C0";
        /// <summary>
        /// With these defaults a C1 event yields both a bib marker and a recording, while C0 only
        /// raises a start impulse.
        /// </summary>
        string _bibChannels = "C1 F";
        string _recordingChannels = "C1 F";

        public string StartChannels
        {
            get =>_startChannels;
            set 
            {
                _startChannels = value;
                OnPropertyChanged(nameof(StartChannels));
            }
        }

        public string RecordingChannels
        {
            get => _recordingChannels;
            set
            {
                _recordingChannels = value;
                OnPropertyChanged(nameof(RecordingChannels));
            }
        }

        /// <summary>
        /// Switches recording on impulses between open-until-release markers and fixed-length
        /// markers. Passings always use the fixed length.
        /// </summary>
        public bool UseFlanke { get; set; }

        /// <summary>
        /// A seconds-based view of RecordingDuration, so 0.5 maps to 500 ms. Neither accessor
        /// raises a change notification.
        /// </summary>
        public double RecordingDurationSeconds
        {
            get { return RecordingDuration.TotalSeconds; }
            set { RecordingDuration = TimeSpan.FromSeconds(value); }
        }
        public TimeSpan RecordingDuration { get; set; } = TimeSpan.FromSeconds(0.5);

        public string BibChannels
        {
            get => _bibChannels;
            set
            {
                _bibChannels = value;
                OnPropertyChanged(nameof(BibChannels));
            }
        }

        /// <summary>
        /// When null, a Timing port replaces it with Alge Timy PC timer settings on construction.
        /// </summary>
        public ITimingSettings? Timing { get; set; }
    }

    /// <summary>
    /// Settings for the local RaceResult web server. With "*" in all three lists, every timing
    /// point by default triggers a start impulse, a bib marker and a recording.
    /// </summary>
    [Serializable]
    public class WebServerSettings : evdaro.RaceResult.WebServer.WebserverSettings
    {
        public WebServerSettings() : base()
        {
            // This runs after the base constructor, so 8182 replaces any port number the base
            // sets.
            LocalPortNr = 8182;
        }

        public string StartChannels { get; set; } = "*";
        public string BibChannels { get; set; } = "*";
        public string RecordingChannels { get; set; } = "*";

        public double RecordingDurationSeconds
        {
            get { return RecordingDuration.TotalSeconds; }
            set { RecordingDuration = TimeSpan.FromSeconds(value); }
        }
        public TimeSpan RecordingDuration { get; set; } = TimeSpan.FromSeconds(1);

        public override string ToString()
        {
            // An enabled server on 8182 shows as "Port 8182 ". A disabled one gets " (DISABLED)"
            // appended after that trailing space.
            return $"Port {LocalPortNr} {(Enabled ? "" : " (DISABLED)")}";
        }
    }
}
