using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

using LANLETRA.PerformanceMonitor.Common;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    /// <summary>
    /// The RAM panel: the latest memory counts in MB, and the series of memory in use as a
    /// percentage of the total. The header shows that percentage and the total.
    /// </summary>
    public class RAMMonitorViewModel : BaseViewModel
    {
        private const string RAMUsedDataSeriesKey = "RAMUsedDataSeries";

        private static readonly RAMBrushConverter UsedBrushConverter = new RAMBrushConverter();

        private RAMMetric _metric;
        private int _usuage;

        public RAMMonitorViewModel()
        {
            Brush brush = (Brush)UsedBrushConverter.Convert(RAMUsedDataSeriesKey, typeof(Brush), null, CultureInfo.CurrentCulture);
            Series = new Dictionary<string, DataSeries>() { { RAMUsedDataSeriesKey, new DataSeries() { Brush = brush } } };
        }

        public Dictionary<string, DataSeries> Series { get; }

        /// <summary>
        /// The latest reading: in use, total, installed, hardware reserved, modified, standby, free,
        /// available and cached memory, and its speed.
        /// </summary>
        public RAMMetric Metric
        {
            get { return _metric; }
            private set
            {
                _metric = value;
                NotifyPropertyChanged("Metric");
            }
        }

        public int Usuage
        {
            get { return _usuage; }
            private set
            {
                _usuage = value;
                NotifyPropertyChanged("Usuage");
            }
        }

        public void ProcessMetric(RAMMetric metric)
        {
            double usedPercentage = 100d * metric.InUse / metric.Total;

            Metric = metric;
            Usuage = (int)usedPercentage;
            Series[RAMUsedDataSeriesKey].Add(usedPercentage);
        }
    }
}
