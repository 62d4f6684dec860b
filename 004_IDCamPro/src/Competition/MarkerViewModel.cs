/*
 * Base for every timeline marker. It carries an id, an observable Timestamp, a note and a flag for
 * a match with the selected frame. TimestampToUse is the time used for matching and sorting. It
 * equals Timestamp unless a subclass overrides it, as frames do to add their camera shift.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LiteDB;

namespace IDCamPro.Competition;

/// <summary>
/// Base class for markers.
/// </summary>
[Serializable]
public abstract partial class MarkerViewModel : ObservableObject
{
    public ObjectId? Id { get; set; }
    [ObservableProperty]
    public required partial DateTime Timestamp { get; set; }
    public virtual DateTime TimestampToUse => Timestamp;
    public string TimestampString => $"{Timestamp:yyyy-MM-dd HH:mm:ss.ffff}";
    [ObservableProperty]
    private string? _note;
    [ObservableProperty]
    private bool _isMatchingWithSelectedFrame = false;
}
