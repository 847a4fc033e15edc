// Stand-in for LiveCharts.Wpf.PieChart: draws the values of its series as slices of a pie (a ring when
// InnerRadius is set).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A pie chart. Every value of every series is one slice, in order, clockwise from the top; a slice's
    /// angle is its value's share of the sum of all values (negative values count as 0). The pie fills the
    /// chart's area less its Padding; InnerRadius (in pixels) cuts a hole in its middle.
    /// </summary>
    public class PieChart : Chart
    {
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(PieChart),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

        // Progress of the move from the old slice sizes to the new ones, 0 to 1.
        private static readonly DependencyProperty AnimationProgressProperty = DependencyProperty.Register("AnimationProgress", typeof(double), typeof(PieChart),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

        // Default colours for a series without Fill, by position.
        private static readonly Brush[] DefaultFills = CreateDefaultFills();

        private List<Slice> slices = new List<Slice>();

        static PieChart()
        {
            PaddingProperty.OverrideMetadata(typeof(PieChart), new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsRender));
            BackgroundProperty.OverrideMetadata(typeof(PieChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }

        private double AnimationProgress
        {
            get { return (double)GetValue(AnimationProgressProperty); }
        }

        protected internal override void OnDataChanged()
        {
            // Where the slices are drawn now (mid-move if an animation runs) is where they start from.
            var progress = this.AnimationProgress;
            var current = new List<double>(this.slices.Count);
            foreach (var slice in this.slices)
                current.Add(slice.ShareAt(progress));

            var next = new List<Slice>();
            var series = this.Series;
            if (series != null)
            {
                var seriesIndex = 0;
                foreach (var view in series)
                {
                    var values = view == null ? null : view.Values;
                    if (values != null)
                        foreach (var value in values.GetPoints())
                            next.Add(new Slice { Series = view as Series, SeriesIndex = seriesIndex, Value = value });
                    seriesIndex++;
                }
            }
            SetShares(next);
            for (var i = 0; i < next.Count; i++)
                next[i].From = i < current.Count ? current[i] : 0;
            this.slices = next;

            if (this.DisableAnimations || !this.IsLoaded)
            {
                this.BeginAnimation(AnimationProgressProperty, null);
                this.SetValue(AnimationProgressProperty, 1d);
                this.InvalidateVisual();
            }
            else
            {
                // The move always takes 300 ms with a quadratic ease in this stub, whereas
                // LiveCharts times its animations by the chart's AnimationsSpeed property.
                this.BeginAnimation(AnimationProgressProperty,
                    new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300))) { EasingFunction = new QuadraticEase() });
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var background = this.Background;
            if (background != null)
                drawingContext.DrawRectangle(background, null, new Rect(this.RenderSize));

            var padding = this.Padding;
            var width = this.RenderSize.Width - padding.Left - padding.Right;
            var height = this.RenderSize.Height - padding.Top - padding.Bottom;
            if (width <= 0 || height <= 0 || this.slices.Count == 0)
                return;

            var radius = Math.Min(width, height) / 2;
            var center = new Point(padding.Left + width / 2, padding.Top + height / 2);
            var inner = Math.Max(0, Math.Min(this.InnerRadius, radius));
            var progress = this.AnimationProgress;

            var start = 0d;
            foreach (var slice in this.slices)
            {
                var sweep = slice.ShareAt(progress) * 360;
                if (sweep > 0)
                {
                    var series = slice.Series;
                    var fill = series != null && series.Fill != null ? series.Fill : DefaultFills[slice.SeriesIndex % DefaultFills.Length];
                    drawingContext.DrawGeometry(fill, null, CreateSliceGeometry(center, radius, inner, start, Math.Min(sweep, 360)));
                }
                start += sweep;
            }
        }

        /// <summary>Sets each slice's share of the whole; all 0 when nothing is positive.</summary>
        private static void SetShares(List<Slice> slices)
        {
            // Scaled by the largest value first, so that huge values (a full ring is drawn as
            // double.MaxValue) do not add up to infinity.
            var max = 0d;
            foreach (var slice in slices)
                if (slice.Value > max && !double.IsInfinity(slice.Value))
                    max = slice.Value;
            var total = 0d;
            foreach (var slice in slices)
                total += Clean(slice.Value, max) / (max > 0 ? max : 1);
            foreach (var slice in slices)
                slice.To = total > 0 ? Clean(slice.Value, max) / (max > 0 ? max : 1) / total : 0;
        }

        private static double Clean(double value, double max)
        {
            if (double.IsNaN(value) || value <= 0)
                return 0;
            return double.IsInfinity(value) ? max : value;
        }

        /// <summary>The outline of one slice: angles in degrees, 0 at the top, clockwise.</summary>
        private static Geometry CreateSliceGeometry(Point center, double radius, double inner, double start, double sweep)
        {
            if (sweep >= 359.999)
            {
                var outerCircle = new EllipseGeometry(center, radius, radius);
                if (inner <= 0)
                    return outerCircle;
                var ring = new GeometryGroup { FillRule = FillRule.EvenOdd };
                ring.Children.Add(outerCircle);
                ring.Children.Add(new EllipseGeometry(center, inner, inner));
                return ring;
            }

            var end = start + sweep;
            var largeArc = sweep > 180;
            var figure = new PathFigure { StartPoint = PointAt(center, radius, start), IsClosed = true, IsFilled = true };
            figure.Segments.Add(new ArcSegment(PointAt(center, radius, end), new Size(radius, radius), 0, largeArc, SweepDirection.Clockwise, true));
            if (inner > 0)
            {
                figure.Segments.Add(new LineSegment(PointAt(center, inner, end), true));
                figure.Segments.Add(new ArcSegment(PointAt(center, inner, start), new Size(inner, inner), 0, largeArc, SweepDirection.Counterclockwise, true));
            }
            else
            {
                figure.Segments.Add(new LineSegment(center, true));
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        private static Point PointAt(Point center, double radius, double degrees)
        {
            var radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }

        private static Brush[] CreateDefaultFills()
        {
            var colors = new[] { "#2195F2", "#F34336", "#FEC007", "#607D8A", "#4CAF50", "#9C27B0" };
            var brushes = new Brush[colors.Length];
            for (var i = 0; i < colors.Length; i++)
            {
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colors[i]));
                brush.Freeze();
                brushes[i] = brush;
            }
            return brushes;
        }

        private sealed class Slice
        {
            public Series Series;
            public int SeriesIndex;
            public double Value;
            public double From;
            public double To;

            public double ShareAt(double progress)
            {
                return this.From + (this.To - this.From) * progress;
            }
        }
    }
}
