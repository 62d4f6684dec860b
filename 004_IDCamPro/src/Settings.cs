/*
 * Holds application-wide settings that are not tied to one competition: recently loaded
 * configuration files, locale, time server, theme, main window placement, disk space checks,
 * activation, sleep prevention, per-camera detail window positions and JPEG quality. It is
 * serializable and takes change notification from its base class. None of its own setters raise
 * notifications.
 */
using System;
using System.Collections.Generic;
using evdaro.Settings;
using evdaro.Wpf;
using System.ComponentModel;
using evdaro.Wpf.Themes;
using evdaro.Wpf.Settings;
using System.Diagnostics.CodeAnalysis;
using evdaro.Wpf.Extensions;
using evdaro.RaceResult.WebServer;
using IDCamPro.Competition;
using Syncfusion.Data.Extensions;
using evdaro.Extensions;
using evdaro.Licensing.Xml.Online;

namespace IDCamPro
{
    [Serializable]
    public class Settings : NotifyPropertyChanged, ISettingsWithConfig
    {
        /// <summary>
        /// The program's name, also the base name of its settings file and folders.
        /// </summary>
        public const string ApplicationName = "IDCamPro";

        /// <summary>
        /// Read-only in property editors, though the setter is public.
        /// </summary>
        [ReadOnly(true)]
        public string LastLoadedConfigFilename { get; set; }

        public List<string> LastLoadedConfigFilenames { get; set; } = new List<string>();

        public string Locale { get; set; }

        public string NtpServer { get; set; }

        public ThemeSettings Theme { get; set; } = new ThemeSettings();

        public bool AskBeforeClosing { get; set; } = true;

        public WindowPersistanceSettings WindowPosition { get; set; } = new WindowPersistanceSettings();
        
        [Description("The number of seconds to wait before showing the next frame in preview. The bigger the value the less CPU is consumed.")]
        public double FrameLoadInterval { get; set; } = 1.0;
        public int CheckDiskspaceIntervalSeconds { get; set; } = 60;
        public int CheckDiskspaceWarningBelowGigabytes { get; set; } = 5;
        /// <summary>
        /// Nullable, unlike the warning threshold above it.
        /// </summary>
        public float? CheckDiskspaceStopRecordingBelowGigabytes { get; set; } = 1;

        public OnlineActivationSettings OnlineActivation { get; set; } = new OnlineActivationSettings();

        public bool PreventSystemFromSleeping { get; set; } = true;

        /// <summary>
        /// Indexed by zero-based camera index. DetailsImageWindow appends maximized 600×400 entries
        /// until the list covers its camera, so the list only grows on demand.
        /// </summary>
        public List<WindowPersistanceSettings> DetailsWindowPositions { get; set; } = new List<WindowPersistanceSettings>();
        
        public double OutOfSyncWarningSeconds { get; set; } = 1.0;

        public int JpegQuality { get; set; } = 80;
    }
}
