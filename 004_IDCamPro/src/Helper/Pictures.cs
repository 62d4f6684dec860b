using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IDCamPro.Helper;

/// <summary>
/// Pictures of what the screen shows.
/// </summary>
public static class Pictures
{
    /// <summary>
    /// The element as it is drawn now, at its rendered size.
    /// </summary>
    public static BitmapSource CopyAsBitmap(this FrameworkElement element)
    {
        var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(element.ActualWidth)), Math.Max(1, (int)Math.Ceiling(element.ActualHeight)), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// Writes the picture as a PNG file.
    /// </summary>
    public static void Save(this BitmapSource bitmap, string filename)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = File.Create(filename);
        encoder.Save(stream);
    }
}
