/*
 * Code-behind for a window that only loads its XAML content.
 */
using System.Windows;

namespace IDCamPro.Windows;

public partial class SelectedFrameWindow
{
    public SelectedFrameWindow()
    {
        InitializeComponent();
    }
}
