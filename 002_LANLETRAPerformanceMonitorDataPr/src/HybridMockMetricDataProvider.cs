using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.Common.Configuration;
using LANLETRA.PerformanceMonitor.Common.MetricObjects;
using static LANLETRA.PerformanceMonitor.Common.Settings;
using System;
using System.Linq;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// A Metric data provider that takes its metrics from the MetricDataProvider
    /// and also polls the MockMetricDataProvider on every poll.
    /// </summary>
    public class HybridMockMetricDataProvider : IMetricDataProvider, IDisposable
    {
        // Need to create the providers
        public HybridMockMetricDataProvider()
        {
            // The constructor always initializes, so both providers exist before any Poll or
            // Dispose.
            this.Initialize();
        }

        // Whether the provider is initialized (we can only initialize once.)
        private bool isInitialized = false;

        // Real metric data provider
        private MetricDataProvider _MetricDataProvider = null;

        // Mock metric data provider
        private MockMetricDataProvider _MockMetricDataProvider = null;

        /// <summary>
        /// Initializes the collector.
        /// </summary>
        public void Initialize()
        {
            // A second call only logs; the providers created first are kept.
            if (this.isInitialized == true)
            {
                var message = "LANLETRA.PerformanceMonitor.DataProvider.HybridMockMetricDataProvider.Initialize method attempted to initialize the provider when they have already been initialized.";

                Logger.Debug(message);
                return;
            }

            // Create a metric data provider
            this._MetricDataProvider = new MetricDataProvider();

            // Create the mock metric provider
            this._MockMetricDataProvider = new MockMetricDataProvider();

            // Only allow initialization to occur once.
            this.isInitialized = true;
        }

        /// <summary>
        /// Poll the data to get the latest metrics.
        /// </summary>
        public BaseMetric Poll()
        {
            // The real provider's result must be a Metric. Its CPU, GPU and RAM parts are reused
            // as they are in the new metric.
            var metric = this._MetricDataProvider.Poll() as Metric;
            
            // Poll the mock provider as well; its result is not used.
            this._MockMetricDataProvider.Poll();
            
            // Hybrid will generate the metric id on the hybrid mock provider calss
            var cpuMetric = metric.CPUMetric;
            var gpuMetrics = metric.GPUMetrics;
            var ramMetric = metric.RAMMetric;
            // The id is the current-culture time to the second, so two polls within one second
            // share an id.
            var metricId = this.GenerateMetricId();

            // Now create a new metric containing the latest metrics
            var latestMetric = new Metric(metricId, cpuMetric, gpuMetrics, ramMetric);

            return latestMetric;
        }

        /// <summary>
        /// Perform object cleanup actions.
        /// </summary>
        public void Dispose()
        {
            // Once initialized both providers are non-null, and the constructor always
            // initializes.
            if (this.isInitialized == true)
            {
                // Perform metric data provider dispose
                this._MetricDataProvider.Dispose();

                // Perform mock metric data provider dispose
                this._MockMetricDataProvider.Dispose();
            }
        }

        /// <summary>
        /// Generates the metric identifier.
        /// </summary>
        private string GenerateMetricId()
        {
            return DateTime.Now.ToString();
        }
    }
}
