/*
 * Exchange runs a two-way channel on top of evdaro's Communication base, using the ExchangePort
 * settings from the app config. Received objects trigger four actions: seeking the competition to
 * a time of day, sending back the currently selected frames, and opening or closing a recording
 * edge. Received lines that start with LEN create a new measurement. In the other direction, it
 * sends measured distances and, when enabled, bib-marker timing lines. The _stopEdge field pairs
 * each start-recording request with its stop. Initialize re-applies the configured settings and
 * reconnects.
 */
using evdaro.Communication;
using evdaro.Extensions;
using IDCamPro.Competition;
using IDCamPro.Entities;
using IDCamPro.Exchange;
using System;
using System.Linq;
using System.Windows;

namespace IDCamPro.Communication
{
    public class Exchange : evdaro.Communication.Communication
    {
        #region Private members
        private App app;
        /// <summary>
        /// The recorder returns this marker for a started edge that has not yet been stopped. Null
        /// means no edge is open, which lets starts and stops pair up one to one.
        /// </summary>
        private RecordMarkerViewModel _stopEdge;
        #endregion Private members

        #region Public properties
        /// <summary>
        /// The cast requires base.Settings to hold an ExchangeSettings; any other
        /// CommunicationSettings type throws InvalidCastException here.
        /// </summary>
        public override ExchangeSettings Settings => (ExchangeSettings)base.Settings;
        #endregion Public properties

        #region Constructors
        public Exchange() : base((Application.Current as App).Helper.Config.Value.ExchangePort)
        {
            app = Application.Current as App;            
        }
        #endregion Constructors

        #region Public methods
        public void Initialize()
        {
            // Assigns the config's current ExchangePort object, so the channel uses it rather than
            // the one passed at construction.
            base.Settings = app.Helper.Config.Value.ExchangePort;

            app.Exchange.Reconnect();
        }

        public override void OnObjectReceived(ObjectReceivedEventArgs e)
        {
            // Each handler runs its work on the UI thread through Dispatcher.Invoke, which blocks
            // the receiving thread until that work finishes. Unknown object types go straight to
            // the base call.
            if (e.Object is SeekTimestamp seekTimestamp)
            {
                OnSeekTimestamp(seekTimestamp);
            }
            else if (e.Object is RequestFrame requestFrame)
            {
                OnRequestFrame(requestFrame);
            }
            else if (e.Object is StartRecording startRecording)
            {
                OnStartRecording(startRecording);
            }
            else if (e.Object is StopRecording stopRecording)
            {
                OnStopRecording(stopRecording);
            }

            // The base handler runs after the type-specific one for every object, whether it was
            // handled here or not.
            base.OnObjectReceived(e);
        }

        private void OnStopRecording(StopRecording stopRecording)
        {
            app.Dispatcher.Invoke(() =>
            {
                // A stop with no open start is ignored. After a stop, the edge is cleared so the
                // next start opens a new one.
                if (_stopEdge != null)
                {
                    _stopEdge.End = evdaro.Competition.Clock.Now;

                    app.FrameRecorder.EnqueueStopRecording(_stopEdge);

                    _stopEdge = null;
                }
            });
        }

        private void OnStartRecording(StartRecording startRecording)
        {
            app.Dispatcher.Invoke(() =>
            {
                // A repeated start while an edge is open is ignored, which keeps exactly one
                // marker per start/stop pair.
                if (_stopEdge == null)
                {
                    _stopEdge = app.FrameRecorder.EnqueueStartRecording(new RecordMarkerEntity()
                    {
                        Type = RecordingTypes.ImpulseEdge,
                        Timestamp = DateTime.Now
                    });
                }
            });
        }

        private void OnRequestFrame(RequestFrame requestFrame)
        {
            app.Dispatcher.Invoke(() =>
            {
                var frame = new Frame();

                // Adds one image slot per selected frame, in order. A null selection still adds a
                // null entry, so positions in Images match the positions of the selected frames.
                foreach (var selectedFrame in app.CompetitionDispatcher.Competition.SelectedFrames)
                {
                    if (selectedFrame != null)
                    {
                        frame.Images.Add(new FrameImage()
                        {
                            Timestamp = selectedFrame.TimestampToUse.TimeOfDay,
                            Bytes = selectedFrame.GetFramePayload().JpegBytes
                        });
                    }
                    else
                    {
                        frame.Images.Add(null);
                    }
                }

                Send(frame);
            });
        }

        private void OnSeekTimestamp(SeekTimestamp seekTimestamp)
        {
            app.Dispatcher.Invoke(() =>
            {
                var competition = app.CompetitionDispatcher.Competition;

                // The earliest recording's date anchors the received time of day. For example,
                // offset 10:15:30 with the first recording on day D seeks to D at 10:15:30; with
                // no recordings, today's date is used.
                var firstRecording = competition.Recordings.OrderBy(r => r.TimestampToUse).FirstOrDefault();

                var day = firstRecording?.TimestampToUse.Date ?? DateTime.Today.Date;

                var timestamp = day.Add(seekTimestamp.Timestamp);

                competition.GotoTimestamp(timestamp);
            });
        }

        public override void OnLineReceived(LineReceivedEventArgs e)
        {
            // Only lines beginning with LEN are treated as measurements; the base handler still
            // receives every line.
            if (e.Line.StartsWith("LEN"))
            {
                app.Dispatcher.Invoke(() => OnNewMeasurement(e.Line));
            }

            base.OnLineReceived(e);
        }

        private void OnNewMeasurement(string line)
        {
            // Fields are separated by spaces, so "LEN 42 NAME NAT" gives bib 42, name NAME and
            // nation NAT. Empty entries are kept, so a double space leaves an empty field and
            // shifts the rest, and a name containing a space is cut at its first word.
            var parts = line.Split(" ", StringSplitOptions.TrimEntries);

            var bib = parts.Skip(1).FirstOrDefault();

            // A line with no bib, such as a bare "LEN", adds nothing.
            if (bib.IsNullOrEmpty())
            {
                return;
            }

            var name = parts.Skip(2).FirstOrDefault();

            var nation = parts.Skip(3).FirstOrDefault();

            var vm = new MeasurementViewModel()
            {
                Timestamp = evdaro.Competition.Clock.DateTimeNow,
                Details = new BasicMeasurementDetailsViewModel()
                {
                    Bib = bib,
                    AthleteName = name,
                    AthleteNation = nation
                }
            };

            app.CompetitionDispatcher.Competition.AddMeasurement(vm);
            // The new measurement is both added to the competition and made its next measurement.
            app.CompetitionDispatcher.Competition.NextMeasurement = vm;
        }

        internal void SendMeasurement(MeasurementViewModel measurement)
        {
            // Sends the measured distance in centimeters, prefixed with SW.
            var line = $"SW {measurement.MeasurementCentimeters}";

            SendEncapsulated(line);
        }

        internal void SendBibMarkerIfEnabled(BibMarkerEntity entity)
        {
            if (Settings.SendBibMarkerAlgeProtocol)
            {
                SendBibMarkerAlgeProtocol(entity);
            }
        }

        private void SendBibMarkerAlgeProtocol(BibMarkerEntity entity)
        {
            // The channel comes from the ManualBibChannel config value, and "M" is passed as a
            // fixed argument.
            var bib = evdaro.Competition.Bib.FromString(entity.Bib).BibInteger;

            var timestamp = evdaro.Competition.Time.FromDateTime(entity.Timestamp);

            var line = evdaro.Communication.Timing.Alge.Alge.GetChannelTimeString(bib, app.Helper.Config.Value.ManualBibChannel, "M", timestamp);

            SendEncapsulated(line);
        }
        #endregion Public methods
    }
}
