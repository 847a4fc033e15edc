// Stand-in for LiveCharts.Wpf.Series: what a pie series shares with any series.
using System;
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

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Series),
            new FrameworkPropertyMetadata(null, OnAppearanceChanged));

        /// <summary>The values to plot.</summary>
        public IChartValues Values
        {
            get { return (IChartValues)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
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
