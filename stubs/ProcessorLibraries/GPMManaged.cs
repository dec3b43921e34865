// Stand-in for the processor vendor's GPM library, which reads each core's clock from the
// processor itself: a device that can't be had here. Every core reports the same idle clock.
using System.Collections.Generic;
using System.Linq;

namespace LANLETRAPerformanceMonitorDataProviderGPMManaged
{
    public class GPMManaged
    {
        private const int IdleCoreClock = 2000;

        private readonly int numCores;

        public GPMManaged(int numCores)
        {
            this.numCores = numCores;
        }

        /// <summary>
        /// One clock in MHz per core, in core order.
        /// </summary>
        public IList<int> PollCPUCoreClocks()
        {
            return Enumerable.Repeat(IdleCoreClock, numCores).ToList();
        }
    }
}
