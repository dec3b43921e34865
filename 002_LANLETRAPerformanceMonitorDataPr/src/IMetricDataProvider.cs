using LANLETRA.PerformanceMonitor.Common;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// A source of readings: Initialize prepares it once and each Poll returns the latest reading.
    /// </summary>
    public interface IMetricDataProvider
    {
        void Initialize();

        BaseMetric Poll();
    }
}
