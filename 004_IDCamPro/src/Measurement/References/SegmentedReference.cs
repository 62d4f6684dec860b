/*
 * A reference built from an ordered list of lines, each with a start point A, an end point B and a
 * Z offset. Every two neighbouring lines form a segment, which maps the quadrilateral between them
 * onto a plane through a TransformationPlaneMeasurement. Segments are rebuilt from the settings on
 * each reference change; measuring tries them from the last one down and reports the first that
 * fits. The point controls edit the settings entities' own points, and AppendLine adds a line ten
 * offset units beyond the last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IDCamPro.Competition;
using IDCamPro.Measurement.TransformationPlaneMeasurement;
using IDCamPro.Measurement.UserControls;
using LiteDB;
using Point = System.Windows.Point;

namespace IDCamPro.Measurement.References;

public class SegmentedReference : ReferenceBase
{
    public SegmentedReferenceSettingsEntity Settings { get; set; }
    protected override IReferenceSettings GetSettings() => this.Settings;

    /// <summary>
    /// N lines give N−1 segments; with fewer than two lines the list stays empty, so nothing is
    /// measured or drawn.
    /// </summary>
    private readonly List<SegmentPair> _segments = [];

    public SegmentedReference(
        MeasurementViewModel measurementViewModel,
        SegmentedReferenceSettingsEntity settings,
        MeasurementControl measurementControl,
        bool isSetup)
        : base(measurementViewModel, measurementControl, isSetup)
    {
        Settings = settings;
    }

    public override void Initialize()
    {
        // Clearing removes all earlier controls so that repeated calls do not duplicate them.
        _canvas.Children.Clear();

        foreach (SegmentedReferenceLineSettingsEntity line in Settings.Lines)
        {
            CreateLine(line);
        }

        // The base adds the measurement point last, which makes it the child spared by SkipLast(1)
        // when handles are locked.
        base.Initialize();
    }

    private void CreateLine(SegmentedReferenceLineSettingsEntity line)
    {
        // The controls get the settings entity's own point objects, and segments are rebuilt on
        // drag end so they read the moved coordinates.
        new PointUserControl(
            _canvas,
            line.PointA,
            "Originalpunkt",
            new SolidColorBrush(Colors.Transparent),
            new SolidColorBrush(Colors.Blue))
        {
            Name = "LinePointA",
        };

        new PointUserControl(
            _canvas,
            line.PointB,
            "Linienpunkt",
            new SolidColorBrush(Colors.Transparent),
            new SolidColorBrush(Colors.Black))
        {
            Name = "LinePointB",
        };
    }

    protected override void OnReferenceChanged()
    {
        _segments.Clear();

        // Pairs each line with the one before it; offsets 0, 10 and 20 give the segments 0–10 and
        // 10–20.
        for (int i = 1; i < Settings.Lines.Count; i++)
        {
            var startLine = Settings.Lines[i - 1];
            var endLine = Settings.Lines[i];

            var segment = new SegmentPair(this, startLine, endLine);

            _segments.Add(segment);
        }

        base.OnReferenceChanged();
    }

    protected override void Measure()
    {
        MeasurementModel measurement;
        // The explicit type argument picks LINQ's Reverse, which yields a reversed sequence,
        // rather than List.Reverse, which reorders the list in place and returns nothing.
        foreach (SegmentPair segment in _segments.Reverse<SegmentPair>())
        {
            int z = segment.StartOffset;

            measurement = segment.MeasurePoint();
            // For segments 0–10 and 10–20, a value of 15 from 10–20 is reported; a value of 7 does
            // not exceed 10, so 0–10 is tried and reported because it is first. A value equal to
            // the start offset falls through to the earlier segment.
            if (measurement.MeasurementValue > z || segment == _segments.FirstOrDefault())
            {
                OnMeasurementChanged(measurement);
                return;
            }
        }
    }

    public override void Render(DrawingContext drawingContext)
    {
        foreach (SegmentPair segment in _segments)
        {
            segment.DrawSegment(drawingContext);
        }
    }

    internal void AppendLine()
    {
        // Last() throws on an empty list, so a line must already exist; the new points sit at
        // fixed canvas positions until dragged.
        var line = new SegmentedReferenceLineSettingsEntity
        {
            Offset = Settings.Lines.Last().Offset + 10,
            PointA = new SerializableReferencePoint(100,100),
            PointB = new SerializableReferencePoint(300,300)
        };
        Settings.Lines.Add(line);
        // The new line only joins the segments at the next reference change.
        CreateLine(line);
    }

    private class SegmentPair
    {
        private readonly SegmentedReference _parent;
        private readonly SegmentedReferenceLineSettingsEntity _line;
        private readonly SegmentedReferenceLineSettingsEntity _nextLine;
        private TransformationPlaneMeasurement.TransformationPlaneMeasurement _transformationPlaneMeasurement;

        public SegmentPair(SegmentedReference parent, SegmentedReferenceLineSettingsEntity line, SegmentedReferenceLineSettingsEntity nextLine)
        {
            _parent = parent;
            _line = line;
            _nextLine = nextLine;
            // The plane's corner distances run from 0 to deltaZ, and the start offset goes into
            // OffsetX and OffsetY; offsets 10 and 20, for example, give deltaZ 10 with an offset
            // of 10.
            int startZ = _line.Offset;
            int deltaZ = _nextLine.Offset - _line.Offset;

            _transformationPlaneMeasurement = new TransformationPlaneMeasurement.TransformationPlaneMeasurement(new TransformationPlaneMeasurementSettings
            {
                Precision = _parent.Settings.Precision,
                Direction = _parent.Settings.Direction,
                OffsetRadial = 0,
                OffsetX = startZ,
                OffsetY = startZ,
                LowerLeftPoint = new SerializableReferencePoint(line.PointA.X, line.PointA.Y) { DistanceX = 0, DistanceY = 0 },
                LowerRightPoint = new SerializableReferencePoint(nextLine.PointA.X, nextLine.PointA.Y) { DistanceX = deltaZ, DistanceY = 0 },
                UpperRightPoint = new SerializableReferencePoint(nextLine.PointB.X, nextLine.PointB.Y) { DistanceX = deltaZ, DistanceY = deltaZ },
                UpperLeftPoint = new SerializableReferencePoint(line.PointB.X, line.PointB.Y) { DistanceX = 0, DistanceY = deltaZ }
            });
        }

        public int StartOffset => _line.Offset;
        public int EndOffset => _nextLine.Offset;
        public int OffsetSpan => EndOffset - StartOffset;

        public MeasurementModel MeasurePoint()
        {
            return _transformationPlaneMeasurement.Measure(_parent._measurementPoint);
        }

        internal void DrawSegment(DrawingContext drawingContext)
        {
            // Start line in green, end line in red, each labelled with its offset; an unlabelled
            // white diagonal joins the start's A to the end's B.
            ReferenceBase.DrawArrow(
                drawingContext,
                _line.PointA.ToPoint(),
                _line.PointB.ToPoint(),
                new Pen(new SolidColorBrush(Colors.Green), 2),
                $"{_line.Offset}Z");

            ReferenceBase.DrawArrow(
                drawingContext,
                _nextLine.PointA.ToPoint(),
                _nextLine.PointB.ToPoint(),
                new Pen(new SolidColorBrush(Colors.Red), 2),
                $"{_nextLine.Offset}Z");

            ReferenceBase.DrawArrow(
                drawingContext,
                _line.PointA.ToPoint(),
                _nextLine.PointB.ToPoint(),
                new Pen(new SolidColorBrush(Colors.White), 2),
                "");
        }
    }
}

/// <summary>
/// Stored settings for a segmented reference; the order of Lines sets which lines pair up into
/// segments.
/// </summary>
[Serializable]
public class SegmentedReferenceSettingsEntity : IReferenceSettings
{
    [field: NonSerialized]
    public ObjectId? Id { get; set; }
    public int CameraIndex { get; set; }
    public MeasurementPrecisions Precision { get; set; }
    public MeasurementDirections Direction { get; set; }

    public List<SegmentedReferenceLineSettingsEntity> Lines { get; set; } = new();
}

/// <summary>
/// One reference line: the Z offset it stands for and its two canvas points.
/// </summary>
[Serializable]
public class SegmentedReferenceLineSettingsEntity
{
    [field: NonSerialized]
    public ObjectId? Id { get; set; }
    public int Offset { get; set; }
    public SerializableReferencePoint PointA { get; set; } = new();
    public SerializableReferencePoint PointB { get; set; } = new();
}
