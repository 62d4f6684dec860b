/*
 * Orders markers by TimestampToUse, so frames sort by their camera-shifted time; equal times
 * compare as 0. A single instance is created lazily and then shared.
 */
using IDCamPro.Competition;

class TimestampComparer : IComparer<MarkerViewModel>
{
    private static TimestampComparer? _instance;
    public int Compare(MarkerViewModel? first, MarkerViewModel? second)
    {
        // A null argument throws here; callers must pass real markers.
        var x = first!.TimestampToUse;
        var y = second!.TimestampToUse;
        if (x < y) return -1;
        if (x > y) return 1;
        return 0;
    }
    public static TimestampComparer Instance
    {
        get
        {
            if (_instance == null)
                _instance = new TimestampComparer();
            return _instance;
        }
    }
}
