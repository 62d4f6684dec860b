/*
 * Dockable detail panel that shows camera frames in a uniform grid and forwards keyboard input to
 * the application's command bindings. OnOpened binds the view to the application object, and the
 * key and menu handlers use that reference, so they assume OnOpened has already run. The grid's
 * row and column counts come from configuration when both are positive, and otherwise from the
 * number of image children. The layout is recalculated when the grid loads and whenever an image
 * control's data context changes. Double-clicking an image opens a separate window for that
 * camera, and the context menu opens the main window's bib dialog at the frame's timestamp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using IDCamPro.Windows;
using IDCamPro.UserControls;
using IDCamPro.Competition;
using System.Windows.Controls.Primitives;

namespace IDCamPro.Views;

public partial class DetailsView : UserControl, evdaro.Wpf.Docking.IDockingView
{
    App app = null!;

    public DetailsView()
    {
        InitializeComponent();
    }

    public string Title => "Dettaglio";

    public ImageSource Icon => null!;

    public void OnOpened()
    {
        // Until this runs, app is unassigned and the key handlers would dereference it.
        app = (Application.Current as App)!;
        DataContext = app;
    }

    public void OnClosed()
    {
        
    }

    private void Window_Initialized(object? sender, EventArgs e)
    {

    }

    // The preview event needs to be used, else it won't work if a control has KeyUp events (https://stackoverflow.com/a/19775099/6633942)
    private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Local key events go to the shared command bindings so shortcuts work while this panel
        // has focus.
        app.CommandBindings.OnLocalKeyDown(e);
    }

    private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        app.CommandBindings.OnLocalKeyUp(e);
    }

    // Double click on image
    private void ImageUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Images whose data context is not a FrameViewModel are ignored.
        var frameViewModel = (sender as ImageUserControl)?.DataContext as FrameViewModel;

        if (frameViewModel is null)
        {
            return;
        }

        var detailsImageWindow = new DetailsImageWindow(frameViewModel.CameraIndex);
        detailsImageWindow.Show();
    }

    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Taking focus on click lets the preview key handlers receive later keystrokes.
        Focus();
    }

    private UniformGrid? uniformGrid;

    private void UniformGrid_Loaded(object sender, RoutedEventArgs e)
    {
        // The grid is kept so later data context changes can redo the layout; until Loaded fires
        // it stays null and AdjustUniformGrid returns early.
        uniformGrid = sender as UniformGrid;
        AdjustUniformGrid();
    }

    private void AdjustUniformGrid() // Set number of row/columns
    {
        if (uniformGrid is null)
        {
            return;
        }

        var rows = 0;
        var columns = 0;

        // Both configured values must be positive. A null on either side makes the lifted
        // comparison false, so the child-count switch is used instead. For example, rows 2 and
        // columns 3 give a 2x3 grid however many images exist.
        if (app.Helper.Config.Value.DetailsViewRows > 0 && app.Helper.Config.Value.DetailsViewColumns > 0)
        {
            rows = app.Helper.Config.Value.DetailsViewRows.GetValueOrDefault();
            columns = app.Helper.Config.Value.DetailsViewColumns.GetValueOrDefault();
        }
        else
        {
            // Three children still get 2x2, leaving one cell empty. With more than four, or none,
            // both stay 0, which UniformGrid computes from the child count.
            switch (uniformGrid.Children.Count)
            {
                case 1:
                    rows = 1;
                    columns = 1;
                    break;
                case 2:
                    rows = 1;
                    columns = 2;
                    break;
                case 3:
                case 4:
                    rows = 2;
                    columns = 2;
                    break;
            }
        }

        // Values are written only when they differ, which avoids an extra layout pass on every
        // call.
        if (rows != uniformGrid.Rows || columns != uniformGrid.Columns)
        {
            uniformGrid.Rows = rows;
            uniformGrid.Columns = columns;
        }
    }

    // Open the dialog window for adding a new bib
    private void AddBibMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The clicked item is the frame shown in that slot; without one, no dialog opens.
        var frameViewModel = (sender as FrameworkElement)!.DataContext as FrameViewModel;

        if (frameViewModel is null)
        {
            return;
        }

        (app.MainWindow as MainWindow)!.ShowAddBibMarkerDialog(frameViewModel.TimestampToUse);
    }

    private void ImageUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        AdjustUniformGrid();
    }
}
