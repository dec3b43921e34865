namespace LANLETRA.PerformanceMonitor.Common.MetricObjects {
    /// <summary>
    /// The DualConfigurationMetric class encapsulates the device identifier with any dual configuration information for a GPU.
    /// </summary>
    public class DualConfigurationMetric {
        /// <summary>
        /// Both values are stored as given; the name is not checked against the configured dual
        /// graphics entries.
        /// </summary>
        public DualConfigurationMetric(bool isDualConfiguration, string dualConfigurationName) {
            this.IsDualConfiguration = isDualConfiguration;
            this.DualConfigurationName = dualConfigurationName;
        }

        /// <summary>
        /// Gets or sets the isDualConfiguration boolean
        /// </summary>
        public bool IsDualConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the dualConfigurationName
        /// </summary>
        public string DualConfigurationName { get; set; }
    }
}
