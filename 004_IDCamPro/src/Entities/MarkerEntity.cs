/*
 * Defines the records kept by the LiteDB store. MarkerEntity supplies the shared ObjectId key, the
 * timestamp and an optional note. Bib markers and record markers are built from timing-system
 * impulse or passing events, converting the event timestamp with ToDateTime. RecordingEntity
 * stores an optional begin and end time instead.
 */
using evdaro.Competition;
using evdaro.Communication.Timing;
using LiteDB;
using System;
using System.Windows;

namespace IDCamPro.Entities
{

    public abstract class MarkerEntity
    {

        public ObjectId Id { get; set; }
        public DateTime Timestamp { get; set; }
        public string? Note { get; set; }

    }

    public class BibMarkerEntity : MarkerEntity
    {

        /// <summary>
        /// The parameterless constructor lets a mapper such as LiteDB's create instances when it
        /// reads records back.
        /// </summary>
        public BibMarkerEntity() { }


        /// <summary>
        /// Impulse events carry no code, so Code stays unset here; the passing-event constructor
        /// below takes the code from its caller.
        /// </summary>
        public BibMarkerEntity(ImpulseEventArgs e)
        {
            Timestamp = e.Timestamp.ToDateTime();
            Bib = e.Bib;
            Channel = e.Channel;
        }

        public BibMarkerEntity(PassingEventArgs e, string code)
        {
            Timestamp = e.Timestamp.ToDateTime();
            Bib = e.Bib;
            Channel = e.Channel;
            Code = code;
        }

        public string Bib { get; set; }
        public string Code { get; set; }
        public string Channel { get; set; }
    }

    public class RecordMarkerEntity : MarkerEntity
    {

        public RecordingTypes Type { get; set; }
        public string? Channel { get; set; }
        public Time? End { get; set; }

        public RecordMarkerEntity() { }


        /// <summary>
        /// Records which kind of event caused the recording: impulse events map to
        /// RecordingTypes.Impulse and passing events to RecordingTypes.Transponder.
        /// </summary>
        public RecordMarkerEntity(ImpulseEventArgs e)
        {
            Timestamp = e.Timestamp.ToDateTime();
            Type = RecordingTypes.Impulse;
            Channel = e.Channel;
        }

        public RecordMarkerEntity(PassingEventArgs e)
        {
            Timestamp = e.Timestamp.ToDateTime();
            Type = RecordingTypes.Transponder;
            Channel = e.Channel;
        }

    }

    public class RecordingEntity : MarkerEntity
    {
        public Time? Begin { get; set; }
        public Time? End { get; set; }
    }

}
