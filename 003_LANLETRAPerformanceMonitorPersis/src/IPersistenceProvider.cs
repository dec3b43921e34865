/*
 * Session-based sink for Metric records: begin a session, persist metrics, then close it.
 */
using LANLETRA.PerformanceMonitor.Common;

namespace LANLETRA.PerformanceMonitor.PersistenceProvider
{
    public interface IPersistenceProvider
    {
        bool IsSessionActive();

        void BeginSession();

        void Persist(Metric metric);

        void CloseSession();
    }
}
