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

        #region BaseMetric Overrides

        /// <summary>
        /// The APU columns come first, then each adapter's in list order, as Metric writes its GPUs.
        /// </summary>
        public override string GetPropertyNames(string delimiter) {
            string propertyNames = string.Empty;

            if(this.APUAdapterMetric != null) {
                propertyNames += this.APUAdapterMetric.GetPropertyNames(delimiter);
            }

            if(this.GPUAdapterMetrics != null) {
                foreach(GPUMetric metric in this.GPUAdapterMetrics) {
                    propertyNames += metric.GetPropertyNames(delimiter);
                }
            }

            return propertyNames;
        }

        public override string GetPropertyValues(string delimiter) {
            string propertyValues = string.Empty;

            if(this.APUAdapterMetric != null) {
                propertyValues += this.APUAdapterMetric.GetPropertyValues(delimiter);
            }

            if(this.GPUAdapterMetrics != null) {
                foreach(GPUMetric metric in this.GPUAdapterMetrics) {
                    propertyValues += metric.GetPropertyValues(delimiter);
                }
            }

            return propertyValues;
        }

        #endregion // BaseMetric Overrides
    }
}
