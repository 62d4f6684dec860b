using System;
using System.Text.Json.Serialization;
namespace evdaro.RaceResult.WebServer
{
    /// <summary>
    /// Flat shape of a timing crossing for export, carrying the same event id, bib and timing point
    /// as NewRawDataEventArgs.
    /// </summary>
    public class NewRawDataExporterDto
    {
        /// <summary>
        /// Event the crossing belongs to, matching NewRawDataEventArgs.EventId.
        /// </summary>
        public int EventId { get; set; }
        public int Bib { get; set; }
        /// <summary>
        /// Timing point name as given by the source, kept as text rather than an id.
        /// </summary>
        public string TimingPoint { get; set; }
        /// <summary>
        /// Nullable, so a crossing without a time can still be exported; the event args hold a
        /// Competition.Time instead of a decimal.
        /// </summary>
        public decimal? Time { get; set; }
    }

    /// <summary>
    /// Object for the event raised from this library
    /// </summary>
    public class WebServerEventArgs : EventArgs
    {
        /// <summary>
        /// Source id for the webhook
        /// </summary>
        public enum WebHookSources
        {
            /// <summary>
            /// This is a normal WebHook (from other race results app)
            /// </summary>
            Local = 0,
            /// <summary>
            /// This is a remote webhook, sent as a liveonly webhook from external application
            /// </summary>
            Remote = 1
        }
        
        /// <summary>
        /// Source id
        /// </summary>
        public WebHookSources Source { get; set; }
        
        
        /// <summary>
        /// The competitor's id in the remote server
        /// </summary>
        public string CompetitorId { get; set; }
        /// <summary>
        /// The competitor's bib number
        /// </summary>
        public int Bib { get; set; }
        /// <summary>
        /// The competitor's last name
        /// </summary>
        public string Lastname { get; set; }
    }
    /// <summary>
    /// New competitor event
    /// </summary>
    public class NewCompetitorEventArgs : WebServerEventArgs 
    {
    }
    /// <summary>
    /// Update competitor
    /// </summary>
    public class UpdateCompetitorEventArgs : WebServerEventArgs 
    {
    }
    /// <summary>
    /// New data
    /// </summary>
    public class NewRawDataEventArgs : WebServerEventArgs
    {
        /// <summary>
        /// Event Id for the new data
        /// </summary>
        public int EventId { get; set; }
        /// <summary>
        /// The mapping to the timing point in Sporttiming software
        /// </summary>
        public string TimingPoint { get; set; }
        /// <summary>
        /// Time for the crosser
        /// </summary>
        public Competition.Time Time { get; set; }
    }
}
