/*
 * Sets the host input through HostInput, polls a fresh MetricDataProvider, and checks how the raw
 * readings become a Metric. Each Poll disposes its provider after one reading, so every test
 * starts from a newly created provider. The tests run one at a time because HostInput writes
 * wmi.xml and counters that all of them share.
 */
using System;
using System.Linq;
using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.DataProvider;
using Microsoft.VisualBasic.Devices;
using Xunit;

namespace LANLETRA.PerformanceMonitor.Tests
{
    /// <summary>
    /// The provider that the dashboard polls, run on the host's stand-ins: WMI rows, performance
    /// counters and the ADL driver stand-in with its integrated and discrete adapters.
    /// </summary>
    public class MetricDataProviderTests
    {
        private static Metric Poll()
        {
            // The using block disposes the provider after a single Poll. The cast requires Poll to
            // return a Metric.
            using (var provider = new MetricDataProvider())
            {
                return (Metric)provider.Poll();
            }
        }

        [Fact]
        public void PollReadsTheCoresTheAdaptersAndTheMemory()
        {
            HostInput.WriteWmi("GenuineOther", 2);
            // Every core reads 37% at 2900 MHz. The test expects 2900 to come back as 3600, the
            // next P-state up from 2800.
            HostInput.SetProcessorCounters(37, 2900);
            // The inputs are 3000 MB available, 200 MB modified, and standby lists of 1000, 1000
            // and 500 MB. The RAM asserts below are worked from these numbers.
            HostInput.SetMemoryCounters(3000, 200, 1000, 1000, 500);

            var metric = Poll();

            var cpu = metric.CPUMetric;
            // The CPU Id joins the processor name and the integrated GPU name with " with ".
            Assert.Equal(HostInput.CPUName + " with " + HostInput.IntegratedGPUName, cpu.Id);
            Assert.Equal("GenuineOther", cpu.Manufacturer);
            // Core ids are 1-based strings, one for each logical processor.
            Assert.Equal(Enumerable.Range(1, Environment.ProcessorCount).Select(i => i.ToString()), cpu.CoreMetricSamples.Select(core => core.Id));
            Assert.All(cpu.CoreMetricSamples, core =>
            {
                Assert.Equal(37, core.Usuage);
                Assert.Equal(3600, core.Speed);
                Assert.Equal(3600, core.MaxSpeed);
            });

            // The stand-in's activity steps through base..base+9, so 100 samples average base+4.
            var integrated = cpu.IntegratedGPUMetric;
            Assert.Equal("9641", integrated.DeviceId);
            Assert.Equal(HostInput.IntegratedGPUName, integrated.Id);
            Assert.Equal(new[] { 14, 600, 600, 800, 800 }, new[] { integrated.CoreSample.Usuage, integrated.CoreSample.Speed,
                integrated.CoreSample.MaxSpeed, integrated.MemorySample.Speed, integrated.MemorySample.MaxSpeed });
            Assert.Equal("DDR3", integrated.MemoryType);
            Assert.Null(integrated.FanSpeed);
            Assert.Equal(45, integrated.Temperature);

            var discrete = Assert.Single(metric.GPUMetrics);
            // The discrete GPU is the same object in both the Metric's GPU list and the CPU's
            // discrete list.
            Assert.Same(discrete, Assert.Single(cpu.DiscreteGPUMetrics));
            Assert.Equal("6760", discrete.DeviceId);
            Assert.Equal(new[] { 54, 850, 900, 1200, 1250 }, new[] { discrete.CoreSample.Usuage, discrete.CoreSample.Speed,
                discrete.CoreSample.MaxSpeed, discrete.MemorySample.Speed, discrete.MemorySample.MaxSpeed });
            Assert.Equal("GDDR5", discrete.MemoryType);
            Assert.Equal(2200, discrete.FanSpeed);
            Assert.Equal(60, discrete.Temperature);

            var ram = metric.RAMMetric;
            // Total comes from the machine's physical memory in MB, not from wmi.xml, so the test
            // computes it the same way.
            int total = (int)(new ComputerInfo().TotalPhysicalMemory / 1048576UL);
            Assert.Equal(total, ram.Total);
            // In use is the total minus available plus modified: total − (3000 + 200).
            Assert.Equal(total - 3200, ram.InUse);
            // Standby is the sum of the three standby lists: 1000 + 1000 + 500 = 2500.
            Assert.Equal(2500, ram.Standby);
            // Free is available minus standby: 3000 − 2500 = 500.
            Assert.Equal(500, ram.Free);
            // Cached is standby plus modified: 2500 + 200 = 2700.
            Assert.Equal(2700, ram.Cached);
            // WriteWmi gives the last module 1333 MHz and the others 1600, and the slower speed is
            // the one reported.
            Assert.Equal(1333, ram.Speed);
            // Installed is the sum of the module capacities: 2 × 4096 MB.
            Assert.Equal(2 * HostInput.MemoryModuleMB, ram.Installed);
        }

        [Theory]
        [InlineData(2, "HD 6550D + HD 6670")]
        [InlineData(1, null)]
        public void ThePairIsReportedOnBothAdaptersUnlessASingleModuleRulesItOut(int memoryModules, string expected)
        {
            HostInput.WriteWmi("GenuineOther", memoryModules);

            var cpu = Poll().CPUMetric;

            var discrete = Assert.Single(cpu.DiscreteGPUMetrics);
            Assert.Same(cpu.IntegratedGPUMetric.DualConfiguration, discrete.DualConfiguration);
            Assert.Equal(expected, discrete.DualConfiguration?.DualConfigurationName);
        }

        [Theory]
        [InlineData(2000, 2800)]
        [InlineData(3630, 3600)]
        [InlineData(3650, 3650)]
        public void CoreClocksSnapToThePStates(int reading, int expected)
        {
            HostInput.WriteWmi("GenuineOther", 2);
            HostInput.SetProcessorCounters(10, reading);

            Assert.All(Poll().CPUMetric.CoreMetricSamples, core => Assert.Equal(expected, core.Speed));
        }

        [Fact]
        public void AnAuthenticLANLETRAProcessorIsClockedThroughGPM()
        {
            HostInput.WriteWmi("AuthenticLANLETRA", 2);
            HostInput.SetProcessorCounters(10, 3700);

            // The GPM stand-in reads 2000 MHz a core, snapped up to the 2800 P-state.
            Assert.All(Poll().CPUMetric.CoreMetricSamples, core => Assert.Equal(2800, core.Speed));
        }
    }
}
