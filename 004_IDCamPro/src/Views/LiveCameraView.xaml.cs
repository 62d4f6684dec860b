/*
 * Docking view that binds to the camera dispatcher and lays the camera tiles out in a UniformGrid.
 * OnOpened fetches App and sets the data context; when the grid loads, ArrangeGrid picks its rows
 * and columns.
 */
using evdaro.Wpf.Docking;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace IDCamPro.Views;

/// <summary>
/// Interaction logic for LiveCameraView.xaml
/// </summary>
public partial class LiveCameraView : UserControl, IDockingView
{
    App App;

    public LiveCameraView()
    {
        InitializeComponent();
    }

    public string Title => "Live-Kameraansicht";
    public ImageSource Icon => null;

    public void OnOpened()
    {
        App = Application.Current as App;
        DataContext = App.CameraDispatcher;
    }

    public void OnClosed()
    { }

    private void View_Initialized(object sender, EventArgs e)
    {

    }

    UniformGrid uniformGrid;

    private void Grid_Loaded(object sender, RoutedEventArgs e)
    {
        uniformGrid = sender as UniformGrid;
        ArrangeGrid();
    }

    private void ArrangeGrid()
    {
        if (uniformGrid is null)
            return;

        var rows = 0;
        var columns = 0;

        // Configured rows or columns win when either is above zero, and the other may stay 0,
        // which UniformGrid works out itself: rows 3 with no column setting gives 3 rows.
        // Otherwise the tile count decides: 2 tiles stack in 2 rows, 3 or 4 share a 2×2 grid, and
        // other counts leave both at 0.
        if ((App.Helper.Config.Value.CamerasViewRows ?? 0) > 0 || (App.Helper.Config.Value.CamerasViewColumns ?? 0) > 0)
        {
            rows = App.Helper.Config.Value.CamerasViewRows ?? 0;
            columns = App.Helper.Config.Value.CamerasViewColumns ?? 0;
        }
        else
        {
            switch (uniformGrid.Children.Count)
            {
                case 1:
                    rows = 1;
                    columns = 1;
                    break;
                case 2:
                    rows = 2;
                    columns = 1;
                    break;
                case 3:
                case 4:
                    rows = 2;
                    columns = 2;
                    break;
            }
        }

        if (rows != uniformGrid.Rows || columns != uniformGrid.Columns)
        {
            uniformGrid.Rows = rows;
            uniformGrid.Columns = columns;
        }
    }
}
