/*
 * Shows a Timy USB connection's traffic in three list boxes: device connects and disconnects,
 * received data, and sent data. The handlers are attached on Loaded and detached on Unloaded, but
 * only when DataContext is an AlgeTimyUsb, so the subscriptions last as long as the control is on
 * screen. Each entry goes to the top of its list with a time stamp.
 */
using evdaro.Wpf.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.AlgeTimyUsb.Wpf {
	/// <summary>
	/// Interaction logic for AlgeTimyUsbCommunicationAndEventsControl.xaml
	/// </summary>
	public partial class AlgeTimyUsbCommunicationAndEventsControl : UserControl {
		public AlgeTimyUsbCommunicationAndEventsControl() {
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			if (DataContext is not AlgeTimyUsb comm) { return; }

			comm.DeviceConnectionStateChanged += Comm_DeviceConnectionStateChanged;
			comm.BytesReceived += Comm_BytesReceived;
			comm.LineReceived += Comm_LineReceived;
			comm.ObjectReceived += Comm_ObjectReceived;
			comm.BytesSent += Comm_BytesSent;
			comm.LineSent += Comm_LineSent;
			comm.ObjectSent += Comm_ObjectSent;
		}

		private void Comm_DeviceConnectionStateChanged(object? sender, DeviceChangedEventArgs e) {
			// Events with no device, such as those raised by Connect and Disconnect, add no entry.
			if (e.Device == null) { return; }
			AddItemToListBox(ConnectionsListBox, $"Timy #{e.Device.Id} {(e.Connected ? Strings.Connected : Strings.Disconnected)}");
		}

		private void Comm_ObjectSent(object sender, ObjectSentEventArgs e) {
			AddItemToListBox(SentListBox, $"'{e.Object.GetType().Name}' ({e.Object})");
		}

		private void Comm_LineSent(object sender, LineSentEventArgs e) {
			AddItemToListBox(SentListBox, $"'{e.Line}' ({e.Line.Length})");
		}

		private void Comm_BytesSent(object sender, BytesSentEventArgs e) {
			AddItemToListBox(SentListBox, $"'{e.Bytes.Length}' bytes");
		}

		private void Comm_ObjectReceived(object sender, ObjectReceivedEventArgs e) {
			AddItemToListBox(ReceivedListBox, $"'{e.Object.GetType().Name}' ({e.Object})");
		}

		private void Comm_LineReceived(object sender, LineReceivedEventArgs e) {
			AddItemToListBox(ReceivedListBox, $"'{e.Line}' ({e.Line.Length})");
		}

		private void Comm_BytesReceived(object sender, BytesReceivedEventArgs e) {
			AddItemToListBox(ReceivedListBox, $"{e.Bytes.Length} bytes");
		}

		private void AddItemToListBox(ListBox list, string text) {
			// The connection raises events on whatever thread it uses, and ListBox items may only
			// be changed on the UI thread. Invoke marshals the change there and blocks the caller
			// until the item is inserted.
			Dispatcher.Invoke(() => {
				// Inserting at index 0 keeps the newest entry first. The stamp shows hours,
				// minutes, seconds and tenths.
				list.Items.Insert(0, $"{text} @ {DateTime.Now:HH:mm:ss.f}");
			});
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
			if (DataContext is not AlgeTimyUsb comm) return;

			comm.DeviceConnectionStateChanged -= Comm_DeviceConnectionStateChanged;
			comm.BytesReceived -= Comm_BytesReceived;
			comm.LineReceived -= Comm_LineReceived;
			comm.ObjectReceived -= Comm_ObjectReceived;
			comm.BytesSent -= Comm_BytesSent;
			comm.LineSent -= Comm_LineSent;
			comm.ObjectSent -= Comm_ObjectSent;
		}
	}
}
