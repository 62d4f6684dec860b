// Stand-in for BitmapSourceConverter of OpenCvSharp4.WpfExtensions (not served): copies the pixels of an
// 8-bit WPF bitmap into a Mat and back (Gray8 <-> 1 channel, Bgr24 <-> 3, Bgra32 <-> 4; other formats
// are converted to Bgr24 first).
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions;

public static class BitmapSourceConverter
{
    public static Mat ToMat(BitmapSource source)
    {
        if (source.Format != PixelFormats.Gray8 && source.Format != PixelFormats.Bgr24 && source.Format != PixelFormats.Bgra32)
            source = new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0);

        var type = source.Format == PixelFormats.Gray8 ? MatType.CV_8UC1
            : source.Format == PixelFormats.Bgr24 ? MatType.CV_8UC3
            : MatType.CV_8UC4;
        var mat = new Mat(source.PixelHeight, source.PixelWidth, type);
        var stride = (int)mat.Step();
        source.CopyPixels(Int32Rect.Empty, mat.Data, stride * mat.Rows, stride);
        return mat;
    }

    public static BitmapSource ToBitmapSource(this Mat mat)
    {
        // Only 8-bit Mats convert in this stub, while OpenCvSharp's converter also takes 16-bit
        // images.
        if (mat.Depth() != MatType.CV_8U)
            throw new ArgumentException($"Only 8-bit images convert, not {mat.Type()}.", nameof(mat));

        var format = mat.Channels() switch
        {
            1 => PixelFormats.Gray8,
            3 => PixelFormats.Bgr24,
            4 => PixelFormats.Bgra32,
            _ => throw new ArgumentException($"{mat.Channels()} channels do not convert.", nameof(mat)),
        };
        var stride = (int)mat.Step();
        return BitmapSource.Create(mat.Width, mat.Height, 96, 96, format, null, mat.Data, stride * mat.Rows, stride);
    }
}
