using evdaro.Competition;
using evdaro.Logging;
using evdaro.Wpf;
using IDCamPro.Competition;
using IDCamPro.Entities;

namespace IDCamPro.Cameras;

/// <summary>
/// Records camera frames into the competition around record markers: a start takes the
/// pre-trigger frames from the frame buffer, then every frame goes to the competition until the
/// marker's End (or its stop), and the recording is stored with its begin and end.
/// </summary>
public class FrameRecorder : NotifyPropertyChanged
{
	private sealed class ActiveRecording
	{
		public required RecordMarkerViewModel Marker { get; init; }
		public required Time Begin { get; set; }
		public Time? End { get; set; }
		public Time? LastFrame { get; set; }
	}

	private readonly App app;
	private readonly Lock recordingsLock = new();
	private readonly List<ActiveRecording> activeRecordings = [ ];
	private CancellationTokenSource? source;
	private Competition.Competition? competition;

	/// <summary>
	/// While a restart is scheduled, no recording starts before this time of day.
	/// </summary>
	public Time? AllowRecordingBeginsAt { get; set; }

	public bool IsAllowRecordingScheduled { get; set; }

	public bool IsRecording
	{
		get
		{
			using (this.recordingsLock.EnterScope())
			{
				return this.activeRecordings.Count > 0;
			}
		}
	}

	public FrameRecorder()
	{
		this.app = System.Windows.Application.Current as App;
	}

	public void SetCompetition(Competition.Competition? competition)
	{
		this.FinishAll();
		this.competition = competition;
	}

	/// <summary>
	/// Starts the loop that ends the recordings whose End has passed, also when no frame arrives.
	/// </summary>
	public void Start()
	{
		this.source?.Cancel();
		this.source = new CancellationTokenSource();
		var token = this.source.Token;
		Task.Run(async () =>
		{
			while (!token.IsCancellationRequested)
			{
				this.FinishEnded(Clock.Now);
				await Task.Delay(100);
			}
		});
	}

	public void ScheduleAllowRecordingAt(Time time)
	{
		this.AllowRecordingBeginsAt = time;
		this.IsAllowRecordingScheduled = true;
	}

	public void ResetScheduledAllowRecording()
	{
		this.IsAllowRecordingScheduled = false;
		this.AllowRecordingBeginsAt = null;
	}

	/// <summary>
	/// Stores the marker and starts recording, unless recording waits for its scheduled restart
	/// or the disk is below the stop threshold; the marker is stored whenever a competition is open.
	/// </summary>
	public RecordMarkerViewModel EnqueueStartRecording(RecordMarkerEntity marker)
	{
		var target = this.competition;
		if (target == null)
		{
			return this.app.Mapper.Map<RecordMarkerViewModel>(marker);
		}

		if (this.app.Helper.Config.Value.ShowNextRecordingMode != ShowNextRecordingModes.None)
		{
			target.ShowNextFrame = true;
		}

		var viewModel = target.AddRecordMarker(marker);
		if (!this.IsRecordingAllowed(target))
		{
			return viewModel;
		}

		// The recording is active before the pre-trigger frames are taken, so the frames that
		// arrive meanwhile go to the recorder and not back into the buffer.
		var recording = new ActiveRecording { Marker = viewModel, Begin = Time.FromDateTime(marker.Timestamp), End = marker.End };
		using (this.recordingsLock.EnterScope())
		{
			this.activeRecordings.Add(recording);
		}

		var frames = this.app.FrameBuffer.TakeFrames();
		if (frames.Count > 0)
		{
			using (this.recordingsLock.EnterScope())
			{
				recording.Begin = frames.Min(f => f.Timestamp)!;
				recording.LastFrame ??= frames.Max(f => f.Timestamp);
			}
		}

		this.OnPropertyChanged(nameof(this.IsRecording));
		this.Store(target, frames);
		return viewModel;
	}

	/// <summary>
	/// Ends the recording that the marker started, at the marker's End (set by the caller) or
	/// else now, and stores the marker's End.
	/// </summary>
	public void EnqueueStopRecording(RecordMarkerViewModel marker)
	{
		ActiveRecording? recording;
		using (this.recordingsLock.EnterScope())
		{
			recording = this.activeRecordings.FirstOrDefault(r => r.Marker == marker);
			if (recording != null)
			{
				recording.End = marker.End ?? Clock.Now;
			}
		}

		if (recording != null)
		{
			this.competition?.UpdateRecord(marker);
			this.FinishEnded(Clock.Now);
		}
	}

	/// <summary>
	/// A frame that arrives while recording: stored in the competition.
	/// </summary>
	public void RecordFrame(CameraFrame frame)
	{
		var target = this.competition;
		if (target != null)
		{
			this.Store(target, [ frame ]);
			using (this.recordingsLock.EnterScope())
			{
				this.activeRecordings.ForEach(r => r.LastFrame = frame.Timestamp);
			}
		}
		else
		{
			frame.Free();
		}

		this.FinishEnded(frame.Timestamp);
	}

	/// <summary>
	/// Stores the whole frame buffer as one recording.
	/// </summary>
	public Task SaveBulkRecordAsync()
	{
		return Task.Run(() =>
		{
			var target = this.competition;
			if (target == null)
			{
				return;
			}

			var frames = this.app.FrameBuffer.TakeFrames();
			if (frames.Count == 0)
			{
				return;
			}

			var begin = frames.Min(f => f.Timestamp)!;
			this.Store(target, frames);
			target.AddRecording(new RecordingViewModel
			{
				Timestamp = begin.ToDateTime(),
				Begin = begin,
				End = frames.Max(f => f.Timestamp)
			});
		});
	}

	private bool IsRecordingAllowed(Competition.Competition target)
	{
		if (this.IsAllowRecordingScheduled && this.AllowRecordingBeginsAt != null && Clock.Now < this.AllowRecordingBeginsAt)
		{
			this.app.Log?.Log(LogTypes.Warning, $"Recording waits for the restart time {this.AllowRecordingBeginsAt}.");
			return false;
		}

		var stopBelow = this.app.Helper.Settings.Value.CheckDiskspaceStopRecordingBelowGigabytes;
		if (stopBelow != null)
		{
			var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(target.Filename))!);
			if (drive.AvailableFreeSpace / (1024.0 * 1024 * 1024) < stopBelow)
			{
				this.app.Log?.Log(LogTypes.Critical, $"Not recording: less than {stopBelow} GB free on {drive.Name}.");
				return false;
			}
		}

		return true;
	}

	private void Store(Competition.Competition target, List<CameraFrame> frames)
	{
		if (frames.Count == 0)
		{
			return;
		}

		target.RecordFrames(frames.Select(f => new FrameEntity(f)).ToList(), frames.Select(f => new FramePayloadEntity(f)).ToList());
		frames.ForEach(f => f.Free());
	}

	private void FinishEnded(Time now)
	{
		List<ActiveRecording> ended;
		using (this.recordingsLock.EnterScope())
		{
			ended = this.activeRecordings.Where(r => r.End != null && now >= r.End).ToList();
			this.activeRecordings.RemoveAll(ended.Contains);
		}

		ended.ForEach(this.Finish);
		if (ended.Count > 0)
		{
			this.OnPropertyChanged(nameof(this.IsRecording));
		}
	}

	private void FinishAll()
	{
		List<ActiveRecording> open;
		using (this.recordingsLock.EnterScope())
		{
			open = this.activeRecordings.ToList();
			this.activeRecordings.Clear();
		}

		open.ForEach(this.Finish);
	}

	private void Finish(ActiveRecording recording)
	{
		this.competition?.AddRecording(new RecordingViewModel
		{
			Timestamp = recording.Marker.Timestamp,
			Begin = recording.Begin,
			End = recording.LastFrame ?? recording.End
		});
	}
}
