/*
 * Holds the per-competition configuration: cameras, timing and exchange ports, window positions,
 * measurement and matching options, export and layout values. It is serializable and raises change
 * notifications through its base class. Only ShowNextRecordingMode raises a notification from its
 * own setter, so callers that change other properties and need bound views to refresh must raise
 * the notification themselves. Several time and interval setters clamp their input to a lower
 * bound, and their Seconds twins route through those same setters, so every path into a value is
 * clamped the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.RaceResult;
using evdaro.Settings;
using evdaro.Wpf;
using IDCamPro.Cameras;
using IDCamPro.Communication;
using System.ComponentModel.DataAnnotations;
using evdaro.Wpf.Settings;
using evdaro.RaceResult.WebServer;

namespace IDCamPro
{
    [Serializable]
    public class Config : NotifyPropertyChanged, IConfig
    {
        /// <summary>
        /// Marked read-only for property-grid style editors, but the setter stays public so code
        /// can still change it.
        /// </summary>
        [ReadOnly(true)]
        public string LastUsedCompetition { get; set; }

        public string Name { get; set; }

        public List<CameraSettings> Cameras { get; set; } = new List<CameraSettings>();

        public List<TimingSettings> TimingPorts { get; set; } = new List<TimingSettings>();

        private ShowNextRecordingModes _showNextRecordingMode = ShowNextRecordingModes.GotoNextFrame;

        /// <summary>
        /// The only property here whose setter raises OnPropertyChanged, so bindings on it refresh
        /// without help from the caller.
        /// </summary>
        public ShowNextRecordingModes ShowNextRecordingMode
        {
            get { return _showNextRecordingMode; }
            set
            {
                _showNextRecordingMode = value;
                OnPropertyChanged(nameof(ShowNextRecordingMode));
            }
        }

        public WindowPersistanceSettings SetupMeasurementWindowPosition { get; set; } = new WindowPersistanceSettings();

        public WindowPersistanceSettings ProcessMeasurementWindowPosition { get; set; } = new WindowPersistanceSettings();

        public RawmotionSettings RawmotionDatabases { get; set; } = new RawmotionSettings();

        private TimeSpan _manualRecordingDuration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Clamped to at least one second: setting 0.4 s stores 1 s, while 2.5 s is kept as is.
        /// </summary>
        public TimeSpan ManualRecordingDuration
        {
            get => _manualRecordingDuration;
            set => _manualRecordingDuration = value >= TimeSpan.FromSeconds(1) ? value : TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Hidden from property browsers. Its setter goes through ManualRecordingDuration, so
        /// setting 0.2 reads back as 1.0.
        /// </summary>
        [Browsable(false)]
        public double ManualRecordingDurationSeconds
        {
            get => ManualRecordingDuration.TotalSeconds;
            set => ManualRecordingDuration = TimeSpan.FromSeconds(value);
        }

        public WindowPersistanceSettings SetupDistortionWindowPosition { get; set; } = new WindowPersistanceSettings();

        public MeasurementModes MeasurementMode { get; set; }

        public ExchangeSettings ExchangePort { get; set; }  = new ExchangeSettings();

        public int ExpectedLapsCount { get; set; } = 1;

        public string LastLoadedTransponderMappingFilename { get; set; }

        public Competition.ArrivalDirections ArrivalDirection { get; set; } = Competition.ArrivalDirections.MovingAway;

        private double _frameIntervalSeconds = 3.0;

        public double FrameIntervalSeconds
        {
            get => _frameIntervalSeconds;
            // Anything below 0.5 becomes 0.5, so 0.2 is stored as 0.5. NaN also becomes 0.5,
            // because the comparison is false.
            set => _frameIntervalSeconds = value >= 0.5 ? value : 0.5;
        }

        private double _matchingBibMarkerIntervalSeconds = 3.0;

        public double MatchingBibMarkerIntervalSeconds
        {
            get => _matchingBibMarkerIntervalSeconds;
            // Lower bound 0.1 s: 0.05 is stored as 0.1.
            set => _matchingBibMarkerIntervalSeconds = value >= 0.1 ? value : 0.1;
        }

        private double _matchingImpulseMarkerIntervalSeconds = 3.0;

        public double MatchingImpulseMarkerIntervalSeconds
        {
            get => _matchingImpulseMarkerIntervalSeconds;
            // Same 0.1 s floor as the bib marker interval.
            set => _matchingImpulseMarkerIntervalSeconds = value >= 0.1 ? value : 0.1;
        }

        public string ManualBibChannel { get; set; } = "MF";
        
        private TimeSpan _bufferTime = TimeSpan.FromSeconds(1);

        public TimeSpan BufferTime
        {
            get => _bufferTime;
            // Clamped to at least one second, like ManualRecordingDuration.
            set => _bufferTime = value >= TimeSpan.FromSeconds(1) ? value : TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Seconds view of BufferTime, hidden from property browsers. Setting 0.5 reads back as 1.0
        /// because it passes through the BufferTime clamp.
        /// </summary>
        [Browsable(false)]
        public double BufferTimeSeconds
        {
            get => BufferTime.TotalSeconds;
            set => BufferTime = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// AllFramesWindow reads this before exporting. When it is null or empty, the window opens
        /// a folder dialog and writes the chosen path back here.
        /// </summary>
        public string ExportImagesDirectory { get; set; }

        public double ExportImagesTimeOffset { get; set; }

        public Communication.RaceResultSettings RaceResultSettings { get; set; } = new Communication.RaceResultSettings();

        public CameraExchangeSettings CameraExchangePort { get; set; } = new CameraExchangeSettings();

        public Communication.WebServerSettings LocalRaceResultWebServer { get; set; } = new Communication.WebServerSettings();

        public RemoteRedirectSignalRSettings RemoteRedirect { get; set; } = new RemoteRedirectSignalRSettings();

        public int? DetailsViewRows { get; set; }

        public int? DetailsViewColumns { get; set; }

        public int? CamerasViewRows { get; set; }

        public int? CamerasViewColumns { get; set; }

        public bool PeriodicallyImportMappingFromRR12 { get; set; } = false;

        /// <summary>
        /// The Range attribute is only metadata. The setter does not enforce it, so a value outside
        /// 1–60 is stored unless something validates against the attribute.
        /// </summary>
        [Range(1, 60)]
        public int PeriodicallyImportMappingFromRR12Minutes { get; set; } = 5;

        public bool ShowUnconfiguredChannelsAsWarning { get; set; } = true;
    }
}
