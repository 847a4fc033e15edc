// Stand-in for LiveCharts.IChartValues: the values one series plots.
using System;
using System.Collections;
using System.Collections.Generic;

namespace LiveCharts
{
    /// <summary>
    /// The values of one series, as numbers, with an event raised whenever a value is added, removed
    /// or changes.
    /// </summary>
    public interface IChartValues : IEnumerable
    {
        /// <summary>The values as numbers, in order.</summary>
        IList<double> GetPoints();

        /// <summary>Raised when the collection or one of its values changes.</summary>
        event EventHandler Changed;
    }
}
