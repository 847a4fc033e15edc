// Stand-in for LiveCharts.Defaults.ObservableValue.
using System.ComponentModel;

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A single chart value that tells its chart when it changes, so the chart redraws.
    /// </summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double value;

        public double Value
        {
            get { return this.value; }
            set
            {
                if (this.value.Equals(value))
                    return;
                this.value = value;
                var handler = this.PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
