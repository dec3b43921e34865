namespace LANLETRA.PerformanceMonitor.Common {
    /// <summary>
    /// One sample holds a usage and speed pair. MaxSpeed and MemoryType are not set by the
    /// constructor, so they stay 0 and null until assigned.
    /// </summary>
    public class MetricSample : BaseMetric {
        /// <summary>
        /// {0} is the delimiter and {1} the sample's Id; usage comes before speed in both schemas.
        /// </summary>
        private const string PropertyNamesSchema = "{1} Utilization{0}{1} Speed{0}";
        private const string PropertyValuesSchema = "{1}{0}{2}{0}";

        /// <summary>
        /// Get or set the Usuage value of the metric.
        /// </summary>
        public int Usuage { get; set; }

        /// <summary>
        /// Get of set the Speed value of the metric.
        /// </summary>
        public int Speed { get; set; }

        /// <summary>
        /// Get of set the MaxSpeed value of the metric.
        /// </summary>
        public int MaxSpeed { get; set; }

        /// <summary>
        /// Get of set the MemoryType
        /// </summary>
        public string MemoryType {get; set;}

        /// <summary>
        /// Initializes a new instance of the MetricSample class.
        /// </summary>
        /// <param name="id">The unique ID of the metric.</param>
        /// <param name="usuage">The usuage of the metric.</param>
        /// <param name="speed">The speed of the metric.</param>
        public MetricSample(string id, int usuage, int speed)
            : base(id) {
            // The constructor sets only usage and speed; callers that report maximum speed or
            // memory type must set those properties afterwards.
            this.Usuage = usuage;
            this.Speed = speed;
        }

        #region BaseMetric Overrides

        public override string GetPropertyNames(string delimiter) {
            return string.Format(PropertyNamesSchema, delimiter, Id);
        }

        public override string GetPropertyValues(string delimiter) {
            return string.Format(PropertyValuesSchema, delimiter, Usuage, Speed);
        }

        #endregion // BaseMetric Overrides
    }
}
