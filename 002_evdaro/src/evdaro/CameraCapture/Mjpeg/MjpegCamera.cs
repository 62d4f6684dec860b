/*
 * Reads a multipart MJPEG stream on a background task and raises each part as a JPEG frame.
 * StartAsync stops any running reader, then ReceiveAsync opens the stream, sets Connected once the
 * response headers arrive and feeds ReadFramesAsync, which parses part headers and bodies byte by
 * byte. StopAsync cancels through the shared cancellation source and waits for the reader. A
 * failure or the end of the stream leaves the camera Disconnected without another attempt.
 */
using System.Runtime.CompilerServices;
using System.Text;
using evdaro.Communication;

namespace evdaro.CameraCapture.Mjpeg;

[Serializable]
public class MjpegCameraSettings : ICameraCaptureSettings
{
    /// <summary>
    /// The camera's address (its MJPEG stream /axis-cgi/mjpg/video.cgi is read) or the stream's URL.
    /// </summary>
    public string Host { get; set; } = "";

    public override string ToString() => Host;
}

/// <summary>
/// Reads a multipart MJPEG stream over HTTP; each part is a JPEG frame.
/// </summary>
public class MjpegCamera : CameraCaptureBase
{
    private CancellationTokenSource? _cancellation;
    private Task _receiving = Task.CompletedTask;

    public MjpegCamera(MjpegCameraSettings settings)
    {
        MjpegCameraSettings = settings;
    }

    public MjpegCameraSettings MjpegCameraSettings { get; }

    public void OpenBrowser() => IpCamera.OpenBrowser(MjpegCameraSettings.Host);

    public override Task<string> GetSerialnumberAsync() => IpCamera.GetSerialnumberAsync(MjpegCameraSettings.Host);

    public override async Task StartAsync()
    {
        await StopAsync();
        // The field is what StopAsync takes and cancels; the local keeps this run's token for the
        // reader.
        var cancellation = _cancellation = new CancellationTokenSource();
        SetConnectionState(ConnectionState.Connecting);
        _receiving = Task.Run(() => ReceiveAsync(cancellation.Token));
    }

    public override async Task StopAsync()
    {
        var cancellation = Interlocked.Exchange(ref _cancellation, null);
        if (cancellation == null)
            return;
        cancellation.Cancel();
        await _receiving;
        SetConnectionState(ConnectionState.Disconnected);
    }

    private async Task ReceiveAsync(CancellationToken token)
    {
        try
        {
            // Infinite timeout because the body is an endless stream; only the token ends it.
            using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            // ResponseHeadersRead returns once the headers are in, without waiting for the body to
            // complete.
            using var response = await client.GetAsync(IpCamera.GetUri(MjpegCameraSettings.Host, "http", "/axis-cgi/mjpg/video.cgi"), HttpCompletionOption.ResponseHeadersRead, token);
            response.EnsureSuccessStatusCode();
            // Buffered because ReadFramesAsync reads a single byte at a time.
            await using var stream = new BufferedStream(await response.Content.ReadAsStreamAsync(token));
            SetConnectionState(ConnectionState.Connected);
            await foreach (var jpeg in ReadFramesAsync(stream, token))
                OnFrameReceived(new ByteArrayCameraFrame(jpeg));
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            // Only failures while not stopping are logged; the state then falls through to
            // Disconnected below.
            Logging.Logging.Default?.Log(Logging.LogTypes.Warning, "MJPEG camera " + MjpegCameraSettings.Host + ": " + ex.Message);
        }
        catch (Exception)
        {
            // A cancelled reader leaves the state alone, as StopAsync sets Disconnected after
            // awaiting it.
            return;
        }
        SetConnectionState(ConnectionState.Disconnected);
    }

    /// <summary>
    /// The JPEG of each part: as many bytes as its Content-Length header says, or up to the
    /// JPEG's end marker where there is none.
    /// </summary>
    private static async IAsyncEnumerable<byte[]> ReadFramesAsync(Stream stream, [EnumeratorCancellation] CancellationToken token)
    {
        // One reused single-byte buffer; -1 stands for the end of the stream.
        var one = new byte[1];
        async Task<int> ReadByteAsync() => await stream.ReadAsync(one, token) == 1 ? one[0] : -1;

        while (true)
        {
            // Stays -1 when the part has no Content-Length header.
            int length = -1;
            bool headers = false;
            while (true)
            {
                var line = new StringBuilder();
                int b;
                // Each byte becomes one char; the trailing carriage return is removed by Trim
                // below.
                while ((b = await ReadByteAsync()) is not ('\n' or -1))
                    line.Append((char)b);
                // The stream ended inside the headers, so the sequence ends without a partial
                // frame.
                if (b == -1)
                    yield break;

                var text = line.ToString().Trim();
                if (text.Length == 0)
                {
                    if (headers)
                        break;
                    continue;
                }
                // A boundary line (starting with --) clears the flag, so a blank line straight
                // after it is skipped; any other line makes the next blank line end the headers.
                headers = !text.StartsWith("--");
                // Example: "Content-Length: 12345" gives 12345 from what follows the 15-character
                // prefix; a value that is not a number throws and ends ReceiveAsync.
                if (text.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(text[15..].Trim());
            }

            if (length >= 0)
            {
                var jpeg = new byte[length];
                // Throws if the stream ends before length bytes arrive, which ReceiveAsync logs.
                await stream.ReadExactlyAsync(jpeg, token);
                yield return jpeg;
                continue;
            }

            // Without a length, bytes are collected up to the FF D9 end-of-image marker.
            var bytes = new List<byte>();
            int current;
            while ((current = await ReadByteAsync()) != -1)
            {
                bytes.Add((byte)current);
                // Example: ... FF D9 as the last two bytes stops the loop; the frame includes the
                // marker.
                if (current == 0xD9 && bytes.Count > 2 && bytes[^2] == 0xFF)
                    break;
            }
            // The stream ended before the end marker, so the unfinished frame is dropped.
            if (current == -1)
                yield break;
            yield return bytes.ToArray();
        }
    }
}
