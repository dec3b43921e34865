/*
 * Runs CsvPersistenceProvider through one session and checks the file it leaves in Recordings/. It
 * then checks that calls made out of session order throw InvalidOperationException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LANLETRA.PerformanceMonitor.PersistenceProvider;
using Xunit;

namespace LANLETRA.PerformanceMonitor.Tests
{
    public class RecordingTests
    {
        [Fact]
        public void ASessionWritesOneCsvFileWithAHeaderAndARowPerMetric()
        {
            // Recordings is cleared first, so the single file found later must be this session's.
            if (Directory.Exists("Recordings"))
            {
                Directory.Delete("Recordings", true);
            }
            var started = DateTime.Now.AddSeconds(-1);

            using (var provider = new CsvPersistenceProvider())
            {
                provider.BeginSession();
                Assert.True(provider.IsSessionActive());
                provider.Persist(SampleMetrics.Create("first"));
                provider.Persist(SampleMetrics.Create("second"));
                provider.CloseSession();
                Assert.False(provider.IsSessionActive());
            }

            var file = Assert.Single(Directory.GetFiles("Recordings"));
            var name = Path.GetFileNameWithoutExtension(file);
            Assert.StartsWith("AMDPM ", name);
            Assert.Equal(".csv", Path.GetExtension(file));
            // After the six-character prefix, the name is the start time in d-M-yyyy HHmmss form.
            // It is parsed in the current culture and must fall within the test's run.
            var stamp = DateTime.ParseExact(name.Substring(6), "d-M-yyyy HHmmss", CultureInfo.CurrentCulture);
            Assert.InRange(stamp, started, DateTime.Now);

            var lines = File.ReadAllLines(file);
            // The file holds one header line plus one line for each Persist call.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Metric Id,CPU Core1 Utilization,", lines[0]);
            Assert.StartsWith("first,", lines[1]);
            Assert.StartsWith("second,", lines[2]);
            // Every row has as many comma-separated fields as the header, so the values stay
            // aligned with the columns.
            Assert.All(lines, line => Assert.Equal(lines[0].Split(',').Length, line.Split(',').Length));
        }

        [Fact]
        public void MisuseOfASessionThrows()
        {
            using (var provider = new CsvPersistenceProvider())
            {
                // Persist and CloseSession need an open session, and a second BeginSession on an
                // open session throws.
                Assert.Throws<InvalidOperationException>(() => provider.Persist(SampleMetrics.Create("none")));
                Assert.Throws<InvalidOperationException>(() => provider.CloseSession());

                provider.BeginSession();
                Assert.Throws<InvalidOperationException>(() => provider.BeginSession());
            }
        }
    }
}
