/*
 * A marker for a recording start event, holding the recording type, the channel and the time the
 * recording ends. Two lists are worked out on every read from the open competition, each under
 * that competition's lock for its collection: bib markers within MatchingBibMarkerIntervalSeconds
 * and frames within FrameIntervalSeconds of this marker's time. Both are null while no competition
 * is open. Refresh raises changes for both lists.
 */
using System.Windows;
using evdaro.Competition;
using evdaro.Extensions;
using IDCamPro.Entities;

namespace IDCamPro.Competition;

[Serializable]
public class RecordMarkerViewModel : MarkerViewModel
{
    public RecordingTypes Type { get; set; }
    public string? Channel { get; set; }

    public override string? ToString()
    {
        return InfoString ?? "";
    }

    public string? InfoString =>
        $"{TimestampString}, {Type}, {Channel}";

    public string TimelineInfoString => "Record: " + InfoString;

    /// <summary>
    /// FallsWithin decides the match, measured against this marker's TimestampToUse and using the
    /// bib-marker window rather than the frame window.
    /// </summary>
    public List<BibMarkerViewModel>? MatchingBibMarkers
    {
        get
        {
            var target = TimestampToUse;
            var app = ((Application.Current as App)!);

            // Null while no competition is open, e.g. after it was closed.
            if (app.CompetitionDispatcher.Competition is null)
                return null;
            lock (app.CompetitionDispatcher.Competition!._bibMarkersLock)
            return app.CompetitionDispatcher.Competition?.BibMarkers.Where(
                f => f.TimestampToUse.FallsWithin(target,
                    app.Helper.Config.Value.MatchingBibMarkerIntervalSeconds)).ToList();
        }
    }
    public List<FrameViewModel>? MatchingFrames
    {
        get
        {
            var target = TimestampToUse;
            var app = ((Application.Current as App)!);

            // Null while no competition is open, e.g. after it was closed.
            if (app.CompetitionDispatcher.Competition is null)
                return null;
            lock (app.CompetitionDispatcher.Competition!._framesLock)
            return app.CompetitionDispatcher.Competition?.Frames.Where(
                f => f.TimestampToUse.FallsWithin(target,
                    app.Helper.Config.Value.FrameIntervalSeconds)).ToList();
        }
    }
    public Time? End { get; set; }

    /// <summary>
    /// Both lists are recomputed on read, so these notices make bound views fetch fresh results.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(MatchingBibMarkers));
        OnPropertyChanged(nameof(MatchingFrames));
    }
}
