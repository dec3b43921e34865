/*
 * Checks the CSV layout of a Metric from SampleMetrics. Names and values line up, and both end
 * with the separator. Memory speed, fan speed and temperature columns appear only for GPUs that
 * report them, and the RAM adds no columns.
 */
using Xunit;

namespace LANLETRA.PerformanceMonitor.Tests
{
    public class MetricTests
    {
        [Fact]
        public void ColumnsRunFromTheIdThroughTheCoresAndIntegratedGpuToEachGpuWithOptionalReadingsOnlyWhenSet()
        {
            var metric = SampleMetrics.Create("12:00:00");

            Assert.Equal("Metric Id,CPU Core1 Utilization,CPU Core1 Speed,CPU Core2 Utilization,CPU Core2 Speed," +
                         "APU Utilization,APU Speed,APU Memory Speed," +
                         "GPU1 Utilization,GPU1 Speed,GPU1 Memory Speed,GPU1 Fan Speed,GPU1 Temperature," +
                         "GPU2 Utilization,GPU2 Speed,",
                         metric.GetPropertyNames(","));
            Assert.Equal("12:00:00,10,1400,20,2800,30,600,800,40,850,1200,2200,60,50,700,",
                         metric.GetPropertyValues(","));
        }
    }
}
