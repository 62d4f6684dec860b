using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using evdaro.Wpf.Extensions;

namespace evdaro.CameraCapture;

public abstract class CameraFrame
{
    public int Width { get; set; }
    public int Height { get; set; }

    /// <summary>
    /// Gives back what the frame holds outside the managed heap.
    /// </summary>
    public virtual void Free()
    {
    }

    public abstract BitmapSource GetImage();
}

/// <summary>
/// A JPEG frame; its size is read from the JPEG header.
/// </summary>
public class ByteArrayCameraFrame : CameraFrame
{
    public ByteArrayCameraFrame(byte[] bytes)
    {
        Bytes = bytes;
        (Width, Height) = Jpeg.GetSize(bytes);
    }

    public byte[] Bytes { get; }

    public override BitmapSource GetImage() => Bytes.ToBitmapFrame();
}

/// <summary>
/// A frame of raw BGR (24 bit) or BGRA (32 bit) pixels, copied into a pinned buffer that is held
/// until Free.
/// </summary>
public class MemoryCameraFrame : CameraFrame
{
    private GCHandle _buffer;

    public MemoryCameraFrame(IntPtr pixels, int width, int height, int stride, int bitCount)
    {
        Width = width;
        Height = height;
        Stride = stride;
        BitCount = bitCount;
        BufferSize = stride * height;
        var buffer = new byte[BufferSize];
        Marshal.Copy(pixels, buffer, 0, BufferSize);
        _buffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
    }

    public IntPtr Data => _buffer.IsAllocated ? _buffer.AddrOfPinnedObject() : IntPtr.Zero;
    public int BufferSize { get; }
    public int Stride { get; }
    public int BitCount { get; }

    public override void Free()
    {
        if (_buffer.IsAllocated)
            _buffer.Free();
    }

    public override BitmapSource GetImage()
    {
        var image = BitmapSource.Create(Width, Height, 96, 96, BitCount == 24 ? PixelFormats.Bgr24 : PixelFormats.Bgra32, null, Data, BufferSize, Stride);
        image.Freeze();
        return image;
    }

    public byte[] GetJpegBytes(int quality) => Jpeg.Encode(GetImage(), quality);
}

internal static class Jpeg
{
    /// <summary>
    /// Width and height from the JPEG's start-of-frame header (0, 0 when there is none).
    /// </summary>
    public static (int Width, int Height) GetSize(byte[] bytes)
    {
        for (int i = 2; i + 8 < bytes.Length && bytes[i] == 0xFF;)
        {
            var marker = bytes[i + 1];
            if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                return ((bytes[i + 7] << 8) | bytes[i + 8], (bytes[i + 5] << 8) | bytes[i + 6]);
            i += 2 + ((bytes[i + 2] << 8) | bytes[i + 3]);
        }
        return (0, 0);
    }

    public static bool IsJpeg(byte[] bytes) => bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8;

    public static byte[] Encode(BitmapSource image, int quality = 90)
    {
        var encoder = new JpegBitmapEncoder { QualityLevel = quality };
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }
}
