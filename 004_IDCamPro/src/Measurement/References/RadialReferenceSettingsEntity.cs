/*
 * Stores the persisted settings of a radial reference: the camera index, precision, direction and
 * four reference points. Each point holds a pixel position and the millimetre distances it stands
 * for.
 */
using LiteDB;

namespace IDCamPro.Measurement.References;

[Serializable]
public class RadialReferenceSettingsEntity : IReferenceSettings
{
    /// <summary>
    /// The backing field is left out of field-based serialization, and the Id property exposes it.
    /// </summary>
    [NonSerialized]
    private ObjectId? _id;

    public ObjectId? Id { get => _id; set => _id = value; }

    public int CameraIndex { get; set; }

    public MeasurementPrecisions Precision { get; set; }

    public MeasurementDirections Direction { get; set; }

    /// <summary>
    /// The default distances describe a 20 mm square: center 0/0, X side 20/0, Y side 0/20,
    /// opposite 20/20. The pixel positions are only starting placements.
    /// </summary>
    public SerializableReferencePoint CenterPoint { get; set; } = new(300, 300) { Description = "Mittelpunkt(Schwerpunkt) Referenzpunkt 1 DistanceX(mm) 0 DistanceY(mm) 0", DistanceX = 0, DistanceY = 0 };
    public SerializableReferencePoint PointX { get; set; } = new(150, 150) { Description = "Referenzpunkt X-Seite 20mm", DistanceX = 20 , DistanceY = 0 };
    public SerializableReferencePoint PointY { get; set; } = new(450, 180) { Description = "Referenzpunkt Y-Seite 20mm", DistanceX = 0, DistanceY = 20};
    public SerializableReferencePoint OppositePoint { get; set; } = new(350, 50) {Description = "Referenzpunkt Bildseite Gegenüber 20mm 20mm", DistanceX = 20, DistanceY = 20 };
}
