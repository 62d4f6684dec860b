/*
 * Plays still images as a camera. StartAsync lists the files once, then a background loop reads
 * each file in turn, makes it a JPEG frame and raises it, pausing between frames. StopAsync
 * cancels the loop through the shared cancellation source and waits for it, so a restart first
 * waits for the old loop to end. AddInfo only stores a text and its end time; the loop checks it
 * on each frame and, while it holds, redraws the frame with the text through the UI thread's
 * dispatcher.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using evdaro.Communication;
using evdaro.Wpf.Extensions;

namespace evdaro.CameraCapture.File;

[Serializable]
public class FileImageSettings : ICameraCaptureSettings
{
    /// <summary>
    /// An image file, or a folder whose images (.jpg, .jpeg, .png, .bmp) are shown in name order.
    /// </summary>
    public string Path { get; set; } = "";

    /// <summary>
    /// PlayAsync raises values below 0.1 to 0.1, so zero or a negative rate gives one frame every
    /// ten seconds instead of a division by zero.
    /// </summary>
    public double FramesPerSecond { get; set; } = 25;

    public override string ToString() => Path;
}

/// <summary>
/// A camera that plays image files as frames, over and over, at FramesPerSecond. Frames are
/// JPEG; other images, and frames while an info text is shown, are drawn and encoded anew.
/// </summary>
public class FileImage : CameraCaptureBase
{
    private static readonly string[] Extensions = [".jpg", ".jpeg", ".png", ".bmp"];

    private CancellationTokenSource? _cancellation;
    private Task _playing = Task.CompletedTask;
    /// <summary>
    /// Text and its end time, null until AddInfo is first called; an expired entry stays here but
    /// is ignored by PlayAsync.
    /// </summary>
    private (string Text, DateTime Until)? _info;

    public FileImage(FileImageSettings settings)
    {
        Settings = settings;
    }

    public FileImageSettings Settings { get; }

    /// <summary>
    /// Writes the text onto the frames for the given time.
    /// </summary>
    public void AddInfo(string text, TimeSpan duration) => _info = (text, DateTime.Now + duration);

    public override async Task StartAsync()
    {
        await StopAsync();
        // A folder gives its files whose lowercased extension is in Extensions, sorted; an
        // existing file is used whatever its extension; anything else gives an empty list.
        var files = Directory.Exists(Settings.Path)
            ? Directory.GetFiles(Settings.Path).Where(f => Extensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant())).Order().ToList()
            : System.IO.File.Exists(Settings.Path) ? [Settings.Path] : [];
        if (files.Count == 0)
        {
            Logging.Logging.Default?.Log(Logging.LogTypes.Warning, "No images in " + Settings.Path);
            SetConnectionState(ConnectionState.Disconnected);
            return;
        }

        // The field is what StopAsync takes and cancels; the local keeps this run's token for the
        // loop.
        var cancellation = _cancellation = new CancellationTokenSource();
        SetConnectionState(ConnectionState.Connected);
        _playing = Task.Run(() => PlayAsync(files, cancellation.Token));
    }

    public override async Task StopAsync()
    {
        var cancellation = Interlocked.Exchange(ref _cancellation, null);
        if (cancellation == null)
            return;
        cancellation.Cancel();
        // The loop raises frames synchronously, so once it has ended no frame of it follows the
        // Disconnected state; PlayAsync swallows the cancellation, so this await does not throw.
        await _playing;
        SetConnectionState(ConnectionState.Disconnected);
    }

    private async Task PlayAsync(List<string> files, CancellationToken token)
    {
        // Example: 25 fps gives 0.04 s, 0 gives 1 / 0.1 = 10 s. The delay comes after each frame's
        // reading and drawing, so the real rate is somewhat lower.
        var interval = TimeSpan.FromSeconds(1 / Math.Max(Settings.FramesPerSecond, 0.1));
        try
        {
            // The modulo wraps i back to 0, so the files repeat endlessly; the list is fixed at
            // start.
            for (int i = 0; !token.IsCancellationRequested; i = (i + 1) % files.Count)
            {
                var bytes = await System.IO.File.ReadAllBytesAsync(files[i], token);
                var info = _info is { } shown && shown.Until > DateTime.Now ? shown.Text : null;
                // JPEG bytes pass unchanged only while no info is shown; PNG and BMP files are
                // re-encoded on every frame.
                if (info != null || !Jpeg.IsJpeg(bytes))
                    bytes = Draw(bytes, info);
                OnFrameReceived(new ByteArrayCameraFrame(bytes));
                await Task.Delay(interval, token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Any other failure, such as a file removed while playing, ends the loop;
            // _cancellation stays set, so a later StopAsync still cancels and awaits normally.
            Logging.Logging.Default?.Log(ex, "Image camera " + Settings.Path);
            SetConnectionState(ConnectionState.Disconnected);
        }
    }

    /// <summary>
    /// The image as JPEG, with the text in its top left corner (drawn on the UI thread).
    /// </summary>
    private static byte[] Draw(byte[] bytes, string? text)
    {
        byte[] Render()
        {
            var image = bytes.ToBitmapFrame();
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(image, new Rect(0, 0, image.PixelWidth, image.PixelHeight));
                if (text != null)
                {
                    // Font size is a twentieth of the image height but at least 12: 720 pixels
                    // give 36, 200 give 12. The black box is the text's size plus a margin of 5
                    // pixels left and right and 3 top and bottom.
                    var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), Math.Max(12, image.PixelHeight / 20.0), Brushes.White, 1);
                    context.DrawRectangle(Brushes.Black, null, new Rect(0, 0, formatted.Width + 10, formatted.Height + 6));
                    context.DrawText(formatted, new Point(5, 3));
                }
            }
            var target = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            target.Render(visual);
            return Jpeg.Encode(target);
        }

        // Without a WPF application Render runs on the loop's thread; otherwise Invoke blocks the
        // loop until the UI thread has drawn the frame.
        var dispatcher = Application.Current?.Dispatcher;
        return dispatcher == null ? Render() : dispatcher.Invoke(Render);
    }
}
