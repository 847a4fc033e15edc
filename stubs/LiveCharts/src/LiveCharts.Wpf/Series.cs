// Stand-in for LiveCharts.Wpf.Series: what a pie series shares with any series.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Wpf.Charts.Base;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// A series of a chart. It is an element so that bindings in XAML (Values, Fill...) see the chart's
    /// DataContext: the chart makes its series its logical children.
    /// </summary>
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(IChartValues), typeof(Series),
            new FrameworkPropertyMetadata(null, OnValuesChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Series),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Series),
            new FrameworkPropertyMetadata(null, OnAppearanceChanged));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Series),
            new FrameworkPropertyMetadata(null, OnAppearanceChanged));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Series),
            new FrameworkPropertyMetadata(0d, OnAppearanceChanged));

        /// <summary>The values to plot. In XAML also a list of numbers, e.g. <c>Values="1"</c>.</summary>
        [TypeConverter(typeof(ChartValuesConverter))]
        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>The chart showing this series, or null.</summary>
        internal Chart Owner { get; set; }

        private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (Series)d;
            var old = e.OldValue as IChartValues;
            if (old != null)
                old.Changed -= series.OnPointsChanged;
            var values = e.NewValue as IChartValues;
            if (values != null)
                values.Changed += series.OnPointsChanged;
            series.NotifyOwner(true);
        }

        private static void OnAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Series)d).NotifyOwner(false);
        }

        private void OnPointsChanged(object sender, EventArgs e)
        {
            this.NotifyOwner(true);
        }

        private void NotifyOwner(bool dataChanged)
        {
            var owner = this.Owner;
            if (owner == null)
                return;
            if (dataChanged)
                owner.OnDataChanged();
            else
                owner.InvalidateVisual();
        }
    }
}
