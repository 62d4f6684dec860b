/*
 * One captured camera frame, built from a stored FrameEntity. Its image is loaded on demand
 * through the open competition and released again by setting Image to null. TimestampToUse adds
 * the configured time shift of the camera at CameraIndex, so that frames from different cameras
 * line up on a single timeline.
 */
using IDCamPro.Entities;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IDCamPro.Competition;

[Serializable]
public class FrameViewModel : MarkerViewModel
{
    public int CameraIndex { get; }
    public DateTime ReceivedAt { get; }
    public BitmapSource? Image
    {
        get => _image;
        set
        {
            _image = value;
            OnPropertyChanged(nameof(Image));
        }
    }
    private BitmapSource? _image;
    internal readonly Lock _thisLock = new();

    public FrameViewModel(FrameEntity entity)
    {
        Id = entity.Id;
        CameraIndex = entity.CameraIndex;
        ReceivedAt = entity.ReceivedAt;
        Timestamp = entity.Timestamp;
    }

    public override DateTime TimestampToUse
    {
        get
        {
            var app = (Application.Current as App)!;
            // If CameraIndex is past the end of the camera list, the result is null and the
            // unshifted timestamp is used; index 3 with two cameras gives the raw Timestamp.
            var camera = app.Helper.Config.Value.Cameras
                .Skip(CameraIndex)
                .FirstOrDefault();
            return camera == null
                ? base.TimestampToUse : Timestamp + camera.TimeShift;
        }
    }

    public void LoadImage()
    {
        var app = (Application.Current as App)!;
        // With no open competition nothing is loaded, but the change notice is still raised.
        app.CompetitionDispatcher.Competition?.LoadImage(this);
        OnPropertyChanged(nameof(Image));
    }

    public Bitmap GetBitmap()
    {
        var app = (Application.Current as App)!;
        return app.CompetitionDispatcher.Competition.GetBitmap(this);
    }

    public FramePayloadEntity GetFramePayload()
    {
        var app = (Application.Current as App)!;
        return app.CompetitionDispatcher.Competition.GetPayload(this);
    }

    public void UnloadImage()
    {
        Image = null;
    }

    public override string? ToString()
    {
        return InfoString ?? "";
    }

    /// <summary>
    /// Milliseconds are shown because frames are often only a few milliseconds apart.
    /// </summary>
    public string InfoString =>
        $"{TimestampToUse:yyyy-MM-dd HH:mm:ss.fff} @ Cam {CameraIndex}";

    public string TimelineInfoString => "Frame: " + InfoString;
}
