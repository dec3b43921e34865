namespace LANLETRA.PerformanceMonitor.Common {
    using System.Text;
    using LANLETRA.PerformanceMonitor.Common.MetricObjects;

    /// <summary>
    /// The GPUMetric class encapsulates all objects which collectively define the GPU for the performance monitor.  This includes the various performance
    /// metrics being collected (main memory clock, core clock speed and GPU utilization) for each supported device.
    /// </summary>
    /// <remarks>
    /// Some of these metrics are not available on all devices.  In such cases the metric is defined by a "nullable" variable.
    /// </remarks>
    public class GPUMetric : BaseMetric {
        /// <summary>
        /// In every schema {0} is the delimiter and {1} the value; in the name schemas {1} is the
        /// metric Id. Each entry ends with the delimiter, so concatenated pieces need no separator
        /// between them.
        /// </summary>
        private const string CoreGPUPropertyNamesSchema = "{1} Utilization{0}{1} Speed{0}";
        private const string CoreGPUPropertyValuesSchema = "{1}{0}{2}{0}";
        private const string OptionGPUPropertyNameMemorySpeedSchema = "{1} Memory Speed{0}";
        private const string OptionGPUPropertyValueMemorySpeedSchema = "{1}{0}";
        private const string OptionGPUPropertyNameFanSpeedSchema = "{1} Fan Speed{0}";
        private const string OptionGPUPropertyValueFanSpeedSchema = "{1}{0}";
        private const string OptionGPUPropertyNameTemperatureSchema = "{1} Temperature{0}";
        private const string OptionGPUPropertyValueTemperatureSchema = "{1}{0}";

        /// <summary>
        /// Gets the device identifier configuration.  This member is utilized to evaluate dual graphics configuration scores.
        /// </summary>
        public DualConfigurationMetric DualConfiguration { get; set; }

        /// <summary>
        /// Gets the base identifier of the metric.  This property is mostly used to allow triConfiguration systems to combine DualConfigurationMetric
        /// objects in the set of GPUMetric objects.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the GPU core sample metric data.
        /// </summary>
        public MetricSample CoreSample { get; private set; }

        /// <summary>
        /// Gets or sets the GPU frame buffer (memory) sample metric data.
        /// </summary>
        /// <remarks>
        /// Please note that this is only a meaninful reference for discrete GPU devices.  For integrated GPU devices use the Main Memory MetricSample instead.
        /// </remarks>
        public MetricSample MemorySample { get; private set; }

        /// <summary>
        /// Gets or sets the amount of addressable frame buffer (memory) for the GPU.
        /// </summary>
        /// <remarks>
        /// Please note that this is only a meaninful reference for discrete GPU devices.  For integrated GPU devices use the Total quantity of the Main memory
        /// metric instead.
        /// </remarks>
        public int MemorySize { get; set; }

        /// <summary>
        /// Gets or sets the type of framebuffer on the GPU (GDDR3, GDDR5, DDR3, etc.)
        /// </summary>
        /// <remarks>
        /// Please note that this is only a meaninful reference for discrete GPU devices.  For integrated GPU devices use the MemoryType metric instead.
        /// </remarks>
        public string MemoryType { get; set; }

        /// <summary>
        /// Gets or sets the rotational speed of the fan on the device; null if the device does not support active cooling.
        /// </summary>
        public int? FanSpeed { get; set; }

        /// <summary>
        /// Gets or sets the temperature of the GPU core when the metric is being measured; null if not supported.
        /// </summary>
        public int? Temperature { get; set; }

        /// <summary>
        /// Initializes a new instance of the GPUMetric class for a GPU using shared main memory (integrated device).
        /// </summary>
        /// <param name="deviceId">The device identifier of the metric.</param>
        /// <param name="name">The owner of this metric.</param>
        /// <param name="coreSample">The GPU core utilization and speed metric.</param>
        /// <param name="memorySample">The main memory performance metrics.</param>
        /// <param name="memorySize">Gets the total addressable memory for this device.</param>
        public GPUMetric(string deviceId, string name, MetricSample coreSample, MetricSample memorySample, int memorySize)
            : base(name) {
            // Id, taken from name through the base constructor, prefixes the column names.
            // DeviceId is kept separately and is not part of the output.
            this.DeviceId = deviceId;
            this.CoreSample = coreSample;
            this.MemorySample = memorySample;
            // MemoryType is copied once, here. Setting memorySample.MemoryType later does not
            // update this property.
            this.MemoryType = memorySample != null ? memorySample.MemoryType : null;
            this.MemorySize = memorySize;
            // Fan speed and temperature start as null, so their columns are left out until a
            // caller assigns values.
            this.FanSpeed = null;
            this.Temperature = null;
        }

        #region BaseMetric Overrides

        /// <summary>
        /// Generates a delimited string of each performance metric name.
        /// </summary>
        /// <param name="delimiter">The delimiter character to insert between each name.</param>
        /// <returns>A delimited string listing all measurement names.</returns>
        public override string GetPropertyNames(string delimiter) {
            // Columns appear only for data that is present: core gives two, and memory, fan and
            // temperature give one each. For example, core and memory alone give three columns.
            string propertyNames = string.Empty;

            if(this.CoreSample != null) {
                propertyNames += string.Format(CoreGPUPropertyNamesSchema, delimiter, Id);
            }

            if(this.MemorySample != null) {
                propertyNames += string.Format(OptionGPUPropertyNameMemorySpeedSchema, delimiter, Id);
            }

            // These checks must match GetPropertyValues one for one. A GPU whose optional values
            // change between samples changes the column count of later rows.
            if(FanSpeed != null) {
                propertyNames += string.Format(OptionGPUPropertyNameFanSpeedSchema, delimiter, Id);
            }

            if(Temperature != null) {
                propertyNames += string.Format(OptionGPUPropertyNameTemperatureSchema, delimiter, Id);
            }

            return propertyNames;
        }

        /// <summary>
        /// Generates a delimited string of each performance metric value.
        /// </summary>
        /// <param name="delimiter">The delimiter character to insert behind each value.</param>
        /// <returns>A delimited string listing all the measurement values.</returns>
        public override string GetPropertyValues(string delimiter) {
            string propertyValues = string.Empty;

            if(this.CoreSample != null) {
                propertyValues += string.Format(CoreGPUPropertyValuesSchema, delimiter, CoreSample.Usuage, CoreSample.Speed);
            }

            if(this.MemorySample != null) {
                // Only the memory speed is recorded; the memory sample's usage is not written.
                propertyValues += string.Format(OptionGPUPropertyValueMemorySpeedSchema, delimiter, MemorySample.Speed);
            }

            if(FanSpeed != null) {
                propertyValues += string.Format(OptionGPUPropertyValueFanSpeedSchema, delimiter, FanSpeed);
            }

            if(Temperature != null) {
                propertyValues += string.Format(OptionGPUPropertyValueTemperatureSchema, delimiter, Temperature);
            }

            return propertyValues;
        }

        /// <summary>
        /// Returns a stringified version of the gpu.
        /// </summary>
        /// <returns>stringified gpu information</returns>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine(string.Format("Device ID: {0}", DeviceId));
            sb.AppendLine(string.Format("Device Model: {0}", Id));
            // Absent samples print "undefined" instead of throwing, so this is safe to call on
            // partially filled metrics.
            sb.AppendLine(string.Format("Memory Speed: {0}", MemorySample != null ? MemorySample.Speed.ToString() : "undefined"));
            sb.AppendLine(string.Format("Max Memory Speed: {0}", MemorySample != null ? MemorySample.MaxSpeed.ToString() : "undefined"));
            sb.AppendLine(string.Format("Core Speed: {0}", CoreSample != null ? CoreSample.Speed.ToString() : "undefined"));
            sb.AppendLine(string.Format("Max Core Speed: {0}", CoreSample != null ? CoreSample.MaxSpeed.ToString() : "undefined"));
            sb.AppendLine(string.Format("Memory Type: {0}", MemoryType != null ? MemoryType : "undefined"));

            return sb.ToString();
        }

        #endregion // BaseMetric Overrides
    }
}
