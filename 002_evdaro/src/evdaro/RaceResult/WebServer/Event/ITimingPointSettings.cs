/*
 * Requires a timing point's settings to expose a name that can be both read and assigned.
 */
namespace evdaro.RaceResult.WebServer.Event
{
    public interface ITimingPointSettings
    {
        public string TimingPointName { get; set; }

    }
}
