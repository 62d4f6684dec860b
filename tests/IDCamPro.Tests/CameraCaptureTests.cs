/*
 * Tests that cameras hand on their frames: an MJPEG camera reading from a small HTTP server on a
 * loopback socket, a file camera reading a temporary folder, and a frame buffer that frees frame
 * memory when cleared. Collect subscribes to FrameReceived before StartAsync, keeps frames up to a
 * given count and completes a TaskCompletionSource once that count is reached. The tests wait on
 * that result, stop the camera, then compare the collected bytes and sizes.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using evdaro.CameraCapture;
using evdaro.CameraCapture.File;
using evdaro.CameraCapture.Mjpeg;
using evdaro.Communication;
using IDCamPro.Cameras;

namespace IDCamPro.Tests;

/// <summary>
/// J3, J4: cameras deliver their frames.
/// </summary>
public class CameraCaptureTests
{
    /// <summary>
    /// A JPEG's markers (start, frame header with the size, scan, end) around filler scan bytes:
    /// the cameras hand frames on without decoding them.
    /// </summary>
    private static byte[] Jpeg(int width, int height, byte fill) =>
    [
        0xFF, 0xD8,
        0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
        0xFF, 0xC0, 0x00, 0x11, 0x08, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1,
        0xFF, 0xDA, 0x00, 0x0C, 3, 1, 0, 2, 0x11, 3, 0x11, 0, 0x3F, 0,
        fill, fill, fill, fill,
        0xFF, 0xD9
    ];

    private static List<ByteArrayCameraFrame> Collect(CameraCaptureBase camera, int count, TaskCompletionSource<bool> done)
    {
        var frames = new List<ByteArrayCameraFrame>();
        camera.FrameReceived += (_, e) =>
        {
            // Frames can be raised from the camera's own thread, so the list is locked; frames
            // past the count are dropped so later frames cannot change what the assertions see.
            lock (frames)
            {
                if (frames.Count < count)
                    frames.Add((ByteArrayCameraFrame)e.Frame);
                // This stays true for every later frame, so TrySetResult, not SetResult, avoids an
                // exception on the repeated calls.
                if (frames.Count == count)
                    done.TrySetResult(true);
            }
        };
        return frames;
    }

    [Fact]
    public async Task MjpegCameraReadsTheFramesOfAnHttpStream()
    {
        var first = Jpeg(640, 480, 1);
        var second = Jpeg(1280, 720, 2);
        // Port 0 makes the system pick a free port, read back from LocalEndpoint when the camera
        // is created.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var serving = Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            // Reads and discards the request headers up to the blank line before answering.
            while (reader.ReadLine() is { Length: > 0 }) { }
            void Write(string text) => stream.Write(Encoding.ASCII.GetBytes(text));
            Write("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
            // The first part carries a Content-Length and the second does not, so the test covers
            // a part with and a part without a length header.
            Write($"--frame\r\nContent-Type: image/jpeg\r\nContent-Length: {first.Length}\r\n\r\n");
            stream.Write(first);
            Write("\r\n--frame\r\nContent-Type: image/jpeg\r\n\r\n");
            stream.Write(second);
            Write("\r\n");
            // Keeps the connection open so the camera is still Connected when the test checks its
            // state.
            Thread.Sleep(3000);
        });

        var camera = CameraCaptureBase.Create(new MjpegCameraSettings { Host = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port });
        var done = new TaskCompletionSource<bool>();
        var frames = Collect(camera, 2, done);
        try
        {
            await camera.StartAsync();
            done.Wait();
            Assert.Equal(ConnectionState.Connected, camera.ConnectionState);
        }
        finally
        {
            await camera.StopAsync();
            listener.Stop();
        }

        // After StopAsync the camera must report Disconnected even though the server side is still
        // sleeping.
        Assert.Equal(ConnectionState.Disconnected, camera.ConnectionState);
        Assert.Equal([first, second], frames.Select(f => f.Bytes));
        Assert.Equal([(640, 480), (1280, 720)], frames.Select(f => (f.Width, f.Height)));
    }

    [Fact]
    public async Task FileCameraPlaysTheImagesOfAFolderInTurn()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var a = Jpeg(320, 240, 1);
        var b = Jpeg(160, 120, 2);
        File.WriteAllBytes(Path.Combine(folder, "a.jpg"), a);
        // The upper-case extension and the text file check which files are played: only the two
        // images show up in the frames.
        File.WriteAllBytes(Path.Combine(folder, "b.JPEG"), b);
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not an image");

        // At 100 frames per second the three frames come within a few tens of milliseconds.
        var camera = CameraCaptureBase.Create(new FileImageSettings { Path = folder, FramesPerSecond = 100 });
        var done = new TaskCompletionSource<bool>();
        // Asking for three frames from two images shows playback wraps round to the first image
        // again, as the a, b, a check below expects.
        var frames = Collect(camera, 3, done);
        try
        {
            await camera.StartAsync();
            done.Wait();
        }
        finally
        {
            await camera.StopAsync();
            Directory.Delete(folder, true);
        }

        Assert.Equal([a, b, a], frames.Select(f => f.Bytes));
        Assert.Equal((160, 120), (frames[1].Width, frames[1].Height));
    }

    [Fact]
    public void FrameBuffer_ClearedForAnotherCompetition_FreesItsFrames()
    {
        // The test only checks the frame's Data pointer after clearing, not the pixel contents.
        var pixels = GCHandle.Alloc(new byte[12], GCHandleType.Pinned);
        var frame = new MemoryCameraFrame(pixels.AddrOfPinnedObject(), 2, 2, 6, 24);
        pixels.Free();
        // Their constructors read a WPF image and the WPF App.
        var buffered = (Cameras.CameraFrame)RuntimeHelpers.GetUninitializedObject(typeof(Cameras.CameraFrame));
        buffered.Frame = frame;
        // FrameBuffer is also made without its constructor, so the lock and the frame list it uses
        // are set by hand before ClearFramesOnCompetition runs.
        var buffer = (FrameBuffer)RuntimeHelpers.GetUninitializedObject(typeof(FrameBuffer));
        buffer.bufferLock = new();
        buffer.Frames = [buffered];

        buffer.ClearFramesOnCompetition(null);

        Assert.Empty(buffer.Frames);
        // Data becoming IntPtr.Zero shows the buffer released the frame's memory, not only dropped
        // it from the list.
        Assert.Equal(IntPtr.Zero, frame.Data);
    }
}
