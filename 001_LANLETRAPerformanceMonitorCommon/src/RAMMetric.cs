namespace LANLETRA.PerformanceMonitor.Common {
    /// <summary>
    /// All counts are plain ints fixed at construction. Speed is null when the memory speed cannot
    /// be read.
    /// </summary>
    public class RAMMetric : BaseMetric {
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
    }
}
