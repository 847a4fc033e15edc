// Stand-in for LiveCharts.Wpf.PieSeries.
namespace LiveCharts.Wpf
{
    /// <summary>
    /// A series of a <see cref="PieChart"/>: each of its values is one slice, sized by its share of all
    /// the values of the chart.
    /// </summary>
    public class PieSeries : Series
    {
    }
}
