/*
 * Holds the single open competition. Load first closes any open competition, then loads or creates
 * one from the file, points FrameBuffer and FrameRecorder at it, and records the filename as last
 * used. Only after that does it publish the new Competition and raise Loaded. Close detaches the
 * buffer and recorder, closes the competition and clears the property, and it does nothing when no
 * competition is open.
 */
using System.Windows;
using evdaro.Wpf;

namespace IDCamPro.Competition;

/// <summary>
/// Manager of a single Competition.
/// </summary>
public class CompetitionDispatcher : NotifyPropertyChanged
{
    /// <summary>Current Competition.</summary>
    public Competition Competition
    {
        get;
        set { field = value; OnPropertyChanged(nameof(Competition)); }
    }

    private readonly App _app;

    public event EventHandler<LoadedEventArgs>? Loaded;

    public CompetitionDispatcher()
    {
        _app = (Application.Current as App)!;
    }

    public void Load(string filename)
    {
        if (Competition != null)
            Close();

        var competition = Competition.LoadOrCreate(filename);
        // Buffer and recorder are switched to the new competition before the property changes and
        // before Loaded fires.
        _app.FrameBuffer.ClearFramesOnCompetition(competition);
        _app.FrameRecorder.SetCompetition(competition);
        _app.Helper.Config.Value.LastUsedCompetition = filename;

        Competition = competition;
        Loaded?.Invoke(this, new LoadedEventArgs { Filename = filename });
    }

    public void Close()
    {
        var competition = Competition;
        if (competition == null)
            return;

        // Passing null detaches the buffer and the recorder before the competition itself is
        // closed.
        _app.FrameBuffer.ClearFramesOnCompetition(null);
        _app.FrameRecorder.SetCompetition(null);
        competition.Close();
        Competition = null;
    }
}

public class LoadedEventArgs : EventArgs
{
    public string? Filename { get; set; }
}
