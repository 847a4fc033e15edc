// Stand-in for LiveCharts.SeriesCollection and LiveCharts.ISeriesView.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    /// <summary>A series of a chart: the values it plots.</summary>
    public interface ISeriesView
    {
        IChartValues Values { get; set; }
    }

    /// <summary>The series of one chart, in drawing order.</summary>
    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }
}
