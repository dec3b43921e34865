/*
 * Checks two parts of Common. One is the file logger's line format and its level filtering; the
 * other is the devices section read from the application configuration that the test run uses.
 */
using System;
using System.IO;
using System.Linq;
using LANLETRA.PerformanceMonitor.Common;
using LANLETRA.PerformanceMonitor.Common.Configuration;
using Xunit;

namespace LANLETRA.PerformanceMonitor.Tests
{
    public class LoggingAndSettingsTests
    {
        [Fact]
        public void FileLoggerAppendsTabSeparatedLinesAndDropsDebugWhenShowDebugIsFalse()
        {
            var logger = new FileLogger();
            var debug = "debug " + Guid.NewGuid();
            var info = "info " + Guid.NewGuid();

            logger.Debug(debug);
            logger.Info(info);

            // The logger appends to Logs/Log.txt under the working directory. The last line must
            // come from the Info call, and no line may hold the debug text, because ShowDebug is
            // false.
            var lines = File.ReadAllLines(Path.Combine("Logs", "Log.txt"));
            var fields = lines.Last().Split('\t');
            // The first field only has to parse as a date and time. The remaining fields must be
            // the level, the name PerformanceMonitor, an empty field and the message.
            DateTime.Parse(fields[0]);
            Assert.Equal(new[] { "INFO", "PerformanceMonitor", "", info }, fields.Skip(1));
            Assert.DoesNotContain(lines, line => line.Contains(debug));
        }

        [Fact]
        public void DevicesSectionIsReadFromTheApplicationConfiguration()
        {
            var section = DevicesSection.Instance;

            Assert.Equal("https://www.lanletra.com/dualgraphics", section.InfoUri);
            Assert.Equal("About dual graphics", section.InfoText);
            Assert.False(section.ShowDebug);
            // The device ids must come back in their configured order.
            Assert.Equal(new[] { "9641", "6760" }, section.GPUs.Select(gpu => gpu.DeviceId));
            var pair = Assert.Single(section.DualGraphicsConfigurations);
            Assert.Equal("HD 6550D + HD 6670", pair.DisplayName);
            Assert.Equal("HD 6550D", pair.APURadeonHDModel);
            Assert.Equal("HD 6670", pair.DiscreteGPURadeonHDModel);
            // Exactly one pair is configured, and it is not allowed with a single memory module.
            Assert.False(pair.EnabledForSingleDIMM);
        }
    }
}
