using System.Collections.Generic;
using LANLETRA.PerformanceMonitor.Common;
using Xunit;

// The tests share the working directory, where Logs/ and Recordings/ are written.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANLETRA.PerformanceMonitor.Tests
{
    /// <summary>
    /// Builds a reading as the providers hand it on: two cores and an integrated GPU on the CPU, a
    /// discrete GPU with fan speed and temperature, one with neither, and RAM.
    /// </summary>
    internal static class SampleMetrics
    {
        internal static Metric Create(string id)
        {
            var apu = new GPUMetric("9641", "APU", new MetricSample("APU", 30, 600), new MetricSample("APU", 0, 800), 512);
            var cores = new List<MetricSample> { new MetricSample("1", 10, 1400), new MetricSample("2", 20, 2800) };
            var cpu = new CPUMetric("CPU", "AuthenticLANLETRA", cores, apu, null);
            var cooled = new GPUMetric("6760", "GPU1", new MetricSample("GPU1", 40, 850), new MetricSample("GPU1", 0, 1200), 1024)
            {
                FanSpeed = 2200,
                Temperature = 60
            };
            var passive = new GPUMetric("6760", "GPU2", new MetricSample("GPU2", 50, 700), null, 1024);
            var ram = new RAMMetric("Memory Usuage", 256, 3000, 100, 2000, 500, 2500, 2100, 7936, 8192, 1600);
            return new Metric(id, cpu, new List<GPUMetric> { cooled, passive }, ram);
        }
    }
}
