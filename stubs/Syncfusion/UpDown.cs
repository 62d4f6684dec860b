// Stand-in for Syncfusion's UpDown (Syncfusion is paid and not served), written from its callers
// (004 ExportImagesWindow, SettingsWindow, CameraUserControl): a number box with up and down buttons.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Syncfusion.Windows.Shared;

/// <summary>
/// Value can be typed (taken on Enter or leaving the box) or stepped by 1 with the buttons or the
/// arrow keys. ValueChanged is a CLR event with the PropertyChangedCallback signature.
/// </summary>
public class UpDown : UserControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(UpDown),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDown)d).OnValueChanged(e)));

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public event PropertyChangedCallback? ValueChanged;

    private readonly TextBox _textBox = new() { VerticalContentAlignment = VerticalAlignment.Center };

    public UpDown()
    {
        var up = new RepeatButton { Content = "▲", FontSize = 7, Focusable = false };
        var down = new RepeatButton { Content = "▼", FontSize = 7, Focusable = false };
        up.Click += (_, _) => Step(1);
        down.Click += (_, _) => Step(-1);
        var buttons = new UniformGrid { Columns = 1, Children = { up, down } };
        DockPanel.SetDock(buttons, Dock.Right);
        Content = new DockPanel { Children = { buttons, _textBox } };
        _textBox.Text = Format(Value);
        _textBox.LostFocus += (_, _) => Commit();
        _textBox.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter) Commit();
            else if (e.Key == Key.Up) Step(1);
            else if (e.Key == Key.Down) Step(-1);
        };
    }

    private void Step(double delta)
    {
        Commit();
        Value = (Value ?? 0) + delta;
    }

    private void Commit()
    {
        if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
            Value = value;
        else if (string.IsNullOrWhiteSpace(_textBox.Text))
            Value = null;
        else
            _textBox.Text = Format(Value);
    }

    private void OnValueChanged(DependencyPropertyChangedEventArgs e)
    {
        _textBox.Text = Format(Value);
        ValueChanged?.Invoke(this, e);
    }

    private static string Format(double? value) => value?.ToString(CultureInfo.CurrentCulture) ?? "";
}
