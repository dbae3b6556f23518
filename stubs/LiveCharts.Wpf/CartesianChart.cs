// Stand-in for LiveCharts.Wpf, which no registry here serves: a plain renderer, not LiveCharts.
// CartesianChart draws each LineSeries as a line through its mapper (or the one Charting.For registered
// for the value type, or index and value for numbers), inside the first X axis' window, with that axis'
// label formatter, and the series titles as a legend. It redraws ten times a second while loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using LiveCharts.Configurations;

namespace LiveCharts.Wpf
{
    public class LineSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(nameof(Values), typeof(IEnumerable), typeof(LineSeries));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LineSeries));

        public LineSeries() { }

        public LineSeries(object configuration)
        {
            Configuration = configuration as IPointMapper;
        }

        public IPointMapper Configuration { get; }

        public IEnumerable Values
        {
            get { return (IEnumerable)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; } = 1;

        /// <summary>
        /// Fill, PointGeometry and LineSmoothness are stored but never read when drawing, so lines
        /// here are straight, with no area fill or point markers, unlike LiveCharts, which uses all
        /// three.
        /// </summary>
        public Brush Fill { get; set; }

        public Geometry PointGeometry { get; set; }

        public double LineSmoothness { get; set; }

        internal List<Point> Points()
        {
            var values = Values?.Cast<object>().ToList() ?? new List<object>();
            return values.Select((value, index) =>
                (Configuration ?? Charting.GetMapper(value.GetType()))?.Map(value) ?? new Point(index, Convert.ToDouble(value))).ToList();
        }
    }

    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }
    }

    public class AxesCollection : Collection<Axis> { }

    public class CartesianChart : FrameworkElement
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));

        private const double LabelWidth = 60;
        private const double LabelHeight = 16;

        public CartesianChart()
        {
            SetCurrentValue(SeriesProperty, new SeriesCollection());
            // This stub repaints on a 100 ms timer while loaded, whereas LiveCharts redraws when
            // its chart values report changes.
            var redrawTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            redrawTimer.Tick += (s, e) => Redraw();
            Loaded += (s, e) => redrawTimer.Start();
            Unloaded += (s, e) => redrawTimer.Stop();
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public AxesCollection AxisX { get; } = new AxesCollection();

        // A bound Series is null until the binding resolves.
        private IEnumerable<LineSeries> CurrentSeries => Series ?? Enumerable.Empty<LineSeries>();

        private void Redraw()
        {
            // Series and axes are not in the visual tree: they bind to the chart's DataContext.
            foreach (var element in CurrentSeries.Cast<FrameworkElement>().Concat(AxisX))
            {
                if (BindingOperations.GetBinding(element, DataContextProperty) == null)
                {
                    element.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = this });
                }
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var plot = new Rect(LabelWidth, 0, Math.Max(1, ActualWidth - LabelWidth), Math.Max(1, ActualHeight - LabelHeight));
            drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.LightGray, 1), plot);
            var lines = CurrentSeries.Select(series => new { Series = series, Points = series.Points() }).ToList();
            var points = lines.SelectMany(line => line.Points).ToList();
            var axis = AxisX.FirstOrDefault();
            var minX = double.IsNaN(axis?.MinValue ?? double.NaN) ? points.Select(p => p.X).DefaultIfEmpty(0).Min() : axis.MinValue;
            var maxX = double.IsNaN(axis?.MaxValue ?? double.NaN) ? points.Select(p => p.X).DefaultIfEmpty(1).Max() : axis.MaxValue;
            var visible = points.Where(p => p.X >= minX && p.X <= maxX).Select(p => p.Y).ToList();
            var minY = visible.DefaultIfEmpty(0).Min();
            var maxY = visible.DefaultIfEmpty(1).Max();
            maxX = maxX > minX ? maxX : minX + 1;
            maxY = maxY > minY ? maxY : minY + 1;
            Func<Point, Point> toPlot = p => new Point(
                plot.Left + (p.X - minX) / (maxX - minX) * plot.Width,
                plot.Bottom - (p.Y - minY) / (maxY - minY) * plot.Height);

            drawingContext.PushClip(new RectangleGeometry(plot));
            foreach (var line in lines.Where(l => l.Points.Count > 1))
            {
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(toPlot(line.Points[0]), false, false);
                    context.PolyLineTo(line.Points.Skip(1).Select(toPlot).ToList(), true, false);
                }
                drawingContext.DrawGeometry(null, new Pen(line.Series.Stroke ?? Brushes.SteelBlue, line.Series.StrokeThickness), geometry);
            }
            drawingContext.Pop();

            var formatter = axis?.LabelFormatter ?? (value => value.ToString("G4", CultureInfo.CurrentCulture));
            DrawText(drawingContext, formatter(minX), Brushes.Black, new Point(plot.Left, plot.Bottom), false);
            DrawText(drawingContext, formatter(maxX), Brushes.Black, new Point(plot.Right, plot.Bottom), true);
            // Only the minimum and maximum Y values are labeled, with no separators, unlike
            // LiveCharts, which draws axis steps and grid lines.
            DrawText(drawingContext, maxY.ToString("G4", CultureInfo.CurrentCulture), Brushes.Black, new Point(LabelWidth - 2, plot.Top), true);
            DrawText(drawingContext, minY.ToString("G4", CultureInfo.CurrentCulture), Brushes.Black, new Point(LabelWidth - 2, plot.Bottom - LabelHeight), true);
            var legendTop = plot.Top;
            foreach (var line in lines.Where(l => !string.IsNullOrEmpty(l.Series.Title)))
            {
                DrawText(drawingContext, line.Series.Title, line.Series.Stroke ?? Brushes.SteelBlue, new Point(plot.Right - 2, legendTop), true);
                legendTop += LabelHeight;
            }
        }

        private void DrawText(DrawingContext drawingContext, string text, Brush brush, Point origin, bool alignRight)
        {
            var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(formattedText, alignRight ? new Point(origin.X - formattedText.Width, origin.Y) : origin);
        }
    }
}
