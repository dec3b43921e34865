/*
 * Builds per-core CPU samples for a Windows machine by pairing utilization and frequency from
 * Windows performance counters with the processor name and manufacturer read from WMI's
 * Win32_Processor class. Initialize, run once from the constructor, creates two counters per
 * logical processor, optionally creates the GPMManaged library when the manufacturer string
 * matches LANLETRAIdentifier, and loads the P-state list whose last entry becomes the reported
 * maximum speed. Each Poll reads utilization from the counters and takes frequencies from
 * GetCPUCoreClocks, which prefers GPMManaged and falls back to the frequency counters. Every
 * frequency is then snapped to a P-state by GetCPUCoreClock. Dispose releases the counters only
 * after Initialize has completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using LANLETRA.PerformanceMonitor.Common;
using static LANLETRA.PerformanceMonitor.Common.Settings;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    public class CPUMetricDataProvider : IMetricDataProvider, IDisposable
    {
        private const string PerformanceCounterMachineName = ".";
        private const string CPUPerformanceCounterCategory = "Processor Information";
        private const string CPUPerformanceCounterUtilizationCounterName = "% Processor Time";
        private const string CPUPerformanceCounterFrequencyCounterName = "Processor Frequency";

        private const string LANLETRAIdentifier = "AuthenticLANLETRA";
        /// <summary>
        /// Width, in the same units as the P-states, of the band just above the top P-state in
        /// which a reading is pulled back down to that top value.
        /// </summary>
        private const int MinBoostOffset = 50;

        private int numCores;
        private bool isInitialized;
        private string CPUName = string.Empty;
        private string CPUManufacturer = string.Empty;


        /// <summary>
        /// Both lists are indexed by core number from 0 to numCores - 1 and are filled in the same
        /// loop, so index N in each refers to the same processor.
        /// </summary>
        IList<PerformanceCounter> CPUCoreUtilizationPerformanceCounters;
        IList<PerformanceCounter> CPUCoreFrequencyPerformanceCounters;

        private LANLETRAPerformanceMonitorDataProviderGPMManaged.GPMManaged GPMManaged;
        private List<int> PStates;
        /// <summary>
        /// Set from the last entry of PStates, or int.MaxValue when the list is empty or cannot be
        /// read, and copied into every sample's MaxSpeed.
        /// </summary>
        private int _maxCoreFrequency;

        public CPUMetricDataProvider()
        {
            Initialize();
        }

        public void Initialize()
        {
            // The flag makes repeat calls a logged no-op, so a call after the constructor does not
            // build a second set of counters.
            if (isInitialized)
            {
                string msg = "LANLETRA.PerformanceMonitor.DataProvider.CPUMetricDataProvider.Initialize method attempted to initialize " +
                             "the CPU performance counters when they have already been initialized.";
                Logger.Debug(msg);
                return;
            }

            CPUName = GetCPUName();
            CPUManufacturer = GetCPUManufacturer();

            // Environment.ProcessorCount counts logical processors, so a core here means a logical
            // processor.
            numCores = Environment.ProcessorCount;

            CPUCoreUtilizationPerformanceCounters = new List<PerformanceCounter>();
            CPUCoreFrequencyPerformanceCounters = new List<PerformanceCounter>();

            for (int coreCounter = 0; coreCounter < numCores; coreCounter++)
            {
                // Processor Information instances are named "group,number", so only processor
                // group 0 is addressed; core 3 maps to instance "0,3".
                string instanceName = string.Format("0,{0}", coreCounter);

                PerformanceCounter cpuUtilizationCounter = new PerformanceCounter()
                {
                    CategoryName = CPUPerformanceCounterCategory,
                    CounterName = CPUPerformanceCounterUtilizationCounterName,
                    MachineName = PerformanceCounterMachineName,
                    InstanceName = instanceName
                };

                PerformanceCounter cpuFrequencyCounter = new PerformanceCounter()
                {
                    CategoryName = CPUPerformanceCounterCategory,
                    CounterName = CPUPerformanceCounterFrequencyCounterName,
                    MachineName = PerformanceCounterMachineName, 
                    InstanceName = instanceName
                };

                CPUCoreUtilizationPerformanceCounters.Add(cpuUtilizationCounter);
                CPUCoreFrequencyPerformanceCounters.Add(cpuFrequencyCounter);
            }

            try
            {
                // The library is created only on an exact, case-sensitive match; on any other
                // manufacturer GPMManaged stays null and frequencies come from the counters.
                if (CPUManufacturer.Equals(LANLETRAIdentifier))
                {
                    GPMManaged = new LANLETRAPerformanceMonitorDataProviderGPMManaged.GPMManaged(numCores);
                }
            }
            catch (Exception ex)
            {
                string msg = "LANLETRA.PerformanceMonitor.DataProvider.CPUMetricDataProvider.Initialize method failed to create " +
                             "a reference of the LANLETRA GPM library. By default, the standard performance counters provided by the " +
                             "System.Diagnostics library will be used.";
                Logger.Error(string.Format("{0}\n{1}", msg, ex.ToString()));
            }


            try
            {
                AMDPStateManaged.PStateManaged pStateManaged = new AMDPStateManaged.PStateManaged();
                PStates = pStateManaged.GetPStates();
                // For P-states [1400, 2200, 3600] the maximum becomes 3600. An empty list gives
                // int.MaxValue, and GetCPUCoreClock then returns raw readings unchanged.
                _maxCoreFrequency = PStates.Count > 0 ? PStates[PStates.Count - 1] : int.MaxValue;

            }
            catch (Exception ex)
            {
                string msg = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.InitializeCPUPerformanceCounters method failed " +
                             "to determine the minimum and/or maximum core frequencies for the installed CPU. By default, the minimum and " +
                             "maximum core frequencies will be set to range of an integer.";
                Logger.Error(string.Format("{0}\n{1}", msg, ex.ToString()));
                // PStates stays null here, so later readings skip P-state snapping entirely.
                _maxCoreFrequency = int.MaxValue;
            }


            if (CPUCoreUtilizationPerformanceCounters.Count != CPUCoreFrequencyPerformanceCounters.Count)
            {
                string msg = "LANLETRA.PerformanceMonitor.DataProvider.MetricDataProvider.InitializeCPUPerformanceCounters method failed " +
                             "retrieve an equal number of performance counters for CPU utilization and frequency.";
                Logger.Error(msg);
            }

            isInitialized = true;
        }

        public BaseMetric Poll()
        {
            CPUMetric metric = null;
            try
            {
                IList<MetricSample> coreSamples = new List<MetricSample>();
                // Clocks are read before the utilization loop. If the returned list is shorter
                // than numCores, the index on the next lines throws, and the catch below logs and
                // rethrows it.
                IList<int> coreFrequencies = GetCPUCoreClocks();
                for (int coreCounter = 0; coreCounter < numCores; coreCounter++)
                {
                    // Sample labels are 1-based, so counter index 0 is reported as core "1".
                    string coreNo = (coreCounter + 1).ToString();
                    // NextValue on a rate counter compares against the previous read, so the first
                    // poll after creation can report 0 for every core.
                    int coreUtilization = (int)CPUCoreUtilizationPerformanceCounters[coreCounter].NextValue();
                    int coreFrequency = coreFrequencies[coreCounter];

                    MetricSample coreSample = new MetricSample(coreNo, coreUtilization, coreFrequency) { MaxSpeed = _maxCoreFrequency };
                    coreSamples.Add(coreSample);
                }
                metric = new CPUMetric(CPUName, CPUManufacturer, coreSamples, null, null);
            }
            catch (Exception ex)
            {
                string msg = "LANLETRA.PerformanceMonitor.DataProvider.CPUMetricDataProvider.Poll method failed to retrieve metric data. " +
                             "This problem may be associated with a malfunctioned performance counter.";
                Logger.Error(string.Format("{0}\n{1}", msg, ex.ToString()));
                // The exception is logged and then passed on, so the caller never receives a null
                // metric from a failed poll.
                throw ex;
            }
            return metric;
        }

        public void Dispose()
        {
            // Before Initialize completes the lists can be null, so the guard keeps iteration off
            // them.
            if (isInitialized)
            {
                foreach (PerformanceCounter performanceCounter in CPUCoreUtilizationPerformanceCounters)
                {
                    performanceCounter.Dispose();
                }

                foreach (PerformanceCounter performanceCounter in CPUCoreFrequencyPerformanceCounters)
                {
                    performanceCounter.Dispose();
                }
            }
        }

        private string GetCPUName()
        {
            string fields = "Name";
            string table = "Win32_Processor";
            string queryString = string.Format("SELECT {0} FROM {1}", fields, table);
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(queryString);
            ManagementObjectCollection objectCollection = objectSearcher.Get();
            string cpuName = string.Empty;
            // Each row overwrites the previous one, so on a machine with several processor rows
            // the last row's name wins. When there are no rows, the result is an empty string.
            foreach (ManagementObject mo in objectCollection)
            {
                cpuName = (string)mo[fields];
            }
            objectSearcher.Dispose();
            objectCollection.Dispose();
            return cpuName;
        }

        private string GetCPUManufacturer()
        {
            string fields = "Manufacturer";
            string table = "Win32_Processor";
            string queryString = string.Format("SELECT {0} FROM {1}", fields, table);
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(queryString);
            ManagementObjectCollection objectCollection = objectSearcher.Get();
            string cpuManufacturer = string.Empty;
            // As in GetCPUName, the last Win32_Processor row decides the value, and the result is
            // empty when the query returns no rows.
            foreach (ManagementObject mo in objectCollection)
            {
                cpuManufacturer = (string)mo[fields];
            }
            objectSearcher.Dispose();
            objectCollection.Dispose();
            return cpuManufacturer;
        }

        private IList<int> GetCPUCoreClocks()
        {
            IList<int> coreClocks = new List<int>(); 
            bool pollFailed = false;
            // The flag is set once the library call returns, and the counter loop below runs only
            // while it is still false: when no library was created or its call threw.
            if (GPMManaged != null)
            {
                try
                {
                    coreClocks = GPMManaged.PollCPUCoreClocks();
                    pollFailed = true;
                }
                catch (Exception ex)
                {
                    string msg = "LANLETRA.PerformanceMonitor.DataProvider.CPUMetricDataProvider.GetCPUCoreClocks method failed " +
                                 "to retrieve core clock from the managed GPM library. By default, the reference to this library " +
                                 "will be reset to null to prevent future attempts.";
                    Logger.Error(string.Format("{0}\n{1}", msg, ex.ToString()));
                    // Clearing the field makes every later poll skip the library and read the
                    // frequency counters instead. Any partly filled list is discarded.
                    GPMManaged = null;
                    coreClocks.Clear();
                }
            }
            
            if (!pollFailed)
            {
                for (int coreCounter = 0; coreCounter < numCores; coreCounter++)
                {
                    int frequency = 0;
                    // Inside this loop the index is always below numCores, so the counter branch
                    // is taken for each core.
                    if (coreCounter < numCores)
                    {
                        frequency = (int)CPUCoreFrequencyPerformanceCounters[coreCounter].NextValue();
                    }
                    else
                    {
                        string msg = string.Format("LANLETRA.PerformanceMonitor.DataProvider.CPUMetricDataProvider.GetCPUCoreClocks " +
                                                   "method failed to locate a performance counter for core {0}. By default returning " +
                                                   "0 for frequency reading.", coreCounter);
                        Logger.Error(msg);
                    }
                    coreClocks.Add(frequency);
                }

            }
            
            // Every reading, from the library or the counters, passes through GetCPUCoreClock, so
            // the returned list keeps the core order and count of coreClocks.
            IList<int> idleCoreClocks = new List<int>();
            foreach (int clock in coreClocks)
            {
                idleCoreClocks.Add(GetCPUCoreClock(clock));
            }

            return idleCoreClocks;
        }



        /// <summary>
        /// Snaps a reading up to the first P-state, in list order, that is greater than or equal to
        /// it. A reading above every P-state stays as it is unless it falls within MinBoostOffset
        /// of the maximum. With [1400, 2200, 3600], a reading of 2000 becomes 2200, 3620 becomes
        /// 3600, and 3700 stays 3700.
        /// </summary>
        private int GetCPUCoreClock(int frequency)
        {
            if (PStates == null || PStates.Count == 0)
            {
                // With no P-state data, the raw reading is returned unchanged.
                return frequency;
            }

            int idleCoreClock = frequency;
            foreach (int PState in PStates)
            {
                if (idleCoreClock <= PState)
                {
                    idleCoreClock = PState;
                    break;
                }
            }

            // Only readings strictly between the maximum and the maximum plus 50 are clamped. A
            // reading equal to the maximum was already matched by the loop above.
            if (idleCoreClock > _maxCoreFrequency &&
                idleCoreClock < (_maxCoreFrequency + MinBoostOffset))
            {
                idleCoreClock = _maxCoreFrequency;
            }

            return idleCoreClock;
        }
    }
}
