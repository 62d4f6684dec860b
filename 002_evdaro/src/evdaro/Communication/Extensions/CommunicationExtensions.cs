/*
 * Builds WPF status-bar elements for links: a coloured dot with the link's text, refreshed on each
 * state change, and a context menu to connect, disconnect or edit the settings. The set version
 * rebuilds one dot per port whenever the port collection changes, and puts a menu for the whole
 * set on the outer element.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using evdaro.Wpf.Extensions;

namespace evdaro.Communication.Extensions;

/// <summary>
/// Status-bar element of a link: a coloured dot and the link's text, and a context menu to
/// connect, disconnect and edit the settings.
/// </summary>
public static class CommunicationExtensions
{
    public static void AddElement(ICommunicationControl communication, FrameworkElement element)
    {
        var text = new TextBlock();
        // BeginInvoke queues the update on the element's Dispatcher without waiting, so it runs on
        // the element's thread even when the event comes from another thread.
        void Update() => element.Dispatcher.BeginInvoke(() =>
        {
            text.Text = "● " + communication.InfoString;
            text.ToolTip = communication.ConnectionState.ToString();
            // Connected shows green, Connecting orange, and Disconnected or any other value red.
            text.Foreground = communication.ConnectionState switch
            {
                ConnectionState.Connected => Brushes.Green,
                ConnectionState.Connecting => Brushes.Orange,
                _ => Brushes.Red
            };
        });
        communication.ConnectionStateChanged += (_, _) => Update();
        Update();

        SetContent(element, text);
        element.ContextMenu = CreateContextMenu(communication);
    }

    /// <summary>
    /// Content is placed according to the kind of container. An element that is none of the three
    /// is left unchanged, and a Panel gains another child on each call.
    /// </summary>
    internal static void SetContent(FrameworkElement element, UIElement content)
    {
        switch (element)
        {
            case ContentControl control: control.Content = content; break;
            case Decorator decorator: decorator.Child = content; break;
            case Panel panel: panel.Children.Add(content); break;
        }
    }

    internal static ContextMenu CreateContextMenu(ICommunicationControl communication)
    {
        var menu = new ContextMenu();
        void Add(string header, Action action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (_, _) => action();
            menu.Items.Add(item);
        }

        Add("Connect", communication.Reconnect);
        Add("Disconnect", () => communication.Disconnect());
        Add("Settings…", () =>
        {
            communication.GetSettings().ShowSettingsWindow(communication.InfoString);
            // The link reconnects once ShowSettingsWindow returns, whether or not any setting was
            // changed.
            communication.Reconnect();
        });
        return menu;
    }
}

/// <summary>
/// Status-bar element of a set of ports: one dot per port (each with its own menu), and a menu
/// for the whole set.
/// </summary>
public static class ExtendedCommunicationExtensions
{
    public static void AddElement(MultipleExtendedCommunication communication, FrameworkElement element)
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        void Fill() => element.Dispatcher.BeginInvoke(() =>
        {
            // Clearing first and then rebuilding from a snapshot leaves exactly one dot for each
            // current port.
            panel.Children.Clear();
            foreach (var port in communication.Ports.ToList())
            {
                var control = new ContentControl { Margin = new Thickness(0, 0, 8, 0) };
                CommunicationExtensions.AddElement(port, control);
                panel.Children.Add(control);
            }
        });
        ((INotifyCollectionChanged)communication.Ports).CollectionChanged += (_, _) => Fill();
        Fill();

        CommunicationExtensions.SetContent(element, panel);
        element.ContextMenu = CommunicationExtensions.CreateContextMenu(communication);
    }
}
