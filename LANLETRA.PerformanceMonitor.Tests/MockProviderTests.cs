/*
 * Polls the two substitute providers once each and checks the shape of their readings. The mock
 * returns fixed devices with values in known ranges; the hybrid returns the real provider's
 * reading under a timestamp Id.
 */
using System;
using System.Linq;
using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.DataProvider;
using Xunit;

namespace LANLETRA.PerformanceMonitor.Tests
{
    public class MockProviderTests
    {
        [Fact]
        public void MockPollGivesFourCoresTwoGPUsRAMAndTheDualConfiguration()
        {
            // The module count is left by whichever real provider ran before; unknown accepts any pair.
            RAMMetricDataProvider.MemoryStickCount = null;

            Metric metric;
            using (var provider = new MockMetricDataProvider())
            {
                metric = (Metric)provider.Poll();
            }

            var cpu = metric.CPUMetric;
            Assert.Equal(new[] { "1", "2", "3", "4" }, cpu.CoreMetricSamples.Select(core => core.Id));
            // Core speeds change from poll to poll, so only their range is checked.
            Assert.All(cpu.CoreMetricSamples, core => Assert.InRange(core.Speed, 3000, 3499));
            Assert.Equal(new[] { "LANLETRA Radeon HD 6870", "LANLETRA Radeon HD 6450" }, metric.GPUMetrics.Select(gpu => gpu.Id));
            // Fan speeds follow the same order as the GPU list.
            Assert.Equal(new int?[] { 3200, 1600 }, metric.GPUMetrics.Select(gpu => gpu.FanSpeed));
            Assert.Equal(1917, metric.RAMMetric.Total);
            Assert.Equal(2048, metric.RAMMetric.Installed);

            var discrete = Assert.Single(cpu.DiscreteGPUMetrics);
            // As with the real provider, both adapters hold the same DualConfiguration object.
            Assert.Same(cpu.IntegratedGPUMetric.DualConfiguration, discrete.DualConfiguration);
            Assert.Equal("HD 6550D + HD 6670", discrete.DualConfiguration.DualConfigurationName);
        }

        [Fact]
        public void HybridPollGivesTheRealReadingUnderANewId()
        {
            HostInput.WriteWmi("GenuineOther", 2);
            // Starting one second back means a stamp without fractions of a second still falls
            // inside the range.
            var started = DateTime.Now.AddSeconds(-1);

            Metric metric;
            using (var provider = new HybridMockMetricDataProvider())
            {
                metric = (Metric)provider.Poll();
            }

            // The Id must parse in the current culture to a time during this poll.
            Assert.InRange(DateTime.Parse(metric.Id), started, DateTime.Now);
            // The CPU, GPU and memory values come from the real provider reading the wmi.xml
            // written above.
            Assert.Equal(HostInput.CPUName + " with " + HostInput.IntegratedGPUName, metric.CPUMetric.Id);
            Assert.Equal("6760", Assert.Single(metric.GPUMetrics).DeviceId);
            Assert.Equal(2 * HostInput.MemoryModuleMB, metric.RAMMetric.Installed);
        }
    }
}
