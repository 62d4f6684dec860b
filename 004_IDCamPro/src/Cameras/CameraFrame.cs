/*
 * Wraps one captured frame with its camera index, a local receive time and a competition clock
 * timestamp. It can produce bytes for the frame and release its resources.
 */
using evdaro.Competition;
using System.Windows.Media.Imaging;
using evdaro.CameraCapture;
using OpenCvSharp;

namespace IDCamPro.Cameras;

public class CameraFrame
{
	public int CameraIndex { get; set; }
	public evdaro.CameraCapture.CameraFrame Frame { get; set; }
	public BitmapSource Image { get; set; }
	/// <summary>
	/// The wall-clock receive time is what FrameBuffer compares against BufferTime when it purges
	/// frames.
	/// </summary>
	public DateTime ReceivedAt { get; set; }
	public evdaro.Competition.Time Timestamp { get; }

	public string DimensionString
	{
		get
		{
			if (this.Frame is null)
			{
				// An empty string is shown when no frame is attached.
				return "";
			}

			return $"{this.Frame.Width}x{this.Frame.Height}";
		}
	}
	public CameraFrame(Camera camera, evdaro.CameraCapture.CameraFrame frame, int cameraIndex)
	{
		this.ReceivedAt = DateTime.Now;
		this.Timestamp = Clock.Now;
		this.CameraIndex = cameraIndex;
		this.Frame = frame;
		this.Frame.Width = frame.Width > 0 ? frame.Width : (int)(this.Image?.Width ?? 0);
		this.Frame.Height = frame.Height > 0 ? frame.Height : (int)(this.Image?.Height ?? 0);
	}

	/// <summary>
	/// Releases the underlying frame; FrameBuffer calls this when frames are purged or cleared.
	/// </summary>
	public void Free()
	{
		this.Frame.Free();
	}

	internal Span<byte> GetFrameBytes(int quality)
	{
		// Byte-array frames are returned as they are, so quality is ignored for them. Memory
		// frames are encoded to JPEG at the given quality.
		if (this.Frame is ByteArrayCameraFrame frame)
		{
			return frame.Bytes;
		}

		if (this.Frame is MemoryCameraFrame memoryFrame)
		{
			return memoryFrame.GetJpegBytes(quality);
		}

		// Any other frame type throws.
		throw new NotSupportedException();
	}
}
