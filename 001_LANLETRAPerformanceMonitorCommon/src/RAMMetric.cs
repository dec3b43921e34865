namespace LANLETRA.PerformanceMonitor.Common {
    /// <summary>
    /// All counts are plain ints fixed at construction. Speed is null when the memory speed cannot
    /// be read.
    /// </summary>
    public class RAMMetric : BaseMetric {
        /// <summary>
        /// {0} is the delimiter and {1} the metric Id; the values follow the same order as the names.
        /// </summary>
        private const string PropertyNamesSchema = "{1} Hardware Reserved{0}{1} In Use{0}{1} Modified{0}{1} Standby{0}{1} Free{0}" +
                                                   "{1} Available{0}{1} Cached{0}{1} Total{0}{1} Installed{0}";
        private const string PropertyValuesSchema = "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}";

        /// <summary>
        /// Gets the amount of memory reserved for hardware.
        /// </summary>
        public int HardwareReserved { get; private set; }

        /// <summary>
        /// Gets the memory currently in use.
        /// </summary>
        public int InUse { get; private set; }

        /// <summary>
        /// Gets the amount of memory modified.
        /// </summary>
        public int Modified { get; private set; }

        /// <summary>
        /// Gets the memory currently being standby.
        /// </summary>
        public int Standby { get; private set; }

        /// <summary>
        /// Gets the memory currently free.
        /// </summary>
        public int Free { get; private set; }

        /// <summary>
        /// Gets the amount of memory available.
        /// </summary>
        public int Available { get; private set; }

        /// <summary>
        /// Gets the amount of memory currently cached.
        /// </summary>
        public int Cached { get; private set; }

        /// <summary>
        /// Gets the total amount of memory (addressable).
        /// </summary>
        public int Total { get; private set; }

        /// <summary>
        /// Gets the amount of memory installed on the computer.
        /// </summary>
        public int Installed { get; private set; }

        /// <summary>
        /// Gets the speed of memory currently, or null if not avaiable.
        /// </summary>
        public int? Speed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the RAMMetric class.
        /// </summary>
        /// <param name="id">The unique identifier of the metric.</param>
        /// <param name="hardwareReserved">Gets the amount of memory resevered for hardware</param>
        /// <param name="inUse">Gets the amount of memory currently in use.</param>
        /// <param name="modified">Gets the amount of memory modified.</param>
        /// <param name="standby">Gets the amount of memory currently standby.</param>
        /// <param name="free">Gets the amount of memory currently free.</param>
        /// <param name="available">Gets the amount of memory currently available.</param>
        /// <param name="cached">Gets the amount of memory currently cached.</param>
        /// <param name="total">Gets the total amount of memory (addressable)</param>
        /// <param name="installed">Gets the amount of memory installed on the computer.</param>
        /// <param name="speed">Gets the speed of memory currently, or null if not avaiable.</param>
        public RAMMetric(string id, int hardwareReserved, int inUse,
            int modified, int standby, int free, int available, int cached,
            int total, int installed, int? speed)
            : base(id) {
            // The fields are only assigned here and are not checked against each other. Nothing
            // enforces, for example, InUse plus Free being no more than Total.
            this.HardwareReserved = hardwareReserved;
            this.InUse = inUse;
            this.Modified = modified;
            this.Standby = standby;
            this.Free = free;
            this.Available = available;
            this.Cached = cached;
            this.Total = total;
            this.Installed = installed;
            // A null speed is kept as null, not turned into zero, so callers can tell
            // "unavailable" apart from a real reading.
            this.Speed = speed;
        }

        #region BaseMetric Overrides

        public override string GetPropertyNames(string delimiter) {
            return string.Format(PropertyNamesSchema, delimiter, Id);
        }

        public override string GetPropertyValues(string delimiter) {
            return string.Format(PropertyValuesSchema, delimiter, HardwareReserved, InUse, Modified, Standby, Free,
                Available, Cached, Total, Installed);
        }

        #endregion // BaseMetric Overrides
    }
}
