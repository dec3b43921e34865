using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LANLETRA.PerformanceMonitor.Tests
{
    /// <summary>
    /// What the Windows host would report, set as input to the real providers: the WMI rows of the
    /// System.Management stand-in (wmi.xml) and Mono's own performance counters, in the categories
    /// that Windows has and Mono lacks.
    /// </summary>
    internal static class HostInput
    {
        internal const string CPUName = "LANLETRA A8-3850 APU";
        internal const string IntegratedGPUName = "LANLETRA Radeon HD 6550D";
        internal const int MemoryModuleMB = 4096;

        private const string Processor = "Processor Information";
        private const string Memory = "Memory";
        private static readonly string[] ProcessorCounters = { "% Processor Time", "Processor Frequency" };
        private static readonly string[] MemoryCounters =
        {
            "Available MBytes", "Modified Page List Bytes", "Standby Cache Reserve Bytes",
            "Standby Cache Normal Priority Bytes", "Standby Cache Core Bytes"
        };

        private static readonly IDictionary<string, PerformanceCounter> Writable = new Dictionary<string, PerformanceCounter>();

        static HostInput()
        {
            CreateCategory(Processor, PerformanceCounterCategoryType.MultiInstance, ProcessorCounters);
            CreateCategory(Memory, PerformanceCounterCategoryType.SingleInstance, MemoryCounters);
        }

        /// <summary>
        /// One processor row, and memory modules at 1600 MHz but the last at 1333.
        /// </summary>
        internal static void WriteWmi(string manufacturer, int memoryModules)
        {
            var processor = new XElement("Win32_Processor", new XAttribute("Name", CPUName),
                new XAttribute("Manufacturer", manufacturer), new XAttribute("AddressWidth", 64));
            var modules = Enumerable.Range(1, memoryModules).Select(i => new XElement("Win32_PhysicalMemory",
                new XAttribute("Speed", i == memoryModules ? 1333 : 1600),
                new XAttribute("Capacity", MemoryModuleMB * 1048576L)));
            new XElement("wmi", processor, modules).Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.xml"));
        }

        /// <summary>
        /// Every core of processor group 0 reads the same utilization and frequency.
        /// </summary>
        internal static void SetProcessorCounters(int utilization, int frequencyMHz)
        {
            for (int core = 0; core < Environment.ProcessorCount; core++)
            {
                string instance = "0," + core;
                Set(Processor, ProcessorCounters[0], instance, utilization);
                Set(Processor, ProcessorCounters[1], instance, frequencyMHz);
            }
        }

        /// <summary>
        /// Available memory in MB; the page lists in MB, written as the bytes that Windows reports.
        /// </summary>
        internal static void SetMemoryCounters(int availableMB, int modifiedMB, int reserveMB, int normalPriorityMB, int coreMB)
        {
            Set(Memory, MemoryCounters[0], string.Empty, availableMB);
            Set(Memory, MemoryCounters[1], string.Empty, modifiedMB * 1048576L);
            Set(Memory, MemoryCounters[2], string.Empty, reserveMB * 1048576L);
            Set(Memory, MemoryCounters[3], string.Empty, normalPriorityMB * 1048576L);
            Set(Memory, MemoryCounters[4], string.Empty, coreMB * 1048576L);
        }

        private static void CreateCategory(string name, PerformanceCounterCategoryType type, string[] counters)
        {
            if (PerformanceCounterCategory.Exists(name))
            {
                return;
            }
            var data = new CounterCreationDataCollection();
            foreach (string counter in counters)
            {
                data.Add(new CounterCreationData(counter, counter, PerformanceCounterType.NumberOfItems64));
            }
            PerformanceCounterCategory.Create(name, name, type, data);
        }

        /// <summary>
        /// The writable counters are kept open, so that their instances stay while the tests run.
        /// </summary>
        private static void Set(string category, string counter, string instance, long value)
        {
            string key = category + "/" + counter + "/" + instance;
            PerformanceCounter writable;
            if (!Writable.TryGetValue(key, out writable))
            {
                writable = new PerformanceCounter(category, counter, instance, false);
                Writable.Add(key, writable);
            }
            writable.RawValue = value;
        }
    }
}
