/*
 * Base class for references that turn a draggable measurement point on an image canvas into a
 * measurement. The constructor copies the view model's clicked point as the measurement point and
 * subscribes to the canvas's drag events. Initialize adds the red point control and raises a
 * reference change, which notifies listeners and then measures once. Dragging the point calls the
 * subclass's Measure and publishes an OpenCV debug image; finishing a drag of any point control
 * except "MeasureablesPoint" counts as a reference change. Subclasses supply their settings,
 * Measure and Render, and report results through OnMeasurementChanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using evdaro.Wpf.Extensions;
using IDCamPro.Competition;
using IDCamPro.Measurement.UserControls;

namespace IDCamPro.Measurement.References;

public abstract class ReferenceBase : IReference
{
    /// <summary>
    /// True in the setup window, where the reference's own handles stay draggable.
    /// </summary>
    protected readonly bool _isSetup;
    
    public readonly MeasurementViewModel _measurementViewModel;
    protected readonly SerializablePoint _measurementPoint;
    
    protected readonly DraggingCanvas _canvas;
    protected readonly MeasurementControl _measurementControl;

    public event EventHandler<ReferenceChangedEventArgs>? ReferenceChanged;
    public event EventHandler<MeasurementChangedEventArgs>? MeasurementChanged;
    public event EventHandler<MeasurementChangedEventArgs>? MeasurementConfirmed;
    public event EventHandler<OpenCvTestEventArgs>? NewOpenCvImage;

    public ReferenceBase(
        MeasurementViewModel measurementViewModel,
        MeasurementControl measurementControl,
        bool isSetup)
    {
        _isSetup = isSetup;
        _measurementViewModel = measurementViewModel;
        // This one instance is handed to the point control in Initialize and read by every
        // measurement.
        _measurementPoint = new SerializablePoint(measurementViewModel.ClickedPoint);
        _measurementControl = measurementControl;
        _canvas = _measurementControl.Canvas;

        _canvas.Dragging += OnDragging;
        _canvas.DragCompleted += OnDragCompleted;
    }

    /// <summary>
    /// Erstellt die Referenz.
    /// </summary>
    public virtual void Initialize()
    {
        // The control is not kept in a variable; it is found again on the canvas by its Name.
        new PointUserControl(
            _canvas,
            _measurementPoint,
            "Messpunkt erstellen",
            new SolidColorBrush(Colors.Transparent),
            new SolidColorBrush(Colors.Red))
        {
            Name = "ReferencePoint",
        };

        // Outside the setup window the reference handles stay where they are; only the
        // measurement point (added last, kept on top of the handles) can be dragged.
        if (!_isSetup)
        {
            // SkipLast(1) spares the point control just created; ToList copies the children first
            // because the loop removes from and adds to the same collection.
            foreach (var handle in _canvas.Children.OfType<UIElement>().SkipLast(1).ToList())
            {
                _canvas.Remove(handle);
                _canvas.Add(handle, false);
            }
            // Every PointUserControl sets itself to 500.
            Panel.SetZIndex(_canvas.Children.OfType<PointUserControl>().First(p => p.Name == "ReferencePoint"), 501);
        }

        OnReferenceChanged();
    }

    private void OnDragging(object? sender, LocationChangedEventArgs e)
    {
        // The exact type test ignores any subclass of PointUserControl.
        if (e.DraggedElement.GetType() == typeof(PointUserControl))
        {
            var userControl = (PointUserControl)e.DraggedElement;
            switch (userControl.Name)
            {
                // Only the measurement point remeasures live while it moves; the reference handles
                // wait until their drag ends.
                case "ReferencePoint":
                    OnMeasurementPointChanged();
                    break;
            }
        }
    }

    private void OnDragCompleted(object? sender, LocationChangedEventArgs e)
    {
        if (e.DraggedElement.GetType() == typeof(PointUserControl))
        {
            var userControl = (PointUserControl)e.DraggedElement;
            switch (userControl.Name)
            {
                // Finishing a drag of any other point control, the measurement point included,
                // rebuilds the reference and remeasures.
                case "MeasureablesPoint":
                    break;

                default:
                    OnReferenceChanged();
                    break;
            }
        }
    }

    public void OnMeasurementPointChanged()
    {
        Measure();
        OnNewOpenCvImage();
    }

    /// <summary>
    /// While the OpenCV window listens: the picture measured on (the frame, else the camera's
    /// latest) with its biggest contour drawn, the contour's point nearest the measurement point
    /// and the contour's centre.
    /// </summary>
    private void OnNewOpenCvImage()
    {
        // Nothing is loaded or searched when no one listens.
        if (NewOpenCvImage == null)
            return;
        var image = _measurementViewModel.Frame?.Image ?? (Application.Current as App)!.CameraDispatcher.Cameras[_measurementViewModel.CameraIndex].Screenshot;
        if (image == null)
            return;
        using var mat = OpenCvSharp.WpfExtensions.BitmapSourceConverter.ToMat(image);
        // No contour near the point means no event is raised.
        if (!MeasurementDriver.FindBiggestContour(mat, new((float)_measurementPoint.X, (float)_measurementPoint.Y), out var biggest, out var center))
            return;
        var bitmap = OpenCvSharp.WpfExtensions.BitmapSourceConverter.ToBitmapSource(mat);
        bitmap.Freeze();
        NewOpenCvImage(this, new OpenCvTestEventArgs { BitmapSource = bitmap, MeasurementPoint = new(biggest.X, biggest.Y), CenterPoint = new(center.X, center.Y) });
    }

    protected virtual void OnMeasurementChanged(MeasurementModel measurement)
    {
        var args = new MeasurementChangedEventArgs { Measurement = measurement };
        MeasurementChanged?.Invoke(this, args);
    }

    /// <summary>
    /// Listeners hear of the change before the remeasure; overrides rebuild their state first and
    /// then call this.
    /// </summary>
    protected virtual void OnReferenceChanged()
    {
        var args = new ReferenceChangedEventArgs();
        ReferenceChanged?.Invoke(this, args);

        OnMeasurementPointChanged();
    }

    public void OnRender(DrawingContext drawingContext)
    {
        Render(drawingContext);
    }

    /// <summary>
    /// Draws a plain line, without a head, always 2 wide in the pen's brush, with the text rotated
    /// along the line and starting at its midpoint.
    /// </summary>
    public static void DrawArrow(DrawingContext drawingContext, Point start, Point end, Pen pen, string text)
    {
        drawingContext.DrawLine(new Pen(pen.Brush, 2), start, end);

        // Berechnet den Winkel zwischen zwei Punkten (Winkel in Grad)
        double angleInDegrees = end.GetAngleWith(start);

        // Text is rotated around the arrow's midpoint, where it is drawn below; Pop must always
        // follow.
        drawingContext.PushTransform(new RotateTransform(angleInDegrees, start.X + ((end.X - start.X) / 2), start.Y + ((end.Y - start.Y) / 2)));
        var formattedText = new FormattedText(
                            text,
                            System.Threading.Thread.CurrentThread.CurrentCulture,
                            FlowDirection.LeftToRight,
                            new Typeface("Verdana"),
                            14,
                            pen.Brush);

        drawingContext.DrawText(formattedText, new Point(start.X + ((end.X - start.X) / 2), start.Y + ((end.Y - start.Y) / 2)));

        drawingContext.Pop();
        
    }

    /// <summary>
    /// Each subclass supplies its settings object, its measurement of _measurementPoint and its
    /// drawing.
    /// </summary>
    protected abstract IReferenceSettings GetSettings();
    protected abstract void Measure();

    IReferenceSettings IReference.Settings => GetSettings();

    public abstract void Render(DrawingContext drawingContext);
}
