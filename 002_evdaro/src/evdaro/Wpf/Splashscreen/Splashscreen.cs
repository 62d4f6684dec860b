using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace evdaro.Wpf.Splashscreen;

/// <summary>
/// A splash window with an image and a status text. It runs on its own STA thread with its own
/// dispatcher, so it can be shown, updated and hidden from any thread, and it keeps drawing while
/// the UI thread is busy.
/// </summary>
public class Splashscreen
{
    private readonly BitmapImage _image;
    private readonly object _lock = new();
    private Dispatcher? _dispatcher;
    private Window _window = null!;
    private TextBlock _text = null!;

    public Splashscreen(BitmapImage image)
    {
        // a frozen image can be drawn on the splash thread
        if (!image.IsFrozen && image.CanFreeze)
            image.Freeze();
        _image = image;
    }

    /// <summary>Shows the splash with <paramref name="text"/>; <paramref name="topmost"/> keeps it above other windows.</summary>
    public void Show(string text, bool topmost = true)
    {
        GetDispatcher().BeginInvoke(() =>
        {
            _text.Text = text;
            _window.Topmost = topmost;
            _window.Show();
        });
    }

    public void Hide()
    {
        lock (_lock)
            _dispatcher?.BeginInvoke(() => _window.Hide());
    }

    private Dispatcher GetDispatcher()
    {
        lock (_lock)
        {
            if (_dispatcher != null)
                return _dispatcher;

            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _text = new TextBlock { Margin = new Thickness(12, 6, 12, 8), Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap };
                var panel = new DockPanel { Background = Brushes.Black };
                DockPanel.SetDock(_text, Dock.Bottom);
                panel.Children.Add(_text);
                panel.Children.Add(new Image { Source = _image.IsFrozen ? _image : new BitmapImage(_image.UriSource), Stretch = Stretch.None });
                _window = new Window
                {
                    Content = panel,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = false,
                };
                _dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            })
            { IsBackground = true, Name = "Splashscreen" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return _dispatcher!;
        }
    }
}
