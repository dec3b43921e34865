/*
 * Builds one delimited row for a data point. GetPropertyNames gives the header and
 * GetPropertyValues the matching values: the Metric Id column first, then the CPU's columns, then
 * each GPU's. Both methods skip the same null parts, which keeps names and values aligned column
 * for column.
 */
namespace LANLETRA.PerformanceMonitor.Common {
    using System.Collections.Generic;

    /// <summary>
    /// The Metric class encapsulates all objects which collectively define a Performance Monitor data point.
    /// </summary>
    public class Metric : BaseMetric {
        public CPUMetric CPUMetric { get; private set; }

        public IList<GPUMetric> GPUMetrics { get; private set; }

        public RAMMetric RAMMetric { get; private set; }

        public Metric(string id, CPUMetric cpuMetric, IList<GPUMetric> gpuMetrics, RAMMetric ramMetric)
            : base(id) {
            this.CPUMetric = cpuMetric;
            this.GPUMetrics = gpuMetrics;
            this.RAMMetric = ramMetric;
        }

        #region BaseMetric Overrides

        public override string GetPropertyNames(string delimiter) {
            string propertyNames = string.Empty;

            // Every segment ends with the delimiter, so with "," and no CPU or GPUs the header is
            // just "Metric Id,".
            propertyNames += string.Format("Metric Id{0}", delimiter);

            if (CPUMetric != null)
            {
                propertyNames += CPUMetric.GetPropertyNames(delimiter);
            }

            if(GPUMetrics != null) {
                // GPU columns follow list order, and both rows use that same order.
                foreach(GPUMetric metric in GPUMetrics) {
                    propertyNames += metric.GetPropertyNames(delimiter);
                }
            }

            return propertyNames;
        }

        public override string GetPropertyValues(string delimiter) {
            string propertyValues = string.Empty;

            propertyValues += string.Format("{1}{0}", delimiter, Id);

            if (CPUMetric != null)
            {
                propertyValues += CPUMetric.GetPropertyValues(delimiter);
            }

            if(GPUMetrics != null) {
                foreach(GPUMetric metric in GPUMetrics) {
                    propertyValues += metric.GetPropertyValues(delimiter);
                }
            }

            return propertyValues;
        }

        #endregion // BaseMetric Overrides
    }
}
