/*
 * A draggable square on a DraggingCanvas that shows and edits one SerializablePoint. The
 * constructor binds the point, adds the control to the canvas and places it at the point's
 * coordinates. The Point setter keeps the first point instance and copies later coordinates into
 * it. Arrow keys move the point and raise the canvas's drag-started, dragging and drag-completed
 * events in that order, so listeners react as they would to a mouse drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IDCamPro.Measurement.References;
using evdaro.Wpf.Extensions;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Pen = System.Windows.Media.Pen;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Brushes = System.Windows.Media.Brushes;
using Brush = System.Windows.Media.Brush;

namespace IDCamPro.Measurement.UserControls;

public partial class PointUserControl : UserControl, IDraggingElement
{
    private DraggingCanvas _canvas;
    private SerializablePoint? _point;

    public PointUserControl()
    {
        InitializeComponent();
    }

    public PointUserControl(DraggingCanvas canvas, SerializablePoint point, string tooltip, Brush backgroundBrush, Brush strokeBrush)
        : this()
    {
        _canvas = canvas;

        DataContext = point;
        if(!string.IsNullOrEmpty(tooltip))
        {
            ToolTip = tooltip;
        }
        Rectangle.Fill = backgroundBrush;
        Rectangle.Stroke = strokeBrush;

        // A z-index of 500 keeps the marker above canvas siblings with a lower z-index.
        Panel.SetZIndex(this, 500);

        canvas.Add(this, true);

        // This first assignment stores the passed instance as the backing point.
        Point = point;
    }

    public SerializablePoint Point
    {
        get => _point!;
        set
        {
            // After the first assignment the instance is never replaced. Assigning a different
            // point with X = 10 only sets X on the original object, so whoever shares it sees the
            // change.
            _point ??= value;
            Canvas.SetLeft(this, value.X);
            _point.X = value.X;
            Canvas.SetTop(this, value.Y);
            _point.Y = value.Y;

        }
    }

    private void UserControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Taking keyboard focus on mouse-up lets the arrow keys reach OnPreviewKeyDown afterwards.
        Focus();
        Keyboard.Focus(this);
    }

    /// <summary>
    /// Arrow keys nudge the point by one unit, or ten with left Shift held. Left/Right move it along
    /// X and Up/Down along Y.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        double dx = 0;
        double dy = 0;

        if(e.Key == Key.Left)
        {
            dx = -1;
        }
        else if(e.Key == Key.Right)
        {
            dx = 1;
        }
        else if(e.Key == Key.Up)
        {
            dy = -1;
        }
        else if(e.Key == Key.Down)
        {
            dy = 1;
        }

        if(Keyboard.IsKeyDown(Key.LeftShift))
        {
            dx *= 10;
            dy *= 10;
        }

        if(dx != 0 || dy != 0)
        {
            _canvas.RaiseDragStarted(this);

            Point.X = Point.X + dx;
            Point.Y = Point.Y + dy;
            // The coordinates were changed in place, so reassigning the point is what moves the
            // control through Canvas.SetLeft and Canvas.SetTop.
            Point = Point;

            _canvas.RaiseDragging(this);
            _canvas.RaiseDragCompleted(this);
        }

        // Every key press is marked handled, whether or not it is an arrow key.
        e.Handled = true;
    }

    internal void RemoveFromCanvas()
    {
        _canvas.Remove(this);
    }

    private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The settings window opens only when the DataContext is still a SerializablePoint.
        if(DataContext is not SerializablePoint point)
        { 
            return;
        }

        Window? window = this.FindVisualParent<Window>();
        point.ShowSettingsWindow("Punkt", true, window);
    }
}
