namespace LANLETRA.PerformanceMonitor.Common {
    using System.Collections.Generic;

    /// <summary>
    /// The CPUMetric class encapsulates all objects which collectively define the CPU for the performance monitor.  This includes the various performance
    /// metrics being collected (main memory clock, core clock speed and CPU utilization) on both the CPU and GPU (if integrated).
    /// </summary>
    public class CPUMetric : BaseMetric {
        /// <summary>
        /// {0} is the delimiter and {1} the core sample's Id, so each core adds two columns, each
        /// ending with the delimiter.
        /// </summary>
        private const string CPUPropertyNamesSchema = "CPU Core{1} Utilization{0}CPU Core{1} Speed{0}";
        private const string GPUPropertyNamesSchema = "{1} Utilization{0}{1} Speed{0}";
        /// <summary>
        /// The value schema must produce the same column count and order as the names schema, usage
        /// first and then speed, so headers and rows stay aligned.
        /// </summary>
        private const string CPUPropertyValuesSchema = "{1}{0}{2}{0}";
        private const string GPUPropertyValuesSchema = "{1}{0}{2}{0}";

        /// <summary>
        /// Gets the name of the manufacturer of the CPU.  This member is usually used in the variation check for non-LANLETRA CPUs.
        /// </summary>
        public string Manufacturer { get; private set; }

        /// <summary>
        /// Gets each MetricSample collected for each processing unit.
        /// </summary>
        public IList<MetricSample> CoreMetricSamples { get; private set; }

        /// <summary>
        /// Gets or sets the GPU metrics information for the integrated GPU this CPU supports (APUs).
        /// </summary>
        public GPUMetric IntegratedGPUMetric { get; set; }

        /// <summary>
        /// Gets or sets the GPU metrics infroamiton for any discrete GPUs (or GPU via external PCI-e slot).
        /// </summary>
        public IList<GPUMetric> DiscreteGPUMetrics { get; set; }

        /// <summary>
        /// Initializes a new instance of the CPUMetric class.
        /// </summary>
        /// <param name="id">The unique device identifier of the metric (device model).</param>
        /// <param name="manufacturer">The name of the manufacturer producing the CPU.</param>
        /// <param name="coreMetricSamples">The set of performance measurements for this metric.</param>
        /// <param name="integratedGPUMetric">The performance measurements of the integrated GPU.</param>
        /// <param name="discreteGPUMetrics">The collection of performance measurements taken from attached discrete GPUs.</param>
        public CPUMetric(string id, string manufacturer, IList<MetricSample> coreMetricSamples, GPUMetric integratedGPUMetric, IList<GPUMetric> discreteGPUMetrics)
            : base(id) {
            this.Manufacturer = manufacturer;
            this.CoreMetricSamples = coreMetricSamples;
            this.IntegratedGPUMetric = integratedGPUMetric;
            this.DiscreteGPUMetrics = discreteGPUMetrics;
        }

        #region BaseMetric Overrides

        /// <summary>
        /// Names and values are built from the same null checks in the same order. Changing one
        /// method without the other misaligns the recorded columns.
        /// </summary>
        public override string GetPropertyNames(string delimiter) {
            string propertyNames = string.Empty;

            if(this.CoreMetricSamples != null) {
                foreach(MetricSample sample in this.CoreMetricSamples) {
                    propertyNames += string.Format(CPUPropertyNamesSchema, delimiter, sample.Id);
                }
            }

            // DiscreteGPUMetrics is not written here, so discrete GPUs only appear in output
            // through Metric.GPUMetrics.
            if(this.IntegratedGPUMetric != null) {
                propertyNames += this.IntegratedGPUMetric.GetPropertyNames(delimiter);
            }

            return propertyNames;
        }

        public override string GetPropertyValues(string delimiter) {
            string propertyValues = string.Empty;

            if(this.CoreMetricSamples != null) {
                foreach(MetricSample sample in this.CoreMetricSamples) {
                    propertyValues += string.Format(CPUPropertyValuesSchema, delimiter, sample.Usuage, sample.Speed);
                }
            }

            if(this.IntegratedGPUMetric != null) {
                propertyValues += this.IntegratedGPUMetric.GetPropertyValues(delimiter);
            }

            return propertyValues;
        }

        #endregion // BaseMetric Overrides
    }
}
