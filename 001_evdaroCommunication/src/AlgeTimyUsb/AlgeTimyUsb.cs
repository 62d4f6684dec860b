/*
 * Connects the program to ALGE Timy timers over USB through a native library and turns that
 * library's callbacks into the program's communication and timing events. Connect starts one
 * native object, which all instances share through a static field, subscribes to its callbacks and
 * registers devices that are already attached. Disconnect unsubscribes, stops the object and
 * forgets the devices. Each received line is published raw, tagged with its device's serial number
 * and handed to the parser chosen by Settings.Program; that parser gets this instance back, so it
 * can raise timing events through the public On methods. ResolveAssembly loads the
 * platform-specific file of the native library.
 */
using evdaro.Logging;
using evdaro.Wpf;
using System.IO;
using System.Reflection;
using System.Windows;
using evdaro.Communication.Timing;
using evdaro.Communication.Timing.Alge;
using System.Linq;

namespace evdaro.Communication.AlgeTimyUsb {
	public class AlgeTimyUsb : NotifyPropertyChanged, ICommunication, IDisposable, ITiming {
		/// <summary>
		/// Static, so every AlgeTimyUsb instance shares one native connection. It is null before
		/// the first Connect and after Disconnect, and Connect returns early while it is set.
		/// </summary>
		static Alge.TimyUsb TimyUsb; //Native connection object
		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
		public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;
		public bool SupportsFlanke => true;
		public event EventHandler<BytesReceivedEventArgs> BytesReceived;
		public event EventHandler<LineReceivedEventArgs> LineReceived;
		public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;
		public event EventHandler<HeartbeatEventArgs> HeartbeatReceived;
		public event EventHandler<ChannelStatesEventArgs> ChannelStatesReceived;
		public event EventHandler<ImpulseEventArgs> ImpulseReceived;
		public event EventHandler<StageEventArgs> StageReceived;
		public event EventHandler<PassingEventArgs>? PassingReceived;
		public event EventHandler<RuntimeEventArgs> RuntimeReceived;
		public event EventHandler<TotaltimeEventArgs> TotaltimeReceived;
		public event EventHandler<SpeedEventArgs> SpeedReceived;
		public event EventHandler<DeviceChangedEventArgs>? DeviceConnectionStateChanged;
		public event EventHandler<BytesSentEventArgs> BytesSent;
		public event EventHandler<ObjectSentEventArgs> ObjectSent;
		public event EventHandler<LineSentEventArgs> LineSent;

		public AlgeTimyUsbTimingSettings Settings { get; set; }

		/// <summary>
		/// Wrappers for attached devices, in arrival order. A wrapper is found by reference
		/// equality on its native device, and the list is emptied on Disconnect.
		/// </summary>
		List<AlgeTimyUsbDevice> _connectedDevices = new();

		public AlgeTimyUsb(AlgeTimyUsbTimingSettings settings) {
			Settings = settings;
		}

		ConnectionState _connectionState;
		public ConnectionState ConnectionState {
			get => _connectionState;
			// Raises PropertyChanged on every assignment, even when the value is unchanged.
			// OnConnectionStateChanged additionally raises ConnectionStateChanged.
			set { _connectionState = value; OnPropertyChanged(nameof(ConnectionState)); }
		}

		public void Connect() {
			// Returns when a native connection already exists or the settings are disabled, so
			// repeated calls never start a second connection.
			if (TimyUsb != null) { return; }
			if (!Settings.Enabled) { return; }
			TimyUsb = new();
			TimyUsb.Start();

			// Events
			TimyUsb.LineReceived += timyUsb_LineReceived;
			TimyUsb.DeviceConnected += timyUsb_DeviceConnected;
			TimyUsb.DeviceDisconnected += timyUsb_DeviceDisconnected;
			TimyUsb.RawReceived += timyUsb_RawReceived;
			TimyUsb.HeartbeatReceived += timyUsb_HeartbeatReceived;
			TimyUsb.DeviceNeedsToBeDisconnected += TimyUsb_DeviceNeedsToBeDisconnected;

			// The state stays Connecting until AddDevice sees at least one device.
			OnConnectionStateChanged(ConnectionState.Connecting);

			DeviceConnectionStateChanged?.Invoke(this, new DeviceChangedEventArgs());
			// Registers devices that were attached before the handlers were subscribed. AddDevice
			// ignores a native device already in the list, so a device that is also reported
			// through DeviceConnected is kept only once.
			foreach (var device in TimyUsb.GetConnectedDevices()) {
				AddDevice(device);
			}
		}

		public void Disconnect(bool isReconnect = false) {
			if (TimyUsb == null) return;

			// Events
			TimyUsb.LineReceived -= timyUsb_LineReceived;
			// Handlers are removed before the native object is stopped, so its later callbacks do
			// not reach this instance.
			TimyUsb.DeviceConnected -= timyUsb_DeviceConnected;
			TimyUsb.DeviceDisconnected -= timyUsb_DeviceDisconnected;
			TimyUsb.RawReceived -= timyUsb_RawReceived;
			TimyUsb.HeartbeatReceived -= timyUsb_HeartbeatReceived;
			TimyUsb.DeviceNeedsToBeDisconnected -= TimyUsb_DeviceNeedsToBeDisconnected;

			TimyUsb.Stop();
			TimyUsb.Dispose();
			TimyUsb = null;

			_connectedDevices.Clear();

			// Passing isReconnect as true suppresses the Disconnected state, so a caller that
			// connects again straight away does not report a drop.
			if (!isReconnect) {
				OnConnectionStateChanged(ConnectionState.Disconnected);
			}

			// Raised with no device. Listeners such as the events control skip it; it only tells
			// them that the set of devices changed.
			DeviceConnectionStateChanged?.Invoke(this, new DeviceChangedEventArgs());
		}

		public void Reconnect() {
			Disconnect();
			Connect();
		}

		private void timyUsb_DeviceConnected(object? sender, Alge.DeviceChangedEventArgs e) {
			AddDevice(e.Device);
		}

		/// <summary>
		/// Wraps a native device and registers it once, then sets the state and tells listeners
		/// about the new device and the device count. Last it sends DEVNR?, and
		/// timyUsb_LineReceived stores the serial number from the reply on this wrapper.
		/// </summary>
		private void AddDevice(Alge.TimyUsbDevice timyUsbDevice) {
			AlgeTimyUsbDevice device = new AlgeTimyUsbDevice(timyUsbDevice);

			AlgeTimyUsbDevice existingDevice = _connectedDevices.FirstOrDefault(d => d.NativeDevice == timyUsbDevice);
			if (existingDevice != null) {
				return; // Device exists
			}

			_connectedDevices.Add(device);

			// The count comes from the native object, not from _connectedDevices. For example,
			// with one device attached the count is 1 and the state becomes Connected.
			OnConnectionStateChanged(CountConnectedDevices > 0 ? ConnectionState.Connected : ConnectionState.Connecting);
			DeviceConnectionStateChanged?.Invoke(this, new DeviceChangedEventArgs() { Device = device, Connected = true, CountConnectedDevices = CountConnectedDevices });

			ClientConnectionStateChanged?.Invoke(this, new ClientConnectionStateChangedEventArgs() { ConnectionState = ConnectionState.Connected });

			SendEncapsulated("DEVNR?"); // Get serial number
		}

		private void timyUsb_HeartbeatReceived(object? sender, Alge.HeartbeatReceivedEventArgs e) {
			// The native time string is converted to a time of day by
			// Competition.Time.ParseTimeOfDay before the event is raised.
			HeartbeatReceived?.Invoke(this, new HeartbeatEventArgs(Competition.Time.ParseTimeOfDay(e.Time)));
		}

		private void timyUsb_RawReceived(object? sender, Alge.DataReceivedEventArgs e) {
		}

		private void timyUsb_DeviceDisconnected(object? sender, Alge.DeviceChangedEventArgs e) {
			// A device that is not in the list leaves device null. The events below are still
			// raised, with Device null.
			var device = _connectedDevices.FirstOrDefault(d => d.NativeDevice == e.Device);

			if (device != null) {
				_connectedDevices.Remove(device);
			}

			// With no devices left, the state falls back to Connecting rather than Disconnected,
			// because the native connection keeps running.
			OnConnectionStateChanged(CountConnectedDevices > 0 ? ConnectionState.Connected : ConnectionState.Connecting);
			DeviceConnectionStateChanged?.Invoke(this, new DeviceChangedEventArgs() { Device = device, Connected = false, CountConnectedDevices = CountConnectedDevices });
			ClientConnectionStateChanged?.Invoke(this, new ClientConnectionStateChangedEventArgs() { ConnectionState = ConnectionState.Disconnected });
		}

		private void timyUsb_LineReceived(object? sender, Alge.DataReceivedEventArgs e) {
			// Every line is published raw first, whatever its device or the chosen program.
			LineReceived?.Invoke(this, new LineReceivedEventArgs() { Line = e.Data });

			var device = _connectedDevices.FirstOrDefault(d => d.NativeDevice == e.Device);
			var deviceId = _connectedDevices.IndexOf(device);
			// src starts as the device's 1-based position in the list, or null for a device that
			// is not in the list.
			object src = deviceId >= 0 ? deviceId + 1 : null;

			if (device != null) {
				// Get serial number
				if (e.Data.StartsWith("DEVNR"))
					device.SerialNumber = e.Data.Substring("DEVNR".Length).Trim();

				// For a known device, src becomes its serial number, which is null until its DEVNR
				// reply has arrived. For example, the line "DEVNR 1234" stores "1234", and that
				// same line is then parsed with src "1234".
				src = device.SerialNumber;
			}

			// A program that no case lists is not parsed; only LineReceived was raised for it.
			switch (Settings.Program) {
				case TimyUsbPrograms.Alge_TimyPcTimer:
					AlgeTimyPcTimerTiming.ParseLine(this, e.Data, src);
					break;
				case TimyUsbPrograms.Alge_TimyStopwatch:
					AlgeTimyStopwatchTiming.ParseLine(this, e.Data, src);
					break;
				case TimyUsbPrograms.Alge_TimyBackup:
					AlgeTimyBackupTiming.ParseLine(this, e.Data, src);
					break;
			}
		}

		private void TimyUsb_DeviceNeedsToBeDisconnected(object? sender, Alge.DeviceNeedsToBeDisconnectedEventArgs e) {
			// The message box is modal, so the thread that raised the native event waits until the
			// user closes it.
			MessageBox.Show(Localization.Strings.ReattachTimy, Localization.Strings.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Is 0 when there is no native connection.
		/// </summary>
		public int CountConnectedDevices => TimyUsb?.ConnectedDevicesCount ?? 0;
		public bool UsbEnabled => TimyUsb != null;
		/// <summary>
		/// For example, two devices give "Timy USB (2)", while zero or one give "Timy USB".
		/// </summary>
		public string InfoString => @"Timy USB" + ((CountConnectedDevices > 1) ? $" ({CountConnectedDevices})" : "");

		/// <summary>
		/// Uses the native Send, unlike SendPlain, which uses SendWithoutCarriageReturn. LineSent
		/// is raised even when no native connection exists.
		/// </summary>
		public void SendEncapsulated(string line) {
			TimyUsb?.Send(line);
			LineSent?.Invoke(this, new LineSentEventArgs() { Line = line });
		}
		public void Send(byte[] bytes) { }
		public void Send(byte[] bytes, int startIndex, int length) { }

		public void SendPlain(string line) {
			TimyUsb?.SendWithoutCarriageReturn(line);
		}

		public void PrintLine(string line) {
			// Sends the line with the prefix DTP through SendEncapsulated, so it also shows up in
			// LineSent.
			SendEncapsulated("DTP" + line);
		}

		/// <summary>
		/// These raisers are public so that code holding this instance, such as the parsers it is
		/// passed to, can raise the timing events.
		/// </summary>
		public void OnHeartbeatReceived(HeartbeatEventArgs e) {
			HeartbeatReceived?.Invoke(this, e);
		}
		public void OnChannelStatesReceived(ChannelStatesEventArgs e) {
			ChannelStatesReceived?.Invoke(this, e);
		}
		public void OnImpulseReceived(ImpulseEventArgs e) {
			ImpulseReceived?.Invoke(this, e);
		}
		public void OnStageReceived(StageEventArgs e) {
			StageReceived?.Invoke(this, e);
		}
		public void OnRuntimeReceived(RuntimeEventArgs e) {
			RuntimeReceived?.Invoke(this, e);
		}
		public void OnTotaltimeReceived(TotaltimeEventArgs e) {
			TotaltimeReceived?.Invoke(this, e);
		}
		public void OnPassingReceived(PassingEventArgs e) {
			PassingReceived?.Invoke(this, e);
		}
		public void OnSpeedReceived(SpeedEventArgs e) {
			SpeedReceived?.Invoke(this, e);
		}

		public object GetSettings() {
			return Settings;
		}

		public void OnConnectionStateChanged(ConnectionState newState) {
			// The old state is read before the property is set, so the event can report both
			// states.
			var oldState = this.ConnectionState;
			this.ConnectionState = newState;
			ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(newState, oldState));
		}

		public void Send(object obj) {
			throw new NotSupportedException();
		}

		public void Dispose() { }

		/// <summary>
		/// Resolves the requested assembly whose simple name is "AlgeTimyUsb" (not this library's
		/// own resources) to the platform-specific file in the application folder. Returning null
		/// leaves the load failing as usual.
		/// </summary>
		public static Assembly ResolveAssembly(object? sender, ResolveEventArgs args) {
			if (new AssemblyName(args.Name).Name == "AlgeTimyUsb") {
				// For example, when Environment.IsX64 is true, this names AlgeTimyUsb.x64.dll, and
				// the next line places it in AppContext.BaseDirectory.
				var location = @"AlgeTimyUsb." + (Environment.IsX64 ? "x64" : "x86") + ".dll";
				location = Path.Combine(AppContext.BaseDirectory, location);

				Assembly result;
				if (File.Exists(location)) {
					try {
						result = Assembly.LoadFile(location);
					} catch (Exception e) {
						string msg = @"Error on loading " + Path.GetFileName(location) + ". This application cannot be executed without it. Please make sure that you have Microsoft Visual C++ 2019 Runtime installed.\n\n" + e.Message;
						Logging.Logging.Default?.Log(e, msg);
						MessageBox.Show(msg, @"Error", MessageBoxButton.OK, MessageBoxImage.Warning);
						return null;
					}
					return result;
				} else {
					string msg = @"Unable to find " + Path.GetFileName(location) + ". This application cannot be executed without it.";
					Logging.Logging.Default?.Log(LogTypes.Error, msg);
					MessageBox.Show(msg, @"Error", MessageBoxButton.OK, MessageBoxImage.Warning);
					return null;
				}
			} else {
				return null;
			}
		}
	}
}
