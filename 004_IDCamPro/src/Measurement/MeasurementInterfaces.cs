using System.Windows.Media;
using LiteDB;

namespace IDCamPro.Measurement
{
    public enum MeasurementDirections
    {
        Radial,
        DistanceX,
        DistanceY
    }

    public enum MeasurementPrecisions
    {
        Centimeters,
        Decimeters,
        Meters,
        Feet,
        Inches
    }

    /// <summary>
    /// What a measurement reports and the offsets added to it.
    /// </summary>
    public interface IMeasurementSettings
    {
        MeasurementDirections Direction { get; set; }
        MeasurementPrecisions Precision { get; set; }
        int OffsetRadial { get; set; }
        int OffsetX { get; set; }
        int OffsetY { get; set; }
    }

    /// <summary>
    /// A camera's reference, stored in the competition file (Id) per camera (CameraIndex).
    /// </summary>
    public interface IReferenceSettings
    {
        ObjectId? Id { get; set; }
        int CameraIndex { get; set; }
        MeasurementPrecisions Precision { get; set; }
        MeasurementDirections Direction { get; set; }
    }

    /// <summary>
    /// A reference drawn on the measurement canvas that measures the clicked point.
    /// </summary>
    public interface IReference
    {
        IReferenceSettings Settings { get; }

        event EventHandler<ReferenceChangedEventArgs>? ReferenceChanged;
        event EventHandler<MeasurementChangedEventArgs>? MeasurementChanged;
        event EventHandler<MeasurementChangedEventArgs>? MeasurementConfirmed;
        event EventHandler<OpenCvTestEventArgs>? NewOpenCvImage;

        void Initialize();

        void OnMeasurementPointChanged();

        void OnRender(DrawingContext drawingContext);
    }
}
