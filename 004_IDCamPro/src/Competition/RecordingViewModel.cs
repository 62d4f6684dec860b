/*
 * A recorded span whose Begin and End are times of day. They are turned into full DateTimes on the
 * date of TimestampToUse. Three match lists are worked out on every read from the open
 * competition: frames, bib markers and record markers. Each list uses its own configured window in
 * seconds and its own competition lock. Refresh raises changes for all three lists.
 */
using System.Windows;
using evdaro.Competition;
using evdaro.Extensions;

namespace IDCamPro.Competition;

[Serializable]
public class RecordingViewModel : MarkerViewModel
{
    public Time? Begin { get; set; }

    /// <summary>
    /// This uses only the date part of the timestamp: a marker at 09:58 with Begin 10:00:05 gives
    /// that same day at 10:00:05.
    /// </summary>
    public DateTime? BeginDateTime =>
        Begin == null ? null : TimestampToUse.Date + Begin.ToTimeSpan();
    public Time? End { get; set; }
    /// <summary>
    /// End takes the same date as Begin, so an End after midnight yields a DateTime earlier than
    /// BeginDateTime.
    /// </summary>
    public DateTime? EndDateTime =>
        End == null ? null : TimestampToUse.Date + End.ToTimeSpan();

    public override string? ToString()
    {
        return InfoString ?? "";
    }
    internal void Refresh()
    {
        OnPropertyChanged(nameof(MatchingFrames));
        OnPropertyChanged(nameof(MatchingBibMarkers));
        OnPropertyChanged(nameof(MatchingRecordMarkers));
    }

    public string? InfoString =>
        $"{TimestampString}, {Begin}=>{End}";

    public string TimelineInfoString => "Recording: " + InfoString;

    /// <summary>
    /// Each match list is null while no competition is open and holds its lock only while the
    /// query runs.
    /// </summary>
    public List<BibMarkerViewModel>? MatchingBibMarkers
    {
        get
        {
            var target = TimestampToUse;
            var app = ((Application.Current as App)!);

            if (app.CompetitionDispatcher.Competition is null)
                return null;
            lock (app.CompetitionDispatcher.Competition!._bibMarkersLock)
            return app.CompetitionDispatcher.Competition?.BibMarkers.Where(
                f => f.TimestampToUse.FallsWithin(target,
                    app.Helper.Config.Value.MatchingBibMarkerIntervalSeconds)).ToList();
        }
    }

    public List<RecordMarkerViewModel>? MatchingRecordMarkers
    {
        get
        {
            var target = TimestampToUse;
            var app = ((Application.Current as App)!);

            if (app.CompetitionDispatcher.Competition is null)
                return null;
            // Record markers are matched with MatchingImpulseMarkerIntervalSeconds, not with the
            // bib-marker window.
            lock (app.CompetitionDispatcher.Competition!._recordMarkersLock)
            return app.CompetitionDispatcher.Competition?.RecordMarkers.Where(
                f => f.TimestampToUse.FallsWithin(target,
                    app.Helper.Config.Value.MatchingImpulseMarkerIntervalSeconds)).ToList();
        }
    }

    public List<FrameViewModel>? MatchingFrames
    {
        get
        {
            var target = TimestampToUse;
            var app = ((Application.Current as App)!);

            if (app.CompetitionDispatcher.Competition is null)
                return null;
            lock (app.CompetitionDispatcher.Competition!._framesLock)
            return app.CompetitionDispatcher.Competition?.Frames.Where(
                f => f.TimestampToUse.FallsWithin(target,
                    app.Helper.Config.Value.FrameIntervalSeconds)).ToList();
        }
    }
}
