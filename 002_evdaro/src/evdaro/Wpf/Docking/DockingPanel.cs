using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Tools.Controls;

namespace evdaro.Wpf.Docking;

/// <summary>
/// Opens docking views in a DockingManager and keeps their layout in a file: the first view goes
/// to the centre, the second to the left, the third to the right and the others to the bottom,
/// until a saved layout says otherwise.
/// </summary>
public abstract class DockingPanel
{
    private readonly DockingManager _dockingManager;
    private readonly List<IDockingView> _views = new();
    private string? _layoutFile;

    public DockingPanel(DockingManager dockingManager)
    {
        _dockingManager = dockingManager;
    }

    /// <summary>Opens the application's views.</summary>
    public abstract void Show();

    /// <summary>Opens one view of each type (IDockingView controls) and restores the layout saved in <paramref name="layoutFile"/>.</summary>
    public void Show(string layoutFile, params Type[] views)
    {
        Close();
        _layoutFile = layoutFile;
        foreach (var type in views)
        {
            var view = (IDockingView)Activator.CreateInstance(type)!;
            var element = (FrameworkElement)view;
            element.Name = type.Name;
            DockingManager.SetHeader(element, view.Icon == null ? view.Title : new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { new Image { Source = view.Icon, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) }, new TextBlock { Text = view.Title } },
            });
            DockingManager.SetSideInDockedMode(element, _views.Count switch { 0 => DockSide.Tabbed, 1 => DockSide.Left, 2 => DockSide.Right, _ => DockSide.Bottom });
            _dockingManager.Children.Add(element);
            _views.Add(view);
        }
        if (File.Exists(layoutFile))
            _dockingManager.LoadDockState(layoutFile);
        _views.ForEach(v => v.OnOpened());
    }

    /// <summary>Saves the layout and closes the views.</summary>
    public void Close()
    {
        if (_views.Count == 0)
            return;
        if (_layoutFile != null)
            _dockingManager.SaveDockState(_layoutFile);
        _views.ForEach(v => v.OnClosed());
        _views.Clear();
        _dockingManager.Children.Clear();
    }

    /// <summary>Takes the layout from <paramref name="file"/>, or the initial layout when there is no such file.</summary>
    public void ResetDockingState(string file)
    {
        if (!File.Exists(file) || !_dockingManager.LoadDockState(file))
            _dockingManager.ResetState();
    }

    /// <summary>The open view of type T, or null.</summary>
    public T GetLoadedLayout<T>() => _views.OfType<T>().FirstOrDefault()!;
}
