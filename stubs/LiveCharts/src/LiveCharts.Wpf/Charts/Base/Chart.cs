// Stand-in for LiveCharts.Wpf.Charts.Base.Chart: the base of the charts, holding the series.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts.Wpf.Charts.Base
{
    /// <summary>
    /// A chart: holds its <see cref="Series"/> (as logical children, so they share its DataContext) and
    /// redraws when a series or one of its values changes. Subclasses draw in OnRender.
    /// </summary>
    public abstract class Chart : Control
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(Chart),
            new FrameworkPropertyMetadata(null, OnSeriesChanged));

        /// <summary>True: a change of the values is drawn at once; false: the slices move to their new size.</summary>
        public static readonly DependencyProperty DisableAnimationsProperty = DependencyProperty.Register("DisableAnimations", typeof(bool), typeof(Chart),
            new FrameworkPropertyMetadata(false));

        private readonly List<object> logicalSeries = new List<object>();

        protected Chart()
        {
            // A chart always has a collection, so XAML can add series to <Chart.Series> directly.
            this.SetCurrentValue(SeriesProperty, new SeriesCollection());
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public bool DisableAnimations
        {
            get { return (bool)GetValue(DisableAnimationsProperty); }
            set { SetValue(DisableAnimationsProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return this.logicalSeries.GetEnumerator(); }
        }

        /// <summary>Called when the series or their values change: recompute and redraw.</summary>
        protected internal abstract void OnDataChanged();

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (Chart)d;
            var old = e.OldValue as SeriesCollection;
            if (old != null)
            {
                old.CollectionChanged -= chart.OnSeriesCollectionChanged;
                chart.DetachAll();
            }
            var series = e.NewValue as SeriesCollection;
            if (series != null)
            {
                series.CollectionChanged += chart.OnSeriesCollectionChanged;
                foreach (var item in series)
                    chart.AttachSeries(item);
            }
            chart.OnDataChanged();
        }

        private void OnSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.DetachAll();
                foreach (var item in (SeriesCollection)sender)
                    this.AttachSeries(item);
            }
            else
            {
                if (e.OldItems != null)
                    foreach (ISeriesView item in e.OldItems)
                        this.DetachSeries(item);
                if (e.NewItems != null)
                    foreach (ISeriesView item in e.NewItems)
                        this.AttachSeries(item);
            }
            this.OnDataChanged();
        }

        private void AttachSeries(ISeriesView item)
        {
            var series = item as Series;
            if (series == null || series.Owner == this)
                return;
            series.Owner = this;
            this.logicalSeries.Add(series);
            this.AddLogicalChild(series);
        }

        private void DetachSeries(ISeriesView item)
        {
            var series = item as Series;
            if (series == null || series.Owner != this)
                return;
            series.Owner = null;
            this.logicalSeries.Remove(series);
            this.RemoveLogicalChild(series);
        }

        private void DetachAll()
        {
            foreach (Series series in this.logicalSeries.ToArray())
                this.DetachSeries(series);
        }
    }
}
