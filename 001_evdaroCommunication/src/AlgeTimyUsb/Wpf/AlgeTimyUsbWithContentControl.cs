/*
 * Turns a WPF element into a status indicator and control surface for an AlgeTimyUsb. The
 * constructor keeps the element's original string content, resolves three brushes, adds menu items
 * and subscribes to two connection events. Both events lead to UpdateIndicator, which runs through
 * the application dispatcher. It colours the element by connected device count and appends that
 * count to the kept text. Settings are edited on the live settings object, then compared with a
 * deep copy taken beforehand, and a change triggers a reconnect.
 */
using evdaro.Communication.Timing.Alge;
using evdaro.Extensions;
using evdaro.Wpf;
using evdaro.Wpf.Extensions;
using evdaro.Wpf.Localization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evdaro.Communication.AlgeTimyUsb.Wpf
{
    public class AlgeTimyUsbWithContentControl
    {
        private readonly AlgeTimyUsb algeTimyUsb;
        private readonly FrameworkElement element;
        private string text;
        private Brush connectedBrush;
        private Brush connectingBrush;
        private Brush disconnectedBrush;

        public AlgeTimyUsbWithContentControl(AlgeTimyUsb algeTimyUsb, FrameworkElement element)
        {
            this.algeTimyUsb = algeTimyUsb;
            this.element = element;
            // Non-string content becomes "", so the indicator later replaces it with text like "
            // (2)". A button showing "Timy" with two devices reads "Timy (2)".
            text = ((element as ContentControl)?.Content as string) ?? "";

            // Brushes must exist before the first UpdateIndicator call below.
            InitBrushes();

            // With a null device the element is left untouched: it gets no menu, no event
            // subscriptions and no colouring.
            if (this.algeTimyUsb != null)
            {
                AddMenuItems();
                this.algeTimyUsb.ConnectionStateChanged += OnConnectionStateChanged;
                this.algeTimyUsb.DeviceConnectionStateChanged += OnDeviceConnectionStateChanged;
                // Paints the current state right away instead of waiting for the first event.
                EnsureIndicatorOnMainThread();
            }
        }

        private void InitBrushes()
        {
            // TryFindResource searches the element's resource chain and application resources and
            // returns null if nothing is found. The fixed colours are used as fallbacks.
            this.connectedBrush = element.TryFindResource("ConnectedBrush") as Brush ?? new SolidColorBrush(Colors.LightGreen);
            this.connectingBrush = element.TryFindResource("ConnectingBrush") as Brush ?? new SolidColorBrush(Colors.Orange);
            this.disconnectedBrush = element.TryFindResource("DisconnectedBrush") as Brush ?? new SolidColorBrush(Colors.Red);
        }

        private void AddMenuItems()
        {
            // An existing menu is kept, and a separator divides its items from the added ones.
            ContextMenu contextMenu = element.ContextMenu;
            if (contextMenu == null)
            {
                contextMenu = new ContextMenu();
                element.ContextMenu = contextMenu;
            }
            else
            {
                contextMenu.Items.Add(new Separator());
            }

            MenuItem menuItem;

            menuItem = new();
            menuItem.Header = Strings.Connect;
            menuItem.Click += OnConnectMenuItemClick;
            contextMenu.Items.Add(menuItem);

            menuItem = new();
            menuItem.Header = Strings.Disconnect;
            menuItem.Click += OnDisconnectMenuItemClick;
            contextMenu.Items.Add(menuItem);

            contextMenu.Items.Add(new Separator());

            menuItem = new();
            menuItem.Header = Strings.Settings;
            menuItem.Click += OnTimyUsbSettingsMenuItemClick;
            contextMenu.Items.Add(menuItem);

            contextMenu.Items.Add(new Separator());

            menuItem = new();
            menuItem.Header = evdaro.Wpf.Localization.Strings.PortActivity;
            menuItem.Click += OnMainPortActivityMenuItemClick;
            contextMenu.Items.Add(menuItem);
        }

        private void OnDeviceConnectionStateChanged(object sender, DeviceChangedEventArgs e)
        {
            EnsureIndicatorOnMainThread();
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            EnsureIndicatorOnMainThread();
        }

        private void EnsureIndicatorOnMainThread()
        {
            // Invoke runs UpdateIndicator synchronously on the UI thread, so events raised on
            // other threads can update the element. Without a current application or dispatcher,
            // nothing is updated.
            Application.Current?.Dispatcher?.Invoke(UpdateIndicator);
        }

        private void OnConnectMenuItemClick(object sender, RoutedEventArgs e)
        {
            algeTimyUsb.Connect();
        }

        private void OnDisconnectMenuItemClick(object sender, RoutedEventArgs e)
        {
            algeTimyUsb.Disconnect(false);
        }

        private void OnTimyUsbSettingsMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The copy is taken first because the settings control gets the live settings object
            // as DataContext, not a copy.
            AlgeTimyUsbTimingSettings previousSettings = algeTimyUsb.Settings.DeepCopy();
            {
                new AlgeTimyUsbSettingsControl
                {
                    Margin = new Thickness(8),
                    DataContext = algeTimyUsb.Settings,
                    Width = 500,
                    Height = 300
                }.ShowAsWindow(Localization.Strings.Settings, true);
            }
            AlgeTimyUsbTimingSettings currentSettings = algeTimyUsb.Settings;
            // Reconnects only when HasChangesWith reports a difference between the snapshot and
            // the current settings.
            if (previousSettings.HasChangesWith(currentSettings, 5))
            {
                algeTimyUsb.Reconnect();
            }
        }

        private void OnMainPortActivityMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The activity window works on the device object itself rather than on its settings.
            new AlgeTimyUsbCommunicationAndEventsControl
            {
                Margin = new Thickness(8),
                DataContext = algeTimyUsb,
                Width = 800,
                Height = 400
            }.ShowAsWindow(evdaro.Wpf.Localization.Strings.PortActivity, false);
        }

        private void UpdateIndicator()
        {
            // A TaskCanceledException raised in here is ignored, and the element keeps whatever it
            // already showed.
            try
            {
                if (algeTimyUsb?.UsbEnabled ?? false)
                {
                    // With USB enabled, zero devices selects connectingBrush, and one or more
                    // selects connectedBrush. A button with no brush resources and 0 devices turns
                    // orange and reads "Timy (0)".
                    Brush brush = algeTimyUsb.CountConnectedDevices > 0 ? connectedBrush : connectingBrush;
                    if (element is Panel panel)
                    {
                        panel.Background = brush;
                    }
                    else if (element is Control control)
                    {
                        control.Background = brush;
                    }
                    else if (element is System.Windows.Shapes.Shape shape)
                    {
                        shape.Fill = brush;
                    }
                    // ContentControl derives from Control, so a button gets both the background
                    // above and the counted text here.
                    if (element is ContentControl contentControl)
                    {
                        contentControl.Content = $"{text} ({algeTimyUsb.CountConnectedDevices})";

                    }
                    // The tooltip uses the settings object's string form.
                    element.ToolTip = $"{algeTimyUsb.Settings}";
                }
                else
                {
                    // With USB disabled or no device, the original text comes back and the local
                    // brush is removed.
                    if (element is ContentControl contentControl)
                    {
                        contentControl.Content = $"{text ?? ""}";
                    }
                    if (element is Panel panel)
                    {
                        // ClearValue drops the locally set value, so the style or default
                        // background applies again.
                        panel.ClearValue(Panel.BackgroundProperty);
                    }
                    else if (element is Control control)
                    {
                        control.ClearValue(Control.BackgroundProperty);
                    }
                    else if (element is System.Windows.Shapes.Shape shape)
                    {
                        shape.ClearValue(System.Windows.Shapes.Shape.FillProperty);
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
