// Stand-in for the Syncfusion chart (Syncfusion.UI.Xaml.Charts; paid, not served): a plain control that
// draws its scatter series' points and its ellipse annotations in the ranges of its two numerical axes,
// saves itself through RenderTargetBitmap and prints through PrintDialog.
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Syncfusion.UI.Xaml.Charts
{
    public class SfChart : Control
    {
        public SfChart()
        {
            Series.CollectionChanged += (_, e) =>
            {
                foreach (ScatterSeries series in e.NewItems ?? Array.Empty<ScatterSeries>())
                    series.Owner = this;
                InvalidateVisual();
            };
            Annotations.CollectionChanged += (_, _) => InvalidateVisual();
        }

        public ObservableCollection<ScatterSeries> Series { get; } = [];

        public ObservableCollection<EllipseAnnotation> Annotations { get; } = [];

        /// <summary>The horizontal axis.</summary>
        public NumericalAxis PrimaryAxis { get; set; } = new();

        /// <summary>The vertical axis.</summary>
        public NumericalAxis SecondaryAxis { get; set; } = new();

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            NumericalAxis x = PrimaryAxis, y = SecondaryAxis;
            if (x.Maximum <= x.Minimum || y.Maximum <= y.Minimum)
                return;

            Point Map(double vx, double vy) => new(
                (vx - x.Minimum) / (x.Maximum - x.Minimum) * ActualWidth,
                (y.Maximum - vy) / (y.Maximum - y.Minimum) * ActualHeight);

            var axisPen = new Pen(Foreground ?? Brushes.Gray, 1);
            dc.DrawLine(axisPen, Map(x.Minimum, 0), Map(x.Maximum, 0));
            dc.DrawLine(axisPen, Map(0, y.Minimum), Map(0, y.Maximum));

            foreach (var a in Annotations)
            {
                var bounds = new Rect(Map(a.X1, a.Y1), Map(a.X2, a.Y2));
                var center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                dc.DrawEllipse(a.Fill, new Pen(a.Stroke, a.StrokeThickness), center, bounds.Width / 2, bounds.Height / 2);
            }

            foreach (var series in Series)
                foreach (var item in series.ItemsSource?.Cast<object>() ?? [])
                    if (Value(item, series.XBindingPath) is double vx && Value(item, series.YBindingPath) is double vy)
                        dc.DrawEllipse(Brushes.SteelBlue, null, Map(vx, vy), 4, 4);
        }

        private static double? Value(object item, string path) =>
            item.GetType().GetProperty(path)?.GetValue(item) is { } value ? Convert.ToDouble(value) : null;

        /// <summary>Saves the chart as it is shown: an .svg file holding the picture as PNG.</summary>
        public void Save(string file)
        {
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
                dc.DrawRectangle(new VisualBrush(this), null, new Rect(RenderSize));
            bitmap.Render(visual);

            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            png.Save(stream);

            File.WriteAllText(file,
                $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{bitmap.PixelWidth}\" height=\"{bitmap.PixelHeight}\">" +
                $"<image width=\"{bitmap.PixelWidth}\" height=\"{bitmap.PixelHeight}\" href=\"data:image/png;base64,{Convert.ToBase64String(stream.ToArray())}\"/></svg>");
        }

        /// <summary>Asks for a printer and prints the chart on one page inside the margin, scaled to fit and centred.</summary>
        public void Print(HorizontalAlignment horizontal, VerticalAlignment vertical, Thickness margin, bool landscape, bool scaleToFit)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;

            var page = new Border
            {
                Padding = margin,
                Child = new System.Windows.Shapes.Rectangle
                {
                    Fill = new VisualBrush(this) { Stretch = Stretch.Uniform },
                },
            };
            var size = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            page.Measure(size);
            page.Arrange(new Rect(size));
            dialog.PrintVisual(page, "Chart");
        }
    }

    public class ScatterSeries
    {
        private IEnumerable? _itemsSource;

        internal SfChart? Owner { get; set; }

        public IEnumerable? ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                Owner?.InvalidateVisual();
            }
        }

        public string XBindingPath { get; set; } = "";

        public string YBindingPath { get; set; } = "";
    }

    public class NumericalAxis
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }

    public enum CoordinateUnit
    {
        Axis,
    }

    /// <summary>An ellipse in the box from (X1, Y1) to (X2, Y2).</summary>
    public class EllipseAnnotation
    {
        public Brush? Stroke { get; set; }

        public double StrokeThickness { get; set; } = 1;

        public Brush? Fill { get; set; }

        public double X1 { get; set; }

        public double Y1 { get; set; }

        public double X2 { get; set; }

        public double Y2 { get; set; }

        public CoordinateUnit CoordinateUnit { get; set; } = CoordinateUnit.Axis;
    }
}
