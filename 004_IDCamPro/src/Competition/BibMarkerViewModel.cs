/*
 * A timeline marker for a bib seen at some moment. Setting Bib also parses the text into
 * BibNumber. MatchingFrames is worked out on every read from the open competition's frames,
 * keeping those whose camera-shifted time falls within FrameIntervalSeconds of this marker's time.
 * Refresh raises a change for that list so that bound views query it again.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using evdaro.Competition;
using evdaro.Extensions;

namespace IDCamPro.Competition;

[Serializable]
public partial class BibMarkerViewModel : MarkerViewModel
{
    [ObservableProperty]
    private string? _bib;

    /// <summary>
    /// This runs before the new text is stored, and it keeps BibNumber in step with every
    /// assignment to Bib.
    /// </summary>
    partial void OnBibChanging(string? value)
    {
        BibNumber = evdaro.Competition.Bib.FromString(value);
    }

    public Bib? BibNumber { get; private set; }
    public string? Code { get; set; }
    public string? Channel { get; set; }

    public override string? ToString()
    {
        return InfoString ?? "";
    }

    /// <summary>
    /// MatchingFrames is not cached, so this change notice is the only way bound views learn that
    /// the frame set may differ.
    /// </summary>
    internal void Refresh()
    {
        OnPropertyChanged(nameof(MatchingFrames));
    }

    public string? InfoString =>
        $"{TimestampString}, Bib {Bib}, {Channel}";

    public string TimelineInfoString => "Bib: " + InfoString;

    public List<FrameViewModel>? MatchingFrames
    {
        get
        {
            var target = TimestampToUse;
            var app = ((Application.Current as App)!);

            // Null while no competition is open, e.g. after it was closed; else the lock is taken
            // on it before the query.
            if (app.CompetitionDispatcher.Competition is null)
                return null;
            lock (app.CompetitionDispatcher.Competition!._framesLock)
            return app.CompetitionDispatcher.Competition?.Frames.Where(
                f => f.TimestampToUse.FallsWithin(target,
                    app.Helper.Config.Value.FrameIntervalSeconds)).ToList();
        }
    }

    public BibMarkerViewModel()
    {
    }
}
