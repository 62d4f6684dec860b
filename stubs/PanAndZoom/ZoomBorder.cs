// Stand-in for ZoomBorder of Wpf.Controls.PanAndZoom (not served): a Border that zooms its child with
// the mouse wheel at the cursor and pans it while the middle button is held; Uniform() goes back to the
// child's own layout.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Wpf.Controls.PanAndZoom;

public class ZoomBorder : Border
{
    private const double ZoomStep = 1.2;

    private readonly ScaleTransform _scale = new();
    private readonly TranslateTransform _translate = new();
    private Point _panStart;
    private Point _panOrigin;

    public override UIElement Child
    {
        get => base.Child;
        set
        {
            base.Child = value;
            if (value != null)
            {
                value.RenderTransformOrigin = new Point(0, 0);
                value.RenderTransform = new TransformGroup { Children = { _scale, _translate } };
            }
        }
    }

    /// <summary>
    /// This stub only resets to scale 1 with no offset, while the library's Uniform fits the child
    /// into the border with uniform stretch.
    /// </summary>
    public void Uniform()
    {
        _scale.ScaleX = _scale.ScaleY = 1;
        _translate.X = _translate.Y = 0;
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (e.Handled || Child == null)
            return;

        // The child's point under the cursor stays under it.
        var point = e.GetPosition(Child);
        var oldScale = _scale.ScaleX;
        var newScale = e.Delta > 0 ? oldScale * ZoomStep : oldScale / ZoomStep;
        _scale.ScaleX = _scale.ScaleY = newScale;
        _translate.X += point.X * (oldScale - newScale);
        _translate.Y += point.Y * (oldScale - newScale);
        e.Handled = true;
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDown(e);
        if (e.ChangedButton != MouseButton.Middle || Child == null)
            return;

        _panStart = e.GetPosition(this);
        _panOrigin = new Point(_translate.X, _translate.Y);
        CaptureMouse();
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (!IsMouseCaptured)
            return;

        var offset = e.GetPosition(this) - _panStart;
        _translate.X = _panOrigin.X + offset.X;
        _translate.Y = _panOrigin.Y + offset.Y;
    }

    protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseUp(e);
        if (e.ChangedButton == MouseButton.Middle && IsMouseCaptured)
            ReleaseMouseCapture();
    }
}
