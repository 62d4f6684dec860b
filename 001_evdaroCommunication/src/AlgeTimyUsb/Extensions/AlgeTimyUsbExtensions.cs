/*
 * Extension that attaches connection status display, context menu and settings handling for an
 * AlgeTimyUsb to any WPF element.
 */
using System.Windows;

namespace evdaro.Communication.AlgeTimyUsb.Extensions
{
    public static class AlgeTimyUsbExtensions
    {
        public static void AddElement(this AlgeTimyUsb algeTimy, FrameworkElement element)
        {
            // The instance is not stored; when algeTimy is not null, it stays reachable through
            // the event and menu handlers it registers.
            new Wpf.AlgeTimyUsbWithContentControl(algeTimy, element);
        }
    }
}
