/*
 * Defines the shape of incoming webhook JSON and the GenHTTP endpoints that accept it. Participant
 * posts and semicolon-separated exporter posts are turned into event args and raised on
 * Webserver.Instance.
 */
using System;
using System.Globalization;
using System.Text;
using evdaro.Extensions;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Layouting;
using GenHTTP.Modules.Webservices;
using GenHTTP.Modules.Webservices.Provider;
using Host = GenHTTP.Engine.Host;

namespace evdaro.RaceResult.WebServer
{
    public abstract class WebHookDto
    {
        public string EventID { get; set; }
        public int WebHookID { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public System.Collections.Generic.Dictionary<String, object> Values { get; set; }
        /// <summary>
        /// The indexer throws if the payload has no "ID" value.
        /// </summary>
        public string CompetitorId => Values["ID"].ToString();

        public int Bib
        {
            get
            {
                int bib;
                // A missing or non-numeric BIB, such as "12a", yields 0.
                if (Values.TryGetValue("BIB", out var value) && int.TryParse(value?.ToString(), out bib))
                    return bib;
                return 0;
            }
        }

        public string Lastname
        {
            get
            {
                // An absent LASTNAME yields null rather than an exception.
                if (!Values.ContainsKey("LASTNAME"))
                    return null;
                return Values["LASTNAME"]?.ToString();
            }
        }
    }

    public class ParticipantWebHookDto : WebHookDto
    {
    }

    public class RaceResultWebhooksService
    {
        /// <summary>
        /// The fixed en-US culture parses a time such as "3600.5" with a dot as the decimal
        /// separator, whatever the machine's culture is.
        /// </summary>
        private static readonly CultureInfo IncomingLocalizationFormat = new CultureInfo("en-US");

        [ResourceMethod(RequestMethod.GET, "time")]
        public string GetTime()
        {
            // Returns the server's local time, formatted in the current culture.
            return DateTime.Now.ToString();
        }

        [ResourceMethod(RequestMethod.POST, "newparticipant")]
        public void PostNewCompetitor(ParticipantWebHookDto dto)
        {
            // No Source is set here, unlike in the remote relay's handlers.
            Webserver.Instance.RaiseNewCompetitor(new NewCompetitorEventArgs()
            {
                CompetitorId = dto.CompetitorId,
                Bib = dto.Bib,
                Lastname = dto.Lastname
            });
        }

        [ResourceMethod(RequestMethod.POST, "updateparticipant")]
        public void PostUpdateCompetitor(ParticipantWebHookDto dto)
        {
            Webserver.Instance.RaiseUpdateCompetitor(new UpdateCompetitorEventArgs()
            {
                CompetitorId = dto.CompetitorId,
                Bib = dto.Bib,
                Lastname = dto.Lastname
            });
        }

        [ResourceMethod(RequestMethod.POST, "exporter")]
        public void PostExporter(IRequest request)
        {
            // The whole request body is read into a buffer sized by the content length.
            var buffer = new byte[request.Content!.Length];
            request.Content.Read(buffer, 0, buffer.Length);
            var dataString = Encoding.UTF8.GetString(buffer);
            // The body has the form "eventId;timingPoint;bib;seconds"; for example,
            // "12;Finish;101;3600.5" gives EventId 12, TimingPoint "Finish", Bib 101 and Time
            // 3600.5.
            var dataSplits = dataString.Split(';');
            var dto = new NewRawDataExporterDto()
            {
                EventId = int.Parse(dataSplits[0]),
                TimingPoint = dataSplits[1],
                Bib = int.Parse(dataSplits[2]),
                Time = decimal.Parse(dataSplits[3], IncomingLocalizationFormat)
            };

            Webserver.Instance.RaiseNewRawData(new NewRawDataEventArgs()
            {
                EventId = dto.EventId,
                Bib = dto.Bib,
                TimingPoint = dto.TimingPoint,
                Time = dto.Time == null ? null : Competition.Time.FromSeconds(dto.Time.Value)
            });
        }
    }
}
