/*
 * Holds the inputs of a plane measurement: precision, direction, three integer offsets and the
 * four reference corners that TransformationPlaneMeasurement turns into its mapping.
 */
namespace IDCamPro.Measurement.TransformationPlaneMeasurement;

public class TransformationPlaneMeasurementSettings : IMeasurementSettings
{
    public MeasurementPrecisions Precision { get; set; }

    public MeasurementDirections Direction { get; set; }

    public int OffsetRadial { get; set; }

    public int OffsetX { get; set; }

    public int OffsetY { get; set; }

    public SerializableReferencePoint LowerLeftPoint { get; set; }

    public SerializableReferencePoint UpperLeftPoint { get; set; }

    public SerializableReferencePoint UpperRightPoint { get; set; }

    /// <summary>
    /// LowerRightPoint.DistanceX sets the width of the target rectangle and
    /// UpperLeftPoint.DistanceY its height.
    /// </summary>
    public SerializableReferencePoint LowerRightPoint { get; set; } 
}
