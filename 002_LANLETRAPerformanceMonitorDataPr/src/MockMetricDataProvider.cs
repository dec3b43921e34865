using System;
using System.Collections.Generic;
using System.Linq;
using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.Common.Configuration;
using LANLETRA.PerformanceMonitor.Common.MetricObjects;
using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// Provides a mock implementation of the MetricDataProvider from which a predetermined amount of data can be returned
    /// to be used for testing or to fill out mising metrics that cannot yet be collected.
    /// </summary>
    public class MockMetricDataProvider : IMetricDataProvider, IDisposable
    {
        // CPU hardware identifier
        private const string CPUManufacturer = "AuthenticLANLETRA";

        // CPU metric identifier
        private const string CPUMetricId = "LANLETRA Dual Core E-350 Processor";

        // GPU metric identifier
        private const string GPUMetricId = "LANLETRA Radeon HD 6150 Graphics";

        // Number of CPU cores to be collected on the platform
        private const int NumCPUCores = 4;

        // Number of GPU cores to be collected on the platform
        private const int NumGPUCores = 1;

        // GPU metric identifier
        private const string GPUMetricId1 = "LANLETRA Radeon HD 6870";

        // GPU metric identifier
        private const string GPUMetricId2 = "LANLETRA Radeon HD 6450";

        // GPU metric memory
        private const int GPUMetricMemory1 = 1024;

        // GPU metric memory
        private const int GPUMetricMemory2 = 512;

        // GPU metric fan speed (unit: rpm)
        private const int GPUMetricFanSpeed1 = 3200;

        // GPU metric fan speed (unit: rpm)
        private const int GPUMetricFanSpeed2 = 1600;

        // GPU metric temperature (unit: degrees Celsius)
        private const int GPUMetricTemperature1 = 100;

        // GPU metric temperature (unit: degrees Celsius)
        private const int GPUMetricTemperature2 = -50;

        // Number of graphic cards
        private const int NumGraphicCards = 2;

        // RAM metric identifier
        private const string RAMMetricId = "Memory Usuage";

        // Total value
        private const int RAMMetricTotal = 1917;

        // Total Installed
        private const int RAMMetricInstalled = 2048;

        // Current system RAM frquency
        private const int RAMMetricSpeed = 1066;

        /// <summary>
        /// The pseudo random number generator that is used to determine the mock value that is returned
        /// </summary>
        private System.Random _random;

        // Need to create the random number object
        public MockMetricDataProvider()
        {
            // Initialize is guarded, so calling it again later only logs and keeps this Random.
            this.Initialize();
        }

        // Whether the provider is initialized (we can only initialize once.)
        private bool isInitialized = false;

        /// <summary>
        /// Initializes the provider.
        /// </summary>
        public void Initialize()
        {
            if (this.isInitialized == true)
            {
                var message = "LANLETRA.PerformanceMonitor.DataProvider.MockMetricDataProvider.Initialize method attempted to initialize the provider when they have already been initialized.";

                Logger.Debug(message);
                return;
            }

            // One time-seeded Random per provider. Two providers created in the same tick can draw
            // identical sequences.
            this._random = new System.Random();
            
            // Only allow initialization to occur once.
            this.isInitialized = true;
        }

        /// <summary>
        /// Poll the data to get the latest metrics. Each metric will be a randomly generated number
        /// within reasonable bounds.
        /// </summary>
        public BaseMetric Poll()
        {
            var cpuMetric = this.PollCPU();

            var gpuMetrics = this.PollGPU();

            // Poll the RAM metric
            var ramMetric = this.PollRAM();

            // Generate the metric identifier
            var metricId = this.GenerateMetricId();

            // Store the metric
            var metric = new Metric(metricId, cpuMetric, gpuMetrics, ramMetric);

            // Poll the device configuration information
            // when making use of the actual data providers to return metrics these will be polled from their respective sources.
            // since this is a mock data provider we will be polling the configuration information here.
            this.PollDualConfiguration(cpuMetric.IntegratedGPUMetric, cpuMetric.DiscreteGPUMetrics);

            // The returned metric holds the same GPU objects that PollDualConfiguration updates,
            // so any DualConfiguration set there shows in it.
            return metric;
        }
        
        /// <summary>
        /// Perform initialization cleanup.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Generates the metric sample.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="minUsage">The minimum usage.</param>
        /// <param name="maxUsage">The maximum usage.</param>
        /// <param name="minSpeed">The minimum speed.</param>
        /// <param name="maxSpeed">The maximum speed.</param>
        /// <param name="memoryType">Type of the memory.</param>
        private MetricSample GenerateMetricSample(string id, int minUsage, int maxUsage, int minSpeed, int maxSpeed, string memoryType)
        {
            // Random.Next excludes the upper bound. A call with 3000 and 3500 yields 3000 to 3499,
            // and a usage limit of 100 yields 0 to 99.
            var usage = this._random.Next(minUsage, maxUsage);
            var speed = this._random.Next(minSpeed, maxSpeed);

            // MaxSpeed is the exclusive upper bound, not the drawn speed. GetMatches therefore
            // checks device clock limits against values such as 800 that speed never reaches.
            var sample = new MetricSample(id, usage, speed) { MaxSpeed = maxSpeed, MemoryType = memoryType };

            return sample;
        }

        /// <summary>
        /// Generates the metric identifier.
        /// </summary>
        private string GenerateMetricId()
        {
            // Current-culture text with one-second resolution, so polls within the same second
            // share an id.
            return DateTime.Now.ToString();
        }

        /// <summary>
        /// Polls the CPU.
        /// </summary>
        private CPUMetric PollCPU()
        {
            var id = MockMetricDataProvider.CPUMetricId;

            IList<MetricSample> cpuSamples = new List<MetricSample>();

            for (int i = 1; i <= NumCPUCores; i++)
            {
                // Core ids run from "1" to "4". The temperature constant of 100 serves here only
                // as the exclusive usage limit, giving 0 to 99.
                var sample = this.GenerateMetricSample(i.ToString(), 0, MockMetricDataProvider.GPUMetricTemperature1, 3000, 3500, "DDR3");

                cpuSamples.Add(sample);
            }

            MetricSample coreIntegratedSample = null;
            MetricSample memoryIntegratedSample = null;

            MetricSample coreDiscreteSample = null;
            MetricSample memoryDiscreteSample = null;

            // The integrated core sample gets MaxSpeed 500 and its memory sample 800. These are
            // the values GetMatches compares with the configured clock limits.
            coreIntegratedSample = this.GenerateMetricSample(MockMetricDataProvider.GPUMetricId, 0, MockMetricDataProvider.GPUMetricTemperature1, 400, 500, "DDR3");
            memoryIntegratedSample = this.GenerateMetricSample(MockMetricDataProvider.GPUMetricId, 0, MockMetricDataProvider.GPUMetricTemperature1, 667, 800, "DDR3");

            coreDiscreteSample = this.GenerateMetricSample(MockMetricDataProvider.GPUMetricId, 0, MockMetricDataProvider.GPUMetricTemperature1, 575, 690, "DDR3");
            memoryDiscreteSample = this.GenerateMetricSample(MockMetricDataProvider.GPUMetricId, 0, MockMetricDataProvider.GPUMetricTemperature1, 800, 900, "DDR3");

            // For example "LANLETRA Dual Core E-350 Processor with LANLETRA Radeon HD 6150
            // Graphics".
            id += String.Format(" with {0}", MockMetricDataProvider.GPUMetricId);

            // GetMatches compares the device ids "9641" and "6760" with the DevicesSection GPU
            // entries. A pairing can only be reported if both ids appear there.
            var integratedGPUMetric = new GPUMetric("9641", MockMetricDataProvider.GPUMetricId, coreIntegratedSample, memoryIntegratedSample, MockMetricDataProvider.GPUMetricMemory1) { FanSpeed = MockMetricDataProvider.GPUMetricFanSpeed1, Temperature = MockMetricDataProvider.GPUMetricTemperature1 };
            var discreteGPUMetric = new GPUMetric("6760", MockMetricDataProvider.GPUMetricId, coreDiscreteSample, memoryDiscreteSample, MockMetricDataProvider.GPUMetricMemory1) { FanSpeed = MockMetricDataProvider.GPUMetricFanSpeed1, Temperature = MockMetricDataProvider.GPUMetricTemperature1 };

            // The discrete GPU goes into a one-item list. PollDualConfiguration reads both GPUs
            // back from this CPU metric.
            var cpuMetric = new CPUMetric(id, MockMetricDataProvider.CPUManufacturer, cpuSamples, integratedGPUMetric, new List<GPUMetric>() { discreteGPUMetric });

            return cpuMetric;
        }
        
        /// <summary>
        /// Polls the GPU.
        /// </summary>
        private IList<GPUMetric> PollGPU()
        {
            IList<GPUMetric> gpuMetrics = new List<GPUMetric>();

            for (int i = 0; i < MockMetricDataProvider.NumGraphicCards; i++)
            {
                // Even indexes take the first set of constants and odd ones the second. With two
                // cards, index 0 is the 6870 with 1024, 3200 rpm and 100, and index 1 is the 6450
                // with 512, 1600 rpm and -50.
                var id = (i % 2 == 0) ? MockMetricDataProvider.GPUMetricId1 : MockMetricDataProvider.GPUMetricId2;

                var cpuMetricSample = this.GenerateMetricSample(id, 0, MockMetricDataProvider.GPUMetricTemperature1, 575, 690, "DDR3");
                var gpuMetricSample = this.GenerateMetricSample(id, 0, MockMetricDataProvider.GPUMetricTemperature1, 800, 900, "DDR3");

                var gpuMetric = (i % 2 == 0) ? MockMetricDataProvider.GPUMetricMemory1 : MockMetricDataProvider.GPUMetricMemory2;
                var fanSpeed = (i % 2 == 0) ? MockMetricDataProvider.GPUMetricFanSpeed1 : MockMetricDataProvider.GPUMetricFanSpeed2;
                var temperature = (i % 2 == 0) ? MockMetricDataProvider.GPUMetricTemperature1 : MockMetricDataProvider.GPUMetricTemperature2;

                // Every card gets device id "6760", whatever its name.
                var discreteGPUMetric = new GPUMetric("6760", id, cpuMetricSample, gpuMetricSample, gpuMetric) { FanSpeed = fanSpeed, Temperature = temperature };

                gpuMetrics.Add(discreteGPUMetric);
            }

            return gpuMetrics;
        }

        /// <summary>
        /// Polls the system RAM.
        /// </summary>
        private RAMMetric PollRAM()
        {
            // Each of the four draws is 0 to 408, so their sum is at most 1632 and
            // nonPagedAllocation stays between 416 and 2048. For example, draws of 100, 200, 300
            // and 400 leave 1048.
            var maxAllocation = 409;

            var firstStickAllocation = this._random.Next(0, maxAllocation);
            var secondStickAllocation = this._random.Next(0, maxAllocation);
            var thirdStickAllocation = this._random.Next(0, maxAllocation);
            var fourthStickAllocation = this._random.Next(0, maxAllocation);
            var nonPagedAllocation = MockMetricDataProvider.RAMMetricInstalled - (firstStickAllocation + secondStickAllocation + thirdStickAllocation + fourthStickAllocation);

            // Both workspace values range from 500 to 1499.
            var pagedWorkspace = this._random.Next(500, 1500);
            var nonPagedWorkspace = this._random.Next(500, 1500);

            // Total 1917, installed 2048 and speed 1066 are fixed; only the allocations and
            // workspaces change per poll.
            var ramMetric = new RAMMetric(MockMetricDataProvider.RAMMetricId, firstStickAllocation, secondStickAllocation, thirdStickAllocation, nonPagedAllocation, fourthStickAllocation, pagedWorkspace, nonPagedWorkspace, MockMetricDataProvider.RAMMetricTotal, MockMetricDataProvider.RAMMetricInstalled, MockMetricDataProvider.RAMMetricSpeed);

            return ramMetric;
        }

        /// <summary>
        /// Polls the device configuration data.
        /// </summary>
        /// <param name="integratedGPUMetric">The integrated GPU metric.</param>
        /// <param name="discreteGPUMetrics">The discrete GPU metric.</param>
        private void PollDualConfiguration(GPUMetric integratedGPUMetric, IList<GPUMetric> discreteGPUMetrics)
        {
            // Every device is logged first, even when the lookup below cannot run.
            Logger.Debug("Polling for dual configuration");
            if (integratedGPUMetric != null)
            {
                Logger.Debug(String.Format("APU Device"));
                Logger.Debug(String.Format("---------------------------------------------------"));
                Logger.Debug(integratedGPUMetric.ToString());
            }
            if (discreteGPUMetrics != null)
            {
                foreach (var discreteGPUMetric in discreteGPUMetrics)
                {
                    Logger.Debug(String.Format("GPU Device"));
                    Logger.Debug(String.Format("---------------------------------------------------"));
                    Logger.Debug(discreteGPUMetric.ToString());
                }
            }

            // If we are missing any data go ahead and return. The device configuration section will
            // use the default values. Attempting to use the data will raise a null pointer exception.
            if (integratedGPUMetric != null
                && discreteGPUMetrics != null
                && DevicesSection.Instance != null)
            {
                var devicesSection = DevicesSection.Instance;
                if (devicesSection != null)
                {
                    // Get the GPU matchcs for the integrated GPU metric
                    var integratedMatch = this.GetMatches(integratedGPUMetric, devicesSection.GPUs).FirstOrDefault();
                    
                    // FirstOrDefault keeps only the first matching entry in DevicesSection order.
                    // Without an integrated match, no discrete GPU is examined.
                    if (integratedMatch != null)
                    {
                        Logger.Debug(String.Format("Integrated GPU Model: {0}", integratedMatch.RadeonHDModel));

                        // Attempt to get a match based on the different discrete GPU metrics
                        foreach (var discreteGPUMetric in discreteGPUMetrics)
                        {
                            var discreteMatch = this.GetMatches(discreteGPUMetric, devicesSection.GPUs).FirstOrDefault();

                            if (discreteMatch != null)
                            {
                                Logger.Debug(String.Format("Discrete GPU Model: {0}", discreteMatch.RadeonHDModel));
                                
                                // A pairing qualifies when it is enabled for a single DIMM, when
                                // the stick count is unknown, or when the count is not 1. With
                                // exactly one stick, only EnabledForSingleDIMM entries count.
                                var dualConfigurations = devicesSection.DualGraphicsConfigurations;

                                // Get the dual graphics configuration
                                var dualConfiguration = (from dual in dualConfigurations
                                                         where dual.APURadeonHDModel == integratedMatch.RadeonHDModel &&
                                                               dual.DiscreteGPURadeonHDModel == discreteMatch.RadeonHDModel &&
                                                               (dual.EnabledForSingleDIMM || !RAMMetricDataProvider.MemoryStickCount.HasValue || RAMMetricDataProvider.MemoryStickCount.Value != 1)
                                                         select dual).FirstOrDefault();
                                if (dualConfiguration != null)
                                {
                                    Logger.Debug(String.Format("Dual configuration: {0}", dualConfiguration.DisplayName));

                                    var dualConfigurationMetric = new DualConfigurationMetric(true, dualConfiguration.DisplayName);

                                    // Both GPU metrics share one DualConfigurationMetric instance.
                                    // The break leaves any later discrete GPUs without one.
                                    integratedGPUMetric.DualConfiguration = dualConfigurationMetric;
                                    discreteGPUMetric.DualConfiguration = dualConfigurationMetric;

                                    // Found the match, we can stop looking.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the matches.
        /// </summary>
        /// <param name="gpuMetric">The GPU metric.</param>
        /// <param name="gpus">The gpus.</param>
        private IEnumerable<GPU> GetMatches(GPUMetric gpuMetric, GPU[] gpus)
        {
            // A limit that is not specified is skipped. A specified limit fails when the needed
            // sample is null. Bounds are inclusive: a MaxSpeed of 800 passes a maximum of 800 but
            // not one of 799. Frame buffer types are compared case-insensitively after trimming.
            var listOfMatches = new List<GPU>();
            foreach (var gpu in gpus)
            {
                // Check the device identifier
                if (gpuMetric.DeviceId == gpu.DeviceId)
                {
                    // Check maximum main memory clock
                    if (!gpu.MaxMainMemoryClockSpecified ||
                        (gpuMetric.MemorySample != null &&
                        !(gpuMetric.MemorySample.MaxSpeed > gpu.MaxMainMemoryClock)))
                    {
                        // Check minimum main memory clock
                        if (!gpu.MinMainMemoryClockSpecified ||
                            (gpuMetric.MemorySample != null &&
                            !(gpuMetric.MemorySample.MaxSpeed < gpu.MinMainMemoryClock)))
                        {
                            // Check maximum graphics engine clock
                            if (!gpu.MaxGraphicsEngineSpecified ||
                                (gpuMetric.CoreSample != null &&
                                !(gpuMetric.CoreSample.MaxSpeed > gpu.MaxGraphicsEngine)))
                            {
                                // Check minimum graphics engine clock
                                if (!gpu.MinGraphicsEngineSpecified ||
                                    (gpuMetric.CoreSample != null &&
                                    !(gpuMetric.CoreSample.MaxSpeed < gpu.MinGraphicsEngine)))
                                {
                                    // Check frame buffer type
                                    if (gpu.FrameBufferType == null ||
                                        (gpuMetric.MemoryType != null &&
                                        gpuMetric.MemoryType.ToLower().Trim() == gpu.FrameBufferType.ToLower().Trim()))
                                    {
                                        Logger.Debug(String.Format("Identified device: {0}", gpu.RadeonHDModel));
                                        listOfMatches.Add(gpu);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Empty when nothing matches. A null gpus array throws in the foreach instead.
            return listOfMatches;
        }
    }
}
