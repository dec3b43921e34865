/*
 * Gathers GPU metrics from the native ADL library and packages them as one GPUMetricBundle per
 * poll. Construction initializes ADL through ADLBase.GetInstance and ADL_Main_Control_Create. The
 * first Poll enumerates adapters and keeps those whose VendorID matches either constant: the first
 * one on bus 0 as the integrated adapter, the rest keyed by bus number as discrete ones. Later
 * polls reuse that list. For each adapter, PollGPUAdapter averages activity samples, then queries
 * clock ranges, memory info, fan speed and temperature separately, so one failing query leaves
 * only its own field unset. Dispose releases the ADL control only when creation had succeeded.
 */
using LANLETRA.PerformanceMonitor.Common;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    public class GPUMetricDataProvider : IMetricDataProvider, IDisposable
    {
        private const int iUndefined = 0;
        private const int ATIVendorID1 = 1002;
        private const int ATIVendorID2 = 4098;
        private const int ATIDefaultThemalControllerIndex = 0;
        /// <summary>
        /// Number of activity readings averaged per adapter; with the extra first reading, each
        /// Poll makes 101 activity calls per adapter.
        /// </summary>
        private const int TotalNumberSamples = 100;
        private const int MinimumAPUIGPUIdleUtilization = 1;
        private const int MaximumAPUIGPUIdleUtilization = 2;

        /// <summary>
        /// Set only after ADL_Main_Control_Create returned success; it gates adapter enumeration
        /// and the destroy call in Dispose.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Null until the first Poll, which assigns it before enumerating, so enumeration is not
        /// repeated even when it finds nothing or throws.
        /// </summary>
        private IDictionary<int, ADLAdapterInfo> BusToGPUAdapterInfoMapping;
        private bool APUAdapterInfoFound;
        /// <summary>
        /// Meaningful only while APUAdapterInfoFound is true; it holds the first matching adapter
        /// reported on bus 0.
        /// </summary>
        private ADLAdapterInfo APUAdapterInfo;
        private ADLBase ADL;

        public GPUMetricDataProvider()
        {
            Initialize();
        }

        public void Initialize()
        {
            // After a successful start a repeated call only logs and returns; after a failed start
            // a new call fetches a fresh ADLBase and tries again.
            if (isInitialized)
            {
                string messageLine1 = "LANLETRA.PerformanceMonitor.DataProvider.GPUMetricDataProvider.Initialize method attempted to initialize the GPU performance counters when they have already been initialized.";
                Settings.Logger.Debug(messageLine1);
                return;
            }

            ADL = ADLBase.GetInstance();
            // If the create export is missing, isInitialized stays false and construction still
            // completes; Poll then returns bundles with no integrated and no discrete adapters.
            if (ADL.ADL_Main_Control_Create != null)
            {
                isInitialized = (ADL.ADL_Main_Control_Create(ADLBase.ADL_Main_Memory_Alloc, 1) == ADLBase.ADL_SUCCESS);
            }

            if (!isInitialized)
            {
                string messageLine1 = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider constructor failed to create the ADL main control. Conseqently, metrics for all GPU will not be gathered.";
                Settings.Logger.Error(messageLine1);
            }
        }

        public BaseMetric Poll()
        {
            GPUMetricBundle bundle = null;
            // Any exception from enumeration or adapter polling is logged and rethrown, so the
            // caller gets no partial bundle.
            try
            {
                IList<GPUMetric> discreteGpuMetrics = new List<GPUMetric>();
                GPUMetric integratedGpuMetric = null;

                // The dictionary exists before enumeration starts, so a later Poll will not
                // enumerate again even if PollGPUAdapterInfo failed.
                if (BusToGPUAdapterInfoMapping == null)
                {
                    BusToGPUAdapterInfoMapping = new Dictionary<int, ADLAdapterInfo>();
                    PollGPUAdapterInfo(); // the adapter info is gathered only once
                }

                if (APUAdapterInfoFound)
                {
                    integratedGpuMetric = PollGPUAdapter(APUAdapterInfo);
                }
                foreach (ADLAdapterInfo adapterInfo in BusToGPUAdapterInfoMapping.Values)
                {
                    discreteGpuMetrics.Add(PollGPUAdapter(adapterInfo));
                }

                // integratedGpuMetric stays null when no bus-0 adapter was found, and the discrete
                // list is empty when none was mapped.
                bundle = new GPUMetricBundle(string.Empty, integratedGpuMetric, discreteGpuMetrics);
            }
            catch (Exception ex)
            {
                string message = "LANLETRA.PerformanceMonitor.DataProvider.GPUMetricDataProvider.Poll method failed to retrieve metric data. This problem may be associated with a malfunctioned performance counter.";
                Settings.Logger.Error(string.Format("{0}\n{1}", message, ex.ToString()));
                throw ex;
            }

            return bundle;
        }

        public void Dispose()
        {
            // ADL is always assigned, because the constructor runs Initialize; destroy is skipped
            // when creation never succeeded.
            if (ADL.ADL_Main_Control_Destroy != null && isInitialized)
            {
                ADL.ADL_Main_Control_Destroy();
            }
        }

        private void PollGPUAdapterInfo()
        {
            int numberOfAdapters = 0;
            int errorCode = ADLBase.ADL_FAIL;

			if (!isInitialized)
			{
                Settings.Logger.Debug("Failed to initialize GPU metric provider.");
                return;
            }

            if (ADL.ADL_Adapter_NumberOfAdapters_Get != null)
            {
                // The return code is not read; only the count written through ref is used, and it
                // stays 0 when the export is missing, which skips enumeration.
                ADL.ADL_Adapter_NumberOfAdapters_Get(ref numberOfAdapters);
            }
            Settings.Logger.Debug(string.Format("ADL returned {0} adapters", numberOfAdapters));

            if (0 < numberOfAdapters)
            {
                // The whole marshaled array and its byte size go to the native call;
                // numberOfAdapters only bounds how many entries are read back.
                ADLAdapterInfoArray adapterBuffer = new ADLAdapterInfoArray();
                if (ADL.ADL_Adapter_AdapterInfo_Get != null)
                {
                    IntPtr buffer = IntPtr.Zero;
                    int size = Marshal.SizeOf(adapterBuffer);
                    buffer = Marshal.AllocCoTaskMem(size);

                    // The last argument is false because the newly allocated buffer holds no
                    // earlier structure to release before the copy.
                    Marshal.StructureToPtr(adapterBuffer, buffer, false);
                    errorCode = ADL.ADL_Adapter_AdapterInfo_Get(buffer, size);

                    if (errorCode == ADLBase.ADL_SUCCESS)
                    {
                        Settings.Logger.Debug("ADL_Adapter_AdapterInfo_Get successfully got adapters");
                        adapterBuffer = (ADLAdapterInfoArray)Marshal.PtrToStructure(buffer, adapterBuffer.GetType());

                        for (int i = 0; i < numberOfAdapters; i++)
                        {
                            if (errorCode == 0)
                            {
                                // Only adapters whose VendorID equals one of the two constants are
                                // kept; others are skipped without logging.
                                if ((adapterBuffer.ADLAdapterInfo[i].VendorID == ATIVendorID1) || (adapterBuffer.ADLAdapterInfo[i].VendorID == ATIVendorID2))
                                {
                                    int busNumber = adapterBuffer.ADLAdapterInfo[i].BusNumber;

                                    // Only the first bus-0 adapter becomes the integrated one; a
                                    // later bus-0 entry fails both tests and is dropped, as is a
                                    // second entry for a bus already mapped. Entries on buses 0,
                                    // 1, 1, 0 give one integrated and one discrete adapter.
                                    if (!APUAdapterInfoFound && busNumber == 0)
                                    {
                                        Settings.Logger.Debug("ADL_Adapter_AdapterInfo_Get return an integrated GPU");
                                        APUAdapterInfo = adapterBuffer.ADLAdapterInfo[i];
                                        APUAdapterInfoFound = true;
                                    }
                                    else if (!BusToGPUAdapterInfoMapping.ContainsKey(busNumber) && busNumber != 0)
                                    {
                                        Settings.Logger.Debug("ADL_Adapter_AdapterInfo_Get return a discrete GPU");
                                        BusToGPUAdapterInfoMapping.Add(busNumber, adapterBuffer.ADLAdapterInfo[i]);
                                    }
                                    ADLAdapterInfo temp = adapterBuffer.ADLAdapterInfo[i];
                                    Settings.Logger.Debug(temp.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        Settings.Logger.Error("ADL_Adapter_AdapterInfo_Get() returned error code " + errorCode.ToString());
                    }

                    // The buffer is released whether or not the native call succeeded.
                    if (IntPtr.Zero != buffer)
                    {
                        Marshal.FreeCoTaskMem(buffer);
                    }
                }
            }
        }

        private GPUMetric PollGPUAdapter(ADLAdapterInfo adapterInfo)
        {
            Settings.Logger.Debug("Polling the GPU adapter");
            // This first reading supplies both clock values and the first term of the activity
            // sum.
            ADLPMActivity activityBuffer = PollGPUActivity(adapterInfo.AdapterIndex);

            // Clocks are scaled by 0.01 and truncated: 85000 becomes 850, and 12345 becomes 123.
            int memoryClock = (int)(activityBuffer.MemoryClock * 0.01);
            int engineClock = (int)(activityBuffer.EngineClock * 0.01);

            int idleCount = 0;
            Settings.Logger.Debug("Adapter activity: " + activityBuffer.ActivityPercent);
            // Take a bunch of samples
            for (int sample = 0; sample < TotalNumberSamples; sample++)
            {
                // Each pass adds the reading taken before its own call. The sum therefore covers
                // the first reading plus the first 99 loop readings; the final loop reading is
                // logged but not summed.
                idleCount = idleCount + activityBuffer.ActivityPercent;
                activityBuffer = PollGPUActivity(adapterInfo.AdapterIndex);
                Settings.Logger.Debug("Adapter activity: " + activityBuffer.ActivityPercent);
            }
            // Mean over the 100 summed readings, truncated by the cast: a sum of 2350 gives 23.5,
            // stored as 23.
            int activityPercentage = (int)(idleCount / (double)TotalNumberSamples);

			// The core sample carries the averaged activity and the engine clock; the memory
			// sample carries activity 0 and the memory clock.
			MetricSample coreMetric = new MetricSample(adapterInfo.AdapterName.Trim(), activityPercentage, engineClock);
            MetricSample memoryMetric = new MetricSample(adapterInfo.AdapterName.Trim(), 0, memoryClock);
            // Remains 0 unless the memory-info query below succeeds.
            int memoryType = 0;

            // Takes the four characters at positions 17 to 20 of UDID, or null when UDID is
            // shorter than 21 characters.
            string deviceId = (adapterInfo.UDID.Length >= 21) ? adapterInfo.UDID.Substring(17, 4) : null;
            GPUMetric metric = new GPUMetric(deviceId, adapterInfo.AdapterName, coreMetric, memoryMetric, memoryType);
            // Each optional query has its own try, so a missing capability does not drop the
            // others. NotSupportedException, which the helpers raise on a non-success code, is
            // ignored; other exceptions are logged and polling continues.
            try
            {
                ADLODParameters parameters = PollGPUODParameters(adapterInfo.AdapterIndex);
                Settings.Logger.Debug(parameters.ToString());
                // Maxima use the same 0.01 scaling and truncation as the current clocks.
                metric.CoreSample.MaxSpeed = (int)(parameters.EngineClock.Max * 0.01);
                metric.MemorySample.MaxSpeed = (int)(parameters.MemoryClock.Max * 0.01);
            }
            catch (NotSupportedException)
            {
                // Intentionally left blank! This adapter may not support this counter.
            }
            catch (Exception ex)
            {
                string message = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPU method failed to collect GPU speed metrics.";
                Settings.Logger.Error(string.Format("{0}\n{1}", message, ex.ToString()));
            }

            try
            {
                ADLMemoryInfo2 memoryInfo = PollGPUMemoryInfo(adapterInfo.AdapterIndex);
                metric.MemoryType = memoryInfo.MemoryType;
            }
            catch (NotSupportedException)
            {
                // Intentionally left blank! This adapter may not support this counter.
            }
            catch (Exception ex)
            {
                string message = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPU method failed to collect memory info metrics.";
                Settings.Logger.Error(string.Format("{0}\n{1}", message, ex.ToString()));
            }

            try
            {
                ADLFanSpeedValue fanSpeedValue = PollGPUFanSpeed(adapterInfo.AdapterIndex);
                // When the fan export is missing, the helper returns a default struct without
                // throwing, so FanSpeed is taken from its default contents.
                metric.FanSpeed = fanSpeedValue.FanSpeed;
            }
            catch (NotSupportedException)
            {
                // Intentionally left blank! This adapter may not support this counter.
            }
            catch (Exception ex)
            {
                string message = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPU method failed to collect fan speed metrics.";
                Settings.Logger.Error(string.Format("{0}\n{1}", message, ex.ToString()));
            }

            try
            {
                ADLTemperature temperature = PollGPUTemperature(adapterInfo.AdapterIndex);
                metric.Temperature = temperature.Temperature;
            }
            catch (NotSupportedException)
            {
                // Intentionally left blank! This adapter may not support this counter.
            }
            catch (Exception ex)
            {
                string message = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPU method failed to collect temperature metrics.";
                Settings.Logger.Error(string.Format("{0}\n{1}", message, ex.ToString()));
            }

            return metric;
        }

        /// <summary>
        /// Unlike the other helpers, this one does not check the native return code. When the
        /// export is missing it returns a default struct, which adds 0 to the activity sum.
        /// </summary>
        private ADLPMActivity PollGPUActivity(int adapterIndex)
        {
            ADLPMActivity activityBuffer = new ADLPMActivity();
            IntPtr buffer = IntPtr.Zero;
            int size = Marshal.SizeOf(activityBuffer);
            buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                Marshal.StructureToPtr(activityBuffer, buffer, false);
                if (ADL.ADL_Overdrive5_CurrentActivity_Get != null)
                {
                    ADL.ADL_Overdrive5_CurrentActivity_Get(adapterIndex, buffer);
                    activityBuffer = (ADLPMActivity)Marshal.PtrToStructure(buffer, activityBuffer.GetType());
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
            return activityBuffer;
        }

        private ADLMemoryInfo2 PollGPUMemoryInfo(int adapterIndex)
        {
            ADLMemoryInfo2 memoryInfo = new ADLMemoryInfo2();
            IntPtr buffer = IntPtr.Zero;

            int size = Marshal.SizeOf(memoryInfo);
            buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                // The default struct is copied in first, so the buffer has known contents before
                // the native call writes into it.
                Marshal.StructureToPtr(memoryInfo, buffer, false);
                if (ADL.ADL_Adapter_MemoryInfo2_Get != null)
                {
                    int errorCode = ADL.ADL_Adapter_MemoryInfo2_Get(adapterIndex, buffer);
                    // The result is copied back before the code is checked; on failure the
                    // exception discards it, and the finally still frees the buffer.
                    memoryInfo = (ADLMemoryInfo2)Marshal.PtrToStructure(buffer, memoryInfo.GetType());
                    if (errorCode != ADLBase.ADL_SUCCESS)
                    {
                        string message = string.Format("LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPUMemoryInfo method failed to return an ADLMemoryInfo2 object. Check that the ADL library supports getting memory info for adapter index {0}", adapterIndex);
                        throw new NotSupportedException(message);
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
            return memoryInfo;
        }

        /// <summary>
        /// Returns a default struct with zeroed ranges when the export is missing. A non-success
        /// code throws NotSupportedException, which PollGPUAdapter treats as an unsupported
        /// counter.
        /// </summary>
        private ADLODParameters PollGPUODParameters(int adapterIndex)
        {
            ADLODParameters parameters = new ADLODParameters();
            IntPtr buffer = IntPtr.Zero;
            int size = Marshal.SizeOf(parameters);
            buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                Marshal.StructureToPtr(parameters, buffer, false);
                if (ADL.ADL_Overdrive5_ODParameters_Get != null)
                {
                    int errorCode = ADL.ADL_Overdrive5_ODParameters_Get(adapterIndex, buffer);
                    parameters = (ADLODParameters)Marshal.PtrToStructure(buffer, parameters.GetType());
                    if (errorCode != ADLBase.ADL_SUCCESS)
                    {
                        string message = string.Format("LANLETRA.PerformanceMonitor.DataProvider.GPUMetricDataProvider.PollGPUSpeed method failed. Check that the ADL library supports getting the speed for adapter index {0}", adapterIndex);
                        throw new NotSupportedException(message);
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
            return parameters;
        }

        private ADLFanSpeedValue PollGPUFanSpeed(int adapterIndex)
        {
            ADLFanSpeedValue fanSpeedValue = new ADLFanSpeedValue();
            IntPtr buffer = IntPtr.Zero;
            int size = Marshal.SizeOf(fanSpeedValue);
            buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                Marshal.StructureToPtr(fanSpeedValue, buffer, false);
                if (ADL.ADL_Overdrive5_FanSpeed_Get != null)
                {
                    // Both the fan and temperature queries pass the same controller index
                    // constant, 0.
                    int errorCode = ADL.ADL_Overdrive5_FanSpeed_Get(adapterIndex, ATIDefaultThemalControllerIndex, buffer);
                    fanSpeedValue = (ADLFanSpeedValue)Marshal.PtrToStructure(buffer, fanSpeedValue.GetType());
                    if (errorCode != ADLBase.ADL_SUCCESS)
                    {
                        string message = string.Format("LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPUFanSpeed method failed to return an ADLFanSpeedValue object. Check that the ADL library supports fan speed counters for the specified adapter index {0}", adapterIndex);
                        throw new NotSupportedException(message);
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
            return fanSpeedValue;
        }

        /// <summary>
        /// Follows the same copy-in, call, copy-back and check sequence as the other helpers; a
        /// missing export yields the default struct and no exception.
        /// </summary>
        private ADLTemperature PollGPUTemperature(int adapterIndex)
        {
            ADLTemperature temperature = new ADLTemperature();

            IntPtr buffer = IntPtr.Zero;
            int size = Marshal.SizeOf(temperature);
            buffer = Marshal.AllocCoTaskMem(size);
            try
            {
                Marshal.StructureToPtr(temperature, buffer, false);
                if (ADL.ADL_Overdrive5_Temperature_Get != null)
                {
                    int errorCode = ADL.ADL_Overdrive5_Temperature_Get(adapterIndex, ATIDefaultThemalControllerIndex, buffer);
                    temperature = (ADLTemperature)Marshal.PtrToStructure(buffer, temperature.GetType());
                    if (errorCode != ADLBase.ADL_SUCCESS)
                    {
                        string message = string.Format("LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.PollGPUTemperature method failed to return an ADLTemperature object. Check that the ADL library supports temperature counters for the specified adapter index {0}", adapterIndex);
                        throw new NotSupportedException(message);
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
            return temperature;
        }
    }
}
