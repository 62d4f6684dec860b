using System.Windows;
using System.Windows.Media.Imaging;

namespace evdaro.Wpf.Extensions;

public static class ImageExtensions
{
    /// <summary>
    /// The encoded image (JPEG, PNG, ...) as a frozen frame, usable on any thread.
    /// </summary>
    public static BitmapFrame ToBitmapFrame(this byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        frame.Freeze();
        return frame;
    }

    /// <summary>
    /// The encoded image as a GDI+ bitmap that does not depend on the bytes any more.
    /// </summary>
    public static System.Drawing.Bitmap ToBitmap(this byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        using var image = System.Drawing.Image.FromStream(stream);
        return new System.Drawing.Bitmap(image);
    }

    /// <summary>
    /// Writes the bytes as they are to the file.
    /// </summary>
    public static void Save(this byte[] bytes, string filename) => File.WriteAllBytes(filename, bytes);

    /// <summary>
    /// The direction from <paramref name="other"/> to this point in degrees (0 = right, 90 = down
    /// on screen).
    /// </summary>
    public static double GetAngleWith(this Point point, Point other) => Math.Atan2(point.Y - other.Y, point.X - other.X) * 180 / Math.PI;
}
