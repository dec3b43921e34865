using System.Collections.ObjectModel;
using System.Windows.Media;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// The readings of one line on a LineSeriesChart, as percentages from 0 to 100, oldest first,
    /// drawn with Brush.
    /// </summary>
    public class DataSeries : ObservableCollection<double>
    {
        public Brush Brush { get; set; }
    }
}
