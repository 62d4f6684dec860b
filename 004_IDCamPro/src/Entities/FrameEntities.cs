/*
 * Turns camera frames into storable records: FrameEntity keeps a frame's camera index and its
 * times, and FramePayloadEntity keeps its size and JPEG-encoded image bytes. Both inherit the Id,
 * Timestamp and Note fields from MarkerEntity.
 */
using System;
using System.Linq;
using System.Windows;

namespace IDCamPro.Entities
{

    public class FrameBaseEntity : MarkerEntity
    {
        public int CameraIndex { get; set; }
        public int FrameIndex { get; set; }
    }

    public class FrameEntity : FrameBaseEntity
    {
        public DateTime ReceivedAt { get; set; }

        public FrameEntity() { }

        /// <summary>
        /// Converts the frame's own timestamp with ToDateTime, while ReceivedAt is copied as is.
        /// </summary>
        public FrameEntity(Cameras.CameraFrame f)
        {
            CameraIndex = f.CameraIndex;
            ReceivedAt = f.ReceivedAt;
            Timestamp = f.Timestamp.ToDateTime();
        }

    }

    public class FramePayloadEntity : FrameBaseEntity
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[]? JpegBytes { get; set; }

        public FramePayloadEntity() { }

        /// <summary>
        /// Expects f.Frame to be non-null, and expects Application.Current to be an App instance,
        /// because the JPEG quality is read from its settings.
        /// </summary>
        public FramePayloadEntity(Cameras.CameraFrame f)
        {
            Width = f.Frame!.Width;
            Height = f.Frame.Height;
            // ToArray turns the encoder's output into the byte array that is stored.
            JpegBytes = f.GetFrameBytes((System.Windows.Application.Current as App)!.Helper.Settings.Value.JpegQuality).ToArray();
        }

    }

}
