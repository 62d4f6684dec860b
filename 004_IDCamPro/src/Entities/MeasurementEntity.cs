/*
 * Stores one measurement taken on a camera image: where it was clicked, the result as display text
 * and as optional metres (total and per axis), and optional athlete details. The details slot
 * holds one of two concrete subclasses, a detailed cliff-diving one or an empty basic one.
 */
using LiteDB;
using System.Windows;

namespace IDCamPro.Entities
{

    public class MeasurementEntity : MarkerEntity
    {

        /// <summary>
        /// An ObjectId, the same key type that MarkerEntity uses for Id.
        /// </summary>
        public ObjectId FrameId { get; set; }
        public int CameraIndex { get; set; }
        /// <summary>
        /// A WPF Point with double coordinates, taken in whatever coordinate space the caller used
        /// for the click.
        /// </summary>
        public Point ClickedPoint { get; set; }
        public string? MeasurementString { get; set; }
        public double? MeasurementMeters { get; set; }
        public double? MeasurementXMeters { get; set; }
        public double? MeasurementYMeters { get; set; }
        /// <summary>
        /// Declared as the abstract base type, so it can hold a
        /// CliffDivingMeasurementDetailsEntity, a BasicMeasurementDetailsEntity or nothing.
        /// </summary>
        public MeasurementDetailsEntity? Details { get; set; }
    }

    public abstract class MeasurementDetailsEntity
    {
        public string Bib { get; set; }
        public string AthleteName { get; set; }
        public string AthleteNation { get; set; }
    }

    public class CliffDivingMeasurementDetailsEntity : MeasurementDetailsEntity
    {

        public string? Event { get; set; }
        public string Gender { get; set; }
        public int StartPosition { get; set; }
        public int Run { get; set; }
        public int DiveHeight { get; set; }
        public string? DivePosition { get; set; }
        public string DiveDirection { get; set; }
        public string DiveCode { get; set; }
        public string DiveName { get; set; }
        public double DiveDifficulty { get; set; }
        public double WindSpeed { get; set; }
        public double WindDirection { get; set; }

    }

    /// <summary>
    /// Adds nothing to the shared bib, athlete name and nation fields.
    /// </summary>
    public class BasicMeasurementDetailsEntity : MeasurementDetailsEntity
    {

    }

}
