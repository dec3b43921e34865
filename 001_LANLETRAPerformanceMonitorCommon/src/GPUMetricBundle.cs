namespace LANLETRA.PerformanceMonitor.Common {
    using System.Collections.Generic;

    /// <summary>
    /// GPUMetricBundle is meant to be passed to BusinessLogic so the business logic will turn it into VariationMetric and PerformanceRating.
    /// </summary>
    public class GPUMetricBundle: BaseMetric {

        /// <summary>
        /// Gets or sets the APU Adapter GPUMetric.
        /// </summary>
        public GPUMetric APUAdapterMetric { get; private set; }

        /// <summary>
        /// Gets or set the GPU Adapters GPUMetrics.
        /// </summary>
        public IList<GPUMetric> GPUAdapterMetrics { get; private set; }

        /// <summary>
        /// Construct a GPUMetricBundle with id of the device, APU and GPU GPUMetrics.
        /// </summary>
        /// <param name="id">Unique identifier of the GPUMetricBundle</param>
        /// <param name="APUMetric">The APU GPU metric</param>
        /// <param name="GPUMetrics">The GPU metrics</param>
        public GPUMetricBundle(string id, GPUMetric APUMetric, IList<GPUMetric> GPUMetrics)
            : base(id) {
                // Both references are stored as given, with no copy and no null check; the list
                // may be empty or null.
                this.APUAdapterMetric = APUMetric;
                this.GPUAdapterMetrics = GPUMetrics;
        }
    }
}
