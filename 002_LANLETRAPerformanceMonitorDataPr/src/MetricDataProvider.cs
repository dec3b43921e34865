/*
 * Collects one combined CPU, GPU and RAM snapshot per call by delegating to three sub-providers,
 * which are created once in Initialize. If a sub-provider cannot be created, its field stays null
 * and its part of each snapshot is null. Poll asks for GPU data first, because the CPU step
 * attaches the GPU bundle's integrated adapter and discrete adapter list to the CPU metric. RAM is
 * polled next and CPU last, and the results are combined into a Metric keyed by the current time.
 * Afterwards the attached GPU metrics are matched against the configured GPU entries in
 * DevicesSection. When a listed dual-graphics pairing fits, both GPU metrics are tagged with one
 * shared DualConfigurationMetric. A sub-provider that throws during a poll is disposed and set to
 * null, so every later poll skips it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.Common.Configuration;
using LANLETRA.PerformanceMonitor.Common.MetricObjects;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    public class MetricDataProvider : IMetricDataProvider, IDisposable
    {
        /// <summary>
        /// Set once Initialize has run, even if all three sub-providers failed to construct. It
        /// blocks a second initialization and gates Dispose.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Each sub-provider field is null if its constructor threw in Initialize or if a later
        /// poll of it threw. The Poll helpers check for null before use.
        /// </summary>
        private CPUMetricDataProvider _CPUMetricDataProvider;
        private GPUMetricDataProvider _GPUMetricDataProvider;
        private RAMMetricDataProvider _RAMMetricDataProvider;

        /// <summary>
        /// Initialize runs here, so the object can be polled straight after construction. Any later
        /// call to Initialize only writes a debug log line.
        /// </summary>
        public MetricDataProvider()
        {
            this.Initialize();
        }

        /// <summary>
        /// Each sub-provider is created in its own try block, so a failure in one (for example the
        /// RAM provider's WMI or counter setup) does not prevent the others from being created.
        /// </summary>
        public void Initialize()
        {
            // Consider locking to prevent simultaneous calls.
            if (this.isInitialized)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.Initialize method attempted to initialize the provider when they have already been initialized.";
                Settings.Logger.Debug(errorFormat);
                return;
            }

            try
            {
                this._CPUMetricDataProvider = new CPUMetricDataProvider();
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.Initialize method failed to create an instance of a CPUMetricDataProvider object. Consequently, performance metrics for the CPU will cannot be gathered.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
            }

            try
            {
                this._GPUMetricDataProvider = new GPUMetricDataProvider();
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.Initialize method failed to create an instance of a GPUMetricDataProvider object. Consequently, performance metrics for the GPU will cannot be gathered.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
            }

            try
            {
                this._RAMMetricDataProvider = new RAMMetricDataProvider();
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.Initialize method failed to create an instance of a RAMMetricDataProvider object. Consequently, performance metrics for the RAM will cannot be gathered.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
            }

            // Reached even when some or all constructions failed. Those fields stay null
            // permanently, because Initialize will not retry them.
            this.isInitialized = true;
        }

        /// <summary>
        /// Never throws for a sub-provider failure, because each Poll helper catches and returns
        /// null. A snapshot can therefore hold any mix of null CPU, GPU and RAM parts.
        /// </summary>
        public BaseMetric Poll()
        {
            string id = GenerateMetricId();

            // This must come before PollCPU, which takes the bundle to fill in the CPU metric's
            // integrated and discrete GPU metrics.
            GPUMetricBundle gpuMetricBundle = this.PollGPU();

            // Stays null when the GPU provider is missing, has failed, or returned something other
            // than a GPUMetricBundle.
            IList<GPUMetric> gpuAdapterMetrics = null;
            if (gpuMetricBundle != null)
                gpuAdapterMetrics = gpuMetricBundle.GPUAdapterMetrics;

            RAMMetric ramMetric = this.PollRAM();

            CPUMetric cpuMetric = this.PollCPU(gpuMetricBundle);

            Metric metric = new Metric(id, cpuMetric, gpuAdapterMetrics, ramMetric);

            // The dual-configuration check reads its GPU metrics from the CPU metric, so it only
            // runs when the CPU poll produced a result.
            if (cpuMetric != null)
                this.PollDualConfiguration(cpuMetric.IntegratedGPUMetric, cpuMetric.DiscreteGPUMetrics);

            return metric;
        }

        /// <summary>
        /// Logs the integrated and discrete GPU metrics, then tries to find a configured
        /// dual-graphics pairing. It looks up each metric's configured GPU model and searches
        /// DualGraphicsConfigurations for an entry naming both models. It only writes to the GPU
        /// metrics and returns nothing.
        /// </summary>
        private void PollDualConfiguration(GPUMetric integratedGPUMetric, IList<GPUMetric> discreteGPUMetrics)
        {
            Settings.Logger.Debug("Polling for dual configuration");

            if (integratedGPUMetric != null)
            {
                Settings.Logger.Debug(String.Format("APU Device"));
                Settings.Logger.Debug(String.Format("---------------------------------------------------"));
                Settings.Logger.Debug(integratedGPUMetric.ToString());
            }

            if (discreteGPUMetrics != null)
            {
                foreach (GPUMetric discreteGPUMetric in discreteGPUMetrics)
                {
                    Settings.Logger.Debug(String.Format("GPU Device"));
                    Settings.Logger.Debug(String.Format("---------------------------------------------------"));
                    Settings.Logger.Debug(discreteGPUMetric.ToString());
                }
            }

            // A pairing needs an integrated metric, a discrete list and the device configuration
            // section. If any of them is missing, only the debug logging above happens.
            if (integratedGPUMetric != null && discreteGPUMetrics != null && DevicesSection.Instance != null)
            {
                DevicesSection deviceSection = DevicesSection.Instance;
                if (deviceSection != null)
                {
                    // If several configured GPU entries fit the integrated metric, the first one
                    // in configuration order is used.
                    GPU integratedMatch = GetMatches(integratedGPUMetric, deviceSection.GPUs).FirstOrDefault();
                    if (integratedMatch != null)
                    {
                        Settings.Logger.Debug(String.Format("Integrated GPU Model: {0}", integratedMatch.RadeonHDModel));

                        foreach (GPUMetric discreteGPUMetric in discreteGPUMetrics)
                        {
                            GPU discreteMatch = GetMatches(discreteGPUMetric, deviceSection.GPUs).FirstOrDefault();
                            if (discreteMatch != null)
                            {
                                Settings.Logger.Debug(String.Format("Discrete GPU Model: {0}", discreteMatch.RadeonHDModel));

                                DualGraphicsConfiguration[] dualGraphicsConfigs = deviceSection.DualGraphicsConfigurations;
                                // An entry must match both models and pass the memory-module rule.
                                // The rule passes if the entry allows single DIMM, if the module
                                // count is unknown, or if the count is not 1. Example: with
                                // MemoryStickCount 1 and EnabledForSingleDIMM false, the entry is
                                // rejected; with a count of 2 it passes.
                                DualGraphicsConfiguration dualGraphicsConfig = dualGraphicsConfigs.Where(dual =>
                                    dual.APURadeonHDModel == integratedMatch.RadeonHDModel &&
                                    dual.DiscreteGPURadeonHDModel == discreteMatch.RadeonHDModel &&
                                    (dual.EnabledForSingleDIMM || !RAMMetricDataProvider.MemoryStickCount.HasValue || RAMMetricDataProvider.MemoryStickCount.Value != 1)).FirstOrDefault();

                                if (dualGraphicsConfig != null)
                                {
                                    Settings.Logger.Debug(String.Format("Dual configuration: {0}", dualGraphicsConfig.DisplayName));
                                    // The same instance is assigned to both GPU metrics, so the
                                    // integrated GPU and the discrete GPU it pairs with report one
                                    // shared configuration.
                                    DualConfigurationMetric dualConfigurationMetric = new DualConfigurationMetric(true, dualGraphicsConfig.DisplayName);
                                    integratedGPUMetric.DualConfiguration = dualConfigurationMetric;
                                    discreteGPUMetric.DualConfiguration = dualConfigurationMetric;

                                    // Skip rest of loop.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every configured GPU, in array order, whose DeviceId equals the metric's and
        /// whose specified limits the metric meets. A clock or frame-buffer limit is only tested
        /// when it is specified, and a missing sample then rejects the entry. Example:
        /// MaxMainMemoryClock 1000 with a memory MaxSpeed of 1200 is skipped. Memory types are
        /// compared lower-cased and trimmed.
        /// </summary>
        private IEnumerable<GPU> GetMatches(GPUMetric gpuMetric, GPU[] gpus)
        {
            List<GPU> collection = new List<GPU>();
            foreach (GPU gpu in gpus)
            {
                if (gpuMetric.DeviceId != gpu.DeviceId)
                    continue;
                if (gpu.MaxMainMemoryClockSpecified && (gpuMetric.MemorySample == null || gpuMetric.MemorySample.MaxSpeed > gpu.MaxMainMemoryClock))
                    continue;
                if (gpu.MinMainMemoryClockSpecified && (gpuMetric.MemorySample == null || gpuMetric.MemorySample.MaxSpeed < gpu.MinMainMemoryClock))
                    continue;
                if (gpu.MaxGraphicsEngineSpecified && (gpuMetric.CoreSample == null || gpuMetric.CoreSample.MaxSpeed > gpu.MaxGraphicsEngine))
                    continue;
                if (gpu.MinGraphicsEngineSpecified && (gpuMetric.CoreSample == null || gpuMetric.CoreSample.MaxSpeed < gpu.MinGraphicsEngine))
                    continue;

                if (gpu.FrameBufferType != null && (gpuMetric.MemoryType == null || gpuMetric.MemoryType.ToLower().Trim() != gpu.FrameBufferType.ToLower().Trim()))
                    continue;

                Settings.Logger.Debug(String.Format("Identified device: {0}", gpu.RadeonHDModel));
                collection.Add(gpu);
            }
            return collection;
        }

        /// <summary>
        /// Sub-providers set to null after a failed poll were already disposed there.
        /// </summary>
        public void Dispose()
        {
            // Nothing is disposed before initialization. Null fields are skipped.
            if (this.isInitialized)
            {
                if (this._CPUMetricDataProvider != null)
                    this._CPUMetricDataProvider.Dispose();
                if (this._GPUMetricDataProvider != null)
                    this._GPUMetricDataProvider.Dispose();
                if (this._RAMMetricDataProvider != null)
                    this._RAMMetricDataProvider.Dispose();
            }
        }

        /// <summary>
        /// The id is the local time formatted with the current culture's default date and time
        /// pattern.
        /// </summary>
        private string GenerateMetricId()
        {
            return DateTime.Now.ToString();
        }

        /// <summary>
        /// Returns the CPU metric with the GPU data attached, or null if the provider is absent or
        /// failed. When an integrated adapter exists, its Id is appended to the CPU Id. Example: a
        /// CPU Id "A" with an adapter Id "B" becomes "A with B". The discrete list is assigned as
        /// is, including when it is empty.
        /// </summary>
        private CPUMetric PollCPU(GPUMetricBundle gpuMetricBundle)
        {
            CPUMetric cpuMetric = null;
            try
            {
                if (this._CPUMetricDataProvider != null)
                {
                    cpuMetric = this._CPUMetricDataProvider.Poll() as CPUMetric;
                    if (cpuMetric != null && gpuMetricBundle != null)
                    {
                        if (gpuMetricBundle.APUAdapterMetric != null)
                        {
                            Settings.Logger.Debug(String.Format("Found integrated GPU adapter: {0}", gpuMetricBundle.APUAdapterMetric.Id));
                            cpuMetric.IntegratedGPUMetric = gpuMetricBundle.APUAdapterMetric;
                            cpuMetric.Id += String.Format(" with {0}", gpuMetricBundle.APUAdapterMetric.Id);
                        }

                        if (gpuMetricBundle.GPUAdapterMetrics != null)
                        {
                            GPUMetric getFirst = gpuMetricBundle.GPUAdapterMetrics.FirstOrDefault();
                            if (getFirst != null)
                            {
                                Settings.Logger.Debug(String.Format("Found discrete GPU adapter: {0}", getFirst.Id));
                            }

                            cpuMetric.DiscreteGPUMetrics = gpuMetricBundle.GPUAdapterMetrics;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollCPU method failed to retrieve metrics from the CPUMetricDataProvider instance. By default, this data provider will be reset to null to prevent future attempts.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
                // Everything in the try block runs after the null check, so the field is non-null
                // here. If the failure came after cpuMetric was assigned, that partly filled
                // metric is still returned below.
                this._CPUMetricDataProvider.Dispose();
                this._CPUMetricDataProvider = null;
            }

            return cpuMetric;
        }

        private GPUMetricBundle PollGPU()
        {
            GPUMetricBundle gpuMetricBundle = null;
            try
            {
                if (this._GPUMetricDataProvider != null)
                {
                    // The as-cast yields null rather than throwing if Poll returns a different
                    // metric type.
                    gpuMetricBundle = this._GPUMetricDataProvider.Poll() as GPUMetricBundle;
                }
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPU method failed to retrieve metrics from the GPUMetricDataProvider instance. By default, this data provider will be reset to null to prevent future attempts.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
                this._GPUMetricDataProvider.Dispose();
                this._GPUMetricDataProvider = null;
            }

            return gpuMetricBundle;
        }

        /// <summary>
        /// The RAM provider logs and rethrows its own poll errors. A failure is therefore logged
        /// there and again here, and then the provider is disposed and dropped for good.
        /// </summary>
        private RAMMetric PollRAM()
        {
            RAMMetric ramMetric = null;
            try
            {
                if (this._RAMMetricDataProvider != null)
                {
                    ramMetric = this._RAMMetricDataProvider.Poll() as RAMMetric;
                }
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollRAM method failed to retrieve metrics from the RAMMetricDataProvider instance. By default, this data provider will be reset to null to prevent future attempts.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
                this._RAMMetricDataProvider.Dispose();
                this._RAMMetricDataProvider = null;
            }

            return ramMetric;
        }
    }
}
