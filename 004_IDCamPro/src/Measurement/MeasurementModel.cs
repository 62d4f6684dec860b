/*
 * Turns measured distances in metres into a stored, displayable measurement. The constructor
 * truncates the radial, X and Y distances to whole centimetres and adds the per-axis offsets from
 * the settings. It then picks one of the three by the settings' Direction and derives
 * MeasurementValue and MeasurementValueString from it by the settings' Precision. Feet and inch
 * values come from ToInches, which ToFeet and ToInchOnly build on.
 */
using evdaro.Extensions;
using IDCamPro.Competition;
using System;
using System.Windows;

namespace IDCamPro.Measurement
{
    public class MeasurementModel
    {
        private readonly IMeasurementSettings _settings;
        public Point ClickedPoint { get; set; }

        public double MeasurementXMeters { get; }
        public double MeasurementYMeters { get;}
        public double MeasurementRadialMeters { get; }

        public double MeasurementValue { get; }

        public string MeasurementValueString { get; }

        public string InfoString => $"{MeasurementValueString} = {MeasurementXMeters:0.00}x{MeasurementYMeters:0.00}/{MeasurementRadialMeters:0.00}m";


        /// <summary>
        /// The argument order is radial, then X, then Y. The settings' offsets, Direction and
        /// Precision are all read here, so settings must not be null.
        /// </summary>
        public MeasurementModel(IMeasurementSettings settings, Point clickedPoint, double measurementRadialMeters, double measurementXMeters, double measurementYMeters)
        {
            _settings = settings;
            ClickedPoint = clickedPoint;
            // Each distance is truncated to whole centimetres, then the offset is added. It is first
            // rounded to 2 decimals of a centimetre, so the single-precision noise of the transform
            // does not turn 0.29 into 0.28.
            MeasurementRadialMeters = ((int)Math.Round(measurementRadialMeters * 100, 2) / 100.0) + settings.OffsetRadial;
            MeasurementXMeters = ((int)Math.Round(measurementXMeters * 100, 2) / 100.0) + settings.OffsetX;
            MeasurementYMeters = ((int)Math.Round(measurementYMeters * 100, 2) / 100.0) + settings.OffsetY;
            double valueToConvert;
            // A direction other than these three throws, so no model is created for it.
            switch (_settings.Direction)
            {
                case MeasurementDirections.Radial:
                    valueToConvert = MeasurementRadialMeters;
                    break;
                case MeasurementDirections.DistanceX:
                    valueToConvert = MeasurementXMeters;
                    break;
                case MeasurementDirections.DistanceY:
                    valueToConvert = MeasurementYMeters;
                    break;
                default:
                    throw new NotImplementedException();
            }

            MeasurementValue = ConvertMeasurement(valueToConvert);
            MeasurementValueString = ToMeasurementString(valueToConvert);
        }

        /// <summary>
        /// This truncates toward zero rather than rounding: with Decimeters, 5.678 m gives 56.78,
        /// cast to 56, so 5.6. Round(..., 6) comes first so that a value like 5.72, whose product
        /// with 100 lands just below 572, does not drop to 571. Feet and Inches give whole numbers:
        /// 5.678 m is 223 inches, so Feet gives 18 and Inches gives 223, the total rather than the
        /// remainder.
        /// </summary>
        private double ConvertMeasurement(double valueToConvert)
        {
            switch (_settings.Precision)
            {
                case MeasurementPrecisions.Centimeters:
                    return ((int)Math.Round(valueToConvert * 100, 6) / 100.0);
                case MeasurementPrecisions.Decimeters:
                    return ((int)Math.Round(valueToConvert * 10, 6) / 10.0);
                case MeasurementPrecisions.Meters:
                    return ((int)Math.Round(valueToConvert, 6));
                case MeasurementPrecisions.Feet:
                    return ToFeet(valueToConvert);
                case MeasurementPrecisions.Inches:
                    return ToInches(valueToConvert);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This uses the same truncation as ConvertMeasurement, and metric values are formatted
        /// with the current culture. For Inches the text is the feet, then the remaining inches:
        /// 5.678 m gives 18´7, since 223 - 18 × 12 = 7.
        /// </summary>
        private string ToMeasurementString(double valueToConvert)
        {
            var feet = ToFeet(valueToConvert);
            switch (_settings.Precision)
            {
                case MeasurementPrecisions.Centimeters:
                {
                    var value = ((int)Math.Round(valueToConvert * 100, 6) / 100.0);
                    return $"{value}m";
                }
                case MeasurementPrecisions.Decimeters:
                {
                    var value = ((int)Math.Round(valueToConvert * 10, 6) / 10.0);
                    return $"{value}m";
                }
                case MeasurementPrecisions.Meters:
                {
                    var value = ((int)Math.Round(valueToConvert, 6));
                    return $"{value}m";
                }
                case MeasurementPrecisions.Feet:
                    return $"{feet}´";
                case MeasurementPrecisions.Inches:
                    var inches = ToInchOnly(valueToConvert);
                    return $"{feet}´{inches}";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private int Inches => ToInches(MeasurementValue);
        /// <summary>
        /// This floors after rounding to 6 decimals, so a value computed as 71.9999999 inches still
        /// gives 72.
        /// </summary>
        private int ToInches(double value) => (int)Math.Floor(Math.Round(value * 100 / 2.54, 6));
        private int Feet => ToFeet(MeasurementValue);
        /// <summary>
        /// Integer division drops the remainder, so 223 inches gives 18 feet.
        /// </summary>
        private int ToFeet(double value) => ToInches(value) / 12;
        private int InchOnly => ToInchOnly(MeasurementValue);
        private int ToInchOnly(double value) => ToInches(value) - ToFeet(value) * 12;
    }
}
