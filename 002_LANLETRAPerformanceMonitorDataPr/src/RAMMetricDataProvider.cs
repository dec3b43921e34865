/*
 * Reports physical memory use in whole megabytes. Initialize records fixed facts once: the slowest
 * module speed and the summed module capacity from the WMI Win32_PhysicalMemory class, the
 * OS-visible total from ComputerInfo, and hardware-reserved memory as the difference. It also
 * creates five local counters in the Memory category. Each Poll samples those counters, derives
 * in-use, modified, standby, free and cached figures, and returns them with the fixed facts in a
 * RAMMetric. The module count is published through the static MemoryStickCount, which
 * MetricDataProvider uses in its dual-graphics check. The constructor runs Initialize, which must
 * happen before Poll or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using LANLETRA.PerformanceMonitor.Common;

namespace LANLETRA.PerformanceMonitor.DataProvider
{
    /// <summary>
    /// <para>Description: Get the current state of the RAM.</para>
    /// </summary>
    public class RAMMetricDataProvider : IMetricDataProvider, IDisposable
    {
        private const string MetricId = "Memory Usuage";
        /// <summary>
        /// "." names the local machine for the performance counters.
        /// </summary>
        private const string PerformanceCounterMachineName = ".";
        private const string PerformanceCounterCategory = "Memory";
        private const string PerformanceCounterAvailableCounterName = "Available MBytes";
        private const string PerformanceCounterModifiedPageListCounterName = "Modified Page List Bytes";
        private const string PerformanceCounterStandbyCacheReserveCounterName = "Standby Cache Reserve Bytes";
        private const string PerformanceCounterStandbyCacheNormalPriorityCounterName = "Standby Cache Normal Priority Bytes";
        private const string PerformanceCounterStandbyCacheCoreCounterName = "Standby Cache Core Bytes";
        /// <summary>
        /// Equals 1024 * 1024, the divisor used to convert byte counts into megabytes.
        /// </summary>
        private const int BytesinMegaBytes = 1048576;

        /// <summary>
        /// Set only after all five counters have been created. If anything unguarded in Initialize
        /// throws, the flag stays false and Dispose does nothing.
        /// </summary>
        private bool isInitialized = false;
        private PerformanceCounter CounterAvailable;
        private PerformanceCounter CounterModifiedPageListBytes;
        private PerformanceCounter CounterStandbyCacheReserveBytes;
        private PerformanceCounter CounterStandbyCacheNormalPriorityBytes;
        private PerformanceCounter CounterStandbyCacheCodeBytes;
        
        /// <summary>
        /// Static, so it is shared by all instances, and the last instance to initialize sets it.
        /// It stays null until GetMemoryInstalled runs its WMI query, and it records 0 when no
        /// modules are returned.
        /// </summary>
        public static int? MemoryStickCount = null;

        #region Members Used To Build The InUse Value

        /// <summary>
        /// Memory Speed in MHz.
        /// </summary>
        private int? MemorySpeed;

        /// <summary>
        /// Total Amount of Ram that the OS can see. (This does not include reserved space)
        /// </summary>
        private int MemoryTotal;

        /// <summary>
        /// Amount of physical memory installed in the system.
        /// </summary>
        private int MemoryInstalled;

        /// <summary>
        /// Amount of memory Reserved by hardware.
        /// </summary>
        private int MemoryHardwareReserved;

        #endregion

        /// <summary>
        /// The constructor
        /// </summary>
        public RAMMetricDataProvider()
        {
            this.Initialize();
        }

        public void Initialize()
        {
            // Consider locking to prevent simultaneous calls.
            if (this.isInitialized)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.Initialize method attempted to initialize the RAM performance counters when they have already been initialized.";
                Settings.Logger.Debug(errorFormat);
                return;
            }

            try
            {
                // On failure the speed is left null and initialization continues.
                this.MemorySpeed = this.GetMemorySpeed();
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.Initialize method failed to determine the speed of physical memory installed in the machine. By default, the speed returned will be set to null.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
                this.MemorySpeed = null;
            }

            // This call is not guarded, so an exception here leaves Initialize and the
            // constructor.
            this.MemoryTotal = this.GetMemoryTotal();

            try
            {
                this.MemoryInstalled = this.GetMemoryInstalled();
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.Initialize method failed to determine the amount of physical memory installed in the machine. By default, the amount of physical memory installed will be reported as equal to the total memory.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
                // With this fallback, installed equals total, so the hardware-reserved value
                // computed below is 0.
                this.MemoryInstalled = this.GetMemoryTotal();
            }

            // Example: 8192 MB installed minus 7936 MB visible to the OS gives 256 MB reserved.
            this.MemoryHardwareReserved = this.MemoryInstalled - this.MemoryTotal;

            this.CounterAvailable = new PerformanceCounter()
            {
                CategoryName = RAMMetricDataProvider.PerformanceCounterCategory,
                CounterName = RAMMetricDataProvider.PerformanceCounterAvailableCounterName,
                MachineName = RAMMetricDataProvider.PerformanceCounterMachineName
            };

            this.CounterModifiedPageListBytes = new PerformanceCounter()
            {
                CategoryName = RAMMetricDataProvider.PerformanceCounterCategory,
                CounterName = RAMMetricDataProvider.PerformanceCounterModifiedPageListCounterName,
                MachineName = RAMMetricDataProvider.PerformanceCounterMachineName
            };

            this.CounterStandbyCacheReserveBytes = new PerformanceCounter()
            {
                CategoryName = RAMMetricDataProvider.PerformanceCounterCategory,
                CounterName = RAMMetricDataProvider.PerformanceCounterStandbyCacheReserveCounterName,
                MachineName = RAMMetricDataProvider.PerformanceCounterMachineName
            };

            this.CounterStandbyCacheNormalPriorityBytes = new PerformanceCounter()
            {
                CategoryName = RAMMetricDataProvider.PerformanceCounterCategory,
                CounterName = RAMMetricDataProvider.PerformanceCounterStandbyCacheNormalPriorityCounterName,
                MachineName = RAMMetricDataProvider.PerformanceCounterMachineName
            };

            this.CounterStandbyCacheCodeBytes = new PerformanceCounter()
            {
                CategoryName = RAMMetricDataProvider.PerformanceCounterCategory,
                CounterName = RAMMetricDataProvider.PerformanceCounterStandbyCacheCoreCounterName,
                MachineName = RAMMetricDataProvider.PerformanceCounterMachineName
            };

            this.isInitialized = true;
        }

        /// <summary>
        /// <para>Description: Poll the current state of the RAM.</para>
        /// </summary>
        /// <returns> RAM Metrics </returns>
        public BaseMetric Poll()
        {
            RAMMetric ramMetric = null;

            try
            {
                // Available MBytes already reports megabytes, so it is only truncated. The other
                // counters report bytes and are divided by BytesinMegaBytes.
                int availableMB = (int)this.CounterAvailable.NextValue();
                int modifiedMB = (int)(this.CounterModifiedPageListBytes.NextValue() / (float)BytesinMegaBytes);
                // The three standby counters are summed in floating point and then truncated once.
                // Cached is modified memory plus all standby memory.
                int cachedMB = modifiedMB +
                    (int)((this.CounterStandbyCacheReserveBytes.NextValue() +
                        this.CounterStandbyCacheNormalPriorityBytes.NextValue() +
                        this.CounterStandbyCacheCodeBytes.NextValue()) / (float)BytesinMegaBytes);
                // Example: 8000 MB total, 3000 MB available and 200 MB modified give 4800 MB in
                // use.
                int inUseMB = this.MemoryTotal - (availableMB + modifiedMB);
                // Continuing the example: standby counters summing to 2500 MB make cached 2700, so
                // standby is 2500 and free is 3000 - 2500 = 500.
                int standbyMB = cachedMB - modifiedMB;
                int freeMB = availableMB - standbyMB;

                // Free becomes negative whenever the standby total exceeds available. All inputs
                // are logged, and free is reported as 0 instead.
                if (freeMB < 0)
                {
                    string errorFormat = String.Format(
                        "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.Poll method calculated " +
                        "a negative free memory value. By default, returning 0 free memory. Hardware " +
                        "Reserved: {0} In Use: {1} Modified: {2} " +
                        "Standby: {3} Free: {4} Available: {5} Cached: {6} Total: {7} Installed: {8}",
                        this.MemoryHardwareReserved, inUseMB, modifiedMB,
                        standbyMB, freeMB, availableMB, cachedMB, MemoryTotal, MemoryInstalled);

                    Settings.Logger.Error(errorFormat);

                    freeMB = 0;
                }

                ramMetric = new RAMMetric(
                    RAMMetricDataProvider.MetricId,
                    this.MemoryHardwareReserved,
                    inUseMB,
                    modifiedMB,
                    standbyMB,
                    freeMB,
                    availableMB,
                    cachedMB,
                    MemoryTotal,
                    MemoryInstalled,
                    this.MemorySpeed);
            }
            catch (Exception exception)
            {
                string errorFormat = "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.Poll method failed to retrieve metric data. This problem may be associated with a malfunctioned performance counter.";
                Settings.Logger.Error(String.Format("{0}\n{1}", errorFormat, exception.ToString()));
                // The exception is rethrown so that MetricDataProvider.PollRAM can dispose this
                // provider and stop polling it.
                throw exception;
            }

            return ramMetric;
        }

        /// <summary>
        /// <para>Description: Dispose the counters all at once.</para>
        /// </summary>
        public void Dispose()
        {
            // When isInitialized is true, all five counters exist, because the flag is set only
            // after the last one is created.
            if (this.isInitialized)
            {
                this.CounterAvailable.Dispose();
                this.CounterModifiedPageListBytes.Dispose();
                this.CounterStandbyCacheReserveBytes.Dispose();
                this.CounterStandbyCacheNormalPriorityBytes.Dispose();
                this.CounterStandbyCacheCodeBytes.Dispose();
            }
        }

        /// <summary>
        /// Returns the lowest Speed reported across all memory modules. Example: modules at 2400
        /// and 2133 give 2133. It throws when WMI returns no modules. A missing Speed value also
        /// throws, because a null cannot be unboxed to UInt32. Initialize catches either failure
        /// and sets the speed to null.
        /// </summary>
        private int GetMemorySpeed()
        {
            string className = "Win32_PhysicalMemory";
            string property = "Speed";
            string queryString = String.Format("SELECT {0} FROM {1}", property, className);

            // Get runs before the try block, so only the searcher and the collection it returned
            // are released in the finally block.
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(queryString);
            ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();

            try
            {
                bool hasSpeed = false;
                int speed = 0;

                if (managementObjectCollection.Count == 0)
                {
                    string exceptionMessage = "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.GetMemorySpeed method failed to determine the speed of memory installed using WMI.";
                    throw new Exception(exceptionMessage);
                }

                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    // WMI returns Speed boxed as UInt32, so it is unboxed to that type before
                    // being converted to int.
                    int memorySpeedValue = (int)((UInt32)managementObject[property]);

                    if (!hasSpeed)
                    {
                        hasSpeed = true;
                        speed = memorySpeedValue;
                    }
                    else
                    {
                        speed = Math.Min(speed, memorySpeedValue);
                    }
                }

                return speed;
            }
            finally
            {
                managementObjectSearcher.Dispose();
                managementObjectCollection.Dispose();
            }
        }

        /// <summary>
        /// TotalPhysicalMemory is in bytes. Integer division truncates it to whole megabytes, so
        /// 8,321,499,136 bytes gives 7936 MB.
        /// </summary>
        private int GetMemoryTotal()
        {
            Microsoft.VisualBasic.Devices.ComputerInfo computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();

            return (int)(computerInfo.TotalPhysicalMemory / ((UInt64)BytesinMegaBytes));
        }

        /// <summary>
        /// Sums the Capacity of every module, each truncated to MB before adding. Example: two
        /// modules of 4,294,967,296 bytes give 4096 + 4096 = 8192 MB. It throws when WMI returns no
        /// modules, and Initialize then falls back to the total.
        /// </summary>
        private int GetMemoryInstalled()
        {
            string className = "Win32_PhysicalMemory";
            string property = "Capacity";
            string queryString = String.Format("SELECT {0} FROM {1}", property, className);

            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(queryString);
            ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();

            try
            {
                // The count is stored before the empty check, so even a failed lookup leaves
                // MemoryStickCount at 0 rather than null.
                RAMMetricDataProvider.MemoryStickCount = managementObjectCollection.Count;

                if (managementObjectCollection.Count == 0)
                {
                    string exceptionMessage = "LANLETRA.PerformanceMonitor.DataProvider.RAMMetricDataProvider.GetMemoryInstalled method failed to determine the amount of physical memory installed using WMI.";
                    throw new Exception(exceptionMessage);
                }

                int installed = 0;
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    installed += (int)((UInt64)managementObject[property] / ((UInt64)BytesinMegaBytes));
                }

                return installed;
            }
            finally
            {
                managementObjectSearcher.Dispose();
                managementObjectCollection.Dispose();
            }
        }
    }
}
