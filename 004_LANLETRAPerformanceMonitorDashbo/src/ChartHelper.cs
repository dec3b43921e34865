/*
 * Provides an attached Series property; when it is set on a LineSeriesChart, each data series in
 * the dictionary is handed to the chart's AddSeries, and the dictionary keys are not used.
 */
using System.Collections.Generic;
using System.Windows;

namespace LANLETRA.PerformanceMonitor.Dashboard
{
    public class ChartHelper
    {

        #region Dependency Properties

        public static readonly DependencyProperty SeriesProperty
            = DependencyProperty.RegisterAttached("Series", typeof(IDictionary<string, DataSeries>), typeof(ChartHelper), new PropertyMetadata(null, HandleSeriesPropertyChanged));

        public static IDictionary<string, DataSeries> GetSeries(DependencyObject obj)
        {
            return (IDictionary<string, DataSeries>)obj.GetValue(SeriesProperty);
        }

        public static void SetSeries(DependencyObject obj, IDictionary<string, DataSeries> value)
        {
            obj.SetValue(SeriesProperty, value);
        }

        private static void HandleSeriesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Only a Dictionary<string, DataSeries> passes this cast; any other IDictionary
            // implementation, a null value or a target that is not a chart leaves the chart
            // unchanged, and series from an earlier value are not removed.
            IDictionary<string, DataSeries> series = args.NewValue as Dictionary<string, DataSeries>;
            LineSeriesChart chart = obj as LineSeriesChart;
            if (chart != null && series != null)
            {
                foreach (DataSeries dataSeries in series.Values)
                {
                    chart.AddSeries(dataSeries);
                }
            }
        }

        #endregion
    }
}
