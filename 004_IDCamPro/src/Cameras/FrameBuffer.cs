/*
 * Holds recently received frames for a configured time, and every access goes through bufferLock
 * because several threads use the list. Start creates a cancellation source and two loops: one
 * purges expired frames every 100 ms, and the other raises InformationString changes every 500 ms.
 * Stop cancels that source, and each loop exits at its next check. While the recorder is active,
 * incoming frames go to it instead of the buffer.
 */
using System.Collections.Concurrent;
using evdaro.Wpf;
using evdaro.CameraCapture;

namespace IDCamPro.Cameras;

public class FrameBuffer : NotifyPropertyChanged
{
	private CancellationTokenSource source;

	private App app;
	internal Lock bufferLock = new ();

	private int purgedCount;

	public List<CameraFrame> Frames { get; set; } = [ ];

	public FrameBuffer()
	{
		this.app = System.Windows.Application.Current as App;
	}

	public void Start()
	{
		// Start must run before Stop, because the source only exists from here on.
		this.source = new CancellationTokenSource();
		{
			var task = new Task(() => this.PurgeLoop());
			task.Start();
		}
		{
			var task = new Task(() => this.NotifyLoop());
			task.Start();
		}
	}

	public void Stop()
	{
		this.source.Cancel();
	}

	internal void ClearFramesOnCompetition(Competition.Competition competition)
	{
		this.TakeFrames().ForEach(a => a.Free());
	}

	private void PurgeLoop()
	{
		while (true)
		{
			if (this.source.Token.IsCancellationRequested)
			{
				break;
			}

			var now = DateTime.Now;
			List<CameraFrame> remove;

			using (this.bufferLock.EnterScope())
			{
				// Example: with a BufferTime of 5 s, a frame received 6 s ago is removed, while
				// one received 4 s ago stays.
				remove = this.Frames
					.Where(a => now.Subtract(a.ReceivedAt) > this.app.Helper.Config.Value.BufferTime).ToList();
				this.Frames.RemoveAll(a => remove.Contains(a));
			}

			this.purgedCount = remove.Count;

			// Frames are freed outside the lock, so AddFrame is not blocked while resources are
			// released.
			remove.ForEach(a => a.Free());

			Thread.Sleep(100);
		}
	}


	private void NotifyLoop()
	{
		while (true)
		{
			if (this.source.Token.IsCancellationRequested)
			{
				break;
			}

			this.OnPropertyChanged(nameof(this.InformationString));

			Thread.Sleep(500);
		}
	}

	internal void AddFrame(CameraFrame frame)
	{
		if (app.FrameRecorder.IsRecording)
		{
			app.FrameRecorder.RecordFrame(frame);
		}
		else
		{
			using (this.bufferLock.EnterScope())
			{
				this.Frames.Add(frame);
			}
		}
	}

	internal List<CameraFrame> TakeFrames()
	{
		using (this.bufferLock.EnterScope())
		{
			// The caller takes ownership of the returned frames; the buffer is emptied in the same
			// locked step.
			var result = this.Frames.ToList();
			this.Frames.Clear();
			return result;
		}
	}

	public string InformationString
	{
		get
		{
			// The lock keeps the count consistent with concurrent purges and additions.
			using var scope = this.bufferLock.EnterScope();
			return $"{this.Frames.Count} frames";
		}
	}
}
