/*
 * Persisted settings for the Timy USB timing connection. They say whether it is enabled and which
 * Timy program's line format is parsed, and both properties raise PropertyChanged for bound views.
 * DisplayName is left out of JSON. ToString gives the localized program name, prefixed with a
 * localized disabled marker when Enabled is false.
 */
using evdaro.Extensions;
using evdaro.Localization;
using evdaro.Wpf;
using System.Text.Json.Serialization;
using Strings = evdaro.Communication.AlgeTimyUsb.Localization.Strings;

namespace evdaro.Communication.Timing.Alge {
	[Serializable]
	public class AlgeTimyUsbTimingSettings : NotifyPropertyChanged, ITimingSettings {
		private bool _enabled = true;
		[LocalizedPropertyDisplayName(nameof(Strings.Enabled), typeof(Strings))]
		public bool Enabled {
			get { return _enabled; }
			set { _enabled = value; OnPropertyChanged(); }
		}

		private TimyUsbPrograms _program = TimyUsbPrograms.Alge_TimyPcTimer;
		[LocalizedPropertyDisplayName(nameof(Strings.Program), typeof(Strings))]
		public TimyUsbPrograms Program {
			get { return _program; }
			set { _program = value; OnPropertyChanged(); }
		}

		[JsonIgnore]
		public string DisplayName => @"ALGE-Timing Timy USB";

		public override string ToString() {
			return (Enabled ? "" : "(" + Strings.Disabled + ") ") + Program.ToLocalizedString(Strings.ResourceManager);
		}
	}
}
