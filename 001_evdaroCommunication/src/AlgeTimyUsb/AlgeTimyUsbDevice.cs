/*
 * Wraps a native Timy USB device for the rest of the program. AlgeTimyUsb finds the wrapper for an
 * incoming line by comparing native objects by reference. The serial number is filled in later
 * from a DEVNR reply, and two event-argument types carry a wrapper together with connection state
 * or received data.
 */
using evdaro.Communication.Timing.Alge;
using System;

namespace evdaro.Communication.AlgeTimyUsb {
	public class AlgeTimyUsbDevice {
		internal Alge.TimyUsbDevice NativeDevice { get; set; }
		/// <summary>
		/// Reads through NativeDevice, so it needs the native device that the constructor set.
		/// </summary>
		public int Id => NativeDevice.Id;
		private string _serialNumber;
		public string SerialNumber { get => _serialNumber; set => _serialNumber = value; }

		internal AlgeTimyUsbDevice(Alge.TimyUsbDevice nativeDevice) {
			NativeDevice = nativeDevice;
		}
	}

	public class DeviceChangedEventArgs : EventArgs {
		private AlgeTimyUsbDevice _device;
		private bool _connected;
		private int _countConnectedDevices;
		public AlgeTimyUsbDevice Device { get => _device; set => _device = value; }
		public bool Connected { get => _connected; set => _connected = value; }
		public int CountConnectedDevices { get => _countConnectedDevices; set => _countConnectedDevices = value; }
	}

	public class DataReceivedEventArgs : EventArgs {
		private string _data;
		private AlgeTimyUsbDevice _device;
		public string Data { get => _data; set => _data = value; }
		public AlgeTimyUsbDevice Device { get => _device; set => _device = value; }
	}
}
