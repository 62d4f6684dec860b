/*
 * Keeps the observable list of cameras built from the configuration, starts and stops them, and
 * fills in their serial numbers from network discovery. Each discovery event records the device's
 * IP address and MAC address, then runs a background pass that matches MJPEG and H264 cameras by
 * host. StartAsync starts every camera before it begins the discovery search. Removal always stops
 * a camera before dropping it from the list.
 */
using evdaro.Competition;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using evdaro.CameraCapture;
using evdaro.Extensions;
using evdaro.Wpf.Extensions;

namespace IDCamPro.Cameras;

public class CameraDispatcher
{
	private App app;

	public ObservableCollection<Camera> Cameras { get; set; } = [ ];

	private ConcurrentDictionary<string, string> serials = new();

	public CameraDispatcher()
	{
		app = System.Windows.Application.Current as App;
		evdaro.CameraCapture.Discovery.DeviceDiscovery.Instance.DeviceDiscovered += this.OnDeviceDiscovered;
		evdaro.CameraCapture.Discovery.DeviceDiscovery.Instance.SearchFinished += this.OnSearchFinished;
	}

	internal async Task LoadCamerasAsync()
	{
		// Existing cameras are stopped and removed first, so a reload replaces the list instead of
		// adding duplicates.
		await this.StopAllAsync();

		foreach (var camera in app.Helper.Config.Value.Cameras.Select(a => new Camera(a)))
		{
			Cameras.Add(camera);
		}
	}

	private void OnSearchFinished(object? sender, evdaro.CameraCapture.Discovery.SearchFinishedEventArgs? e)
	{
	}

	private void OnDeviceDiscovered(object sender, evdaro.CameraCapture.Discovery.DeviceDiscoveredEventArgs e)
	{
		// Keyed by IP address: if the same address is reported again, the newer MAC address
		// replaces the older one.
		this.serials[e.Device.IpAddress] = e.Device.MacAddress;
		// Each discovery starts a full matching pass in the background; the event handler does not
		// wait for it.
		Task.Run(AssignSerialNumbersInBackground);
	}

	internal void AssignSerialNumbers()
	{
		var found = false;
		// The passes run on pool threads, so they go through a copy of the UI-bound list taken on
		// the dispatcher thread.
		foreach (var camera in app.Dispatcher.Invoke(() => this.Cameras.ToList()))
		{
			switch (camera.Value)
			{
				case evdaro.CameraCapture.Mjpeg.MjpegCamera mjpegCamera:
				{
					// The configured host must equal the discovered IP string exactly, so a
					// hostname never matches.
					if (mjpegCamera.MjpegCameraSettings.Host.IsNotNullOrEmpty()
					    && this.serials.TryGetValue(mjpegCamera.MjpegCameraSettings.Host, out var serial))
					{
						camera.Value.Serialnumber = serial;
						found = true;
					}

					break;
				}
				case evdaro.CameraCapture.H264.H264Camera h264Camera:
				{
					if (h264Camera.H264CameraSettings.Host.IsNotNullOrEmpty()
					    && this.serials.TryGetValue(h264Camera.H264CameraSettings.Host, out var serial))
					{
						camera.Value.Serialnumber = serial;
						found = true;
					}

					break;
				}
			}
		}

		// The state notification is raised at most once per pass, and only when at least one
		// camera was matched.
		if (found)
		{
			app.ExtraState.OnPropertyChanged();
		}
	}

	public async Task StartAsync()
	{
		// Cameras start concurrently, and discovery begins only after all of them have finished
		// starting.
		await Task.WhenAll(this.Cameras.Select(a => a.Value.StartAsync()));
		evdaro.CameraCapture.Discovery.DeviceDiscovery.Instance.BeginSearch();
	}

	internal async Task StopAllAsync()
	{
		// The list is copied because RemoveCameraAsync removes items from the collection being
		// walked.
		foreach (var camera in this.Cameras.ToList())
		{
			await this.RemoveCameraAsync(camera);
		}
	}

	internal async Task AddCameraAsync(CameraSettings settings)
	{
		var camera = new Camera(settings);
		this.Cameras.Add(camera);
		await camera.Value.StartAsync();
	}

	internal async Task RemoveCameraAsync(Camera camera)
	{
		await camera.Value.StopAsync();

		this.Cameras.Remove(camera);
	}

	internal void SyncFrameMarkers()
	{
		// Does nothing when there is no app or no current competition.
		if (this.app?.CompetitionDispatcher?.Competition is not null)
		{
			this.app.CompetitionDispatcher.Competition.SyncCameraFrameMarkers();
		}
	}

	private void AssignSerialNumbersInBackground()
	{
		AssignSerialNumbers();
	}
}
