/*
 * A measurement taken on a frame: the clicked point, a distance and x/y values in metres, and
 * optional event details. Export finds the frame by FrameId in the open competition and loads its
 * image. It then draws a translucent band 100 pixels high across the top, writes the timestamp,
 * measurement and details text into it, marks the clicked point with a cross and saves the result.
 * Details has two forms: cliff diving dive data, or a bare bib.
 */
using System.Windows;
using evdaro.Competition;
using LiteDB;

namespace IDCamPro.Competition;

public class MeasurementViewModel : MarkerViewModel
{
    /// <summary>
    /// This non-nullable Id hides the base ObjectId? Id, so code that holds a MarkerViewModel
    /// reference reads the base property instead.
    /// </summary>
    public ObjectId Id { get; set; }
    public int CameraIndex { get; set; }
    public ObjectId FrameId { get; set; }

    public MeasurementDetailsViewModel? Details { get; set; }

    /// <summary>
    /// This is null when Details is unset or holds the basic form.
    /// </summary>
    public CliffDivingMeasurementDetailsViewModel? CliffDivingDetails
        => Details as CliffDivingMeasurementDetailsViewModel;

    public FrameViewModel? Frame
    {
        get => _frame;
        set
        {
            _frame = value;
            OnPropertyChanged(nameof(Frame));

        }
    }
    private FrameViewModel? _frame;

    /// <summary>
    /// Export uses this point directly as bitmap pixel coordinates and truncates it to whole
    /// pixels.
    /// </summary>
    public Point ClickedPoint { get; set; }
    public string? MeasurementString
    {
        get => _measurementString;
        set
        {
            _measurementString = value;
            OnPropertyChanged(nameof(MeasurementString));
        }
    }
    private string? _measurementString;
    public double? MeasurementMeters 
    {
        get => _measurementMeters;
        set
        {
            _measurementMeters = value;
            OnPropertyChanged(nameof(MeasurementMeters));
        }
    }
    public double? MeasurementXMeters
    {
        get => _measurementXMeters;
        set
        {
            _measurementXMeters = value;
            OnPropertyChanged(nameof(MeasurementXMeters));
        }
    }
    private double? _measurementXMeters;
    public double? MeasurementYMeters
    {
        get => _measurementYMeters;
        set
        {
            _measurementYMeters = value;
            OnPropertyChanged(nameof(MeasurementYMeters));
        }
    }
    private double? _measurementYMeters;
    /// <summary>
    /// "##0.00" always shows at least one integer digit and two decimals, so 3.456 becomes "3.46";
    /// a null value prints as empty.
    /// </summary>
    public string CoordinatesString
        => $"x={MeasurementXMeters:##0.00}m / y={MeasurementYMeters:##0.00}m";

    public override string? ToString()
    {
        return InfoString ?? "";
    }

    public string? InfoString =>
        $"{TimestampString}, {MeasurementMeters:###0.0}m (x={MeasurementXMeters:##0.0}m/y={MeasurementYMeters:##0.0}m)";

    /// <summary>
    /// MeasurementMeters in whole centimetres, the binary noise rounded away before the cast (8.04 m
    /// gives 804, not 803); throws when MeasurementMeters is null.
    /// </summary>
    public int MeasurementCentimeters => (int)Math.Round((MeasurementMeters * 100)!.Value, 6);
    private double? _measurementMeters;

    internal void Export(string fileName)
    {
        var app = ((Application.Current as App)!);
        // If no frame has this FrameId, Frame becomes null and the next line throws a
        // NullReferenceException.
        Frame = app.CompetitionDispatcher.Competition.Frames.FirstOrDefault(f => f.Id == this.FrameId);
        Frame!.LoadImage();
        // The bitmap is disposed when the method returns, after Save.
        using var bitmap = Frame.GetBitmap();
        using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
        {
            using var font = new System.Drawing.Font("Arial", 12.0f);
            using var textBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

            using var stringFormat = new System.Drawing.StringFormat();
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
            stringFormat.Alignment = System.Drawing.StringAlignment.Near;

            // An alpha of 150 out of 255 leaves the frame partly visible under the white band.
            using var bandBrush = new System.Drawing.SolidBrush(
                System.Drawing.Color.FromArgb(150,255, 255, 255));
            graphics.FillRectangle(bandBrush,
                new System.Drawing.Rectangle(0, 0, bitmap.Width, 100));
            // With centre line alignment at y=50, the text block is centred vertically in the
            // 100-pixel band; Details adds a third part only when it is set.
            graphics.DrawString(
                $"{TimestampString}\n" +
                $"{MeasurementString} (x={MeasurementXMeters:##0.0}m, y={MeasurementYMeters:##0.0}m)\n" +
                $"{Details?.GetExportString()}",
                font, textBrush, new System.Drawing.PointF(10, 50), stringFormat);

            // Each arm runs 10 pixels to either side of the point: a click at (200,150) draws
            // (190,140)-(210,160) and (190,160)-(210,140).
            var crossSize = 20;
            using var pen = new System.Drawing.Pen(textBrush, 2);
            graphics.DrawLine(pen,
                new System.Drawing.Point((int)ClickedPoint.X - crossSize / 2, (int)ClickedPoint.Y - crossSize / 2),
                new System.Drawing.Point((int)ClickedPoint.X + crossSize / 2, (int)ClickedPoint.Y + crossSize / 2));
            graphics.DrawLine(pen,
                new System.Drawing.Point((int)ClickedPoint.X - crossSize / 2, (int)ClickedPoint.Y + crossSize / 2),
                new System.Drawing.Point((int)ClickedPoint.X + crossSize / 2, (int)ClickedPoint.Y - crossSize / 2));
        }

        bitmap.Save(fileName);
    }

    internal string GetExportImageFilename()
    {
        // Dashes replace the colons because colons are not allowed in Windows file names; no
        // extension is added here.
        return $"{this.TimestampToUse:yyyy-MM-dd HH-mm-ss-fff}";
    }
}

public abstract class MeasurementDetailsViewModel : evdaro.Wpf.NotifyPropertyChanged
{
    public string? Bib { get; set; }
    public string? AthleteName { get; set; }
    public string? AthleteNation { get; set; }

    /// <summary>
    /// Export appends this text after the measurement line in the image overlay.
    /// </summary>
    internal abstract string GetExportString();
}

public class CliffDivingMeasurementDetailsViewModel : MeasurementDetailsViewModel
{
    public string? Event { get; set; }
    public string? Gender { get; set; }
    public double WindSpeed { get; set; }
    public double WindDirection { get; set; }
    public int StartPosition { get; set; }
    public int Run { get; set; }
    public int DiveHeight { get; set; }
    public string? DivePosition { get; set; }
    public string? DiveDirection { get; set; }
    public string? DiveCode { get; set; }
    public string? DiveName { get; set; }
    public double DiveDifficulty { get; set; }
    public override string? ToString()
    {
        // One-line summary for lists, for example "Women, Run 2, Pos 5, name, code@20m (dive
        // name)".
        return $"{Gender}, Run {Run}, Pos {StartPosition}, {AthleteName}, {DiveCode}@{DiveHeight}m ({DiveName})";
    }

    internal override string GetExportString()
    {
        // Two lines: first the event, gender, run and athlete, then the dive data with its
        // difficulty in default number format.
        return $"{Event} » {Gender} » Run {Run} » {AthleteName} ({AthleteNation})\n" +
        $"{DiveCode}@{DiveHeight}m, {DiveName} ({DiveDifficulty}), {DiveDirection}, {DivePosition}";
    }
}

public class BasicMeasurementDetailsViewModel : MeasurementDetailsViewModel
{
    public override string? ToString()
    {
        return $"Bib {Bib}";
    }

    internal override string GetExportString()
    {
        // Returns an empty string when no bib is set, so the overlay gets an empty line.
        return Bib ?? "";
    }
}
