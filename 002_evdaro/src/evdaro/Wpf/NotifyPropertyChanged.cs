using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace evdaro.Wpf;

/// <summary>
/// Base of the bindable settings and view models.
/// </summary>
public class NotifyPropertyChanged : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged; an empty or null name tells that every property changed.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
