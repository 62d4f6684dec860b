using System;
using System.Collections.Generic;

namespace IDCamPro.Exchange
{
    /// <summary>
    /// Asks for the frames at the selected timestamp; answered with a <see cref="Frame"/>.
    /// </summary>
    public class RequestFrame
    {
    }

    /// <summary>
    /// Jumps to a time of day.
    /// </summary>
    public class SeekTimestamp
    {
        public TimeSpan Timestamp { get; set; }
    }

    public class StartRecording
    {
    }

    public class StopRecording
    {
    }

    /// <summary>
    /// The selected frames, one entry per camera slot; an empty slot is null.
    /// </summary>
    public class Frame
    {
        public List<FrameImage?> Images { get; set; } = new();
    }

    public class FrameImage
    {
        public TimeSpan Timestamp { get; set; }
        public byte[] Bytes { get; set; } = [];
    }
}
