using System.ComponentModel;
using System.Windows;

namespace evdaro.Wpf.Settings;

/// <summary>
/// A window's saved state and size (0 means never saved), and its position (null means never saved).
/// </summary>
[TypeConverter(typeof(ExpandableObjectConverter))]
public class WindowPersistanceSettings
{
    public WindowState State { get; set; } = WindowState.Normal;

    public double Height { get; set; }

    public double Width { get; set; }

    public double? Left { get; set; }

    public double? Top { get; set; }

    public override string ToString() => $"{State}, {Width:0} x {Height:0}";
}

/// <summary>
/// Restores a window's size, position and state from the settings, and writes them back to the
/// settings whenever the window is moved, resized or closed. A minimized window is restored as normal.
/// </summary>
public class WindowPersistance
{
    private readonly Window _window;
    private readonly WindowPersistanceSettings _settings;

    public WindowPersistance(Window window, WindowPersistanceSettings settings)
    {
        _window = window;
        _settings = settings;
        Restore();
        window.SizeChanged += (_, _) => Save();
        window.LocationChanged += (_, _) => Save();
        window.StateChanged += (_, _) => Save();
        window.Closing += (_, _) => Save();
    }

    private void Restore()
    {
        if (_settings.Width > 0 && _settings.Height > 0)
        {
            _window.Width = _settings.Width;
            _window.Height = _settings.Height;
        }
        // the position is taken only when the window's top left corner lies on a screen
        if (_settings.Left is double left && _settings.Top is double top
            && left >= SystemParameters.VirtualScreenLeft && left < SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
            && top >= SystemParameters.VirtualScreenTop && top < SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight)
        {
            _window.WindowStartupLocation = WindowStartupLocation.Manual;
            _window.Left = left;
            _window.Top = top;
        }
        _window.WindowState = _settings.State == WindowState.Minimized ? WindowState.Normal : _settings.State;
    }

    private void Save()
    {
        if (!_window.IsLoaded || _window.WindowState == WindowState.Minimized)
            return;
        _settings.State = _window.WindowState;
        // a maximized window keeps the size and position it returns to
        var bounds = _window.WindowState == WindowState.Normal ? new Rect(_window.Left, _window.Top, _window.ActualWidth, _window.ActualHeight) : _window.RestoreBounds;
        if (bounds.IsEmpty)
            return;
        _settings.Left = bounds.Left;
        _settings.Top = bounds.Top;
        _settings.Width = bounds.Width;
        _settings.Height = bounds.Height;
    }
}
