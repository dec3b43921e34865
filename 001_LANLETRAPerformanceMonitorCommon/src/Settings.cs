/*
 * Holds one shared logger, a FileLogger built in the static constructor.
 */
namespace LANLETRA.PerformanceMonitor.Common {
    public static class Settings {
        public static ILogger Logger { get; private set; }

        static Settings() {
            Logger = new FileLogger();
        }
    }
}
