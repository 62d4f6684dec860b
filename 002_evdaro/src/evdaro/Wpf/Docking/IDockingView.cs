using System.Windows.Media;

namespace evdaro.Wpf.Docking;

/// <summary>A view that a DockingPanel opens as a docked child, headed by its Title and Icon.</summary>
public interface IDockingView
{
    string Title { get; }

    ImageSource Icon { get; }

    /// <summary>Called after the view has been docked.</summary>
    void OnOpened();

    /// <summary>Called when the panel closes, after the layout has been saved.</summary>
    void OnClosed();
}
