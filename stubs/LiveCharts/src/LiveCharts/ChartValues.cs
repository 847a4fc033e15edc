// Stand-in for LiveCharts.ChartValues<T>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using LiveCharts.Defaults;

namespace LiveCharts
{
    /// <summary>
    /// An observable list of <see cref="ObservableValue"/>s; a change of an ObservableValue's Value is
    /// reported like a change of the list.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public event EventHandler Changed;

        /// <summary>
        /// Casts each item to ObservableValue, so in this stub a ChartValues of any other type,
        /// such as ChartValues&lt;double&gt;, throws InvalidCastException here, unlike LiveCharts,
        /// which plots plain numbers too.
        /// </summary>
        public IList<double> GetPoints()
        {
            var points = new List<double>(this.Count);
            foreach (var item in this)
                points.Add(((ObservableValue)(object)item).Value);
            return points;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Clear gives no old items: drop every subscription and take the current items again.
                foreach (var item in this.tracked)
                    item.PropertyChanged -= this.OnItemPropertyChanged;
                this.tracked.Clear();
                foreach (var item in this)
                    this.Track(item);
            }
            else
            {
                if (e.OldItems != null)
                    foreach (var item in e.OldItems)
                        this.Untrack(item);
                if (e.NewItems != null)
                    foreach (var item in e.NewItems)
                        this.Track(item);
            }
            base.OnCollectionChanged(e);
            this.RaiseChanged();
        }

        private readonly List<INotifyPropertyChanged> tracked = new List<INotifyPropertyChanged>();

        private void Track(object item)
        {
            var observable = item as INotifyPropertyChanged;
            if (observable == null)
                return;
            observable.PropertyChanged += this.OnItemPropertyChanged;
            this.tracked.Add(observable);
        }

        private void Untrack(object item)
        {
            var observable = item as INotifyPropertyChanged;
            if (observable == null)
                return;
            observable.PropertyChanged -= this.OnItemPropertyChanged;
            this.tracked.Remove(observable);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaiseChanged();
        }

        private void RaiseChanged()
        {
            var handler = this.Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
