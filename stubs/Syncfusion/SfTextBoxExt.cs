// Stand-in for Syncfusion's SfTextBoxExt (Syncfusion is paid and not served), written from its
// caller (004 MainWindow search box): a WPF TextBox that shows a watermark while it is empty.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Controls.Input;

public class SfTextBoxExt : TextBox
{
    public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
        nameof(Watermark), typeof(object), typeof(SfTextBoxExt), new PropertyMetadata(null, (d, _) => ((SfTextBoxExt)d).UpdateWatermark()));

    public object? Watermark
    {
        get => GetValue(WatermarkProperty);
        set => SetValue(WatermarkProperty, value);
    }

    private Brush? _background;

    public SfTextBoxExt()
    {
        Loaded += (_, _) => UpdateWatermark();
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        UpdateWatermark();
    }

    /// <summary>The watermark is drawn as the background while the box holds no text.</summary>
    private void UpdateWatermark()
    {
        if (string.IsNullOrEmpty(Text) && Watermark != null)
        {
            _background ??= Background;
            Background = new VisualBrush(new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 0, 0, 0), Background = _background })
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
            };
        }
        else if (_background != null)
        {
            Background = _background;
            _background = null;
        }
    }
}
