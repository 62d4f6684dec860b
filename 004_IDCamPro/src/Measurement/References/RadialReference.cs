/*
 * Lets the user place four reference points on a canvas and measures positions relative to them.
 * Initialize puts one draggable marker on the canvas for each point held in Settings. When the
 * reference changes, OnReferenceChanged builds a perspective transformation with the center as the
 * lower-left corner, PointX as lower right, OppositePoint as upper right and PointY as upper left.
 * Measure sends the current measurement point through that transformation and passes the result
 * on. Render draws the two labelled axis arrows and the white lines that close the quadrilateral.
 */
using IDCamPro.Competition;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using IDCamPro.Measurement.TransformationPlaneMeasurement;
using IDCamPro.Measurement.UserControls;
using evdaro.Wpf.Extensions;


namespace IDCamPro.Measurement.References;

using TransformationPlaneMeasurement = IDCamPro.Measurement.TransformationPlaneMeasurement.TransformationPlaneMeasurement;

public class RadialReference : ReferenceBase
{
    public RadialReferenceSettingsEntity Settings
    { 
        get; set; 
    }

    /// <summary>
    /// Only OnReferenceChanged assigns this, so Measure needs at least one reference change
    /// beforehand.
    /// </summary>
    TransformationPlaneMeasurement _measurementTransformation;

    protected override IReferenceSettings GetSettings()
    {
        return Settings;
    }

    public RadialReference(MeasurementViewModel measurementViewModel, RadialReferenceSettingsEntity settings, MeasurementControl measurementControl, bool isSetup)
        : base(measurementViewModel, measurementControl, isSetup)
    {
        Settings = settings;
    }

    public override void Initialize()
    {
        // The canvas is cleared first so that a repeated Initialize replaces the old markers
        // instead of stacking a second set.
        _canvas.Children.Clear();

        PointUserControl centerPoint = new PointUserControl(_canvas, Settings.CenterPoint, "Mittelpunkt (Ref 1)", new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Blue));
        centerPoint.Name = "Center";

        PointUserControl pointX = new PointUserControl(_canvas, Settings.PointX, "X-Seite (Ref 2)", new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Black));
        pointX.Name = "X";

        PointUserControl pointY = new PointUserControl(_canvas, Settings.PointY, "Y-Seite (Ref 4)", new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Purple));
        pointY.Name = "Y";

        PointUserControl oppositePoint = new PointUserControl(_canvas, Settings.OppositePoint, "X/Y gegenüber (Ref 3)", new SolidColorBrush(Colors.Transparent), new SolidColorBrush(Colors.Orange));
        oppositePoint.Name = "Opposite";

        // The base Initialize runs only after all four markers are on the canvas.
        base.Initialize();
    }

    protected override void OnReferenceChanged()
    {
        // A new transformation is built on every change because TransformationPlaneMeasurement
        // computes its matrix only in its constructor. Every offset is fixed at zero here.
        _measurementTransformation = new TransformationPlaneMeasurement(new TransformationPlaneMeasurementSettings()
        {
            Precision = Settings.Precision,
            Direction = Settings.Direction,
            OffsetRadial = 0,
            OffsetX = 0,
            OffsetY = 0,
            LowerLeftPoint = Settings.CenterPoint,
            LowerRightPoint = Settings.PointX,
            UpperRightPoint = Settings.OppositePoint,
            UpperLeftPoint = Settings.PointY
        });

        base.OnReferenceChanged();
    }

    protected override void Measure()
    {
        // The point is measured against the transformation built at the latest reference change.
        MeasurementModel model = _measurementTransformation.Measure(_measurementPoint);
        OnMeasurementChanged(model);
    }

    public override void Render(DrawingContext drawingContext)
    {
        // Each arrow's label is that point's millimetre distance in "0.##" format, so 20 prints as
        // "20 mm" and 12.5 as "12.5 mm".
        DrawArrow(drawingContext, Settings.CenterPoint.ToPoint(), Settings.PointX.ToPoint(), new Pen(new SolidColorBrush(Colors.Red), 2), $"{Settings.PointX.DistanceX:0.##} mm");
        DrawArrow(drawingContext, Settings.CenterPoint.ToPoint(), Settings.PointY.ToPoint(), new Pen(new SolidColorBrush(Colors.Red), 2), $"{Settings.PointY.DistanceY:0.##} mm");

        // These lines join the two side points to the opposite point and complete the outline of
        // the reference area.
        drawingContext.DrawLine(new Pen(new SolidColorBrush(Colors.White), 1), Settings.PointX.ToPoint(), Settings.OppositePoint.ToPoint());
        drawingContext.DrawLine(new Pen(new SolidColorBrush(Colors.White), 1), Settings.PointY.ToPoint(), Settings.OppositePoint.ToPoint());
    }
}
